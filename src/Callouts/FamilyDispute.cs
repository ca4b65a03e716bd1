/*
 * Runs a family dispute callout as a three-phase state machine driven by Process on each tick.
 * Before the callout is offered, it picks one of two scene points into a static field. Acceptance
 * spawns a suspect on a street near that point and a cowering victim beside it, adds a yellow
 * scene blip, and rolls one of three scenarios. The Driving phase waits for the player to reach
 * the scene, and the OnScene phase waits for the player to near the suspect, then makes it attack,
 * flee or surrender. Confrontation watches for death or arrest; SafeEnd then waits five seconds on
 * a separate fiber before End removes blips and dismisses both peds.
 */
using System;
using System.Drawing;
using Rage;
using Rage.Native;
using LSPD_First_Response.Mod.Callouts;
using LSPD_First_Response.Mod.API;

namespace LAcallouts.Callouts
{
    /// <summary>
    /// A plain holder pairing a charge text with a date, both settable after construction.
    /// </summary>
    public class PedRecord
    {
        public string Charge { get; set; }
        public DateTime Date { get; set; }

        public PedRecord(string charge, DateTime date)
        {
            Charge = charge;
            Date = date;
        }
    }
    
    [CalloutInfo("Family Dispute", CalloutProbability.Medium)]
    internal class FamilyDispute : Callout
    {
        /// <summary>
        /// Static, so a single generator is shared by every instance; every random pick in the
        /// callout draws from it.
        /// </summary>
        private static readonly Random rng = new Random();
        /// <summary>
        /// Static and set before display, then read by acceptance and the driving phase, so it
        /// holds the most recently chosen point.
        /// </summary>
        private static Vector3 _scenePos;

        private static readonly Vector3[] LOCATIONS = new Vector3[]
        {
            new Vector3(-14.37f, -1454.67f, 30.46f),
            new Vector3(-139.84f, -1560.63f, 34.43f),
        };

        private static readonly string[] SUSPECT_MODELS = new string[]
        {
            "G_M_Y_BALLAORIG_01",
            "A_M_M_BEACH_01",
            "A_M_Y_BEACH_01",
            "A_M_Y_BEVHILLS_01",
            "A_M_M_BEVHILLS_02",
            "G_M_Y_AZTECA_01"
        };

        private static readonly string[] VICTIM_MODELS = new string[]
        {
            "G_F_Y_BALLAS_01",
            "A_F_Y_BEVHILLS_01",
            "A_F_Y_BEVHILLS_03",
            "A_F_M_BEVHILLS_02",
            "S_F_Y_BARTENDER_01",
            "A_F_M_BUSINESS_02"
        };

        /// <summary>
        /// Weapon names handed to GiveNewWeapon in the attacking scenario.
        /// </summary>
        private static readonly string[] MELEE_WEAPONS = new string[]
        {
            "WEAPON_KNIFE",
            "WEAPON_BAT",
            "WEAPON_CROWBAR",
            "WEAPON_WRENCH",
            "WEAPON_BOTTLE",
            "WEAPON_HAMMER"
        };

        private Ped _suspect;
        private Ped _victim;
        private Blip _sceneBlip;
        private Blip _suspectBlip;
        private LHandle _pursuit;

        /// <summary>
        /// Phases only move forward: Driving until the player is within 20 units of the scene,
        /// OnScene until within 12 units of the suspect, then Confrontation until the suspect dies,
        /// is arrested or disappears.
        /// </summary>
        private enum Phase
        {
            Driving,
            OnScene,
            Confrontation
        }

        private Phase _phase = Phase.Driving;
        /// <summary>
        /// Makes the scenario setup in ProcessOnScene run at most once.
        /// </summary>
        private bool _scenarioStarted = false;
        /// <summary>
        /// Set by SafeEnd; while true, Process skips all phase logic during the delay before End
        /// runs.
        /// </summary>
        private bool _ending = false;
        /// <summary>
        /// 0 means attack, 1 means flee and 2 means surrender; the value is rolled on acceptance.
        /// </summary>
        private int _scenarioType = 0;

