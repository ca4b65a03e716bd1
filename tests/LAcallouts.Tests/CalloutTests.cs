/*
 * Drives each callout through a HostSession built fresh in every test. Accept starts the named
 * callout and returns its printed lines, and Type sends host commands such as tick, goto, arrest,
 * kill and aim and returns the lines printed. The tests check that text together with the peds'
 * recorded tasks and weapons, and the blips, personas and pursuits. Where a callout picks its
 * reaction at random, the assertion accepts every branch and passes the output as the failure
 * message.
 */
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using LSPD_First_Response;
using LSPD_First_Response.Mod.API;
using Rage;
using Xunit;

namespace LAcallouts.Tests
{
    // Each callout from start to its end, through stubs/Host, as a player would take it.
    public class CalloutTests
    {
        /// <summary>
        /// This is the task text the stub PedTasks stores for FightAgainst aimed at the player's
        /// ped, which Game.Reset makes with model PLAYER_ZERO; matching the whole string checks the
        /// target as well as the task.
        /// </summary>
        private const string FightingThePlayer = "FightAgainst(Ped #1 PLAYER_ZERO)";

        [Fact]
        public void ActiveShooterFightsANearbyPlayerOnceHisTaskEnds()
        {
            HostSession host = new HostSession();
            string accepted = host.Accept("Active Shooter");
            Ped suspect = host.Suspect;

            // Assert.Single fails unless exactly one weapon was given, and returns that entry;
            // GiveNewWeapon writes it as name, ammo and equipped mark, hence StartsWith.
            Assert.StartsWith("WEAPON_ASSAULTRIFLE", Assert.Single(suspect.Inventory.Weapons));
            Assert.Equal(Gender.Male, Functions.GetPersonaForPed(suspect).Gender);
            Assert.Equal(Color.Red, Assert.Single(host.Blips).Color);
            Assert.Contains("[pursuit] AI disabled for " + suspect + ": True", accepted);

            // The first tick runs before the player moves, so the fight only starts after the
            // player goes to the suspect and another tick runs.
            host.Type("tick", "goto " + suspect.Number, "tick");
            Assert.Equal(FightingThePlayer, suspect.Tasks.Current);

            string end = host.Type("arrest " + suspect.Number, "tick");
            // One Contains over joined lines also checks their order: scanner, then notification,
            // then the host's end line.
            Assert.Contains("[scanner] Code4_LA\n[notification] ~b~Dispatch:~s~ Active shooter neutralised.\n[host] callout ended: Active Shooter", end);
            // A dismissed suspect shows here as IsPersistent back at false.
            Assert.False(suspect.IsPersistent);
            Assert.Empty(host.Blips);
        }

        [Fact]
        public void ArrestWarrantSuspectFleesOrGivesUpNearThePlayer()
        {
            HostSession host = new HostSession();
            host.Accept("Arrest Warrant Service");
            Ped suspect = host.Suspect;
            Assert.True(Functions.GetPersonaForPed(suspect).Wanted);
            // A tick while the player is still away must show no subtitle, so the suspect's
            // reaction waits for the player.
            Assert.DoesNotContain("[subtitle]", host.Type("tick"));

            string near = host.Type("goto " + suspect.Number, "tick");
            // The call picks flight or surrender; each branch has its own signs.
            Assert.True(near.Contains("[pursuit] #1 active for the player: True") && near.Contains("You ain't taking me today")
                || suspect.Tasks.Current.StartsWith("PutHandsUp(5000") && near.Contains("Alright, alright!"), near);

            string end = host.Type("arrest " + suspect.Number, "tick");
            Assert.Contains("Warrant suspect in custody. Code 4.\n[host] callout ended: Arrest Warrant Service", end);
            Assert.Empty(host.Blips);
        }

