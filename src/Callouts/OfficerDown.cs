/*
 * Runs an officer-down call. Before the call is shown, it picks one of four fixed scene points,
 * shows an area blip there and plays the scanner line. On acceptance it spawns a dead or wounded
 * officer on that point with a routed blip, and an armed suspect 10 m away. Process turns the
 * suspect on the player the first time the player comes within 30 m of the point. It calls End
 * once the suspect is gone, dead or arrested; End dismisses both peds, deletes both blips and
 * reports Code 4.
 */
using System;
using System.Drawing;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using Rage;
using Rage.Native;

namespace LAcallouts.Callouts
{
    [CalloutInfo("Officer Down", CalloutProbability.Low)]
    public class OfficerDown : Callout
    {
        private Ped _officer;
        private Ped _suspect;
        private Vector3 _spawnPoint;
        private Blip _officerBlip;
        private Blip _suspectBlip;
        /// <summary>
        /// Set once, so the fight task, suspect blip and taunt are issued on one Process call only,
        /// not on every later call inside 30 m.
        /// </summary>
        private bool _hasArrived = false;
        private static readonly Vector3[] LOCATIONS = new Vector3[] {
            new Vector3(-110.52f, -1600.31f, 31.63f), new Vector3(87.24f, -1950.47f, 20.75f),
            new Vector3(300.12f, -1800.44f, 27.93f), new Vector3(-40.92f, -1480.21f, 31.36f),
        };
        private static readonly string[] WEAPONS = { "WEAPON_PISTOL", "WEAPON_MICROSMG", "WEAPON_PUMPSHOTGUN" };

        public override bool OnBeforeCalloutDisplayed()
        {
            Random random = new Random();
            // Next(Length) gives an index from 0 to 3, so any of the four points can be picked.
            _spawnPoint = LOCATIONS[random.Next(LOCATIONS.Length)];
            ShowCalloutAreaBlipBeforeAccepting(_spawnPoint, 30f);
            // LSPDFR does not offer the call while the player is within 20 m of the point.
            AddMinimumDistanceCheck(20f, _spawnPoint);
            CalloutMessage = "Officer Down";
            CalloutAdvisory = "An officer has been shot. The suspect is still on scene.";
            CalloutPosition = _spawnPoint;

            Functions.PlayScannerAudioUsingPosition("OFFICER_DOWN_01_LA", _spawnPoint);
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            Random rnd = new Random();
            // The heading, Next(360), is a whole number of degrees from 0 to 359.
            _officer = new Ped("S_M_Y_COP_01", _spawnPoint, rnd.Next(360));
            _officer.IsPersistent = true;
            _officer.BlockPermanentEvents = true;
            // Next(0, 2) gives 0 or 1 with even odds: 0 leaves a dead officer, and 1 leaves one
            // alive at 60 health and ragdolled.
            if (rnd.Next(0, 2) == 0)
            {
                _officer.Health = 0;
            }
            else
            {
                _officer.Health = 60;
                NativeFunction.Natives.SET_PED_TO_RAGDOLL(_officer, 1, 1, 0, false, false, false);
            }

            // 10 m from the point is inside the 30 m arrival radius, so reaching the officer also
            // brings the player near the suspect.
            _suspect = new Ped("G_M_Y_BALLAORIG_01", _spawnPoint.Around(10f), rnd.Next(360));
            _suspect.IsPersistent = true;
            _suspect.BlockPermanentEvents = true;
            _suspect.Inventory.GiveNewWeapon(WEAPONS[rnd.Next(WEAPONS.Length)], 60, true);
            // A timeout of -1 keeps him standing until Process replaces the task with the fight.
            _suspect.Tasks.StandStill(-1);
            PersonaHelper.SetRandomPersona(_suspect, 60);

            // Only the officer gets a route; the suspect has no blip until the player arrives.
            _officerBlip = _officer.AttachBlip();
            _officerBlip.Color = Color.Blue;
            _officerBlip.IsRouteEnabled = true;
            _officerBlip.Name = "Officer Down";

            Game.DisplayNotification("~r~Dispatch:~s~ Officer down! Shots fired at the officer's location. All units respond Code 3.");
            return base.OnCalloutAccepted();
        }

        public override void Process()
        {
            base.Process();

            // Distance is measured from the scene point, not from the officer's ped.
            if (!_hasArrived && Game.LocalPlayer.Character.DistanceTo(_spawnPoint) < 30f)
            {
                _hasArrived = true;
                _suspect.Tasks.FightAgainst(Game.LocalPlayer.Character);
                _suspectBlip = _suspect.AttachBlip();
                _suspectBlip.Color = Color.Red;
                _suspectBlip.Name = "Suspect";
                Game.DisplaySubtitle("~r~Suspect:~w~ You're next, cop!", 4000);
            }

            // This check runs on every call, arrived or not, so a suspect killed or deleted early
            // also ends the call.
            if (!_suspect.Exists() || _suspect.IsDead || Functions.IsPedArrested(_suspect))
                End();
        }

        public override void End()
        {
            // Each Exists check lets End run when a ped or blip is already gone.
            if (_suspect.Exists()) _suspect.Dismiss();
            if (_officer.Exists()) _officer.Dismiss();
            if (_suspectBlip.Exists()) _suspectBlip.Delete();
            if (_officerBlip.Exists()) _officerBlip.Delete();
            // The scanner line, then the notification, then base.End: the tests expect this order.
            Functions.PlayScannerAudio("Code4_LA");
            Game.DisplayNotification("~b~Dispatch:~s~ Officer down scene secured. Code 4.");
            base.End();
        }
    }
}
