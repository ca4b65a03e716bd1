/*
 * Exercises the IntoxicatedIndividual callout through HostSession. The first test walks the talk
 * one key press at a time, then arrests the suspect and waits out the cleanup. The second shows
 * that a press from just past ten metres starts nothing. The third swaps which empty plugin file
 * exists under plugins\LSPDFR in a temp working folder, then checks which metadata key the suspect
 * gets, if any, a little over sixty ticks after accepting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Rage;
using Xunit;

namespace LAcallouts.Tests
{
    public class IntoxicatedIndividualTests
    {
        [Fact]
        public void EachPressNearTheSuspectTakesTheTalkOnAndTheCallEndsAfterTheCuffs()
        {
            HostSession host = new HostSession();
            string accepted = host.Accept("IntoxicatedIndividual");
            Ped suspect = host.Suspect;
            Blip blip = Assert.Single(host.Blips);
            Assert.True(blip.IsRouteEnabled);
            // The accept output already holds the drunk walking style applied to this very
            // suspect.
            Assert.Contains("[native] SET_PED_MOVEMENT_CLIPSET(" + suspect + ", move_m@drunk@verydrunk, 1)", accepted);
            Assert.Equal("Wander()", suspect.Tasks.Current);

            // Each press 51 is followed by a tick, so the callout sees every press on its own;
            // five of them carry the talk from the greeting through the breathalyzer hint.
            string talk = host.Type("goto " + suspect.Number, "tick", "press 51", "tick", "press 51", "tick", "press 51", "tick", "press 51", "tick", "press 51", "tick");
            Assert.Contains("[help] Press ~INPUT_CONTEXT~ to talk to the suspect.", talk);
            Assert.Contains("Excuse me " + (suspect.IsFemale ? "ma'am" : "sir") + ", I need to speak with you.", talk);
            // Comparing the IndexOf positions checks that the suspect's denial, the officer's line
            // about the breathalyzer and the admission come in that order.
            Assert.True(talk.IndexOf("I ain't done nothin'") < talk.IndexOf("conduct a breathalyzer test") && talk.IndexOf("conduct a breathalyzer test") < talk.IndexOf("I only had a couple drinks"));
            Assert.Contains("[help] Use the Policing Redefined / Stop The Ped menu for the breathalyzer test.", talk);
            // After the talk the suspect's task changes from Wander to standing still.
            Assert.Equal("StandStill(-1)", suspect.Tasks.Current);

            Assert.Contains("[scanner] Code4_LA", host.Type("arrest " + suspect.Number, "tick"));
            // tick 125 lets the callout run long enough after code 4 to clean up and end.
            Assert.Contains("LAcallouts - IntoxicatedIndividual cleaned up.\n[host] callout ended: IntoxicatedIndividual", host.Type("tick 125"));
            Assert.Empty(host.Blips);
        }

        [Fact]
        public void TalkDoesNotStartFartherThanTenMetres()
        {
            HostSession host = new HostSession();
            host.Accept("IntoxicatedIndividual");
            Vector3 position = host.Suspect.Position;

            // The offset is 10.5 m along X only, just beyond the ten-metre talking range.
            string far = host.Type(string.Format(CultureInfo.InvariantCulture, "goto {0} {1} {2}", position.X + 10.5f, position.Y, position.Z), "press 51", "tick");
            Assert.DoesNotContain("[help]", far);
            Assert.DoesNotContain("[subtitle]", far);
        }

        [Theory]
        [InlineData("PolicingRedefined.dll", "BloodAlcohol")]
        [InlineData("StopThePed.dll", "AlcoholOverLimit")]
        [InlineData(null, null)]
        public void BloodAlcoholGoesThroughPolicingRedefinedElseStopThePedTwoSecondsAfterAccepting(string installed, string metadataKey)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            if (installed != null)
            {
                // Only the file's existence counts, so it is left empty.
                File.WriteAllText(Path.Combine(folder, @"plugins\LSPDFR\" + installed), "");
            }
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string previous = Environment.CurrentDirectory;
            // The plugins\LSPDFR path is relative, so the working directory is moved to the temp
            // folder where the file was written.
            Environment.CurrentDirectory = folder;
            try
            {
                // Both assemblies are loaded in every case, yet the null case expects no metadata,
                // so the file on disk is what chooses the path.
                HostSession host = new HostSession(Path.Combine(bin, "LAcallouts.dll"), Path.Combine(bin, "PolicingRedefined.dll"));
                host.Accept("IntoxicatedIndividual");
                // The dictionary is fetched once, and the later asserts watch that same object
                // fill up.
                IDictionary<string, object> metadata = host.Suspect.Metadata;

                // After 59 ticks nothing has been set yet; three more ticks, 62 in all, are
                // enough.
                host.Type("tick 59");
                Assert.Empty(metadata);
                host.Type("tick 3");
                if (metadataKey == null)
                {
                    Assert.Empty(metadata);
                }
                else
                {
                    Assert.Equal(metadataKey, Assert.Single(metadata).Key);
                }
                if (installed == "PolicingRedefined.dll")
                {
                    // The blood alcohol is a float between 0.15 and 0.35.
                    Assert.InRange((float)metadata["BloodAlcohol"], 0.15f, 0.35f);
                }
                else if (installed != null)
                {
                    Assert.Equal(true, metadata["AlcoholOverLimit"]);
                }
            }
            finally
            {
                // The old directory is restored first, so the temp folder is not the working
                // directory when it is deleted.
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
            }
        }
    }
}
