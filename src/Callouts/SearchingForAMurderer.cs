/*
 * Runs a callout in which the player searches an area for an armed suspect who attacks when
 * approached. OnBeforeCalloutDisplayed picks the crime scene, and OnCalloutAccepted places the
 * hidden suspect position near it and marks a search circle there. Process spawns the suspect only
 * once the player is within 40 units of that position. At 20 units the suspect starts fighting the
 * player and the search circle is swapped for a red blip; death or arrest then ends the call
 * through End, which removes everything it created.
 */
using System;
using Rage;
using LSPD_First_Response;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using LSPD_First_Response.Engine.Scripting.Entities;

namespace LAcallouts.Callouts
{
    [CalloutInfo("Searching for a Murderer", CalloutProbability.High)]
    internal class SearchingForAMurderer : Callout
    {
        /// <summary>
        /// The location shown before accepting. The suspect is placed near it, not on it.
        /// </summary>
        private Vector3 _crimeScenePos;
        private Vector3 _suspectSpawnPos;
        private Ped _suspect;
        private Blip _searchAreaBlip;
        private Blip _suspectBlip;
        /// <summary>
        /// Set once the spawn attempt has been made, whether or not it produced a ped, so
        /// SpawnSuspect runs at most once.
        /// </summary>
        private bool _suspectSpawned = false;
        /// <summary>
        /// Makes the switch to fighting happen only once.
        /// </summary>
        private bool _suspectAggro = false;
        /// <summary>
        /// Shared by all instances and seeded once, so successive callouts draw from one sequence.
        /// </summary>
        private static readonly Random _rand = new Random();

        /// <summary>
        /// Candidate crime scenes; one is picked at random per callout.
        /// </summary>
        private static readonly Vector3[] SPAWN_LOCATIONS = new Vector3[]
        {
            new Vector3(114.3f, -1599.24f, 31.23f),
            new Vector3(130.61f, -1714.9f, 30.85f),
            new Vector3(14.15f, -1592.74f, 31.22f),
            new Vector3(-247.4f, -1560.73f, 35.12f),
            new Vector3(-287.3f, -1494.6f, 30.8f),
            new Vector3(-201.63f, -1634.61f, 35.4f),
            new Vector3(138.27f, -1876.09f, 25.38f),
            new Vector3(94.53f, -1931.19f, 22.81f),
            new Vector3(495.36f, -1327.54f, 30.62f),
            new Vector3(251.71f, -1512.56f, 31.58f)
        };

        private static readonly string[] SUSPECT_MODELS = new string[]
        {
            "g_m_y_famca_01",     // Families
            "g_m_y_famdnf_01",    // Families
            "g_m_y_famfor_01",    // Families
            "g_m_y_lost_01",      // Lost MC
            "g_m_y_ballaorig_01"  // Ballas
        };

        private static readonly string[] SUSPECT_DESCRIPTIONS = new string[]
        {
            "Black male, green hoodie",
            "Black male, blue bandana",
            "Black male, red cap",
            "Hispanic male biker",
            "Black male, tank top"
        };

        public override bool OnBeforeCalloutDisplayed()
        {
            _crimeScenePos = SPAWN_LOCATIONS[_rand.Next(SPAWN_LOCATIONS.Length)];
            ShowCalloutAreaBlipBeforeAccepting(_crimeScenePos, 40f);
            // The callout is not offered when the player is within 20 units of the crime scene.
            AddMinimumDistanceCheck(20f, _crimeScenePos);
            CalloutMessage = "Searching for a Murderer";
            CalloutPosition = _crimeScenePos;
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            base.OnCalloutAccepted();
            // A random point within 80 units of the crime scene is moved onto the street network.
            // This fixes where the suspect will later spawn.
            _suspectSpawnPos = World.GetNextPositionOnStreet(_crimeScenePos.Around(80f));
            // The circle is centred on the suspect's own spawn point with a 60-unit radius, so the
            // spawn point always lies inside it.
            ShowSearchArea();
            Game.DisplayNotification("~b~Dispatch:~s~ Search the area for the suspect.");
            return true;
        }

