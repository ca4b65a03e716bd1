/*
 * Runs a medium-probability silent-alarm callout at one of five store positions as a forward-only
 * state machine. Acceptance spawns a clerk and a pistol-armed suspect with a randomized persona,
 * and pre-rolls one of three outcomes. Process moves from Driving to OnScene when the player comes
 * within 35 units of the scene. It moves to Confrontation once the player is within 15 units of
 * the suspect and the pre-rolled outcome has started, and to Done when the suspect dies, is
 * arrested or disappears. Done plays Code 4 audio once and ends the callout on a separate fiber
 * after five seconds; End removes blips and dismisses both peds.
 */
using System;
using Rage;
using Rage.Native;
using LSPD_First_Response;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using LSPD_First_Response.Engine.Scripting.Entities;

namespace LAcallouts.Callouts
{
    [CalloutInfo("Silent Alarm", CalloutProbability.Medium)]
    internal class Silent_Alarm : Callout
    {
        // ── Locations ──────────────────────────────────
        private static readonly Vector3[] LOCATIONS =
        {
            new Vector3( 27.3f,  -1347.31f,  30.23f),
            new Vector3(-52.57f, -1754.39f,  30.36f),
            new Vector3(131.64f, -1716.2f,   30.29f),
            new Vector3( 45.87f, -1730.06f,  32.05f),
            new Vector3(173.8f,  -1553.46f,  30.65f),
        };

        private static readonly string[] SUSPECT_MODELS =
        {
            "A_M_O_ACULT_02", "G_M_Y_ARMGOON_02", "G_M_Y_BALLAEAST_01",
            "G_M_Y_BALLASOUT_01", "G_M_Y_FAMDNF_01", "G_M_Y_FAMCA_01"
        };

        // ── Phases ─────────────────────────────────────
        private enum Phase { Driving, OnScene, Confrontation, Done }
        /// <summary>
        /// Starts at Driving. Only Process and its helpers change it, and every transition moves
        /// forward toward Done.
        /// </summary>
        private Phase _phase = Phase.Driving;

        /// <summary>
        /// Guards ProcessDone so the delayed End fiber starts only once, even though Process keeps
        /// calling ProcessDone every frame until End runs.
        /// </summary>
        private bool _endTriggered = false;

        // ── Scene props ────────────────────────────────
        private Vector3 _scenePos;
        private Ped     _suspect;
        /// <summary>
        /// The clerk is only spawned, held still and dismissed here; no scenario gives it a task.
        /// </summary>
        private Ped     _clerk;

        private Blip _sceneBlip;
        private Blip _suspectBlip;

        /// <summary>
        /// Marks that the outcome task has been started. ProcessConfrontation does nothing until it
        /// is true.
        /// </summary>
        private bool _scenarioSet    = false;
        private int  _scenarioCount  = 0;
        private string _suspectName  = "";
        /// <summary>
        /// 0 is attack, 1 is flee into a pursuit, 2 is surrender. It is rolled at acceptance and
        /// acted on in ProcessOnScene.
        /// </summary>
        private int  _scenarioType   = 0;

