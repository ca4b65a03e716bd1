/*
 * Runs a South LA protest callout that starts peaceful and turns into a riot, plus a helper that
 * gives spawned peds a random identity. Accepting starts a fiber that spawns the crowd. Process
 * then steps a phase machine each frame: Driving, Monitoring, Riot, Done. Arriving once the crowd
 * exists spawns officers on a second fiber, and after a random countdown up to five crowd members
 * turn on the player while officers are sent after them. The fibers and Process share the entity
 * lists and _endTriggered, which stops any unfinished spawning once set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Linq;
using Rage;
using Rage.Native;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;

namespace LAcallouts.Callouts
{
    /// <summary>
    /// Builds a random LSPD First Response persona so each spawned ped gets its own name, birth
    /// date, license state and record.
    /// </summary>
    internal static class PersonaHelper
    {
        private static readonly string[] FirstNames = new string[] {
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
        private static readonly string[] LastNames = new string[] {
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
        /// <summary>
        /// One entry is picked with equal odds, so each license state comes up about one time in
        /// four.
        /// </summary>
        private static readonly LSPD_First_Response.Engine.Scripting.Entities.ELicenseState[] LicenseStates = new[] {
            LSPD_First_Response.Engine.Scripting.Entities.ELicenseState.Valid,
            LSPD_First_Response.Engine.Scripting.Entities.ELicenseState.Suspended,
            LSPD_First_Response.Engine.Scripting.Entities.ELicenseState.Expired,
            LSPD_First_Response.Engine.Scripting.Entities.ELicenseState.None
        };

        /// <summary>
        /// wantedChance is a percentage: rng.Next(0, 100) yields 0 to 99, so the default 30 marks a
        /// ped wanted on rolls 0 to 29, which is 30 of 100 outcomes. A null ped or one that no
        /// longer exists is ignored.
        /// </summary>
        public static void SetRandomPersona(Ped ped, int wantedChance = 30)
        {
            if (ped == null || !ped.Exists()) return;
            Random rng = new Random();
            string firstName = FirstNames[rng.Next(FirstNames.Length)];
            string lastName = LastNames[rng.Next(LastNames.Length)];

            // Starting from the ped's existing persona keeps every field not overwritten below as
            // FromExistingPed produced it.
            var persona = LSPD_First_Response.Engine.Scripting.Entities.Persona.FromExistingPed(ped);
            persona.Forename = firstName;
            persona.Surname = lastName;
            // The year is 1988 to 1997, the month 1 to 12 and the day 1 to 28, because Next's
            // upper bound is exclusive. Capping the day at 28 makes the date valid in every month,
            // February included.
            persona.Birthday = new DateTime(1988 + rng.Next(0, 10), rng.Next(1, 13), rng.Next(1, 29));
            persona.ELicenseState = LicenseStates[rng.Next(LicenseStates.Length)];
            // This gives 4 to 8 prior stops, and the citations below give 2 to 5, again with
            // exclusive upper bounds.
            persona.TimesStopped = rng.Next(4, 9);
            persona.Wanted = rng.Next(0, 100) < wantedChance;
            persona.Citations = rng.Next(2, 6);

            // The persona only takes effect once it is registered with LSPDFR for this ped.
            Functions.SetPersonaForPed(ped, persona);
        }
    }

    [CalloutInfo("Protest", CalloutProbability.Medium)]
    class Protest : Callout
    {
        /// <summary>
        /// Process dispatches on this every frame. The phase only moves forward: Driving, then
        /// Monitoring, then Riot, then Done.
        /// </summary>
        enum Phase { Driving, Monitoring, Riot, Done }
        private Phase _phase = Phase.Driving;

        /// <summary>
        /// _crowd is filled by the spawn fiber, and _rioters is a subset taken from it at
        /// escalation. _officers and _cars are filled by the officer fiber, and End deletes
        /// everything in all of them.
        /// </summary>
        private List<Ped> _crowd = new List<Ped>();
        private List<Ped> _rioters = new List<Ped>();
        private List<Ped> _officers = new List<Ped>();
        private List<Vehicle> _cars = new List<Vehicle>();
        private List<Blip> _blips = new List<Blip>();
        private Vector3 _scenePos;

        /// <summary>
        /// Seconds left before the riot. It is set on acceptance and counted down only while
        /// Monitoring.
        /// </summary>
        private float _escalationTimer = -1f;
        private float _chantTimer = 0f;
        /// <summary>
        /// Set by the background fibers when they finish. _crowdSpawned gates leaving the Driving
        /// phase.
        /// </summary>
        private bool _crowdSpawned = false;
        private bool _officersSpawned = false;
        /// <summary>
        /// Set by ProcessDone and End. The spawn fibers check it after every yield and stop, and
        /// ProcessDone uses it to run only once.
        /// </summary>
        private bool _endTriggered = false;
        /// <summary>
        /// Counts rioters taken out of _rioters as dead, arrested or gone, and is shown to the
        /// player as progress.
        /// </summary>
        private int _dealt = 0;
        private Blip _areaBlip = null;
        private bool _escalationTriggered = false;

        private const int CROWD_SIZE = 10;
        private const int OFFICER_COUNT = 4;
        /// <summary>
        /// The player must come within 40 units, with the crowd already spawned, to start
        /// monitoring. Beyond 50 units while monitoring, a warning is shown.
        /// </summary>
        private const float ARRIVAL_DIST = 40f;
        private const float MONITOR_DIST = 50f;
        /// <summary>
        /// The escalation delay in seconds is drawn uniformly from this range on acceptance.
        /// </summary>
        private const float ESCALATION_MIN = 60f;
        private const float ESCALATION_MAX = 150f;

        private static readonly Vector3[] LOCATIONS = {
            new Vector3(404.76f,  -1971.56f, 29.06f),
            new Vector3(155.24f,  -1395.80f, 33.84f),
            new Vector3(179.56f,  -1596.81f, 33.45f),
            new Vector3(-128.36f, -1737.09f, 34.37f),
            new Vector3(50.99f,   -1672.04f, 31.89f)
        };

        private static readonly string[] PROTESTER_MODELS = {
            "a_m_y_street_01","a_m_y_street_02",
            "a_m_m_afriamer_01","a_m_m_afriamer_02",
            "a_f_y_eastsa_01","a_f_y_eastsa_02",
            "a_m_m_eastsa_01","a_m_m_eastsa_02",
            "a_m_o_genstreet_01"
        };

        private static readonly string[] CHANTS = {
            "~w~Crowd: \"No justice, no peace!\"",
            "~w~Crowd: \"Hands up, don't shoot!\"",
            "~w~Crowd: \"This is what democracy looks like!\"",
            "~w~Crowd: \"No more silence! No more violence!\"",
            "~w~Crowd: \"We won't stop until we get justice!\"",
            "~w~Crowd: \"The whole world is watching!\""
        };

        public override bool OnBeforeCalloutDisplayed()
        {
            // The scene is picked once per offer, and the same position is reused for blips,
            // spawning and every later distance check.
            _scenePos = LOCATIONS[new Random().Next(LOCATIONS.Length)];
            ShowCalloutAreaBlipBeforeAccepting(_scenePos, 50f);
            // The callout is not offered when the player is already within 15 units of the scene.
            AddMinimumDistanceCheck(15f, _scenePos);
            CalloutMessage = "Protest - South LA";
            CalloutAdvisory = "Large crowd reported in South LA. Proceed and monitor the situation.";
            CalloutPosition = _scenePos;
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            base.OnCalloutAccepted();
            Random rng = new Random();
            // With NextDouble at 0.5 this gives 60 + 0.5 * 90 = 105 seconds. The full range is 60
            // to just under 150.
            _escalationTimer = ESCALATION_MIN + (float)rng.NextDouble() * (ESCALATION_MAX - ESCALATION_MIN);
            // The first chant comes after 10 seconds of monitoring, and later ones every 12
            // seconds.
            _chantTimer = 10f;

            _areaBlip = new Blip(_scenePos, 20f)
            {
                Color = Color.Orange,
                Alpha = 0.51f,
                Name = "Protest"
            };

            Functions.PlayScannerAudio("Protest_LA_02");
            Game.DisplayNotification("3dtextures","mpgroundlogo_cops","~o~Protest~w~","South LA",
                "~b~Dispatch:~w~ Large crowd gathering in South LA. Proceed to the location and monitor the situation. ~y~Additional units are en route.");

            // Spawning runs on its own fiber so model loading does not stall acceptance. Process
            // waits on _crowdSpawned rather than on this call.
            GameFiber.StartNew(SpawnCrowd);
            return true;
        }

        private void SpawnCrowd()
        {
            Random rng = new Random();
            int spawned = 0;
            // Makes exactly CROWD_SIZE attempts. Invalid models, load failures and peds that fail
            // to spawn still advance the counter, so the crowd can end up smaller than ten and is
            // never topped up.
            while(spawned < CROWD_SIZE)
            {
                // Yielding on each attempt spreads spawning over frames. The _endTriggered check
                // stops the loop if the callout ended meanwhile.
                GameFiber.Yield();
                if(_endTriggered) return;
                string modelName = PROTESTER_MODELS[rng.Next(PROTESTER_MODELS.Length)];
                Model pedModel = new Model(modelName);
                if(!pedModel.IsValid)
                {
                    Game.LogTrivial("[Protest] Invalid model: " + modelName);
                    spawned++; continue;
                }
                pedModel.LoadAndWait();
                if(!pedModel.IsLoaded)
                {
                    Game.LogTrivial("[Protest] Failed to load model: " + modelName);
                    spawned++; continue;
                }

                // Places the ped at a random spot within 8 units of the scene center, with a
                // random heading from 0 to 359.
                Vector3 pos = _scenePos.Around(8f);
                Ped civilian = new Ped(pedModel, pos, rng.Next(360));
                if(!civilian.Exists()) { pedModel.Dismiss(); spawned++; continue; }

                civilian.IsPersistent = true;
                // Blocking permanent events makes the ped ignore what happens around it, so it
                // keeps its StandStill task until TriggerRiot clears this.
                civilian.BlockPermanentEvents = true;
                // Protesters use a 25 percent wanted chance. The flares below go to attempts 0, 3,
                // 6 and 9, so at most four peds, because the counter also counts failed attempts.
                PersonaHelper.SetRandomPersona(civilian, 25);

                // Give some protesters flares
                if(spawned % 3 == 0)
                    civilian.Inventory.GiveNewWeapon("WEAPON_FLARE", 3, false);

                // -1 keeps the ped standing still with no time limit.
                civilian.Tasks.StandStill(-1);
                _crowd.Add(civilian);
                // Dismissing the model only releases the loaded model. The ped itself stays, since
                // it was made persistent.
                pedModel.Dismiss();
                spawned++;
            }
            // This is set only after every attempt, so ProcessDriving cannot advance while
            // spawning is still under way.
            _crowdSpawned = true;
        }

        /// <summary>
        /// Called once, on the move from Driving to Monitoring. It returns at once and does its
        /// work on a new fiber.
        /// </summary>
        private void SpawnOfficers()
        {
            GameFiber.StartNew(delegate()
            {
                string[] officerModels = { "s_m_y_cop_01", "s_m_y_cop_01", "s_f_y_cop_01", "s_m_y_cop_01" };
                for(int i = 0; i < OFFICER_COUNT; i++)
                {
                    GameFiber.Yield();
                    if(_endTriggered) return;
                    // Spaces officers evenly on a 25-unit circle. i = 0 to 3 gives 0, 90, 180 and
                    // 270 degrees, so with the scene at (x, y), officer 1 stands near (x, y + 25).
                    float angle = ((float)i / OFFICER_COUNT) * 360f;
                    float rad = angle * (float)Math.PI / 180f;
                    Vector3 pos = new Vector3(
                        _scenePos.X + 25f * (float)Math.Cos(rad),
                        _scenePos.Y + 25f * (float)Math.Sin(rad),
                        _scenePos.Z
                    );
                    float groundZ;
                    // The point starts at the scene's height, so the ground height at that X and Y
                    // is looked up to set car and officer on the surface.
                    NativeFunction.Natives.GET_GROUND_Z_FOR_3D_COORD(pos.X, pos.Y, pos.Z, out groundZ, false);
                    pos = new Vector3(pos.X, pos.Y, groundZ);

                    // Spawn a police car for every second officer
                    if(i % 2 == 0)
                    {
                        // Only i = 0 and i = 2 get a car, so four officers share two cars. If the
                        // car model fails, it is skipped and the officer still spawns.
                        Model carModel = new Model("police");
                        if(carModel.IsValid)
                        {
                            carModel.LoadAndWait();
                            if(carModel.IsLoaded)
                            {
                                Vehicle car = new Vehicle(carModel, pos, angle);
                                car.IsPersistent = true;
                                // The sirens run during arrival and are switched off two seconds
                                // after the loop finishes.
                                car.IsSirenOn = true;
                                _cars.Add(car);
                            }
                            carModel.Dismiss();
                        }
                    }

                    Model officerModel = new Model(officerModels[i]);
                    if(!officerModel.IsValid) { Game.LogTrivial("[Protest] Invalid cop model: " + officerModels[i]); continue; }
                    officerModel.LoadAndWait();
                    if(!officerModel.IsLoaded) { Game.LogTrivial("[Protest] Failed to load cop model: " + officerModels[i]); continue; }

                    // The officer is placed within 2 units of the slot point rather than exactly
                    // on it, where the car may stand.
                    Ped officer = new Ped(officerModel, pos.Around(2f), angle + 180f);
                    if(!officer.Exists()) { officerModel.Dismiss(); continue; }
                    officer.IsPersistent = true;
                    _officers.Add(officer);
                    officerModel.Dismiss();
                }

                // Waits two seconds after the last officer spawns before silencing the sirens and
                // announcing the perimeter.
                GameFiber.Sleep(2000);
                foreach(Vehicle car in _cars)
                    if(car != null && car.Exists()) car.IsSirenOn = false;
                Game.DisplaySubtitle("~b~" + OFFICER_COUNT + " units~w~ on scene. Holding perimeter.", 4000);
                _officersSpawned = true;
            });
        }

        /// <summary>
        /// Runs every frame while the callout is active, and each phase handler decides when to
        /// advance _phase.
        /// </summary>
        public override void Process()
        {
            base.Process();
            switch(_phase)
            {
                case Phase.Driving:    ProcessDriving();    break;
                case Phase.Monitoring: ProcessMonitoring(); break;
                case Phase.Riot:       ProcessRiot();       break;
                case Phase.Done:       ProcessDone();       break;
            }
        }

        private void ProcessDriving()
        {
            Game.DisplayHelp("~b~Proceed to the protest location.");
            float dist = Game.LocalPlayer.Character.Position.DistanceTo(_scenePos);
            // Both checks are needed: a player who arrives before the crowd fiber finishes stays
            // in Driving until it does.
            if(dist < ARRIVAL_DIST && _crowdSpawned)
            {
                _phase = Phase.Monitoring;
                // Officer spawning is tied to this transition, so it happens only once.
                SpawnOfficers();
                Game.DisplayNotification("3dtextures","mpgroundlogo_cops","~o~On Scene~w~","Monitor the Crowd",
                    "~b~Dispatch:~w~ You have arrived. Additional units are pulling up. Monitor the crowd and keep things peaceful.");
            }
        }

        private void ProcessMonitoring()
        {
            Game.DisplayHelp("~g~Monitor the protest.~w~ Stay near the crowd.");

            // FrameTime is the last frame's length in seconds, so these timers count down in real
            // seconds at any frame rate.
            _chantTimer -= Game.FrameTime;
            if(_chantTimer <= 0f)
            {
                var rng = new Random();
                Game.DisplaySubtitle(CHANTS[rng.Next(CHANTS.Length)], 4000);
                _chantTimer = 12f;
            }

            // Straying only shows a warning. It neither stops nor pauses the escalation countdown.
            if(Game.LocalPlayer.Character.Position.DistanceTo(_scenePos) > MONITOR_DIST)
                Game.DisplaySubtitle("~r~Warning:~w~ Stay closer to the crowd!", 1500);

            // The flag makes the riot fire only once, even though the timer stays below zero
            // afterwards.
            if(!_escalationTriggered)
            {
                _escalationTimer -= Game.FrameTime;
                if(_escalationTimer <= 0f)
                {
                    _escalationTriggered = true;
                    TriggerRiot();
                }
            }
        }

        /// <summary>
        /// Switches to Riot first so the next frame runs ProcessRiot. The orange area blip is
        /// removed, since rioters get their own blips.
        /// </summary>
        private void TriggerRiot()
        {
            _phase = Phase.Riot;

            if(_areaBlip != null && _areaBlip.Exists()) _areaBlip.Delete();

            Random rng = new Random();
            // Only the first five crowd entries are checked. An entry that is null or gone is
            // skipped without a replacement, so there can be fewer than five rioters. A crowd of
            // three gives at most three.
            int turnCount = Math.Min(5, _crowd.Count);

            for(int i = 0; i < turnCount; i++)
            {
                Ped p = _crowd[i];
                if(p == null || !p.Exists()) continue;
                // Clears the block set at spawn so the ped stops ignoring events around it.
                p.BlockPermanentEvents = false;

                // Roughly half of the rioters get a bat, which is equipped at once.
                if(rng.Next(0, 2) == 0)
                {
                    p.Inventory.GiveNewWeapon("WEAPON_BAT", 1, true);
                }

                p.Tasks.FightAgainst(Game.LocalPlayer.Character);

                Blip b = p.AttachBlip();
                b.Color = Color.OrangeRed;
                b.Scale = 0.8f;
                b.Name = "Rioter";
                _blips.Add(b);
                // Rioters also stay in _crowd, so End may meet the same ped twice. Its Exists
                // checks skip the second delete.
                _rioters.Add(p);
            }

            int next = 0;
            foreach(Ped o in _officers)
            {
                if(o == null || !o.Exists() || o.IsDead) continue;
                o.BlockPermanentEvents = false;
                // Officers are spread over rioters round-robin: with four officers and three
                // rioters, next runs 0 to 3 and picks rioters 0, 1, 2, 0. With no rioters, no
                // officer gets a fight task.
                Ped r = _rioters.Count > 0 ? _rioters[next++ % _rioters.Count] : null;
                if(r != null && r.Exists()) o.Tasks.FightAgainst(r);
            }

            Functions.PlayScannerAudio("Protest_LA");
            Game.DisplayNotification("3dtextures","mpgroundlogo_cops","~r~RIOT~w~","Protest Escalated",
                "~b~Dispatch:~w~ ~r~Crowd has turned violent!~w~ Rioters attacking officers and civilians. Arrest or neutralize all rioters.");
        }

        /// <summary>
        /// Runs every frame during the riot. Each rioter is counted once, when it dies, is arrested
        /// or stops existing.
        /// </summary>
        private void ProcessRiot()
        {
            Game.DisplayHelp("~r~Riot!~w~ Arrest rioters and neutralize Molotov throwers.");
            // Loops over a copy because rioters are removed from _rioters inside the loop.
            foreach(Ped r in _rioters.ToList())
            {
                if(r == null) continue;
                if(!r.Exists() || r.IsDead || Functions.IsPedArrested(r))
                {
                    _dealt++;
                    _rioters.Remove(r);
                    Game.DisplaySubtitle("~g~Rioter down~w~ (" + _dealt + " / 5)", 2500);
                }
            }

            // Done needs both an empty rioter list and at least one rioter counted, so a riot that
            // began with no rioters stays in this phase.
            if(_rioters.Count == 0 && _dealt > 0)
            {
                _phase = Phase.Done;
                Game.DisplayNotification("3dtextures","mpgroundlogo_cops","~g~Riot Contained~w~","",
                    "~b~Dispatch:~w~ All rioters neutralized. Crowd is dispersing. Good work.");
            }
        }

        /// <summary>
        /// Runs only once because of _endTriggered. The six-second wait before End happens on a
        /// separate fiber, so Process is not blocked meanwhile.
        /// </summary>
        private void ProcessDone()
        {
            if(_endTriggered) return;
            _endTriggered = true;
            Functions.PlayScannerAudioUsingPosition("Code4_LA", _scenePos);
            GameFiber.StartNew(delegate()
            {
                GameFiber.Sleep(6000);
                End();
            });
        }

        /// <summary>
        /// Setting _endTriggered first makes any spawn fiber still running stop at its next check.
        /// Entities are deleted outright, not dismissed, so the whole scene disappears at once.
        /// </summary>
        public override void End()
        {
            _endTriggered = true;
            if(_areaBlip != null && _areaBlip.Exists()) _areaBlip.Delete();
            foreach(Blip b in _blips) if(b != null && b.Exists()) b.Delete();
            foreach(Ped p in _crowd)   if(p != null && p.Exists()) p.Delete();
            foreach(Ped p in _rioters) if(p != null && p.Exists()) p.Delete();
            foreach(Ped p in _officers)if(p != null && p.Exists()) p.Delete();
            foreach(Vehicle v in _cars)if(v != null && v.Exists()) v.Delete();
            // Clearing the lists after deletion leaves nothing for a repeated call to touch.
            _crowd.Clear(); _rioters.Clear(); _officers.Clear(); _cars.Clear(); _blips.Clear();
            base.End();
        }
    }
}
