/*
 * Runs a randomized game callout in which the player responds to an armed assault at one of
 * several fixed street positions. When offered, it picks the scene and shows an area blip. Once
 * accepted, it spawns a wounded victim, a standing witness and an armed suspect, and rolls one of
 * three outcomes: fight, flee or surrender. The framework calls Process each tick, and Process
 * runs a forward-only state machine: driving until within 30 units of the scene, on scene until
 * within 12 units of the suspect, then confrontation until the suspect dies, is arrested or
 * disappears. After that, End runs once after a five-second delay on a separate fiber.
 */
using System;
using LSPD_First_Response;
using LSPD_First_Response.Engine.Scripting.Entities;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using Rage;
using System.Drawing;

namespace LAcallouts.Callouts
{
    /// <summary>
    /// Registers the callout under this name with medium probability, so the framework can offer it
    /// alongside other callouts.
    /// </summary>
    [CalloutInfo("AssaultWithDeadlyWeapon", CalloutProbability.Medium)]
    internal class AssultWithDeadlyWeapon : Callout
    {
        /// <summary>
        /// Serves both as the radius of the area blip shown before acceptance and as the distance
        /// at which Driving switches to OnScene.
        /// </summary>
        private const float ARRIVE_DIST = 30f;
        private const float TALK_DIST = 4f;
        /// <summary>
        /// Measured from the player to the suspect, not to the scene position, and crossing it
        /// applies the rolled outcome exactly once.
        /// </summary>
        private const float ENGAGE_DIST = 12f;

        private Vector3 _scenePos;
        private Ped _suspect;
        private Ped _victim;
        private Ped _witness;
        private Blip _sceneBlip;
        private Blip _suspectBlip;
        /// <summary>
        /// Only moves forward (Driving, OnScene, Confrontation, Done), and Process dispatches on it
        /// every tick.
        /// </summary>
        private Phase _phase = Phase.Driving;
        /// <summary>
        /// Process keeps calling ProcessDone on every tick after the Done phase is reached, so this
        /// flag makes sure only one end fiber is started.
        /// </summary>
        private bool _endTriggered = false;
        /// <summary>
        /// Set when the suspect's reaction is applied, and ProcessConfrontation does nothing until
        /// it is true.
        /// </summary>
        private bool _scenarioSet = false;
        private bool _victimDown = false;
        private int _scenarioType = 0; // 0=armed fight, 1=flee, 2=surrenders

        /// <summary>
        /// Stored as "First Last". The persona code splits on the single space, which works because
        /// every entry in both name arrays is one word.
        /// </summary>
        private string _suspectName = "";
        private string _victimName = "";

        /// <summary>
        /// One entry is picked uniformly each time the callout is offered. It becomes the scene
        /// blip centre and the spawn origin for all three peds.
        /// </summary>
        private static readonly Vector3[] LOCATIONS = new Vector3[]
        {
            new Vector3(-71.71f, -1470.08f, 33.55f),
            new Vector3(-155.18f, -1567.6f, 37.08f),
            new Vector3(10.31f, -1720.18f, 31.86f),
            new Vector3(319.13f, -2028.38f, 22.22f),
            new Vector3(172.12f, -1895.14f, 25.89f),
            new Vector3(105.37f, -1941.55f, 23.32f),
            new Vector3(41.97f, -1576.6f, 31.51f),
            new Vector3(59.07f, -1422.37f, 31.29f),
        };

        private static readonly string[] SUSPECT_MODELS = new string[]
        {
            "G_M_Y_FAMCA_01",
            "G_M_Y_BALLAEAST_01",
            "G_M_Y_FAMDNF_01",
            "G_M_Y_BALLASOUT_01",
            "S_M_Y_DEALER_01",
            "G_M_Y_FAMFOR_01",
            "A_M_Y_GENSTREET_02",
            "A_M_Y_EPSILON_02",
            "A_F_Y_EPSILON_01",
        };

        /// <summary>
        /// Also supplies the witness model, so the victim and the witness can share a model with
        /// the suspect.
        /// </summary>
        private static readonly string[] VICTIM_MODELS = new string[]
        {
            "G_M_Y_FAMCA_01",
            "G_M_Y_BALLAEAST_01",
            "G_M_Y_FAMDNF_01",
            "G_M_Y_BALLASOUT_01",
            "S_M_Y_DEALER_01",
            "G_M_Y_FAMFOR_01",
            "A_M_Y_GENSTREET_02",
            "A_M_Y_EPSILON_02",
            "A_F_Y_EPSILON_01",
        };