        // ── First Names ────────────────────────────────
        private static readonly string[] FIRST_NAMES =
        {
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

        // ── Last Names ─────────────────────────────────
        private static readonly string[] LAST_NAMES =
        {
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

        private static readonly string[] SUSPECT_LINES =
        {
            "~r~Suspect:~w~ Back off! I'll shoot the clerk, I swear!",
            "~r~Suspect:~w~ Don't come closer or somebody's gonna get hurt!",
            "~r~Suspect:~w~ This wasn't supposed to happen, man! Stay back!"
        };

        /// <summary>
        /// ARRIVE_DIST is measured from the fixed scene point, while ENGAGE_DIST is measured from
        /// the suspect's current position.
        /// </summary>
        private const float ARRIVE_DIST = 35f;
        private const float ENGAGE_DIST = 15f;

        // ───────────────────────────────────────────────
        public override bool OnBeforeCalloutDisplayed()
        {
            // Each of the five locations is equally likely.
            _scenePos = LOCATIONS[new Random().Next(LOCATIONS.Length)];

            ShowCalloutAreaBlipBeforeAccepting(_scenePos, 30f);
            // The callout is not offered when the player is already within 20 units of the chosen
            // store.
            AddMinimumDistanceCheck(20f, _scenePos);

            CalloutMessage  = "Silent Alarm";
            CalloutAdvisory = "Silent Alarm activated at a store. Possible robbery in progress";
            CalloutPosition = _scenePos;

            Functions.PlayScannerAudio("Silent_Alarm_LA");
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            base.OnCalloutAccepted();

            var rnd = new Random();

            // The two parts are joined with a single space. No listed name contains a space, so
            // the persona code's Split(' ') always yields index 0 as the forename and index 1 as
            // the surname.
            _suspectName   = FIRST_NAMES[rnd.Next(FIRST_NAMES.Length)] + " " + LAST_NAMES[rnd.Next(LAST_NAMES.Length)];

            // Random scenario: 40% attacks, 40% flees, 20% surrenders
            int roll = rnd.Next(0, 100);
            // For example, a roll of 57 fails the < 40 test but passes < 80, so _scenarioType
            // becomes 1 (flee).
            _scenarioType  = roll < 40 ? 0 : roll < 80 ? 1 : 2;

            // The clerk spawns within 2 units of the scene point. If that spawn fails, acceptance
            // continues without a clerk.
            _clerk = new Ped("S_M_M_Autoshop_01", _scenePos.Around(2f), rnd.Next(360));
            if (_clerk.Exists())
            {
                _clerk.IsPersistent      = true;
                _clerk.BlockPermanentEvents = true;
                _clerk.Tasks.StandStill(-1);
            }

            _suspect = new Ped(SUSPECT_MODELS[rnd.Next(SUSPECT_MODELS.Length)], _scenePos, rnd.Next(360));
            // Without a suspect no phase can play out, so acceptance returns false before any blip
            // or notification is created.
            if (_suspect == null || !_suspect.Exists()) return false;

            _suspect.IsPersistent          = true;
            _suspect.BlockPermanentEvents  = true;
            // Gives a pistol with 30 rounds, equipped immediately. StandStill(-1) holds the
            // suspect in place until the player comes within ENGAGE_DIST.
            _suspect.Inventory.GiveNewWeapon("WEAPON_PISTOL", 30, true);
            _suspect.Tasks.StandStill(-1);

            // Any exception during persona setup is swallowed, so the suspect stays spawned and
            // the call proceeds, just without these custom values.
            try
            {
                var persona = Persona.FromExistingPed(_suspect);
                persona.Forename  = _suspectName.Split(' ')[0];
                persona.Surname   = _suspectName.Split(' ')[1];
                persona.Gender    = Gender.Male;
                // The year is 1985 plus 0–17, giving 1985–2002. Days 1–28 are valid in every
                // month.
                persona.Birthday  = new DateTime(1985 + rnd.Next(0, 18), rnd.Next(1, 13), rnd.Next(1, 29));
                persona.TimesStopped = rnd.Next(2, 9);
                // Wanted is true when the 0–99 roll is under 35, about 35%. With exclusive upper
                // bounds, TimesStopped is 2–8 and Citations 1–4.
                persona.Wanted    = rnd.Next(0, 100) < 35;
                persona.Citations = rnd.Next(1, 5);
                var states = new[] { ELicenseState.Valid, ELicenseState.Expired, ELicenseState.Suspended, ELicenseState.Unlicensed };
                persona.ELicenseState = states[rnd.Next(states.Length)];
                Functions.SetPersonaForPed(_suspect, persona);
            }
            catch {}

            // A 25-unit red area blip; it is removed when the player arrives or in End.
            _sceneBlip = new Blip(_scenePos, 25f)
            {
                Color = System.Drawing.Color.Red,
                Alpha = 0.51f,
                Name  = "Silent Alarm in Progress"
            };

            Game.DisplayNotification(
                "3dtextures", "mpgroundlogo_cops",
                "~r~211 Silent Alarm~w~", "South LA",
                "~b~Dispatch:~w~ Silent alarm activated. Possible armed robbery at a store. Respond Code 3, approach with caution."
            );

            return true;
        }

        // ─────────────────────────────────────────────
        public override void Process()
        {
            base.Process();

            // Once past Driving, a missing suspect jumps straight to Done. Driving is exempt
            // because the suspect is not needed until the player arrives.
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

        private void ProcessDriving()
        {
            float dist = Game.LocalPlayer.Character.Position.DistanceTo(_scenePos);
            // Switches to OnScene on the first frame the player is inside ARRIVE_DIST of the scene
            // point. No suspect blip exists yet; one is added only when a scenario starts.
            if (dist < ARRIVE_DIST)
            {
                _phase = Phase.OnScene;
                if (_sceneBlip != null && _sceneBlip.Exists()) _sceneBlip.Delete();
            }
        }

        private void ProcessOnScene()
        {
            if (_suspect == null || !_suspect.Exists())
            {
                _phase = Phase.Done;
                return;
            }

            float dist = Game.LocalPlayer.Character.Position.DistanceTo(_suspect.Position);

            // Set scenario once when player gets close
            if (dist < ENGAGE_DIST && !_scenarioSet)
            {
                // Runs once. It clears the stand-still task and turns the suspect to face the
                // player before giving the chosen scenario task.
                _scenarioSet = true;
                _suspect.Tasks.ClearImmediately();
                _suspect.Tasks.AchieveHeading((Game.LocalPlayer.Character.Position - _suspect.Position).ToHeading());

                switch (_scenarioType)
                {
                    // ── Scenario 1: Suspect directly attacks ──
                    case 0:
                        // Starts combat against the player, then sets combat attributes and
                        // accuracy 55 on the suspect.
                        _suspect.Tasks.FightAgainst(Game.LocalPlayer.Character);
                        NativeFunction.Natives.SET_PED_COMBAT_ATTRIBUTES(_suspect, 46, true); // BF_AlwaysFight
                        NativeFunction.Natives.SET_PED_COMBAT_ATTRIBUTES(_suspect, 0, false);
                        NativeFunction.Natives.SET_PED_COMBAT_ATTRIBUTES(_suspect, 5, true);
                        _suspect.Accuracy = 55;
                        // The red blip marks the hostile suspect; End deletes it.
                        _suspectBlip = _suspect.AttachBlip();
                        _suspectBlip.Color = System.Drawing.Color.Red;
                        _suspectBlip.Scale = 0.8f;
                        _suspectBlip.Name  = "Suspect";
                        break;

                    // ── Scenario 2: Suspect runs, police chase ──
                    case 1:
                        // Blocking of permanent events is lifted in the flee case, leaving the ped
                        // free to react while LSPDFR runs the pursuit.
                        _suspect.BlockPermanentEvents = false;
                        LHandle pursuit = Functions.CreatePursuit();
                        Functions.AddPedToPursuit(pursuit, _suspect);
                        Functions.SetPursuitIsActiveForPlayer(pursuit, true);
                        _suspectBlip = _suspect.AttachBlip();
                        _suspectBlip.Color = System.Drawing.Color.Orange;
                        _suspectBlip.Scale = 0.8f;
                        _suspectBlip.Name  = "Fleeing Suspect";
                        break;

                    // ── Scenario 3: Suspect stops immediately and speaks to player ──
                    case 2:
                        // A duration of -1 keeps the hands up with no time limit, so the suspect
                        // stays surrendered until arrested.
                        _suspect.Tasks.PutHandsUp(-1, Game.LocalPlayer.Character);
                        Game.DisplaySubtitle("~r~Suspect:~w~ Alright! I give up, don't shoot!", 4000);
                        break;
                }

                // The phase changes only inside this once-only block, so OnScene keeps polling the
                // distance until the player engages.
                _phase = Phase.Confrontation;
            }
        }

        private void ProcessConfrontation()
        {
            // Nothing is checked until a scenario has started; in the current flow Confrontation
            // is reached only after _scenarioSet is true.
            if (!_scenarioSet) return;
            if (_suspect == null || !_suspect.Exists())
            {
                _phase = Phase.Done;
                return;
            }

            // Death is tested before arrest, so a suspect matching both gets only the Suspect Down
            // message.
            if (_suspect.IsDead)
            {
                _phase = Phase.Done;
                Game.DisplayNotification(
                    "3dtextures", "mpgroundlogo_cops",
                    "~r~Suspect Down~w~", "",
                    "~b~Dispatch:~w~ Suspect is down. Requesting medical and detectives."
                );
            }
            else if (Functions.IsPedArrested(_suspect))
            {
                _phase = Phase.Done;
                Game.DisplayNotification(
                    "3dtextures", "mpgroundlogo_cops",
                    "~g~Suspect in Custody~w~", "",
                    "~b~Dispatch:~w~ Suspect secured. Clerk is unharmed."
                );
            }
        }

        private void ProcessDone()
        {
            if (_endTriggered) return;
            _endTriggered = true;

            Functions.PlayScannerAudio("Code4_LA");

            // End runs on a new fiber after a 5000 ms sleep, so the game loop is not blocked.
            // Process keeps calling ProcessDone meanwhile, and _endTriggered makes those calls
            // return at once.
            GameFiber.StartNew(delegate
            {
                GameFiber.Sleep(5000);
                End();
            });
        }

        public override void End()
        {
            // Every handle is null-checked because End can be reached from any phase. For example,
            // in the surrender scenario no suspect blip is ever created.
            if (_sceneBlip != null && _sceneBlip.Exists()) _sceneBlip.Delete();
            if (_suspectBlip != null && _suspectBlip.Exists()) _suspectBlip.Delete();
            if (_suspect != null && _suspect.Exists()) _suspect.Dismiss();
            if (_clerk != null && _clerk.Exists()) _clerk.Dismiss();
            base.End();
        }
    }
}