        public override void Process()
        {
            base.Process();

            if (!_suspectSpawned)
            {
                // Spawning waits until the player is within 40 units, so the suspect does not
                // exist before then.
                if (Game.LocalPlayer.Character.DistanceTo(_suspectSpawnPos) < 40f)
                {
                    SpawnSuspect();
                    // Set even if SpawnSuspect returned early. In that case _suspect is null and
                    // the check below ends the callout in the same tick.
                    _suspectSpawned = true;
                }
            }

            // Before spawning this just returns; after spawning, a missing ped ends the call.
            if (_suspect == null || !_suspect.Exists())
            {
                if (_suspectSpawned) End();
                return;
            }

            float dist = Game.LocalPlayer.Character.DistanceTo(_suspect);

            // Player approaches -> suspect becomes aggressive
            if (!_suspectAggro && dist < 20f)
            {
                // Fires once, on the first tick the player is under 20 units away. A player at 19
                // units triggers it, and one at 25 does not.
                _suspectAggro = true;
                _suspect.Tasks.FightAgainst(Game.LocalPlayer.Character);

                // The search circle is removed because the suspect is now marked directly.
                if (_searchAreaBlip != null && _searchAreaBlip.Exists())
                    _searchAreaBlip.Delete();

                _suspectBlip = _suspect.AttachBlip();
                _suspectBlip.Color = System.Drawing.Color.Red;

                Game.DisplayNotification("~r~Suspect found!~s~ He is attacking!");
            }

            // Either death or an LSPDFR arrest counts as completing the call.
            if (_suspect.IsDead || Functions.IsPedArrested(_suspect))
            {
                End();
            }
        }

