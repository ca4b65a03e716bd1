/*
 * Runs a warrant-service callout at one of four fixed points. Before the callout is offered, it
 * picks the point and sets the area blip, message and scanner audio. Acceptance spawns a
 * persistent suspect at that same point, gives it a randomly built wanted persona, and attaches a
 * blip, so it must run after the point is chosen. On every tick, Process waits for the player to
 * come within 15 units and then rolls once to decide whether the suspect flees in a pursuit or
 * raises its hands. The callout ends when the suspect disappears, dies or is arrested, and End
 * dismisses the ped, removes the blip and sends the Code 4 message.
 */
using System;
using System.Collections.Generic;
using Rage;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using LSPD_First_Response.Engine.Scripting.Entities;

namespace LAcallouts.Callouts
{
    /// <summary>
    /// Registers the class with LSPDFR under this display name at medium probability.
    /// </summary>
    [CalloutInfo("Arrest Warrant Service", CalloutProbability.Medium)]
    public class ArrestWarrantCallout : Callout
    {
        /// <summary>
        /// Assigned only in OnCalloutAccepted; Process and End read it without a null check, so
        /// they rely on acceptance having spawned it.
        /// </summary>
        private Ped _suspect;
        private Vector3 _spawnPoint;
        private Blip _suspectBlip;
        /// <summary>
        /// Set the first time the player gets close, whichever reaction is rolled, so the
        /// flee-or-surrender roll happens only once per callout.
        /// </summary>
        private bool _pursuitCreated = false;
        
        private readonly List<Vector3> _davisLocations = new List<Vector3>
        {
            new Vector3(105.34f, -1937.12f, 20.39f),
            new Vector3(-177.73f, -1623.91f, 35.35f),
            new Vector3(344.46f, -2034.09f, 24.13f),
            new Vector3(-458.63f, -1707.29f, 21.19f)
        };

        public override bool OnBeforeCalloutDisplayed()
        {
            var random = new Random();
            // Next(Count) returns 0 to 3 for the four entries, so the index is always in range;
            // this point is reused as the suspect's spawn point on acceptance.
            _spawnPoint = _davisLocations[random.Next(_davisLocations.Count)];
            
            // A 20-unit area blip marks the point while the callout is offered, and a 15-unit
            // minimum-distance check is registered around the same point.
            ShowCalloutAreaBlipBeforeAccepting(_spawnPoint, 20.0f);
            AddMinimumDistanceCheck(15f, _spawnPoint);
            
            CalloutMessage = "High Priority Arrest Warrant";
            CalloutPosition = _spawnPoint;
            
            Functions.PlayScannerAudio("ARREST_WARRANT_01_LA");
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            string[] suspectModels = {"G_M_Y_FAMCA_01", "G_M_Y_BALLAORIG_01", "G_M_Y_FAMFOR_01"};
            var random = new Random();
            
            // The suspect spawns exactly at the chosen point with heading 0. It is made persistent
            // so the game keeps it, and it blocks permanent events so ambient reactions do not
            // override its tasks.
            _suspect = new Ped(suspectModels[random.Next(suspectModels.Length)], _spawnPoint, 0f);
            _suspect.IsPersistent = true;
            _suspect.BlockPermanentEvents = true;

            string[] firstNames = { 
                "Darnell", "Marcus", "Tyrone", "Andre", "DeShawn", 
                "James", "Robert", "Michael", "David", "Christopher",
                "Anthony", "Jerome", "Maurice", "Terrence", "Brandon",
                "Kevin", "Brian", "Jason", "Matthew", "Joshua",
                "Daniel", "William", "Joseph", "Charles", "Donald",
                "Ronald", "Paul", "Steven", "Andrew", "Edward",
                "George", "Kenneth", "Raymond", "Patrick", "Dennis",
                "Jerry", "Tyler", "Aaron", "Jose", "Adam",
                "Henry", "Douglas", "Zachary", "Peter", "Kyle",
                "Eric", "Bernard", "Leroy", "Clarence", "Luther",
                "Willie", "Melvin", "Curtis", "Nathaniel", "Cecil",
                "Harvey", "Otis", "Horace", "Edgar", "Alvin",
                "Clifton", "Elmer", "Emmett", "Freddie", "Garfield",
                "Gus", "Ira", "Isaac", "Ivan", "Jasper",
                "Jefferson", "Jeremiah", "Jeremy", "Jermaine", "Jerrold",
                "Jessie", "Jimmy", "Joaquin", "Jody", "Joel",
                "Jonah", "Jonathan", "Jordy", "Jory", "Jude",
                "Jules", "Julian", "Julius" 
            };

            string[] lastNames = { 
                "Johnson", "Williams", "Davis", "Jackson", "Thompson",
                "Miller", "Wilson", "Moore", "Taylor", "Anderson",
                "Thomas", "Jackson", "White", "Harris", "Martin",
                "Thompson", "Garcia", "Martinez", "Robinson", "Clark",
                "Rodriguez", "Lewis", "Lee", "Walker", "Hall",
                "Allen", "Young", "Hernandez", "King", "Wright",
                "Lopez", "Hill", "Scott", "Green", "Adams",
                "Nelson", "Carter", "Roberts", "Phillips", "Campbell",
                "Parker", "Evans", "Edwards", "Collins", "Reeves",
                "Stewart", "Morris", "Rogers", "Cook", "Morgan",
                "Peterson", "Cooper", "Reed", "Bell", "Gomez",
                "Murray", "Freeman", "Wells", "Webb", "Simpson",
                "Stevens", "Tucker", "Porter", "Hunter", "Hicks",
                "Crawford", "Henry", "Boyd", "Mason", "Moreno",
                "Kennedy", "Warren", "Dixon", "Ramos", "Reeves",
                "Burns", "Gordon", "Shaw", "Holmes", "Rice",
                "Robertson", "Hunt", "Black", "Daniels", "Palmer",
                "Mills", "Nicholson", "Grant", "Knight"
            };

            string firstName = firstNames[random.Next(firstNames.Length)];
            string lastName = lastNames[random.Next(lastNames.Length)];

            string[] charges = { 
                "Armed Robbery", 
                "Assault with a Deadly Weapon", 
                "Drug Trafficking", 
                "Evading Police", 
                "Murder", 
                "Grand Theft Auto", 
                "Illegal Weapons Possession", 
                "Home Invasion" 
            };
            // Next(2, 5) has an exclusive upper bound, so this gives 2, 3 or 4 charges.
            int previousRecords = random.Next(2, 5);
            var usedCharges = new List<string>();

            // The persona starts from the spawned ped and is overwritten field by field; none of
            // it takes effect until SetPersonaForPed is called below.
            Persona suspectPersona = Persona.FromExistingPed(_suspect);
            suspectPersona.Forename = firstName;
            suspectPersona.Surname = lastName;
            suspectPersona.Gender = _suspect.IsFemale ? LSPD_First_Response.Gender.Female : LSPD_First_Response.Gender.Male;
            // The year is 1985 to 1999, the month 1 to 12, and the day is capped at 1 to 28 so the
            // date is valid in every month; for example, rolls of 7, 2 and 28 give 28 February
            // 1992.
            suspectPersona.Birthday = new DateTime(1985 + random.Next(0, 15), random.Next(1, 13), random.Next(1, 29));
            
            ELicenseState[] possibleStates = { ELicenseState.None, ELicenseState.Suspended, ELicenseState.Expired, ELicenseState.Valid };
            suspectPersona.ELicenseState = possibleStates[random.Next(possibleStates.Length)];
            // The stop count is 3 to 7 and the citations 1 to 5, again because the upper bounds
            // are exclusive.
            suspectPersona.TimesStopped = random.Next(3, 8);
            suspectPersona.Wanted = true;
            suspectPersona.Citations = random.Next(1, 6);
            
            Functions.SetPersonaForPed(_suspect, suspectPersona);

            // Rerolls until it draws a charge not picked before; with at most 4 draws from 8
            // distinct charges, a free one always exists, so the loop ends.
            for (int i = 0; i < previousRecords; i++)
            {
                string charge;
                do
                {
                    charge = charges[random.Next(charges.Length)];
                } while (usedCharges.Contains(charge));
                usedCharges.Add(charge);
            }

            // The blip follows the suspect; IsFriendly false marks it as hostile, and a scale of
            // 0.7 shrinks it.
            _suspectBlip = _suspect.AttachBlip();
            _suspectBlip.IsFriendly = false;
            _suspectBlip.Scale = 0.7f;
            _suspectBlip.Name = "Suspect";

            Game.DisplayNotification("~b~Dispatch:~s~ Warrant is for a high-risk individual in ~y~Davis~s~. Approach with caution.");
            
            return base.OnCalloutAccepted();
        }

