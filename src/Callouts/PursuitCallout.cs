/*
 * Runs a vehicle pursuit in Davis. A random location is chosen when the callout is offered. On
 * acceptance, a suspect in a random car is spawned, given a random persona and handed to an LSPDFR
 * pursuit. Process then watches only the suspect and ends the callout once the suspect is dead,
 * arrested or no longer exists. End releases the suspect and car and removes the blip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rage;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;

namespace LAcallouts.Callouts
{
    [CalloutInfo("Pursuit in Davis (South Central)", CalloutProbability.Medium)]
    public class PursuitCallout : Callout
    {
        private Ped _suspect;
        private Vehicle _suspectVehicle;
        private Vector3 _spawnPoint;
        private Blip _suspectBlip;
        private bool _pursuitActive = false;
        private LHandle _pursuit;

        /// <summary>
        /// One of these eight points is picked per offer. It serves both as the preview position
        /// and as the suspect's spawn point.
        /// </summary>
        private readonly List<Vector3> _davisLocations = new List<Vector3> {
            new Vector3(107.16f, -1938.9f, 22.75f),
            new Vector3(154.44f, -1587.97f, 32.25f),
            new Vector3(71.47f, -1491.47f, 33.3f),
            new Vector3(71.6f, -1373.15f, 31.5f),
            new Vector3(-141.42f, -1549.93f, 37.0f),
            new Vector3(390.31f, -1762.79f, 31.12f),
            new Vector3(348.37f, -1942.74f, 26.24f),
            new Vector3(42.31f, -1681.66f, 32.27f)
        };

        /// <summary>
        /// These hold the same names as PersonaHelper's pools, as instance fields of this callout.
        /// </summary>
        private readonly string[] _firstNames = new string[] {
            "Darnell","Marcus","Tyrone","Andre","DeShawn","James","Robert","Michael","David","Christopher",
            "Anthony","Jerome","Maurice","Terrence","Brandon","Kevin","Brian","Jason","Matthew","Joshua",
            "Daniel","William","Joseph","Charles","Donald","Ronald","Paul","Steven","Andrew","Edward",
            "George","Kenneth","Raymond","Patrick","Dennis","Jerry","Tyler","Aaron","Jose","Adam",
            "Henry","Douglas","Zachary","Peter","Kyle","Eric","Bernard","Leroy","Clarence","Luther",
            "Willie","Melvin","Curtis","Nathaniel","Cecil","Harvey","Otis","Horace","Edgar","Alvin",
            "Clifton","Elmer","Emmett","Freddie","Garfield","Gus","Ira","Isaac","Ivan","Jasper",
            "Jefferson","Jeremiah","Jeremy","Jermaine","Jerrold","Jessie","Jimmy","Joaquin","Jody","Joel",
            "Jonah","Jonathan","Jordy","Jory","Jude","Jules","Julian","Julius"
        };
        private readonly string[] _lastNames = new string[] {
            "Johnson","Williams","Davis","Jackson","Thompson","Miller","Wilson","Moore","Taylor","Anderson",
            "Thomas","Jackson","White","Harris","Martin","Thompson","Garcia","Martinez","Robinson","Clark",
            "Rodriguez","Lewis","Lee","Walker","Hall","Allen","Young","Hernandez","King","Wright",
            "Lopez","Hill","Scott","Green","Adams","Nelson","Carter","Roberts","Phillips","Campbell",
            "Parker","Evans","Edwards","Collins","Reeves","Stewart","Morris","Rogers","Cook","Morgan",
            "Peterson","Cooper","Reed","Bell","Gomez","Murray","Freeman","Wells","Webb","Simpson",
            "Stevens","Tucker","Porter","Hunter","Hicks","Crawford","Henry","Boyd","Mason","Moreno",
            "Kennedy","Warren","Dixon","Ramos","Reeves","Burns","Gordon","Shaw","Holmes","Rice",
            "Robertson","Hunt","Black","Daniels","Palmer","Mills","Nicholson","Grant","Knight"
        };

        public override bool OnBeforeCalloutDisplayed()
        {
            Random rand = new Random();
            // Next's exclusive bound equals the list size, so every location can be chosen.
            _spawnPoint = _davisLocations[rand.Next(_davisLocations.Count)];
            ShowCalloutAreaBlipBeforeAccepting(_spawnPoint, 30f);
            // The callout is not offered when the player is within 10 units of the start point.
            AddMinimumDistanceCheck(10f, _spawnPoint);
            CalloutMessage = "High Speed Pursuit - South Central";
            CalloutPosition = _spawnPoint;
            // This scanner audio plays when the callout is offered, before the player accepts.
            Functions.PlayScannerAudio("Pursuit_Davis_LA");
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            string[] vehicleModels = { "BUCCANEER", "VOODOO2", "GRANGER", "CAVALCADE" };
            Random rand = new Random();
            // The car is created by model name at the spawn point. The ped below is created at the
            // same point and then warped into it.
            _suspectVehicle = new Vehicle(vehicleModels[rand.Next(vehicleModels.Length)], _spawnPoint);
            _suspectVehicle.IsPersistent = true;

            // No model is given, so a random ped model is used. Seat -1 is the driver's seat,
            // which makes the suspect the driver.
            _suspect = new Ped(_spawnPoint);
            _suspect.WarpIntoVehicle(_suspectVehicle, -1);
            _suspect.IsPersistent = true;
            // Keeps the suspect from reacting to events around it on its own.
            _suspect.BlockPermanentEvents = true;

            string firstName = _firstNames[rand.Next(_firstNames.Length)];
            string lastName = _lastNames[rand.Next(_lastNames.Length)];

            var persona = LSPD_First_Response.Engine.Scripting.Entities.Persona.FromExistingPed(_suspect);
            persona.Forename = firstName;
            persona.Surname = lastName;
            // Gender is taken from the spawned model so that the record matches the ped.
            persona.Gender = _suspect.IsFemale ? LSPD_First_Response.Gender.Female : LSPD_First_Response.Gender.Male;
            // Uses the same ranges as PersonaHelper: born 1988 to 1997 on day 1 to 28, 4 to 8
            // stops and 2 to 5 citations. The wanted roll is 0 to 69, a 70 percent chance.
            persona.Birthday = new DateTime(1988 + rand.Next(0, 10), rand.Next(1, 13), rand.Next(1, 29));
            var states = new[] {
                LSPD_First_Response.Engine.Scripting.Entities.ELicenseState.Valid,
                LSPD_First_Response.Engine.Scripting.Entities.ELicenseState.Suspended,
                LSPD_First_Response.Engine.Scripting.Entities.ELicenseState.Expired,
                LSPD_First_Response.Engine.Scripting.Entities.ELicenseState.None
            };
            persona.ELicenseState = states[rand.Next(states.Length)];
            persona.TimesStopped = rand.Next(4, 9);
            persona.Wanted = rand.Next(0, 100) < 70;
            persona.Citations = rand.Next(2, 6);
            Functions.SetPersonaForPed(_suspect, persona);

            // The pursuit is created after the persona is set, with the suspect as its only ped.
            // It is made active for the player so it runs at once.
            _pursuit = Functions.CreatePursuit();
            Functions.AddPedToPursuit(_pursuit, _suspect);
            Functions.SetPursuitIsActiveForPlayer(_pursuit, true);
            _pursuitActive = true;

            _suspectBlip = _suspect.AttachBlip();
            // IsFriendly set to false gives the blip the hostile color.
            _suspectBlip.IsFriendly = false;
            _suspectBlip.Scale = 0.75f;

            Game.DisplayNotification("~b~Dispatch:~s~ Pursuit initiated in ~y~Davis~s~. Suspect is non-compliant!");
            return base.OnCalloutAccepted();
        }

        /// <summary>
        /// Ends the callout when the suspect is dead, arrested or gone. A missing suspect ends it
        /// even if _pursuitActive is false, because that check sits only in the branch where the
        /// suspect exists.
        /// </summary>
        public override void Process()
        {
            base.Process();
            if(_suspect.Exists())
            {
                if(!_pursuitActive) return;
                if(_suspect.IsDead || Functions.IsPedArrested(_suspect)) End();
            }
            else
            {
                End();
            }
        }

        /// <summary>
        /// The suspect and car are dismissed rather than deleted, so they are no longer held
        /// persistent and the game may remove them later. Only the blip is deleted outright.
        /// </summary>
        public override void End()
        {
            if(_suspect != null && _suspect.Exists()) _suspect.Dismiss();
            if(_suspectVehicle != null && _suspectVehicle.Exists()) _suspectVehicle.Dismiss();
            if(_suspectBlip != null && _suspectBlip.Exists()) _suspectBlip.Delete();
            Game.DisplayNotification("~b~Dispatch:~s~ Pursuit in Davis terminated.");
            base.End();
        }
    }
}