        [Fact]
        public void FamilyDisputeEndsFiveSecondsAfterTheArrest()
        {
            HostSession host = new HostSession();
            host.Accept("Family Dispute");
            // The victim is the one ped given Cower(-1) at acceptance, and the suspect is the
            // other, so the call must spawn exactly two.
            Ped victim = host.Peds.Single(p => p.Tasks.Current == "Cower(-1)");
            Ped suspect = host.Peds.Single(p => p != victim);
            Blip scene = Assert.Single(host.Blips);
            Assert.Equal("Family Dispute", scene.Name);

            // Reaching the scene blip removes it before the suspect's reaction is checked.
            host.Type("goto " + scene.Number, "tick");
            Assert.False(scene.Exists());

            string near = host.Type("goto " + suspect.Number, "tick");
            Blip blip = host.Blips.SingleOrDefault();
            // SingleOrDefault gives null when no blip is left, which is the cooperating branch;
            // attacking needs a red blip and fleeing an orange one.
            Assert.True(near.Contains("Suspect attacking!") && blip.Color == Color.Red && suspect.Inventory.Weapons.Count == 1
                || near.Contains("Suspect fleeing!") && blip.Color == Color.Orange && near.Contains("[pursuit] #1 adds " + suspect)
                || near.Contains("Suspect cooperating.") && blip == null, near);

            // Five seconds is 150 frames at the stub's FrameTime of 1/30 s; the end must show up
            // in the later tick 15 output.
            Assert.Contains("Suspect arrested.", host.Type("arrest " + suspect.Number, "tick", "tick 140"));
            Assert.Contains("[host] callout ended: Family Dispute", host.Type("tick 15"));
            Assert.False(suspect.IsPersistent || victim.IsPersistent);
            Assert.Empty(host.Blips);
        }

        [Fact]
        public void ShopliftingEndsOnlyOnceThePlayerHasArrived()
        {
            HostSession host = new HostSession();
            host.Accept("Shoplifting");
            Ped suspect = host.Suspect;
            Blip area = Assert.Single(host.Blips);
            Assert.True(area.IsRouteEnabled);
            Assert.StartsWith("PlayAnimation(amb@world_human_prostitute@low_end@idle_a, idle_a", suspect.Tasks.Current);

            // An arrest before the player arrives must not end the call.
            Assert.DoesNotContain("callout ended", host.Type("arrest " + suspect.Number, "tick"));

            // Since the suspect is already under arrest, arriving removes the area blip, shows one
            // of the two reactions and ends the call in the same output.
            string arrival = host.Type("goto " + suspect.Number, "tick");
            Assert.False(area.Exists());
            Assert.True(arrival.Contains("[pursuit] #1 active for the player: True") && arrival.Contains("I ain't going back!")
                || arrival.Contains("It was just a snack, man!"), arrival);
            Assert.Contains("Shoplifting call cleared. Code 4.\n[host] callout ended: Shoplifting", arrival);
        }

        // A suspect that despawns or is deleted ends the callout, rather than leaving it running for good.
        [Theory]
        [InlineData("Shoplifting")]
        [InlineData("Arrest Warrant Service")]
        [InlineData("Wanted Person Search")]
        [InlineData("Family Dispute")]
        public void ACalloutWhoseSuspectIsGoneEnds(string callout)
        {
            HostSession host = new HostSession();
            host.Accept(callout);
            // Every ped is deleted before any tick, so each of these callouts must notice its
            // suspect no longer exists.
            foreach (Ped ped in host.Peds)
            {
                ped.Delete();
            }

            Assert.Contains("[host] callout ended: " + callout, host.Type("tick 160"));
            Assert.Empty(host.Blips);
        }

        [Fact]
        public void SilentAlarmSuspectShotDownEndsTheCallFiveSecondsLater()
        {
            HostSession host = new HostSession();
            host.Accept("Silent Alarm");
            // The clerk is picked out by model.
            Ped clerk = host.Peds.Single(p => p.Model.Name == "S_M_M_Autoshop_01");
            Ped suspect = host.Suspect;
            Blip scene = Assert.Single(host.Blips);
            Assert.Equal("StandStill(-1)", clerk.Tasks.Current);
            Assert.StartsWith("WEAPON_PISTOL", Assert.Single(suspect.Inventory.Weapons));

            host.Type("goto " + scene.Number, "tick");
            Assert.False(scene.Exists());

            string near = host.Type("tick");
            Blip blip = host.Blips.SingleOrDefault();
            // There are three outcomes: a fight with a red blip, a pursuit with an orange blip, or
            // surrender with no blip.
            Assert.True(suspect.Tasks.Current == FightingThePlayer && blip.Color == Color.Red
                || near.Contains("[pursuit] #1 adds " + suspect) && blip.Color == Color.Orange
                || near.Contains("I give up, don't shoot!") && blip == null, near);

            // The down message and Code 4 scanner line must follow each other within two ticks,
            // while the end comes about five seconds later.
            string down = host.Type("kill " + suspect.Number, "tick", "tick");
            Assert.Contains("Suspect is down. Requesting medical and detectives.\n[scanner] Code4_LA", down);
            Assert.Contains("[host] callout ended: Silent Alarm", host.Type("tick 155"));
            Assert.False(suspect.IsPersistent || clerk.IsPersistent);
        }

