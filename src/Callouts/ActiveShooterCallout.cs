/*
 * Runs an LSPD First Response callout for a hostile armed ped. Before the offer is shown, it picks
 * one of four fixed points at random, marks the area and plays scanner audio. On acceptance it
 * spawns the suspect with a random persona, sets its combat behaviour through natives, puts it in
 * a pursuit and attaches a red blip. Process runs every tick: it keeps the suspect fighting the
 * player and ends the callout once the suspect is dead, arrested or gone. Process and End read the
 * ped and blip fields that acceptance fills, so they depend on acceptance having run first.
 */
using System;
using System.Drawing;
using LSPD_First_Response;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using LSPD_First_Response.Engine.Scripting.Entities;
using Rage;
using Rage.Native;

namespace LAcallouts.Callouts
{
    [CalloutInfo("Active Shooter", CalloutProbability.Low)]
    public class ActiveShooterCallout : Callout
    {
        private Ped _suspect;
        private Vector3 _spawnPoint;
        private Blip _suspectBlip;
        /// <summary>
        /// Candidate spawn points. One is drawn per offer and reused by OnCalloutAccepted through
        /// _spawnPoint.
        /// </summary>
        private static readonly Vector3[] LOCATIONS = new Vector3[] {
            new Vector3(-279.36f, -1397.98f, 34.22f), new Vector3(-240.78f, -1561.19f, 34.30f),
            new Vector3(134.48f, -1874.50f, 26.91f), new Vector3(254.46f, -1375.68f, 40.87f),
        };
        private LHandle _pursuit;