        /// <summary>
        /// Handed to the suspect with one round and equipped at once. Melee entries need no
        /// ammunition.
        /// </summary>
        private static readonly string[] WEAPONS = new string[]
        {
            "WEAPON_PISTOL",
            "WEAPON_COMBATPISTOL",
            "WEAPON_APPISTOL",
            "WEAPON_KNIFE",
            "WEAPON_BAT",
            "WEAPON_CROWBAR",
            "WEAPON_BOTTLE",
            "WEAPON_HATCHET",
            "WEAPON_MACHETE",
            "WEAPON_WRENCH",
        };

        /// <summary>
        /// Shared by the suspect and victim names, which are drawn independently, so both can get
        /// the same first name.
        /// </summary>
        private static readonly string[] FIRST_NAMES = new string[]
        {
            "Darnell", "Marcus", "Tyrone", "Andre", "DeShawn", "James", "Robert",
            "Michael", "David", "Christopher", "Anthony", "Jerome", "Maurice",
            "Terrence", "Brandon", "Kevin", "Brian", "Jason", "Matthew",
            "Joshua", "Daniel", "William", "Joseph", "Charles", "Donald",
            "Ronald", "Paul", "Steven", "Andrew", "Edward", "George", "Kenneth",
            "Raymond", "Patrick", "Dennis", "Jerry", "Tyler", "Aaron",
            "Jose", "Adam", "Henry", "Douglas", "Zachary", "Peter", "Kyle",
            "Eric", "Bernard", "Leroy", "Clarence", "Luther", "Willie",
            "Melvin", "Curtis", "Nathaniel", "Cecil", "Harvey", "Otis",
            "Horace", "Edgar", "Alvin", "Clifton", "Elmer", "Emmett",
            "Freddie", "Garfield", "Gus", "Ira", "Isaac", "Ivan", "Jasper",
            "Jefferson", "Jeremiah", "Jeremy", "Jermaine", "Jerrold",
            "Jessie", "Jimmy", "Joaquin", "Jody", "Joel", "Jonah",
            "Jonathan", "Jordy", "Jory", "Jude", "Jules", "Julian", "Julius",
        };

        /// <summary>
        /// Jackson, Thompson and Reeves appear twice, so each is twice as likely to be drawn as a
        /// single entry.
        /// </summary>
        private static readonly string[] LAST_NAMES = new string[]
        {
            "Johnson", "Williams", "Davis", "Jackson", "Thompson", "Miller",
            "Wilson", "Moore", "Taylor", "Anderson", "Thomas", "Jackson",
            "White", "Harris", "Martin", "Thompson", "Garcia", "Martinez",
            "Robinson", "Clark", "Rodriguez", "Lewis", "Lee", "Walker",
            "Hall", "Allen", "Young", "Hernandez", "King", "Wright",
            "Lopez", "Hill", "Scott", "Green", "Adams", "Nelson",
            "Carter", "Roberts", "Phillips", "Campbell", "Parker", "Evans",
            "Edwards", "Collins", "Reeves", "Stewart", "Morris", "Rogers",
            "Cook", "Morgan", "Peterson", "Cooper", "Reed", "Bell",
            "Gomez", "Murray", "Freeman", "Wells", "Webb", "Simpson",
            "Stevens", "Tucker", "Porter", "Hunter", "Hicks", "Crawford",
            "Henry", "Boyd", "Mason", "Moreno", "Kennedy", "Warren",
            "Dixon", "Ramos", "Reeves", "Burns", "Gordon", "Shaw",
            "Holmes", "Rice", "Robertson", "Hunt", "Black", "Daniels",
            "Palmer", "Mills", "Nicholson", "Grant", "Knight",
        };

        /// <summary>
        /// One line is shown as a subtitle at the moment the player arrives on scene.
        /// </summary>
        private static readonly string[] WITNESS_LINES = new string[]
        {
            "~y~Witness:~w~ He just came out of nowhere swinging at him!",
            "~y~Witness:~w~ They were arguing, then he pulled out a weapon!",
            "~y~Witness:~w~ It happened so fast, he just attacked him!",
        };

        /// <summary>
        /// Used only in the fight outcome, when the suspect turns on the player.
        /// </summary>
        private static readonly string[] SUSPECT_LINES = new string[]
        {
            "~r~Suspect:~w~ He had it coming! Stay out of this!",
            "~r~Suspect:~w~ This ain't none of your business, cop!",
            "~r~Suspect:~w~ Back off or you're next!",
        };