        [Fact]
        public void AssaultWithDeadlyWeaponNamesTheVictimOnSceneAndInCustody()
        {
            HostSession host = new HostSession();
            string accepted = host.Accept("AssaultWithDeadlyWeapon");
            Ped suspect = host.Suspect;
            // The victim is the only ped at 60 health; the witness is whoever remains.
            Ped victim = host.Peds.Single(p => p.Health == 60);
            Ped witness = host.Peds.Single(p => p != suspect && p != victim);
            Blip scene = Assert.Single(host.Blips);
            // The native line carries the victim's text, which ties the ragdoll to that ped.
            Assert.Contains("[native] SET_PED_TO_RAGDOLL(" + victim, accepted);
            Assert.Equal("StandStill(-1)", witness.Tasks.Current);

            string onScene = host.Type("goto " + scene.Number, "tick");
            Assert.False(scene.Exists());
            Assert.Contains("[subtitle] ~y~Witness:~w~", onScene);
            // The name read here must reappear in the custody message, so the call keeps one
            // victim name throughout.
            string victimName = Regex.Match(onScene, "Victim ~y~(.+)~w~ has been assaulted").Groups[1].Value;

            string near = host.Type("tick");
            Assert.True(suspect.Tasks.Current == FightingThePlayer || near.Contains("Suspect is running.") || near.Contains("Suspect is cooperating."), near);

            string custody = host.Type("arrest " + suspect.Number, "tick", "tick");
            Assert.Contains("Victim ~y~" + victimName + "~w~ is being treated by paramedics.\n[scanner] Code4_LA", custody);
            Assert.Contains("[host] callout ended: AssaultWithDeadlyWeapon", host.Type("tick 155"));
            Assert.False(suspect.IsPersistent || victim.IsPersistent || witness.IsPersistent);
        }

        [Fact]
        public void GasStationRobberyEndsOnlyWhenBothSuspectsAreDealtWith()
        {
            HostSession host = new HostSession();
            host.Accept("Gas Station Robbery (Davis)");
            Ped[] suspects = host.Peds;
            Blip area = Assert.Single(host.Blips);
            // Exactly two suspects are spawned, each given a persona.
            Assert.Equal(2, suspects.Length);
            Assert.All(suspects, p => Assert.NotNull(Functions.GetPersonaForPed(p)));

            host.Type("goto " + area.Number, "tick");
            Assert.False(area.Exists());
            // Assert.Equal compares element by element, so the pursuit must hold both suspects in
            // spawn order.
            Assert.All(suspects, p => Assert.Equal(FightingThePlayer, p.Tasks.Current));
            Assert.Equal(suspects, Assert.Single(Functions.Pursuits).Peds);

            // With one suspect dead and one free there is no end yet; the arrest of the second
            // ends it, so dead and arrested both count as dealt with.
            Assert.DoesNotContain("callout ended", host.Type("kill " + suspects[0].Number, "tick"));
            string end = host.Type("arrest " + suspects[1].Number, "tick");
            Assert.Contains("Gas station robbery cleared. Code 4.\n[host] callout ended: Gas Station Robbery (Davis)", end);
        }