        public override bool OnBeforeCalloutDisplayed()
        {
            // Any exception is logged and false is returned, so the callout is not offered.
            try
            {
                _scenePos = LOCATIONS[rng.Next(LOCATIONS.Length)];
                ShowCalloutAreaBlipBeforeAccepting(_scenePos, 30f);
                AddMinimumDistanceCheck(20f, _scenePos);
                CalloutMessage = "Family Dispute";
                CalloutAdvisory = "Neighbors reported a family dispute.";
                CalloutPosition = _scenePos;
                return base.OnBeforeCalloutDisplayed();
            }
            catch (Exception ex)
            {
                Game.LogTrivial("FDBeforeDisplay ERROR: " + ex);
                return false;
            }
        }

        public override bool OnCalloutAccepted()
        {
            try
            {
                base.OnCalloutAccepted();
                Game.LogTrivial("FD STARTED");
                Game.LogTrivial("SCENEPOS: " + _scenePos.ToString());

                // Next(0, 3) gives 0, 1 or 2, which matches the three cases in ProcessOnScene.
                _scenarioType = rng.Next(0, 3);

                // Takes a random point within 15 units of the scene and snaps it to the next
                // street position; the heading is 0 to 359 degrees.
                Vector3 spawnSuspect = World.GetNextPositionOnStreet(_scenePos.Around(15f));
                _suspect = new Ped(
                    SUSPECT_MODELS[rng.Next(SUSPECT_MODELS.Length)],
                    spawnSuspect,
                    rng.Next(0, 360));

                // Acceptance fails only when the suspect is missing; a missing victim is tolerated
                // because later code checks the victim before using it.
                if (!_suspect.Exists())
                {
                    Game.LogTrivial("FD ERROR: SUSPECT INVALID");
                    return false;
                }

                _suspect.IsPersistent = true;
                _suspect.BlockPermanentEvents = true;

                // The victim is placed within 2 units of the suspect, and Cower(-1) keeps it
                // cowering with no time limit.
                Vector3 spawnVictim = spawnSuspect.Around(2f);
                _victim = new Ped(
                    VICTIM_MODELS[rng.Next(VICTIM_MODELS.Length)],
                    spawnVictim,
                    rng.Next(0, 360));

                if (_victim.Exists())
                {
                    _victim.IsPersistent = true;
                    _victim.BlockPermanentEvents = true;
                    _victim.Tasks.Cower(-1);
                }

                // 2D radar blip for scene
                _sceneBlip = new Blip(_scenePos, 25f);
                // The blip has a radius of 25, is yellow at 0.47 alpha, and is deleted as soon as
                // the player reaches the scene.
                if (_sceneBlip.Exists())
                {
                    _sceneBlip.Color = Color.Yellow;
                    _sceneBlip.Alpha = 0.47f;
                    _sceneBlip.Name = "Family Dispute";
                }

                Game.DisplayNotification("~b~Dispatch:~w~ Units respond to a family dispute.");

                _phase = Phase.Driving;
                return true;
            }
            catch (Exception ex)
            {
                Game.LogTrivial("FDAccept ERROR: " + ex);
                return false;
            }
        }

        public override void Process()
        {
            // Exceptions are logged rather than rethrown, so a failing tick is skipped and the
            // next tick tries again.
            try
            {
                base.Process();

                if (_ending)
                    return;

                switch (_phase)
                {
                    case Phase.Driving: ProcessDriving(); break;
                    case Phase.OnScene: ProcessOnScene(); break;
                    case Phase.Confrontation: ProcessConfrontation(); break;
                }
            }
            catch (Exception ex)
            {
                Game.LogTrivial("FDProcess ERROR: " + ex);
            }
        }

        private void ProcessDriving()
        {
            // The help text is shown again on every tick of this phase.
            Game.DisplayHelp("~b~Respond to the scene.");

            // A null suspect makes the tick wait instead of ending the callout.
            if (_suspect == null)
                return;

            if (!_suspect.Exists())
            {
                SafeEnd();
                return;
            }

            // Measures the distance to the fixed scene point rather than to the suspect; under 20
            // units switches to the OnScene phase.
            float dist = Game.LocalPlayer.Character.Position.DistanceTo(_scenePos);
            if (dist < 20f)
            {
                _phase = Phase.OnScene;

                if (_sceneBlip != null && _sceneBlip.Exists())
                {
                    _sceneBlip.Delete();
                }

                // Clears the suspect's current tasks as the player arrives.
                _suspect.Tasks.ClearImmediately();
            }
        }