        /// <summary>
        /// Prepares the offer before the player accepts. The 20-unit minimum distance check keeps
        /// the callout from being offered when the player is already almost at the chosen position.
        /// </summary>
        public override bool OnBeforeCalloutDisplayed()
        {
            _scenePos = LOCATIONS[new Random().Next(LOCATIONS.Length)];

            ShowCalloutAreaBlipBeforeAccepting(_scenePos, ARRIVE_DIST);
            AddMinimumDistanceCheck(20f, _scenePos);

            CalloutMessage = "Assault with a Deadly Weapon";
            CalloutAdvisory = "Respond to an assault in progress. Suspect may be armed.";
            CalloutPosition = _scenePos;

            Functions.PlayScannerAudio("AWD_01_LA");
            // Returning the base result lets the framework decide whether the offer is actually
            // displayed.
            return base.OnBeforeCalloutDisplayed();
        }

        /// <summary>
        /// Spawns and configures everything the later phases rely on. It returns false only when
        /// the suspect fails to spawn, because every later phase needs the suspect.
        /// </summary>
        public override bool OnCalloutAccepted()
        {
            base.OnCalloutAccepted();

            var rnd = new Random();
            _suspectName = FIRST_NAMES[rnd.Next(FIRST_NAMES.Length)] + " " + LAST_NAMES[rnd.Next(LAST_NAMES.Length)];
            _victimName = FIRST_NAMES[rnd.Next(FIRST_NAMES.Length)] + " " + LAST_NAMES[rnd.Next(LAST_NAMES.Length)];

            int roll = rnd.Next(0, 100);
            // Maps a roll from 0 to 99 to 50/30/20 percent odds. For example, a roll of 49 gives 0
            // (fight), 50 to 79 gives 1 (flee), and 80 gives 2 (surrender).
            _scenarioType = roll < 50 ? 0 : roll < 80 ? 1 : 2;

            // Spawn victim
            _victim = new Ped(VICTIM_MODELS[rnd.Next(VICTIM_MODELS.Length)], _scenePos, rnd.Next(360));
            // The victim is optional. If it fails to spawn, the suspect simply stands still
            // instead of fighting it.
            if (_victim != null && _victim.Exists())
            {
                _victim.IsPersistent = true;
                // Lowered health plus a ragdoll makes the victim look wounded on arrival.
                _victim.Health = 60;

                // Ragdoll for wounded feel
                Rage.Native.NativeFunction.Natives.SET_PED_TO_RAGDOLL(_victim, 1, 1, 0, false, false, false);
            }

            // Spawn witness nearby
            _witness = new Ped(VICTIM_MODELS[rnd.Next(VICTIM_MODELS.Length)], _scenePos.Around(5f), rnd.Next(360));
            // Blocking permanent events and standing still for an unlimited time (-1) keeps the
            // witness at the scene instead of fleeing from the fight.
            if (_witness != null && _witness.Exists())
            {
                _witness.IsPersistent = true;
                _witness.BlockPermanentEvents = true;
                _witness.Tasks.StandStill(-1);
            }

            // Spawn suspect
            Vector3 spawnPos = _scenePos.Around(4f);
            // Spawned within 4 units of the scene so it is close to the victim for the opening
            // fight.
            _suspect = new Ped(SUSPECT_MODELS[rnd.Next(SUSPECT_MODELS.Length)], spawnPos, rnd.Next(360));
            if (_suspect == null || !_suspect.Exists()) return false;

            _suspect.IsPersistent = true;
            // Keeps ambient reactions from overriding the assigned tasks. The flee outcome turns
            // this back off so the pursuit can take over.
            _suspect.BlockPermanentEvents = true;

            // Give weapon
            string weapon = WEAPONS[rnd.Next(WEAPONS.Length)];
            _suspect.Inventory.GiveNewWeapon(weapon, 1, true);

            // Set scenario
            if (_scenarioType == 0 && _victim != null && _victim.Exists())
            {
                _suspect.Tasks.FightAgainst(_victim);
            }
            else
            {
                _suspect.Tasks.StandStill(-1);
            }

            // Set persona
            try
            {
                var persona = Persona.FromExistingPed(_suspect);
                persona.Forename = _suspectName.Split(' ')[0];
                persona.Surname = _suspectName.Split(' ')[1];
                persona.Gender = _suspect.IsFemale ? Gender.Female : Gender.Male;
                // The year falls between 1988 and 1997 and the day between 1 and 28, so every
                // month gives a valid date. For example, rolls 3, 2 and 28 produce 28 February
                // 1991.
                persona.Birthday = new DateTime(1988 + rnd.Next(0, 10), rnd.Next(1, 13), rnd.Next(1, 29));
                persona.TimesStopped = rnd.Next(2, 8);
                // Roughly a 30 percent chance that the suspect shows as wanted.
                persona.Wanted = rnd.Next(0, 100) < 30;
                persona.Citations = rnd.Next(1, 5);
                // Picks one of the four license states with equal odds.
                persona.ELicenseState = new ELicenseState[] {
                    ELicenseState.None, ELicenseState.Suspended,
                    ELicenseState.Expired, ELicenseState.Valid
                }[rnd.Next(4)];

                Functions.SetPersonaForPed(_suspect, persona);
            }
            catch { }

            // A half-transparent red 20-unit area marks the scene until the player is within 30
            // units, when ProcessDriving deletes it.
            _sceneBlip = new Blip(_scenePos, 20f);
            _sceneBlip.Color = Color.Red;
            _sceneBlip.Alpha = 0.51f;
            _sceneBlip.Name = "Assault in Progress";

            Game.DisplayNotification("3dtextures", "mpgroundlogo_cops",
                "~r~Assault with a Deadly Weapon~w~", "South LA",
                "~b~Dispatch:~w~ Reports of a violent assault. Suspect described as armed with a weapon. Respond Code 3.");

            return true;
        }