        [Fact]
        public void ProtestTurnsIntoARiotThatEndsOnceEveryRioterIsDown()
        {
            HostSession host = new HostSession();
            host.Accept("Protest");
            Blip area = Assert.Single(host.Blips);

            // The crowd exists only after arrival: ten peds, four armed, each with a persona.
            host.Type("goto " + area.Number, "tick 12");
            Ped[] crowd = host.Peds;
            Assert.Equal(10, crowd.Length);
            Assert.Equal(4, crowd.Count(p => p.Inventory.Weapons.Any()));
            Assert.All(crowd, p => Assert.NotNull(Functions.GetPersonaForPed(p)));

            // The four new peds are the responding officers, brought in two vehicles.
            Assert.Contains("4 units~w~ on scene", host.Type("tick 70"));
            Assert.Equal(4, host.Peds.Length - crowd.Length);
            Assert.Equal(2, World.Objects.OfType<Vehicle>().Count());
            // Leaving for the origin and coming back must raise the warning to stay near the
            // crowd.
            Assert.Contains("[subtitle] ~r~Warning:~w~ Stay closer to the crowd!", host.Type("goto 0 0 0", "tick", "goto " + area.Number));

            // After the long wait the crowd chants, and five of the ten fight the player, each
            // with a Rioter blip.
            string riot = host.Type("tick 4500");
            Assert.Contains("[subtitle] ~w~Crowd:", riot);
            Assert.Contains("~r~RIOT~w~", riot);
            Ped[] rioters = crowd.Where(p => p.Tasks.Current == FightingThePlayer).ToArray();
            Assert.Equal(5, rioters.Length);
            Assert.Equal(5, host.Blips.Count(b => b.Name == "Rioter"));

            // Each rioter is arrested with a tick between, and the outputs are joined; the counter
            // must reach 5 / 5.
            string down = string.Concat(rioters.Select(r => host.Type("arrest " + r.Number, "tick")));
            Assert.Contains("Rioter down~w~ (5 / 5)", down);
            Assert.Contains("Riot Contained", down);
            Assert.Contains("[host] callout ended: Protest", host.Type("tick 185"));
            // World.Objects lists only objects that still exist, so after the end the player's ped
            // must be the only one left, with crowd, officers and vehicles all gone.
            Assert.Equal(new WorldObject[] { Game.LocalPlayer.Character }, World.Objects);
        }

        [Fact]
        public void PursuitInDavisEndsWhenTheDriverIsArrested()
        {
            HostSession host = new HostSession();
            string accepted = host.Accept("Pursuit in Davis (South Central)");
            Ped driver = host.Suspect;
            // The car is the only vehicle, and the driver sits in it with the pursuit already
            // added and active at acceptance.
            Vehicle car = World.Objects.OfType<Vehicle>().Single();
            Assert.Same(car, driver.CurrentVehicle);
            Assert.Contains("[pursuit] #1 adds " + driver + "\n[pursuit] #1 active for the player: True", accepted);
            Assert.Same(driver, Assert.Single(host.Blips).Entity);

            string end = host.Type("arrest " + driver.Number, "tick");
            Assert.Contains("Pursuit in Davis terminated.\n[host] callout ended: Pursuit in Davis (South Central)", end);
            // The driver and the car must both be dismissed.
            Assert.False(driver.IsPersistent || car.IsPersistent);
        }

        [Fact]
        public void MurdererAppearsWithinFortyMetresAndAttacksWithinTwenty()
        {
            HostSession host = new HostSession();
            host.Accept("Searching for a Murderer");
            Blip area = Assert.Single(host.Blips);
            Vector3 spot = area.Position;
            // No peds exist at acceptance; the murderer spawns later.
            Assert.Empty(host.Peds);

            // Standing 30 m east of the area's centre, inside forty metres but outside twenty,
            // must spawn him wandering and keep the area blip.
            host.Type(string.Format(System.Globalization.CultureInfo.InvariantCulture, "goto {0} {1} {2}", spot.X + 30, spot.Y, spot.Z), "tick");
            Ped suspect = host.Suspect;
            Assert.Equal("Wander()", suspect.Tasks.Current);
            Assert.True(area.Exists());

            // Going to him starts the fight and leaves one red blip.
            string attack = host.Type("goto " + suspect.Number, "tick");
            Assert.Equal(FightingThePlayer, suspect.Tasks.Current);
            Assert.Contains("Suspect found!~s~ He is attacking!", attack);
            Assert.Equal(Color.Red, Assert.Single(host.Blips).Color);

            Assert.Contains("[scanner] Code4_LA\n[host] callout ended: Searching for a Murderer", host.Type("kill " + suspect.Number, "tick"));
        }

