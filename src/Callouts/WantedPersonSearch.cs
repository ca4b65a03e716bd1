/*
 * Runs a callout in which the player looks for a wanted person at one of four fixed points.
 * OnBeforeCalloutDisplayed picks the point. OnCalloutAccepted spawns a ped there with a generated
 * identity and shows a lookout notice with the name and a clothing hint derived from the model.
 * Process polls each tick until the player comes within 15 units; that first contact swaps the
 * area blip for one on the suspect and decides once between pursuit and surrender. The callout
 * ends when the suspect is dead, arrested or gone.
 */
using System;
using Rage;
using LSPD_First_Response;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using LSPD_First_Response.Engine.Scripting.Entities;
using System.Drawing;
using System.Collections.Generic;

namespace LAcallouts.Callouts
{
    [CalloutInfo("Wanted Person Search", CalloutProbability.Medium)]
    public class WantedPersonSearch : Callout
    {
        private Ped _suspect;
        private Vector3 _spawnPoint;
        private Blip _areaBlip;
        /// <summary>
        /// Created only on identification; the area blip covers the search phase before that.
        /// </summary>
        private Blip _suspectBlip;
        private string _suspectName;
        private string _clothingDescription;
        /// <summary>
        /// Flips once when the player first comes close; it gates the single outcome roll and the
        /// dead-or-arrested end check.
        /// </summary>
        private bool _isIdentified = false;

        private readonly string[] _firstNames = { "Darnell", "Marcus", "Tyrone", "Andre", "DeShawn", "James", "Robert", "Michael", "David", "Christopher", "Anthony", "Jerome", "Maurice", "Terrence", "Brandon", "Kevin", "Brian", "Jason", "Matthew", "Joshua", "Daniel", "William", "Joseph", "Charles", "Donald", "Ronald", "Paul", "Steven", "Andrew", "Edward", "George", "Kenneth", "Raymond", "Patrick", "Dennis", "Jerry", "Tyler", "Aaron", "Jose", "Adam", "Henry", "Douglas", "Zachary", "Peter", "Kyle", "Eric", "Bernard", "Leroy", "Clarence", "Luther", "Willie", "Melvin", "Curtis", "Nathaniel", "Cecil", "Harvey", "Otis", "Horace", "Edgar", "Alvin", "Clifton", "Elmer", "Emmett", "Freddie", "Garfield", "Gus", "Ira", "Isaac", "Ivan", "Jasper", "Jefferson", "Jeremiah", "Jeremy", "Jermaine", "Jerrold", "Jessie", "Jimmy", "Joaquin", "Jody", "Joel", "Jonah", "Jonathan", "Jordy", "Jory", "Jude", "Jules", "Julian", "Julius" };
        private readonly string[] _lastNames = { "Johnson", "Williams", "Davis", "Jackson", "Thompson", "Miller", "Wilson", "Moore", "Taylor", "Anderson", "Thomas", "Jackson", "White", "Harris", "Martin", "Thompson", "Garcia", "Martinez", "Robinson", "Clark", "Rodriguez", "Lewis", "Lee", "Walker", "Hall", "Allen", "Young", "Hernandez", "King", "Wright", "Lopez", "Hill", "Scott", "Green", "Adams", "Nelson", "Carter", "Roberts", "Phillips", "Campbell", "Parker", "Evans", "Edwards", "Collins", "Reeves", "Stewart", "Morris", "Rogers", "Cook", "Morgan", "Peterson", "Cooper", "Reed", "Bell", "Gomez", "Murray", "Freeman", "Wells", "Webb", "Simpson", "Stevens", "Tucker", "Porter", "Hunter", "Hicks", "Crawford", "Henry", "Boyd", "Mason", "Moreno", "Kennedy", "Warren", "Dixon", "Ramos", "Reeves", "Burns", "Gordon", "Shaw", "Holmes", "Rice", "Robertson", "Hunt", "Black", "Daniels", "Palmer", "Mills", "Nicholson", "Grant", "Knight" };
        
        /// <summary>
        /// Candidate spawn points; one is picked per offer and reused for the ped and the area
        /// blip.
        /// </summary>
        private readonly List<Vector3> _searchLocations = new List<Vector3>()
        {
            new Vector3(-177.34f, -1607.12f, 33.99f),
            new Vector3(109.83f, -1924.25f, 23.40f),
            new Vector3(348.87f, -2039.86f, 24.23f),
            new Vector3(-279.71f, -1604.70f, 33.97f)
        }; 
        
        /// <summary>
        /// Ped model names; the substrings FAM, BALLA and SALVA in them drive the clothing
        /// description.
        /// </summary>
        private readonly string[] _pedModels = { "G_M_Y_FAMCA_01", "G_M_Y_BALLAORIG_01", "G_M_Y_FAMFOR_01", "G_M_Y_SALVAGOS_01" };

