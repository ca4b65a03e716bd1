/*
 * Drives the stub host's command loop end to end through HostSession.Run, which feeds every line
 * up to quit and returns all that was printed. One test walks a callout from accept to its code 4
 * and cleanup; the other checks how start refuses an unknown name, a player standing too close and
 * a second callout while one runs, plus bad numbers and unknown commands.
 */
using Xunit;

namespace LAcallouts.Tests
{
    public class HostTests
    {
        [Fact]
        public void ExampleSessionTakesACalloutToItsCode4()
        {
            // The goto 3 and arrest 3 commands refer to Ped #3 by number, the same ped that the
            // arrest message names.
            string output = new HostSession().Run("duty on", "start Active Shooter", "accept", "tick", "goto 3", "tick", "arrest 3", "tick", "list", "quit");

            Assert.Contains("[host] accepted Active Shooter", output);
            Assert.Contains("[host] the player arrested Ped #3 G_M_Y_FAMDNF_01", output);
            // Checking one joined string proves the scanner, the notification and the end message
            // are printed next to each other and in this order.
            Assert.Contains("[scanner] Code4_LA\n[notification] ~b~Dispatch:~s~ Active shooter neutralised.\n[host] callout ended: Active Shooter\n", output);
            Assert.Contains("[host] #3 Ped G_M_Y_FAMDNF_01 at ", output);
            // EndsWith makes sure the cleanup log line is the very last output, after quit.
            Assert.EndsWith("[log] LAcallout has been cleand up.\n", output);
        }

        [Fact]
        public void StartRefusesUnknownNamesASecondCalloutAndAPlayerTooClose()
        {
            HostSession host = new HostSession();
            // The first goto puts the player on the Davis callout's spot, so its start is refused
            // at 0 m; the lower-case name still finds that callout, as its refusal names it.
            string output = host.Run("duty on", "start Bank Heist", "goto -70.9 -1761.9 29.53", "start gas station robbery (davis)",
                "goto 0 0 0", "start GasStationRobbery", "start Shoplifting", "tick x", "fly", "quit");

            Assert.Contains("[host] refused: no registered callout is named Bank Heist", output);
            Assert.Contains("[host] refused: the player is 0 m from Gas Station Robbery (Davis), within its minimum distance of 30 m", output);
            Assert.Contains("[host] callout: Gas Station Robbery (Davis): Armed Gas Station Robbery", output);
            Assert.Contains("[host] refused: Gas Station Robbery (Davis) is still running", output);
            Assert.Contains("[host] bad number: x", output);
            Assert.Contains("[host] unknown command: fly", output);
            // Only one blip exists after all these commands, and its radius is 30.
            Assert.Equal(30f, Assert.Single(host.Blips).Radius);
        }
    }
}