        public override bool OnBeforeCalloutDisplayed()
        {
            Random random = new Random();
            // Next(Length) gives an index from 0 to 3, so each of the four points is equally
            // likely.
            _spawnPoint = LOCATIONS[random.Next(LOCATIONS.Length)];
            ShowCalloutAreaBlipBeforeAccepting(_spawnPoint, 30f);
            // The 20-unit check is tied to the same point as the 30-unit area blip.
            AddMinimumDistanceCheck(20f, _spawnPoint);
            CalloutMessage = "Active Shooter reported";
            CalloutPosition = _spawnPoint;
            
            // LSPD:FR handles the audio
            Functions.PlayScannerAudioUsingPosition("CRIME_PERSON_WITH_A_GUN_01_LA", _spawnPoint);
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            // The suspect spawns exactly at the chosen point, facing heading 0.
            _suspect = new Ped("G_M_Y_FAMDNF_01", _spawnPoint, 0f);
            // Persistence keeps the game from removing the ped while the callout runs. End
            // releases it through Dismiss.
            _suspect.IsPersistent = true;
            // Blocking permanent events keeps ambient reactions from overriding the combat tasks
            // given below.
            _suspect.BlockPermanentEvents = true;
            // Gives 500 rounds, and the true flag equips the rifle at once.
            _suspect.Inventory.GiveNewWeapon("WEAPON_ASSAULTRIFLE", 500, true);
            
            // Names are drawn uniformly from these pools. Entries that appear twice in surnames,
            // such as Jackson, are drawn twice as often.
            string[] maleNames = { "Darnell", "Marcus", "Tyrone", "Andre", "DeShawn", "James", "Robert", "Michael", "David", "Christopher", "Anthony", "Jerome", "Maurice", "Terrence", "Brandon", "Kevin", "Brian", "Jason", "Matthew", "Joshua", "Daniel", "William", "Joseph", "Charles", "Donald", "Ronald", "Paul", "Steven", "Andrew", "Edward", "George", "Kenneth", "Raymond", "Patrick", "Dennis", "Jerry", "Tyler", "Aaron", "Jose", "Adam", "Henry", "Douglas", "Zachary", "Peter", "Kyle", "Eric", "Bernard", "Leroy", "Clarence", "Luther", "Willie", "Melvin", "Curtis", "Nathaniel", "Cecil", "Harvey", "Otis", "Horace", "Edgar", "Alvin", "Clifton", "Elmer", "Emmett", "Freddie", "Garfield", "Gus", "Ira", "Isaac", "Ivan", "Jasper", "Jefferson", "Jeremiah", "Jeremy", "Jermaine", "Jerrold", "Jessie", "Jimmy", "Joaquin", "Jody", "Joel", "Jonah", "Jonathan", "Jordy", "Jory", "Jude", "Jules", "Julian", "Julius"};
            string[] surnames = { "Johnson", "Williams", "Davis", "Jackson", "Thompson", "Miller", "Wilson", "Moore", "Taylor", "Anderson", "Thomas", "Jackson", "White", "Harris", "Martin", "Thompson", "Garcia", "Martinez", "Robinson", "Clark", "Rodriguez", "Lewis", "Lee", "Walker", "Hall", "Allen", "Young", "Hernandez", "King", "Wright", "Lopez", "Hill", "Scott", "Green", "Adams", "Nelson", "Carter", "Roberts", "Phillips", "Campbell", "Parker", "Evans", "Edwards", "Collins", "Reeves", "Stewart", "Morris", "Rogers", "Cook", "Morgan", "Peterson", "Cooper", "Reed", "Bell", "Gomez", "Murray", "Freeman", "Wells", "Webb", "Simpson", "Stevens", "Tucker", "Porter", "Hunter", "Hicks", "Crawford", "Henry", "Boyd", "Mason", "Moreno", "Kennedy", "Warren", "Dixon", "Ramos", "Reeves", "Burns", "Gordon", "Shaw", "Holmes", "Rice", "Robertson", "Hunt", "Black", "Daniels", "Palmer", "Mills", "Nicholson", "Grant", "Knight"};
            
            Random rnd = new Random();
            string randomName = maleNames[rnd.Next(maleNames.Length)];
            string randomSurname = surnames[rnd.Next(surnames.Length)];

            Persona suspectPersona = Persona.FromExistingPed(_suspect);
            suspectPersona.Forename = randomName;
            suspectPersona.Surname = randomSurname;
            suspectPersona.Gender = Gender.Male;
            // Next(0, 10) gives 0 to 9, so the year runs from 1988 to 1997. Days stop at 28, so
            // every month is valid; for example, draws of 3, 2 and 28 give 1991-02-28.
            suspectPersona.Birthday = new DateTime(1988 + rnd.Next(0, 10), rnd.Next(1, 13), rnd.Next(1, 29));
            ELicenseState[] licenseStates = { ELicenseState.None, ELicenseState.Suspended, ELicenseState.Expired, ELicenseState.Valid };
            suspectPersona.ELicenseState = licenseStates[rnd.Next(licenseStates.Length)];
            // Upper bounds are exclusive: stops range from 4 to 8, and citations from 2 to 5.
            // Wanted is true for draws 0 to 29, which is 30 of 100.
            suspectPersona.TimesStopped = rnd.Next(4, 9);
            suspectPersona.Wanted = rnd.Next(0, 100) < 30;
            suspectPersona.Citations = rnd.Next(2, 6);
            
            // The persona is applied only after all its fields are filled, so the ped gets the
            // finished record.
            Functions.SetPersonaForPed(_suspect, suspectPersona);
            
            _suspect.Metadata.IsPriorityTarget = true;
            // Setting HatesPlayer, together with the 150-unit fight task below, is what makes the
            // suspect attack the player.
            _suspect.RelationshipGroup = RelationshipGroup.HatesPlayer;
            _suspect.Accuracy = 80;
            
            // The ability, attribute, range and flag ids are passed to the game's natives as they
            // stand.
            NativeFunction.Natives.SET_PED_COMBAT_ABILITY(_suspect, 2);
            NativeFunction.Natives.SET_PED_COMBAT_ATTRIBUTES(_suspect, 46, true);
            NativeFunction.Natives.SET_PED_COMBAT_ATTRIBUTES(_suspect, 0, false);
            NativeFunction.Natives.SET_PED_COMBAT_ATTRIBUTES(_suspect, 5, true);
            NativeFunction.Natives.SET_PED_COMBAT_ATTRIBUTES(_suspect, 14, true);
            NativeFunction.Natives.SET_PED_COMBAT_RANGE(_suspect, 2);
            NativeFunction.Natives.SET_PED_CONFIG_FLAG(_suspect, 183, true);
            NativeFunction.Natives.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS(_suspect, true);
            
            _suspect.Tasks.FightAgainstClosestHatedTarget(150f);
            _pursuit = Functions.CreatePursuit();
            // Disabling pursuit AI for the suspect leaves the fight task in control instead of the
            // pursuit's own behaviour, while the player still sees an active pursuit.
            Functions.AddPedToPursuit(_pursuit, _suspect);
            Functions.SetPursuitIsActiveForPlayer(_pursuit, true);
            Functions.SetPursuitDisableAIForPed(_suspect, true);
            
            // The blip is attached to the ped, so it follows the suspect until End deletes it.
            _suspectBlip = _suspect.AttachBlip();
            _suspectBlip.IsFriendly = false;
            _suspectBlip.Scale = 0.8f;
            _suspectBlip.Color = Color.Red;
            
            Functions.PlayScannerAudio("Active_Shooter_02_LA");
            Game.DisplayNotification("~r~Dispatch:~s~ Active shooter reported! Suspect is extremely aggressive and highly skilled. Use extreme caution!");
            
            return base.OnCalloutAccepted();
        }

        public override void Process()
        {
            base.Process();
            
            if (_suspect.Exists())
            {
                // The 100-unit test uses the player's current position each tick. Outside that
                // range, the suspect keeps whatever task it had.
                if (!_suspect.IsDead && _suspect.DistanceTo(Game.LocalPlayer.Character.Position) < 100f)
                {
                    // A new fight task is issued only when no task is in progress, so a running
                    // attack is not restarted every tick.
                    if (_suspect.Tasks.CurrentTaskStatus != TaskStatus.InProgress) 
                        _suspect.Tasks.FightAgainst(Game.LocalPlayer.Character);
                }
                
                // Death or arrest ends the callout. The else branch also ends it if the ped has
                // been removed.
                if (_suspect.IsDead || Functions.IsPedArrested(_suspect))
                    End();
            }
            else End();
        }

        public override void End()
        {
            // Dismiss hands the ped back to the game for cleanup instead of deleting it outright.
            if (_suspect.Exists()) _suspect.Dismiss();
            if (_suspectBlip.Exists()) _suspectBlip.Delete();
            Functions.PlayScannerAudio("Code4_LA");
            Game.DisplayNotification("~b~Dispatch:~s~ Active shooter neutralised.");
            // base.End runs last, after cleanup, so that LSPDFR closes the callout once the
            // plugin's own cleanup is done.
            base.End();
        }
    }
}