        public override bool OnBeforeCalloutDisplayed()
        {
            Random rnd = new Random();
            _spawnPoint = _searchLocations[rnd.Next(_searchLocations.Count)];
            ShowCalloutAreaBlipBeforeAccepting(_spawnPoint, 60f);
            // Suppresses the offer when the player is already within 30 units of the point.
            AddMinimumDistanceCheck(30f, _spawnPoint);
            CalloutMessage = "Wanted Person Spotted";
            CalloutPosition = _spawnPoint;
            Functions.PlayScannerAudio("Wanted_Person_Search_LA");
            
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            Random rnd = new Random();
            // Heading is a random whole degree from 0 to 359. Persistence keeps the ped from being
            // cleaned up, and blocked events keep it from reacting to ambient events.
            _suspect = new Ped(_pedModels[rnd.Next(_pedModels.Length)], _spawnPoint, rnd.Next(0, 360))
            {
                IsPersistent = true,
                BlockPermanentEvents = true
            };

            string forename = _firstNames[rnd.Next(_firstNames.Length)];
            string surname = _lastNames[rnd.Next(_lastNames.Length)];
            // Kept for the lookout notice, the identification subtitle and the closing message.
            _suspectName = forename + " " + surname;

            Persona suspectPersona = Persona.FromExistingPed(_suspect);
            suspectPersona.Forename = forename;
            suspectPersona.Surname = surname;
            suspectPersona.Gender = _suspect.IsFemale ? Gender.Female : Gender.Male;
            // Birth year 1988 to 1997, month 1 to 12 and day 1 to 28, so the date is valid in any
            // month.
            suspectPersona.Birthday = new DateTime(1988 + rnd.Next(0, 10), rnd.Next(1, 13), rnd.Next(1, 29));
            ELicenseState[] licenseStates = { ELicenseState.None, ELicenseState.Suspended, ELicenseState.Expired, ELicenseState.Valid };
            suspectPersona.ELicenseState = licenseStates[rnd.Next(licenseStates.Length)];
            suspectPersona.TimesStopped = rnd.Next(4, 9);
            // Values 0 to 89 out of 0 to 99 pass, a 90% chance of a wanted flag. TimesStopped is 4
            // to 8 and Citations 2 to 5, because the upper bounds are exclusive.
            suspectPersona.Wanted = rnd.Next(0, 100) < 90;
            suspectPersona.Citations = rnd.Next(2, 6);
            Functions.SetPersonaForPed(_suspect, suspectPersona);

            // Checked in order against the model name with case-sensitive Contains; a name
            // matching none of the three substrings falls back to the generic description.
            if (_suspect.Model.Name.Contains("FAM")) _clothingDescription = "wearing green gang colors";
            else if (_suspect.Model.Name.Contains("BALLA")) _clothingDescription = "wearing purple or dark clothing";
            else if (_suspect.Model.Name.Contains("SALVA")) _clothingDescription = "wearing Vagos yellow colors";
            else _clothingDescription = "wearing casual street clothes";

            // Wider than the 60-unit pre-accept area and semi-transparent, with a GPS route to the
            // centre, since the ped itself has no blip yet.
            _areaBlip = new Blip(_spawnPoint, 70f)
            {
                Color = Color.Yellow,
                Alpha = 0.5f
            };
            _areaBlip.EnableRoute(Color.Yellow);

            Game.DisplayNotification(
                "char_human_generic_clerk", "char_human_generic_clerk",
                "WANTED PERSON", "~r~Be On The Lookout",
                $"Name: ~b~{_suspectName}~s~\nDescription: ~y~{_clothingDescription}~s~\nLast seen: ~g~South Los Angeles"
            );

            return base.OnCalloutAccepted();
        }

        public override void Process()
        {
            base.Process();

            // Ends if the ped no longer exists, so later reads of its state never hit a missing
            // entity.
            if (_suspect == null || !_suspect.Exists())
            {
                End();
                return;
            }

            if (!_isIdentified)
            {
                // Distance alone identifies the suspect; unlike an aim check, no targeting is
                // needed.
                if (Game.LocalPlayer.Character.DistanceTo(_suspect) < 15f)
                {
                    // Set first so the blip swap and the outcome roll happen only on the first
                    // close tick.
                    _isIdentified = true;
                    if (_areaBlip != null && _areaBlip.Exists()) _areaBlip.Delete();

                    // This blip follows the ped and replaces the fixed area circle deleted just
                    // above.
                    _suspectBlip = _suspect.AttachBlip();
                    _suspectBlip.Color = Color.Red;
                    _suspectBlip.Scale = 0.7f;

                    Game.DisplaySubtitle($"~r~Suspect identified!~s~ Arrest ~b~{_suspectName}~s~.", 5000);

                    Random rnd = new Random();
                    // Values 0 to 59 start a pursuit, a 60% chance; 60 to 99 make the suspect
                    // raise their hands toward the player with duration -1.
                    if (rnd.Next(0, 100) < 60)
                    {
                        LHandle pursuit = Functions.CreatePursuit();
                        Functions.AddPedToPursuit(pursuit, _suspect);
                        Functions.SetPursuitIsActiveForPlayer(pursuit, true);
                        Functions.PlayScannerAudio("ARREST_WARRANT_02_LA");
                    }
                    else
                    {
                        _suspect.Tasks.PutHandsUp(-1, Game.LocalPlayer.Character);
                    }
                }
            }

            // Holds for both outcomes; a surrendering suspect must still be arrested for the
            // callout to finish.
            if (_isIdentified && (_suspect.IsDead || Functions.IsPedArrested(_suspect)))
            {
                End();
            }
        }

        public override void End()
        {
            // Each guard lets End run whatever stage the callout reached, since either blip may
            // never have been created.
            if (_suspect != null && _suspect.Exists()) _suspect.Dismiss();
            if (_areaBlip != null && _areaBlip.Exists()) _areaBlip.Delete();
            if (_suspectBlip != null && _suspectBlip.Exists()) _suspectBlip.Delete();
            
            Functions.PlayScannerAudio("Code4_LA");
            // _suspectName is set only on acceptance, so the name is blank if End runs before
            // that.
            Game.DisplayNotification($"~b~Dispatch:~s~ Search for {_suspectName} completed. Code 4.");
            base.End();
        }
    }
}
