/*
 * Runs a callout in which the player searches one of five fixed points for a randomly chosen
 * vehicle with a generated driver. OnBeforeCalloutDisplayed picks the point. OnCalloutAccepted
 * spawns the vehicle and driver there and gives the driver a random identity record. Process then
 * polls each tick until the player aims at the vehicle from close range, and that contact decides
 * once between a pursuit and a pull-over. The callout ends when the driver is dead or arrested, or
 * when either entity disappears.
 */
using System;
using System.Drawing;
using Rage;
using LSPD_First_Response;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using LSPD_First_Response.Engine.Scripting.Entities;

namespace LAcallouts.Callouts
{
    [CalloutInfo("Suspicious Vehicle Search", CalloutProbability.Medium)]
    public class Suspicious_Vehicle_Search : Callout
    {
        /// <summary>
        /// Created in OnCalloutAccepted and marked persistent so the game keeps it until End
        /// dismisses it.
        /// </summary>
        private Vehicle _targetVehicle;
        private Ped _driver;
        private Vector3 _spawnPoint;
        private Blip _areaBlip;
        private string _vehicleName;
        /// <summary>
        /// Set once on first close contact; it gates the one-time outcome roll and enables the
        /// dead-or-arrested end check.
        /// </summary>
        private bool _isPursuitStarted = false;

        private readonly string[] _firstNames = { "Darnell", "Marcus", "Tyrone", "Andre", "DeShawn", "James", "Robert", "Michael", "David", "Christopher", "Anthony", "Jerome", "Maurice", "Terrence", "Brandon", "Kevin", "Brian", "Jason", "Matthew", "Joshua", "Daniel", "William", "Joseph", "Charles", "Donald", "Ronald", "Paul", "Steven", "Andrew", "Edward", "George", "Kenneth", "Raymond", "Patrick", "Dennis", "Jerry", "Tyler", "Aaron", "Jose", "Adam", "Henry", "Douglas", "Zachary", "Peter", "Kyle", "Eric", "Bernard", "Leroy", "Clarence", "Luther", "Willie", "Melvin", "Curtis", "Nathaniel", "Cecil", "Harvey", "Otis", "Horace", "Edgar", "Alvin", "Clifton", "Elmer", "Emmett", "Freddie", "Garfield", "Gus", "Ira", "Isaac", "Ivan", "Jasper", "Jefferson", "Jeremiah", "Jeremy", "Jermaine", "Jerrold", "Jessie", "Jimmy", "Joaquin", "Jody", "Joel", "Jonah", "Jonathan", "Jordy", "Jory", "Jude", "Jules", "Julian", "Julius" };
        private readonly string[] _lastNames = { "Johnson", "Williams", "Davis", "Jackson", "Thompson", "Miller", "Wilson", "Moore", "Taylor", "Anderson", "Thomas", "Jackson", "White", "Harris", "Martin", "Thompson", "Garcia", "Martinez", "Robinson", "Clark", "Rodriguez", "Lewis", "Lee", "Walker", "Hall", "Allen", "Young", "Hernandez", "King", "Wright", "Lopez", "Hill", "Scott", "Green", "Adams", "Nelson", "Carter", "Roberts", "Phillips", "Campbell", "Parker", "Evans", "Edwards", "Collins", "Reeves", "Stewart", "Morris", "Rogers", "Cook", "Morgan", "Peterson", "Cooper", "Reed", "Bell", "Gomez", "Murray", "Freeman", "Wells", "Webb", "Simpson", "Stevens", "Tucker", "Porter", "Hunter", "Hicks", "Crawford", "Henry", "Boyd", "Mason", "Moreno", "Kennedy", "Warren", "Dixon", "Ramos", "Reeves", "Burns", "Gordon", "Shaw", "Holmes", "Rice", "Robertson", "Hunt", "Black", "Daniels", "Palmer", "Mills", "Nicholson", "Grant", "Knight" };
        
        /// <summary>
        /// Static candidate spawn points; the one chosen per offer is reused as the vehicle
        /// position and the blip centre.
        /// </summary>
        private static readonly Vector3[] _southLACoordinates = new Vector3[]
        {
            new Vector3(117.84f, -1380.30f, 32.50f),
            new Vector3(-139.68f, -1544.66f, 35.42f),
            new Vector3(30.10f, -1689.97f, 31.97f),
            new Vector3(107.05f, -1944.00f, 21.88f),
            new Vector3(343.33f, -1951.64f, 26.83f)
        };
        
        /// <summary>
        /// Model names passed to the Vehicle constructor; each has equal odds.
        /// </summary>
        private readonly string[] _possibleModels = { "BUFFALO", "ORACLE", "BURRITO3", "SPEEDO", "SULTAN", "CAVALCADE", "FUGITIVE", "BALLER", "GRANGER", "DOMINATOR" };