        public override void Process()
        {
            base.Process();

            // Once past Driving, a suspect that no longer exists sends the callout straight to
            // Done, which then ends it.
            if (_phase != Phase.Driving && _phase != Phase.Done)
            {
                if (_suspect == null || !_suspect.Exists())
                {
                    _phase = Phase.Done;
                    return;
                }
            }

            switch (_phase)
            {
                case Phase.Driving:
                    ProcessDriving();
                    break;
                case Phase.OnScene:
                    ProcessOnScene();
                    break;
                case Phase.Confrontation:
                    ProcessConfrontation();
                    break;
                case Phase.Done:
                    ProcessDone();
                    break;
            }
        }

        /// <summary>
        /// Uses the fixed scene position, so arriving works even if the suspect has wandered off
        /// during the drive.
        /// </summary>
        private void ProcessDriving()
        {
            float dist = Game.LocalPlayer.Character.Position.DistanceTo(_scenePos);
            if (dist < ARRIVE_DIST)
            {
                _phase = Phase.OnScene;
                // The area blip is deleted here because the suspect blip, if any, takes over from
                // the next phase.
                if (_sceneBlip != null && _sceneBlip.Exists()) _sceneBlip.Delete();

                var rnd = new Random();
                Game.DisplaySubtitle(WITNESS_LINES[rnd.Next(WITNESS_LINES.Length)], 4500);

                Game.DisplayNotification("3dtextures", "mpgroundlogo_cops",
                    "~r~On Scene~w~", "Assault",
                    "~b~Dispatch:~w~ Victim ~y~" + _victimName + "~w~ has been assaulted. Suspect is still in the area. Approach with caution.");
            }
        }

