/*
 * Runs a medium-probability shoplifting callout at one of four fixed store positions.
 * OnBeforeCalloutDisplayed picks the position, and the later steps share it through _spawnPoint.
 * OnCalloutAccepted spawns the suspect there with a randomized persona, a looping idle animation
 * and a yellow routed area blip. Process watches the player's distance: within 15 units it removes
 * the blip and rolls once whether the suspect flees into a pursuit or raises their hands. After
 * that it ends the call when the suspect dies or is arrested, and End dismisses the suspect,
 * clears the blip and announces Code 4.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rage;
using LSPD_First_Response;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using LSPD_First_Response.Engine.Scripting.Entities;

namespace LAcallouts.Callouts
{
    [CalloutInfo("Shoplifting", CalloutProbability.Medium)]
    public class Shoplifting : Callout
    {
        /// <summary>
        /// Spawned in OnCalloutAccepted and read by Process and End. It is made persistent so the
        /// game keeps it until End dismisses it.
        /// </summary>
        private Ped _suspect;
        private Vector3 _spawnPoint;
        private Blip _areaBlip;
        /// <summary>
        /// One-shot latch. The flee-or-surrender roll runs only on the first frame the player is
        /// within 15 units, and the death or arrest end check applies only after it is set.
        /// </summary>
        private bool _hasArrived = false;
        private bool _isPursuitStarted = false;

        /// <summary>
        /// Forename pool; one entry is drawn per callout and written into the suspect's persona.
        /// </summary>
        private readonly string[] _firstNames = new string[] {
            "Darnell", "Marcus", "Tyrone", "Andre", "DeShawn", "James", "Robert", "Michael", "David", "Christopher",
            "Anthony", "Jerome", "Maurice", "Terrence", "Brandon", "Kevin", "Brian", "Jason", "Matthew", "Joshua",
            "Daniel", "William", "Joseph", "Charles", "Donald", "Ronald", "Paul", "Steven", "Andrew", "Edward",
            "George", "Kenneth", "Raymond", "Patrick", "Dennis", "Jerry", "Tyler", "Aaron", "Jose", "Adam",
            "Henry", "Douglas", "Zachary", "Peter", "Kyle", "Eric", "Bernard", "Leroy", "Clarence", "Luther",
            "Willie", "Melvin", "Curtis", "Nathaniel", "Cecil", "Harvey", "Otis", "Horace", "Edgar", "Alvin",
            "Clifton", "Elmer", "Emmett", "Freddie", "Garfield", "Gus", "Ira", "Isaac", "Ivan", "Jasper",
            "Jefferson", "Jeremiah", "Jeremy", "Jermaine", "Jerrold", "Jessie", "Jimmy", "Joaquin", "Jody", "Joel",
            "Jonah", "Jonathan", "Jordy", "Jory", "Jude", "Jules", "Julian", "Julius"
        };
        private readonly string[] _lastNames = new string[] {
            "Johnson", "Williams", "Davis", "Jackson", "Thompson", "Miller", "Wilson", "Moore", "Taylor", "Anderson",
            "Thomas", "Jackson", "White", "Harris", "Martin", "Thompson", "Garcia", "Martinez", "Robinson", "Clark",
            "Rodriguez", "Lewis", "Lee", "Walker", "Hall", "Allen", "Young", "Hernandez", "King", "Wright",
            "Lopez", "Hill", "Scott", "Green", "Adams", "Nelson", "Carter", "Roberts", "Phillips", "Campbell",
            "Parker", "Evans", "Edwards", "Collins", "Reeves", "Stewart", "Morris", "Rogers", "Cook", "Morgan",
            "Peterson", "Cooper", "Reed", "Bell", "Gomez", "Murray", "Freeman", "Wells", "Webb", "Simpson",
            "Stevens", "Tucker", "Porter", "Hunter", "Hicks", "Crawford", "Henry", "Boyd", "Mason", "Moreno",
            "Kennedy", "Warren", "Dixon", "Ramos", "Reeves", "Burns", "Gordon", "Shaw", "Holmes", "Rice",
            "Robertson", "Hunt", "Black", "Daniels", "Palmer", "Mills", "Nicholson", "Grant", "Knight"
        };
        /// <summary>
        /// Candidate scene positions. One is chosen uniformly before the callout is shown and
        /// reused as the spawn point, blip centre and callout position.
        /// </summary>
        private readonly List<Vector3> _shopLocations = new List<Vector3>
        {
            new Vector3(-56.42f, -1758.99f, 30.19f),
            new Vector3(1163.37f, -323.8f, 69.2f),
            new Vector3(132.86f, -1715.42f, 31.59f),
            new Vector3(46.53f, -1730.79f, 31.88f)
        };
        /// <summary>
        /// Suspect models include both male and female peds, so the persona's gender is read back
        /// from the spawned ped rather than fixed.
        /// </summary>
        private readonly string[] _suspectModels = new string[] {
            "A_M_Y_SOUTHCENTL_01",
            "G_M_Y_BALLAS_01",
            "A_M_Y_SKATER_01",
            "G_M_Y_FAMCA_01",
            "A_F_Y_SOUTHCENTL_01",
            "G_F_Y_BALLAS_01"
        };

        public override bool OnBeforeCalloutDisplayed()
        {
            Random random = new Random();
            // Next(Count) returns 0 to Count-1, so with four locations each index 0–3 is equally
            // likely.
            _spawnPoint = _shopLocations[random.Next(_shopLocations.Count)];

            // Shows a 15-unit area before acceptance. The minimum distance check on the same point
            // keeps the callout from being offered when the player is already within 10 units.
            ShowCalloutAreaBlipBeforeAccepting(_spawnPoint, 15f);
            AddMinimumDistanceCheck(10f, _spawnPoint);

            CalloutMessage = "Shoplifting in Progress";
            CalloutPosition = _spawnPoint;

            Functions.PlayScannerAudioUsingPosition("shoplifting_incident_LA", _spawnPoint);
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            Random random = new Random();

            // The heading is a random whole number of degrees from 0 to 359.
            _suspect = new Ped(_suspectModels[random.Next(_suspectModels.Length)], _spawnPoint, random.Next(0, 360));
            _suspect.IsPersistent = true;
            _suspect.BlockPermanentEvents = true;

            string firstName = _firstNames[random.Next(_firstNames.Length)];
            string lastName = _lastNames[random.Next(_lastNames.Length)];

            Persona suspectPersona = Persona.FromExistingPed(_suspect);
            suspectPersona.Forename = firstName;
            suspectPersona.Surname = lastName;
            suspectPersona.Gender = _suspect.IsFemale ? Gender.Female : Gender.Male;
            // The year is 1988 plus 0–9, giving 1988–1997. The day is capped at 28 so every month
            // 1–12 yields a valid date, e.g. month 2 with day 28 instead of an invalid 30.
            suspectPersona.Birthday = new DateTime(1988 + random.Next(0, 10), random.Next(1, 13), random.Next(1, 29));

            ELicenseState[] possibleLicenseStates = {
                ELicenseState.Valid,
                ELicenseState.Expired,
                ELicenseState.Suspended,
                ELicenseState.Unlicensed
            };

            // License state is uniform over the four options. Because Next's upper bound is
            // exclusive, TimesStopped is 4–8 and Citations 2–5. Wanted is true when the 0–99 roll
            // is below 15, about a 15% chance.
            suspectPersona.ELicenseState = possibleLicenseStates[random.Next(possibleLicenseStates.Length)];
            suspectPersona.TimesStopped = random.Next(4, 9);
            suspectPersona.Wanted = random.Next(0, 100) < 15;
            suspectPersona.Citations = random.Next(2, 6);

            // Registers the edited persona with LSPDFR so its checks on this ped report these
            // values.
            Functions.SetPersonaForPed(_suspect, suspectPersona);

            // The looping idle animation holds the suspect in place until Process clears its tasks
            // on arrival.
            _suspect.Tasks.PlayAnimation("amb@world_human_prostitute@low_end@idle_a", "idle_a", 1.5f, AnimationFlags.Loop);

            // A 30-unit translucent yellow area with a GPS route; it is deleted on arrival or in
            // End.
            _areaBlip = new Blip(_spawnPoint, 30f);
            _areaBlip.Color = Color.Yellow;
            _areaBlip.Alpha = 0.5f;
            _areaBlip.EnableRoute(Color.Yellow);

            Game.DisplayNotification("~b~Dispatch:~s~ Store management reported a ~y~shoplifter~s~ at the location. The suspect is still on scene.");

            return base.OnCalloutAccepted();
        }

        public override void Process()
        {
            base.Process();

            // A suspect that no longer exists ends the call at once, since every later step in
            // Process reads it each frame.
            if (!_suspect.Exists())
            {
                End();
                return;
            }

            if (!_hasArrived && Game.LocalPlayer.Character.DistanceTo(_suspect) < 15.0f)
            {
                _hasArrived = true;
                if (_areaBlip.Exists()) _areaBlip.Delete();

                // Clears the looping animation so the pursuit or hands-up task below takes over
                // immediately.
                _suspect.Tasks.ClearImmediately();

                Random rand = new Random();
                int decision = rand.Next(0, 100);

                // Select decision (if 0-59 suspect decides to flee - 60% chance)
                if (decision < 60)
                {
                    _isPursuitStarted = true;
                    // The pursuit handle is only a local. LSPDFR runs the chase, and the arrest or
                    // death check below still ends the call.
                    LHandle pursuit = Functions.CreatePursuit();
                    Functions.AddPedToPursuit(pursuit, _suspect);
                    Functions.SetPursuitIsActiveForPlayer(pursuit, true);

                    Game.DisplaySubtitle("~r~Suspect:~s~ I ain't going back! You'll have to catch me!", 3000);
                }
                else
                {
                    // Hands stay up for 5000 ms toward the player; this code gives no further task
                    // afterwards.
                    _suspect.Tasks.PutHandsUp(5000, Game.LocalPlayer.Character);
                    Game.DisplaySubtitle("~r~Suspect:~s~ It was just a snack, man! I'll put it back!", 3000);
                }
            }

            // Checked every frame after arrival, so a pursuit that ends in an arrest or a kill
            // also finishes the call.
            if (_hasArrived && (_suspect.IsDead || Functions.IsPedArrested(_suspect)))
            {
                End();
            }
        }

        public override void End()
        {
            // Dismiss releases the persistent ped back to the game rather than deleting it.
            if (_suspect.Exists()) _suspect.Dismiss();
            if (_areaBlip.Exists()) _areaBlip.Delete();

            Functions.PlayScannerAudio("Code4_LA");
            Game.DisplayNotification("~b~Dispatch:~s~ Shoplifting call cleared. Code 4.");
            base.End();
        }
    }
}