        /// <summary>
        /// Called from Process, so the loading loop below makes Process's own fiber sleep for up to
        /// 10 seconds.
        /// </summary>
        private void SpawnSuspect()
        {
            // Select random model
            string modelName = SUSPECT_MODELS[_rand.Next(SUSPECT_MODELS.Length)];

            Model model = new Model(modelName);
            model.Load();

            // Wait for model to load (timeout 10s)
            int wait = 0;
            int timeout = 10000;
            // Polls every 100 ms, so at most 100 polls happen before giving up. If the model never
            // loads, no ped is created and the method returns.
            while (!model.IsLoaded && wait < timeout)
            {
                GameFiber.Sleep(100);
                wait += 100;
            }

            if (!model.IsLoaded) return;

            _suspect = new Ped(model, _suspectSpawnPos, 0f);

            if (_suspect == null || !_suspect.Exists()) return;

            _suspect.IsPersistent = true;
            // Permanent events stay enabled here, so the suspect can react to the world around it.
            _suspect.BlockPermanentEvents = false;

            // Give the suspect a pistol
            _suspect.Inventory.GiveNewWeapon("WEAPON_PISTOL", 30, true);

            // Start with idle/wander behavior
            _suspect.Tasks.Wander();

            string[] firstNames = new string[]
            {
                "Darnell", "Marcus", "Tyrone", "Andre", "DeShawn", "James", "Robert", "Michael", "David",
     "Christopher", "Anthony", "Jerome", "Maurice", "Terrence", "Brandon", "Kevin", "Brian",
     "Jason", "Matthew", "Joshua", "Daniel", "William", "Joseph", "Charles", "Donald",
     "Ronald", "Paul", "Steven", "Andrew", "Edward", "George", "Kenneth", "Raymond", "Patrick",
     "Dennis", "Jerry", "Tyler", "Aaron", "Jose", "Adam", "Henry", "Douglas", "Zachary",
     "Peter", "Kyle", "Eric", "Bernard", "Leroy", "Clarence", "Luther", "Willie", "Melvin",
     "Curtis", "Nathaniel", "Cecil", "Harvey", "Otis", "Horace", "Edgar", "Alvin", "Clifton",
     "Elmer", "Emmett", "Freddie", "Garfield", "Gus", "Ira", "Isaac", "Ivan", "Jasper",
     "Jefferson", "Jeremiah", "Jeremy", "Jermaine", "Jerrold", "Jessie", "Jimmy", "Joaquin",
     "Jody", "Joel", "Jonah", "Jonathan", "Jordy", "Jory", "Jude", "Jules", "Julian", "Julius"

            };
            // Some surnames appear more than once and are drawn proportionally more often.
            string[] lastNames = new string[]
            {
                "Johnson", "Williams", "Davis", "Jackson", "Thompson", "Miller", "Wilson", "Moore",
     "Taylor", "Anderson", "Thomas", "Jackson", "White", "Harris", "Martin", "Thompson",
     "Garcia", "Martinez", "Robinson", "Clark", "Rodriguez", "Lewis", "Lee", "Walker",
     "Hall", "Allen", "Young", "Hernandez", "King", "Wright", "Lopez", "Hill", "Scott",
     "Green", "Adams", "Nelson", "Carter", "Roberts", "Phillips", "Campbell", "Parker",
     "Evans", "Edwards", "Collins", "Reeves", "Stewart", "Morris", "Rogers", "Cook",
     "Morgan", "Peterson", "Cooper", "Reed", "Bell", "Gomez", "Murray", "Freeman", "Wells",
     "Webb", "Simpson", "Stevens", "Tucker", "Porter", "Hunter", "Hicks", "Crawford",
     "Henry", "Boyd", "Mason", "Moreno", "Kennedy", "Warren", "Dixon", "Ramos", "Reeves",
     "Burns", "Gordon", "Shaw", "Holmes", "Rice", "Robertson", "Hunt", "Black", "Daniels",
     "Palmer", "Mills", "Nicholson", "Grant", "Knight"
            };
                Random rand = new Random();
                string firstName = firstNames[rand.Next(firstNames.Length)];
                string lastName = lastNames[rand.Next(lastNames.Length)];

                Persona suspectPersona = Persona.FromExistingPed(_suspect);
                suspectPersona.Forename = firstName;
                suspectPersona.Surname = lastName;
                suspectPersona.Gender = Gender.Male;
                // Birth years run 1988 to 1997 with days 1 to 28, so every date is valid.
                suspectPersona.Birthday = new DateTime(1988 + rand.Next(0, 10), rand.Next(1, 13), rand.Next(1, 29));
                ELicenseState[] licenseStates = new ELicenseState[]
                {
                    ELicenseState.None,
                    ELicenseState.Suspended,
                    ELicenseState.Expired,
                    ELicenseState.Valid
                };
                suspectPersona.ELicenseState = licenseStates[rand.Next(licenseStates.Length)];
                // TimesStopped is 4 to 8, the wanted flag is set half the time, and citations are
                // 2 to 5. This gives a heavier record than the intoxicated callout's persona.
                suspectPersona.TimesStopped = rand.Next(4, 9);
                suspectPersona.Wanted = rand.Next(0, 100) < 50;
                suspectPersona.Citations = rand.Next(2, 6);
                Functions.SetPersonaForPed(_suspect, suspectPersona);
        }

        private void ShowSearchArea()
        {
            // A search circle of radius 60 at the suspect's spawn point, orange and
            // semi-transparent at alpha 0.47.
            _searchAreaBlip = new Blip(_suspectSpawnPos, 60f);
            _searchAreaBlip.Color = System.Drawing.Color.Orange;
            _searchAreaBlip.Alpha = 0.47f;
        }

        public override void End()
        {
            // Each handle is checked because End can run before the suspect spawned or after a
            // blip was already removed.
            if (_suspect != null && _suspect.Exists()) _suspect.Dismiss();
            if (_searchAreaBlip != null && _searchAreaBlip.Exists()) _searchAreaBlip.Delete();
            if (_suspectBlip != null && _suspectBlip.Exists()) _suspectBlip.Delete();

            // The Code 4 audio plays on every End call, whatever the outcome.
            Functions.PlayScannerAudio("Code4_LA");
            base.End();
        }
    }
}