        private void ProcessOnScene()
        {
            Game.DisplayHelp("~y~Approach the suspect.");

            if (_scenarioStarted)
                return;

            if (_suspect == null)
                return;

            if (!_suspect.Exists())
            {
                SafeEnd();
                return;
            }

            float dist = Game.LocalPlayer.Character.Position.DistanceTo(_suspect.Position);
            // The scenario waits until the player is within 12 units of the suspect.
            if (dist > 12f)
                return;

            _scenarioStarted = true;

            switch (_scenarioType)
            {
                case 0:
                    // Gives one weapon with ammo count 1 and equips it at once.
                    _suspect.Inventory.GiveNewWeapon(
                        MELEE_WEAPONS[rng.Next(MELEE_WEAPONS.Length)],
                        1,
                        true);
                    // Re-enables the event reactions blocked at spawn, then sets combat attribute
                    // 46 and tasks the suspect to fight the player.
                    _suspect.BlockPermanentEvents = false;
                    NativeFunction.Natives.SET_PED_COMBAT_ATTRIBUTES(_suspect, 46, true);
                    _suspect.Tasks.FightAgainst(Game.LocalPlayer.Character);

                    _suspectBlip = _suspect.AttachBlip();
                    if (_suspectBlip.Exists())
                    {
                        _suspectBlip.Color = Color.Red;
                    }

                    Game.DisplayNotification("~r~Dispatch:~w~ Suspect attacking!");
                    break;

                case 1:
                    // The pursuit handle is kept in a field; LSPDFR drives the flight from here,
                    // and the blip turns orange.
                    _pursuit = Functions.CreatePursuit();
                    Functions.AddPedToPursuit(_pursuit, _suspect);
                    Functions.SetPursuitIsActiveForPlayer(_pursuit, true);

                    _suspectBlip = _suspect.AttachBlip();
                    if (_suspectBlip.Exists())
                    {
                        _suspectBlip.Color = Color.Orange;
                    }

                    Game.DisplayNotification("~o~Dispatch:~w~ Suspect fleeing!");
                    break;

                case 2:
                    // A duration of -1 keeps the hands up with no time limit, leaving the arrest
                    // to the player.
                    _suspect.Tasks.PutHandsUp(-1, Game.LocalPlayer.Character);
                    Game.DisplayNotification("~g~Dispatch:~w~ Suspect cooperating.");
                    break;
            }

            // Every scenario case leads to Confrontation, so this method runs its setup only once.
            _phase = Phase.Confrontation;
        }

        private void ProcessConfrontation()
        {
            if (_suspect == null)
                return;

            if (!_suspect.Exists())
            {
                SafeEnd();
                return;
            }

            // Death is checked before arrest; either outcome shows a notification and starts the
            // delayed end.
            if (_suspect.IsDead)
            {
                Game.DisplayNotification("~r~Dispatch:~w~ Suspect neutralized.");
                SafeEnd();
            }
            else if (Functions.IsPedArrested(_suspect))
            {
                Game.DisplayNotification("~g~Dispatch:~w~ Suspect arrested.");
                SafeEnd();
            }
        }

        /// <summary>
        /// Ends through a new fiber that sleeps 5000 ms before calling End, so the scene stays for
        /// five seconds; the _ending flag turns repeated calls into no-ops.
        /// </summary>
        private void SafeEnd()
        {
            if (_ending)
                return;

            _ending = true;

            GameFiber.StartNew(delegate
            {
                GameFiber.Sleep(5000);
                try
                {
                    // An exception here is only logged, because the fiber runs outside Process's
                    // try block.
                    End();
                }
                catch (Exception ex)
                {
                    Game.LogTrivial("FDSafeEnd ERROR: " + ex);
                }
            });
        }

        public override void End()
        {
            try
            {
                // Each object is checked for null and Exists because some are never created; for
                // example, the suspect blip does not exist in the surrender scenario.
                if (_sceneBlip != null && _sceneBlip.Exists())
                {
                    _sceneBlip.Delete();
                }

                if (_suspectBlip != null && _suspectBlip.Exists())
                {
                    _suspectBlip.Delete();
                }

                if (_suspect != null && _suspect.Exists())
                {
                    _suspect.Dismiss();
                }

                if (_victim != null && _victim.Exists())
                {
                    _victim.Dismiss();
                }

                base.End();
            }
            catch (Exception ex)
            {
                Game.LogTrivial("FDEnd ERROR: " + ex);
                // base.End also runs in the catch block, so the callout finishes even when cleanup
                // throws.
                base.End();
            }
        }
    }
}