        public override void Process()
        {
            base.Process();
            
            // If the game has removed the ped, End cleans up, and the return keeps the rest of the
            // tick from touching it.
            if (!_suspect.Exists())
            {
                End();
                return;
            }

            if (!_pursuitCreated && _suspect.DistanceTo(Game.LocalPlayer.Character.Position) < 15f)
            {
                var random = new Random();
                // A roll of 0 to 99: values 0 to 59 (60 percent) start a pursuit, and 60 to 99 (40
                // percent) make the suspect surrender.
                int promptResponse = random.Next(0, 100);
                
                if (promptResponse < 60)
                {
                    _pursuitCreated = true;
                    // Puts the suspect into a new LSPDFR pursuit and activates it for the player,
                    // handing control of the flight to the pursuit system.
                    LHandle pursuit = Functions.CreatePursuit();
                    Functions.AddPedToPursuit(pursuit, _suspect);
                    Functions.SetPursuitIsActiveForPlayer(pursuit, true);
                    Game.DisplaySubtitle("~r~Suspect:~s~ You ain't taking me today, officer!", 3000);
                    Functions.PlayScannerAudio("ARREST_WARRANT_02_LA");
                }
                else
                {
                    _pursuitCreated = true;
                    // The suspect raises its hands toward the player for 5000 ms; after that, the
                    // arrest is left to the player.
                    _suspect.Tasks.PutHandsUp(5000, Game.LocalPlayer.Character);
                    Game.DisplaySubtitle("~b~Suspect:~s~ Alright, alright! Don't shoot!", 3000);
                }
            }

            // Checked on every tick, separately from the proximity roll, so a suspect killed or
            // arrested before the player gets close also ends the callout.
            if (_suspect.IsDead || Functions.IsPedArrested(_suspect))
            {
                End();
            }
        }

        public override void End()
        {
            // Each cleanup step is guarded by Exists so it tolerates an already removed ped or
            // blip; the Code 4 audio and notification are sent on every path into End.
            if (_suspect.Exists()) _suspect.Dismiss();
            if (_suspectBlip.Exists()) _suspectBlip.Delete();
            
            Functions.PlayScannerAudio("Code4_LA");
            Game.DisplayNotification("~b~Dispatch:~s~ Warrant suspect in custody. Code 4.");
            base.End();
        }
    }
}
