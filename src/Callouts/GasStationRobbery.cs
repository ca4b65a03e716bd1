/*
 * An LSPD First Response callout that stages an armed robbery at one fixed gas station. Before
 * display it sets the position, preview blip and scanner audio. On acceptance it spawns two armed
 * suspects with randomized personas and a routed area blip. Each Process call checks the player's
 * distance: within 60 units the blip goes, the suspects attack and join a pursuit. Once both
 * suspects are gone, dead or arrested, End dismisses them and announces Code 4, so Process relies
 * on the fields OnCalloutAccepted filled.
 */
using System;
using System.Drawing;
using LSPD_First_Response.Engine.Scripting.Entities;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using Rage;
using Rage.Native;

namespace LAcallouts.Callouts
{
    [CalloutInfo("Gas Station Robbery (Davis)", CalloutProbability.Medium)]
    public class GasStationRobbery : Callout
    {
        /// <summary>
        /// Both suspects are created in OnCalloutAccepted and then read by Process on every call
        /// and by End during cleanup.
        /// </summary>
        private Ped _suspect1;
        private Ped _suspect2;
        private Vector3 _gasStationPos;
        private Blip _areaBlip;
        private LHandle _pursuit;
        /// <summary>
        /// Latches the arrival branch so the attack and pursuit setup run once, not on every call
        /// while the player stays within 60 units.
        /// </summary>
        private bool _hasArrived = false;

        public override bool OnBeforeCalloutDisplayed()
        {
            _gasStationPos = new Vector3(-70.9f, -1761.9f, 29.53f);
            ShowCalloutAreaBlipBeforeAccepting(_gasStationPos, 30f);
            // The preview blip and the minimum distance check share a 30 unit radius, so the
            // callout is not offered while the player is already that close.
            AddMinimumDistanceCheck(30f, _gasStationPos);

            CalloutMessage = "Armed Gas Station Robbery";
            CalloutPosition = _gasStationPos;

            Functions.PlayScannerAudio("GAS_STATION_ROBBERY_01_LA");
            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            _suspect1 = new Ped("G_M_Y_FAMCA_01", _gasStationPos, 0);
            // Offset by 2 units on X and Y so the two suspects do not spawn on the same point.
            _suspect2 = new Ped("G_M_Y_BALLAORIG_01", _gasStationPos + new Vector3(2, 2, 0), 0);

            foreach (Ped p in new[] { _suspect1, _suspect2 })
            {
                // Persistence keeps the game from removing the peds early, and blocking permanent
                // events keeps them from reacting on their own before Process gives them the fight
                // task.
                p.IsPersistent = true;
                p.BlockPermanentEvents = true;
                p.Inventory.GiveNewWeapon("WEAPON_ASSAULTRIFLE", 500, true);
                p.Accuracy = 75;
                NativeFunction.Natives.SET_PED_COMBAT_ABILITY(p, 2);
                NativeFunction.Natives.SET_PED_COMBAT_ATTRIBUTES(p, 46, true);
                NativeFunction.Natives.SET_PED_COMBAT_ATTRIBUTES(p, 0, false);
            }

            // The accepted blip is wider than the 30 unit preview and routes the player to the
            // station.
            _areaBlip = new Blip(_gasStationPos, 40f);
            _areaBlip.Color = Color.Yellow;
            _areaBlip.Alpha = 0.5f;
            _areaBlip.EnableRoute(Color.Yellow);

            // Names are drawn independently for each suspect, so both can get the same name, and
            // entries that repeat in a list are drawn more often.
            string[] firstNames = new[] { "Darnell", "Marcus", "Tyrone", "Andre", "DeShawn", "James", "Robert", "Michael", "David", "Christopher", "Anthony", "Jerome", "Maurice", "Terrence", "Brandon", "Kevin", "Brian", "Jason", "Matthew", "Joshua", "Daniel", "William", "Joseph", "Charles", "Donald", "Ronald", "Paul", "Steven", "Andrew", "Edward", "George", "Kenneth", "Raymond", "Patrick", "Dennis", "Jerry", "Tyler", "Aaron", "Jose", "Adam", "Henry", "Douglas", "Zachary", "Peter", "Kyle", "Eric", "Bernard", "Leroy", "Clarence", "Luther", "Willie", "Melvin", "Curtis", "Nathaniel", "Cecil", "Harvey", "Otis", "Horace", "Edgar", "Alvin", "Clifton", "Elmer", "Emmett", "Freddie", "Garfield", "Gus", "Ira", "Isaac", "Ivan", "Jasper", "Jefferson", "Jeremiah", "Jeremy", "Jermaine", "Jerrold", "Jessie", "Jimmy", "Joaquin", "Jody", "Joel", "Jonah", "Jonathan", "Jordy", "Jory", "Jude", "Jules", "Julian", "Julius" };
            string[] surnames = new[] { "Johnson", "Williams", "Davis", "Jackson", "Thompson", "Miller", "Wilson", "Moore", "Taylor", "Anderson", "Thomas", "Jackson", "White", "Harris", "Martin", "Thompson", "Garcia", "Martinez", "Robinson", "Clark", "Rodriguez", "Lewis", "Lee", "Walker", "Hall", "Allen", "Young", "Hernandez", "King", "Wright", "Lopez", "Hill", "Scott", "Green", "Adams", "Nelson", "Carter", "Roberts", "Phillips", "Campbell", "Parker", "Evans", "Edwards", "Collins", "Reeves", "Stewart", "Morris", "Rogers", "Cook", "Morgan", "Peterson", "Cooper", "Reed", "Bell", "Gomez", "Murray", "Freeman", "Wells", "Webb", "Simpson", "Stevens", "Tucker", "Porter", "Hunter", "Hicks", "Crawford", "Henry", "Boyd", "Mason", "Moreno", "Kennedy", "Warren", "Dixon", "Ramos", "Reeves", "Burns", "Gordon", "Shaw", "Holmes", "Rice", "Robertson", "Hunt", "Black", "Daniels", "Palmer", "Mills", "Nicholson", "Grant", "Knight" };

            // One Random instance serves both suspects, so their draws come from a single
            // sequence.
            Random rnd = new Random();

            foreach (Ped p in new[] { _suspect1, _suspect2 })
            {
                string firstName = firstNames[rnd.Next(firstNames.Length)];
                string surname = surnames[rnd.Next(surnames.Length)];
                Persona persona = Persona.FromExistingPed(p);

                persona.Forename = firstName;
                persona.Surname = surname;
                persona.Gender = LSPD_First_Response.Gender.Male;
                // Year is 1988 to 1997 and month 1 to 12, since Next excludes its upper bound; day
                // stops at 28 so every month, February included, gives a valid date.
                persona.Birthday = new DateTime(1988 + rnd.Next(0, 10), rnd.Next(1, 13), rnd.Next(1, 29));

                ELicenseState[] licenseStates =
                    new[]
                    {
                        ELicenseState.None,
                        ELicenseState.Suspended,
                        ELicenseState.Expired,
                        ELicenseState.Valid
                    };
                // Each of the four license states is equally likely.
                persona.ELicenseState = licenseStates[rnd.Next(licenseStates.Length)];

                // TimesStopped falls in 4 to 10, Wanted is true for draws 0 to 19 of 0 to 99
                // (about 20%), and Citations falls in 5 to 9.
                persona.TimesStopped = rnd.Next(4, 11);
                persona.Wanted = rnd.Next(0, 100) < 20;
                persona.Citations = rnd.Next(5, 10);

                Functions.SetPersonaForPed(p, persona);
            }

            Functions.PlayScannerAudio("Heavily_Armed_LA");
            Game.DisplayNotification("~r~Dispatch:~s~ Reports of a ~y~211 (Robbery)~s~ at the LTD Gasoline in Davis. Suspects are heavily armed!");

            return base.OnCalloutAccepted();
        }