        public override bool OnBeforeCalloutDisplayed()
        {
            Random rnd = new Random();
            // rnd.Next(5) yields 0 to 4, so every index is valid; the point is stored because
            // OnCalloutAccepted spawns there later.
            _spawnPoint = _southLACoordinates[rnd.Next(_southLACoordinates.Length)];
            ShowCalloutAreaBlipBeforeAccepting(_spawnPoint, 50f);
            // Keeps the callout from being offered when the player is already within 20 units of
            // the point.
            AddMinimumDistanceCheck(20f, _spawnPoint);
            CalloutMessage = "Suspicious Vehicle Spotted";
            CalloutPosition = _spawnPoint;
            
            Functions.PlayScannerAudio("Suspicious_Vehicle_Search_LA");
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            Random rnd = new Random();
            string randomModel = _possibleModels[rnd.Next(_possibleModels.Length)];
            // Persistent so the game does not clean the vehicle up before the player reaches it.
            _targetVehicle = new Vehicle(randomModel, _spawnPoint) { IsPersistent = true };

            // Read back from the spawned model so the dispatch text names the vehicle.
            _vehicleName = _targetVehicle.Model.Name;

            _driver = _targetVehicle.CreateRandomDriver();
            _driver.IsPersistent = true;
            // Stops the driver reacting to ambient events, so scripted tasks and the pursuit stay
            // in control.
            _driver.BlockPermanentEvents = true;

            string forename = _firstNames[rnd.Next(_firstNames.Length)];
            string surname = _lastNames[rnd.Next(_lastNames.Length)];
            Persona driverPersona = Persona.FromExistingPed(_driver);
            driverPersona.Forename = forename;
            driverPersona.Surname = surname;
            driverPersona.Gender = _driver.IsFemale ? Gender.Female : Gender.Male;
            // Year is 1988 to 1997, month 1 to 12 and day 1 to 28. Capping the day at 28 keeps
            // every month valid, so February never gets day 30.
            driverPersona.Birthday = new DateTime(1988 + rnd.Next(0, 10), rnd.Next(1, 13), rnd.Next(1, 29));
            ELicenseState[] licenseStates = { ELicenseState.None, ELicenseState.Suspended, ELicenseState.Expired, ELicenseState.Valid };
            // Each of the four license states has a one-in-four chance.
            driverPersona.ELicenseState = licenseStates[rnd.Next(licenseStates.Length)];
            driverPersona.TimesStopped = rnd.Next(4, 9);
            // Values 0 to 14 out of 0 to 99 pass, a 15% chance the driver is flagged wanted.
            // TimesStopped is 4 to 8 and Citations 2 to 5, because the upper bounds are exclusive.
            driverPersona.Wanted = rnd.Next(0, 100) < 15;
            driverPersona.Citations = rnd.Next(2, 6);
            Functions.SetPersonaForPed(_driver, driverPersona);

            // A 60-unit circle, larger than the 50-unit pre-accept area, drawn half-transparent
            // with a GPS route to its centre.
            _areaBlip = new Blip(_spawnPoint, 60f)
            {
                Color = Color.Yellow,
                Alpha = 0.5f
            };
            _areaBlip.EnableRoute(Color.Yellow);

            Game.DisplayNotification($"~b~Dispatch:~s~ Search for a suspicious ~y~{_vehicleName}~s~ in the ~g~South LA~s~ area. Citizen reported erratic driving.");
            return base.OnCalloutAccepted();
        }

        public override void Process()
        {
            base.Process();

            // Ends if either entity is gone, so the later property reads never touch a missing
            // entity.
            if (_targetVehicle == null || !_targetVehicle.Exists() || _driver == null || !_driver.Exists())
            {
                End();
                return;
            }

            if (!_isPursuitStarted)
            {
                // Contact needs both conditions: the player within 20 units and free-aiming at the
                // vehicle itself; driving past alone does not trigger it.
                if (Game.LocalPlayer.Character.DistanceTo(_targetVehicle) < 20f && Game.LocalPlayer.IsFreeAimingAtEntity(_targetVehicle))
                {
                    // Set before the roll so the outcome is decided only once, whichever branch
                    // runs.
                    _isPursuitStarted = true;

                    if (_areaBlip != null && _areaBlip.Exists()) _areaBlip.Delete();

                    Random rnd = new Random();
                    // Values 0 to 69 give a pursuit, a 70% chance; 70 to 99 take the pull-over
                    // branch.
                    if (rnd.Next(0, 100) < 70)
                    {
                        LHandle pursuit = Functions.CreatePursuit();
                        Functions.AddPedToPursuit(pursuit, _driver);
                        Functions.SetPursuitIsActiveForPlayer(pursuit, true);
                        Functions.PlayScannerAudio("ARREST_WARRANT_02_LA");
                        Game.DisplayNotification("~r~Suspect:~s~ The driver is attempting to evade!");
                    }
                    else
                    {
                        // The destination is the vehicle's current position with
                        // stop-at-destination, so the driver halts where it is, using speed 10 and
                        // a stopping range of 5.
                        _driver.Tasks.DriveToPosition(_targetVehicle.Position, 10f, VehicleDrivingFlags.StopAtDestination, 5f);
                        Game.DisplayNotification("~g~Info:~s~ The vehicle is pulling over.");
                    }
                }
            }

            // Applies to both branches, because the flag is set before the roll; a pulled-over
            // driver still has to be arrested to finish.
            if (_isPursuitStarted && (_driver.IsDead || Functions.IsPedArrested(_driver)))
            {
                End();
            }
        }

        public override void End()
        {
            // Dismiss hands the entities back to the game instead of deleting them. The guards let
            // End run even if acceptance never created them or they already vanished.
            if (_driver != null && _driver.Exists()) _driver.Dismiss();
            if (_targetVehicle != null && _targetVehicle.Exists()) _targetVehicle.Dismiss();
            if (_areaBlip != null && _areaBlip.Exists()) _areaBlip.Delete();
            
            Functions.PlayScannerAudio("Code4_LA");
            Game.DisplayNotification("~b~Dispatch:~s~ Suspicious vehicle call cleared. Code 4.");
            base.End();
        }
    }
}