        /// <summary>
        /// Waits for the player to close on the suspect. The outcome block runs once because
        /// _scenarioSet is checked and then set before anything else.
        /// </summary>
        private void ProcessOnScene()
        {
            if (_suspect == null || !_suspect.Exists())
            {
                _phase = Phase.Done;
                return;
            }

            float dist = Game.LocalPlayer.Character.Position.DistanceTo(_suspect.Position);
            if (dist < ENGAGE_DIST && !_scenarioSet)
            {
                _scenarioSet = true;
                // Clears the opening fight or stand-still task at once, so the suspect turns to
                // face the player before the new behavior is given.
                _suspect.Tasks.ClearImmediately();
                _suspect.Tasks.AchieveHeading((Game.LocalPlayer.Character.Position - _suspect.Position).ToHeading());

                var rnd = new Random();
                switch (_scenarioType)
                {
                    case 0:
                        // In the fight outcome the suspect switches targets from the victim to the
                        // player, with combat attributes set and accuracy at 50.
                        _suspect.Tasks.FightAgainst(Game.LocalPlayer.Character);
                        Rage.Native.NativeFunction.Natives.SET_PED_COMBAT_ATTRIBUTES(_suspect, 46, true);
                        Rage.Native.NativeFunction.Natives.SET_PED_COMBAT_ATTRIBUTES(_suspect, 0, false);
                        Rage.Native.NativeFunction.Natives.SET_PED_COMBAT_ATTRIBUTES(_suspect, 5, true);
                        _suspect.Accuracy = 50;
                        _suspectBlip = _suspect.AttachBlip();
                        _suspectBlip.Color = Color.Red;
                        _suspectBlip.Scale = 0.8f;
                        _suspectBlip.Name = "Suspect";
                        Game.DisplaySubtitle(SUSPECT_LINES[rnd.Next(SUSPECT_LINES.Length)], 4000);
                        break;

                    case 1:
                        // Ambient events are re-enabled so the pursuit AI can drive the suspect's
                        // flight. The pursuit is created, the suspect is added, and the pursuit is
                        // made active for the player in that order.
                        _suspect.BlockPermanentEvents = false;
                        LHandle pursuit = Functions.CreatePursuit();
                        Functions.AddPedToPursuit(pursuit, _suspect);
                        Functions.SetPursuitIsActiveForPlayer(pursuit, true);
                        _suspectBlip = _suspect.AttachBlip();
                        _suspectBlip.Color = Color.Orange;
                        _suspectBlip.Scale = 0.8f;
                        _suspectBlip.Name = "Fleeing Suspect";
                        Game.DisplaySubtitle("~r~Suspect:~w~ You ain't catching me, pig!", 4000);
                        Functions.PlayScannerAudio("ARREST_WARRANT_02_LA");
                        Game.DisplayNotification("3dtextures", "mpgroundlogo_cops",
                            "~o~Suspect Fleeing!~w~", "",
                            "~b~Dispatch:~w~ Suspect is running. Pursue and apprehend.");
                        break;

                    case 2:
                        // The hands stay up for an unlimited time while facing the player, so the
                        // player can make an arrest, which ProcessConfrontation then detects.
                        _suspect.Tasks.PutHandsUp(-1, Game.LocalPlayer.Character);
                        Game.DisplaySubtitle("~r~Suspect:~w~ Alright! Alright! I'm done, don't shoot!", 4000);
                        Game.DisplayNotification("3dtextures", "mpgroundlogo_cops",
                            "~g~Suspect Complying~w~", "",
                            "~b~Dispatch:~w~ Suspect is cooperating. Secure and arrest.");
                        break;
                }

                _phase = Phase.Confrontation;
            }
        }

        /// <summary>
        /// Checks death before arrest, so a suspect that dies gets the suspect-down message. A
        /// suspect that vanishes ends the callout without any notification.
        /// </summary>
        private void ProcessConfrontation()
        {
            if (!_scenarioSet) return;

            if (_suspect == null || !_suspect.Exists())
            {
                _phase = Phase.Done;
                return;
            }

            if (_suspect.IsDead)
            {
                _phase = Phase.Done;
                Game.DisplayNotification("3dtextures", "mpgroundlogo_cops",
                    "~r~Suspect Down~w~", "",
                    "~b~Dispatch:~w~ Suspect is down. Requesting medical and detectives.");
                return;
            }

            if (Functions.IsPedArrested(_suspect))
            {
                _phase = Phase.Done;
                Game.DisplayNotification("3dtextures", "mpgroundlogo_cops",
                    "~g~Suspect in Custody~w~", "",
                    "~b~Dispatch:~w~ Suspect secured. Victim ~y~" + _victimName + "~w~ is being treated by paramedics.");
            }
        }

        /// <summary>
        /// Plays the Code 4 audio and starts a fiber that waits 5000 ms before calling End. Process
        /// keeps ticking during that wait, but the flag stops any repeat.
        /// </summary>
        private void ProcessDone()
        {
            if (_endTriggered) return;
            _endTriggered = true;

            Functions.PlayScannerAudio("Code4_LA");
            GameFiber.StartNew(delegate
            {
                GameFiber.Sleep(5000);
                End();
            });
        }

        /// <summary>
        /// Removes both blips and dismisses every spawned ped that still exists. Each step checks
        /// for null and existence because a ped or blip may never have been created or may already
        /// be gone.
        /// </summary>
        public override void End()
        {
            if (_sceneBlip != null && _sceneBlip.Exists()) _sceneBlip.Delete();
            if (_suspectBlip != null && _suspectBlip.Exists()) _suspectBlip.Delete();

            if (_suspect != null && _suspect.Exists()) _suspect.Dismiss();
            if (_victim != null && _victim.Exists()) _victim.Dismiss();
            if (_witness != null && _witness.Exists()) _witness.Dismiss();

            base.End();
        }

        /// <summary>
        /// Declared in the order the phases are passed through, and Process handles each value in
        /// its switch.
        /// </summary>
        private enum Phase
        {
            Driving,
            OnScene,
            Confrontation,
            Done
        }
    }
}
