/*
 * Checks Main's hooks into the stub host. Going on duty registers fourteen distinct callout types
 * from one namespace and shows the loaded notice, and quitting logs the cleanup. Two helper
 * methods are also checked: one says whether a plugin is loaded and, if a version is given,
 * whether that version passes; the other resolves only assemblies that are loaded.
 */
using System;
using System.Linq;
using System.Reflection;
using LSPD_First_Response.Mod.API;
using Xunit;

namespace LAcallouts.Tests
{
    public class MainTests
    {
        [Fact]
        public void GoingOnDutyRegistersAllFourteenCallouts()
        {
            HostSession host = new HostSession();

            // Going off duty registers nothing and shows no loaded notice.
            Assert.DoesNotContain("Successfully loaded!", host.Type("duty off"));
            Assert.Empty(Functions.RegisteredCallouts);

            Assert.Contains("[notification] ~b~LAcallouts~w~ | by BrimeLin | Version 1.0.5 - ~g~Successfully loaded!", host.Type("duty on"));
            // Distinct guards against one type being registered twice and counting toward
            // fourteen.
            Assert.Equal(14, Functions.RegisteredCallouts.Distinct().Count());
            Assert.All(Functions.RegisteredCallouts, t => Assert.Equal("LAcallouts.Callouts", t.Namespace));
            Assert.Contains("LAcallout has been cleand up.", host.Run("quit"));
        }

        [Fact]
        public void IsLSPDFRPluginRunningChecksTheLoadedPluginsAndTheirVersion()
        {
            // The session itself is not used: building it creates the command loop, which the
            // lookups below depend on.
            new HostSession();

            // A lower-case name still matches the loaded LAcallouts.
            Assert.True(Main.IsLSPDFRPluginRunning("lacallouts"));
            Assert.True(Main.IsLSPDFRPluginRunning("LAcallouts", new Version(1, 0, 5)));
            // The loaded version 1.0.5 is below 1.1, so this check fails.
            Assert.False(Main.IsLSPDFRPluginRunning("LAcallouts", new Version(1, 1)));
            Assert.False(Main.IsLSPDFRPluginRunning("StopThePed"));
        }

        [Fact]
        public void ResolveEventHandlerAnswersOnlyForLoadedPlugins()
        {
            new HostSession();

            // A full assembly display name is resolved down to the loaded LAcallouts assembly.
            Assembly resolved = Main.LSPDFRResolveEventHandler(null, new ResolveEventArgs("LAcallouts, Version=1.0.5.0, Culture=neutral, PublicKeyToken=null"));
            Assert.Equal("LAcallouts", resolved.GetName().Name);
            // StopThePed is not loaded, so the handler gives back null.
            Assert.Null(Main.LSPDFRResolveEventHandler(null, new ResolveEventArgs("StopThePed, Version=1.0.0.0")));
        }
    }
}