        [Fact]
        public void SuspiciousVehicleReactsOnlyWhenThePlayerAimsAtIt()
        {
            HostSession host = new HostSession();
            string accepted = host.Accept("Suspicious Vehicle Search");
            Vehicle car = World.Objects.OfType<Vehicle>().Single();
            Ped driver = host.Suspect;
            Blip area = Assert.Single(host.Blips);
            Assert.Same(car, driver.CurrentVehicle);
            Assert.Contains("suspicious ~y~" + car.Model.Name + "~s~", accepted);

            // Being near the car changes nothing; only aiming at it removes the area blip.
            host.Type("goto " + car.Number, "tick");
            Assert.True(area.Exists());

            string aimed = host.Type("aim " + car.Number, "tick");
            Assert.False(area.Exists());
            // The driver either flees into a pursuit or pulls over with a DriveToPosition task.
            Assert.True(aimed.Contains("The driver is attempting to evade!") && aimed.Contains("[pursuit] #1 adds " + driver)
                || aimed.Contains("The vehicle is pulling over.") && driver.Tasks.Current.StartsWith("DriveToPosition"), aimed);

            string end = host.Type("arrest " + driver.Number, "tick");
            Assert.Contains("Suspicious vehicle call cleared. Code 4.\n[host] callout ended: Suspicious Vehicle Search", end);
        }

        [Fact]
        public void WantedPersonSearchNamesTheSuspectFromBoloToCode4()
        {
            HostSession host = new HostSession();
            string accepted = host.Accept("Wanted Person Search");
            Ped suspect = host.Suspect;
            // The name is built from the persona and must match the BOLO, the identification and
            // the Code 4 text.
            string name = Functions.GetPersonaForPed(suspect).Forename + " " + Functions.GetPersonaForPed(suspect).Surname;
            string model = suspect.Model.Name;
            Assert.Contains("Name: ~b~" + name, accepted);
            // The clothing line depends on the model: FAM, BALLA, or otherwise the Vagos
            // description.
            Assert.Contains(model.Contains("FAM") ? "green gang colors" : model.Contains("BALLA") ? "purple or dark clothing" : "Vagos yellow colors", accepted);

            string identified = host.Type("goto " + suspect.Number, "tick");
            Assert.Contains("Suspect identified!~s~ Arrest ~b~" + name, identified);
            Assert.Same(suspect, Assert.Single(host.Blips).Entity);
            // The suspect either runs into a pursuit or puts his hands up with no timeout.
            Assert.True(identified.Contains("[pursuit] #1 adds " + suspect) || suspect.Tasks.Current.StartsWith("PutHandsUp(-1"), identified);

            Assert.Contains("Search for " + name + " completed. Code 4.", host.Type("arrest " + suspect.Number, "tick"));
        }

        [Fact]
        public void OfficerDownSuspectFightsOnArrivalAndTheSceneIsClearedWhenHeIsDown()
        {
            HostSession host = new HostSession();
            string accepted = host.Accept("Officer Down");
            Ped officer = host.Peds.Single(p => p.Model.Name == "S_M_Y_COP_01");
            Ped suspect = host.Suspect;
            Blip officerBlip = Assert.Single(host.Blips);
            // Either side of the coin flip at acceptance passes: a dead officer, or one at 60
            // health whose ragdoll native shows in the output.
            Assert.True(officer.IsDead || officer.Health == 60 && accepted.Contains("[native] SET_PED_TO_RAGDOLL(" + officer));
            Assert.Same(officer, officerBlip.Entity);
            Assert.True(officerBlip.IsRouteEnabled);
            Assert.Single(suspect.Inventory.Weapons);

            // The officer was spawned on the scene point, so going to him is within 30 m and one
            // tick starts the fight and adds the red suspect blip.
            host.Type("goto " + officer.Number, "tick");
            Assert.Equal(FightingThePlayer, suspect.Tasks.Current);
            Assert.Equal(Color.Red, host.Blips.Single(b => b.Entity == suspect).Color);

            // The kill ends the call in the same tick; End dismisses both peds and deletes both
            // blips.
            string end = host.Type("kill " + suspect.Number, "tick");
            Assert.Contains("Officer down scene secured. Code 4.\n[host] callout ended: Officer Down", end);
            Assert.False(suspect.IsPersistent || officer.IsPersistent);
            Assert.Empty(host.Blips);
        }
    }
}