        public override void Process()
        {
            base.Process();

            if (!_hasArrived && Game.LocalPlayer.Character.DistanceTo(_gasStationPos) < 60f)
            {
                _hasArrived = true;
                if (_areaBlip.Exists()) _areaBlip.Delete();

                _suspect1.Tasks.FightAgainst(Game.LocalPlayer.Character);
                _suspect2.Tasks.FightAgainst(Game.LocalPlayer.Character);

                _pursuit = Functions.CreatePursuit();
                Functions.AddPedToPursuit(_pursuit, _suspect1);
                Functions.AddPedToPursuit(_pursuit, _suspect2);
                Functions.SetPursuitIsActiveForPlayer(_pursuit, true);

                Game.DisplaySubtitle("~r~Suspect:~s~ LAPD! Blast 'em!", 4000);
            }

            // Exists is tested first so IsDead and the arrest check are skipped for a ped that has
            // been deleted; this runs on every call, before arrival too.
            bool suspect1DealtWith = !_suspect1.Exists() || _suspect1.IsDead || Functions.IsPedArrested(_suspect1);
            bool suspect2DealtWith = !_suspect2.Exists() || _suspect2.IsDead || Functions.IsPedArrested(_suspect2);

            if (suspect1DealtWith && suspect2DealtWith)
            {
                End();
            }
        }

        public override void End()
        {
            // Null and Exists checks cover End running before the peds or blip were created, and
            // the blip already deleted on arrival; Dismiss hands the suspects back to the game for
            // cleanup.
            if (_suspect1 != null && _suspect1.Exists()) _suspect1.Dismiss();
            if (_suspect2 != null && _suspect2.Exists()) _suspect2.Dismiss();
            if (_areaBlip != null && _areaBlip.Exists()) _areaBlip.Delete();

            Functions.PlayScannerAudio("Code4_LA");
            Game.DisplayNotification("~b~Dispatch:~s~ Gas station robbery cleared. Code 4.");
            base.End();
        }
    }
}
