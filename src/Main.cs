/*
 * Acts as the LSPDFR plugin entry point. Initialize subscribes to duty changes and assembly
 * resolution, and the callouts are registered only when the player goes on duty. Two static
 * helpers search the loaded user plugins by assembly name: one resolves missing references, and
 * the other reports whether a named plugin meets a minimum version.
 */
using LSPD_First_Response.Mod.API;
using Rage;
using System;
using System.Reflection;
using LAcallouts.Callouts;
using LAcallouts;

namespace LAcallouts
{
    public class Main : Plugin
    {
        public override void Initialize()
        {
            // Nothing is registered here. Registration waits for the duty event.
            Functions.OnOnDutyStateChanged += OnOnDutyStateChangedHandler;
            Game.LogTrivial("Plugin LAcallouts" + Assembly.GetExecutingAssembly().GetName().Version + " by BrimeLin has been Initialised.");
            Game.LogTrivial("Go on duty to fully load LAcallouts");
            
            AppDomain.CurrentDomain.AssemblyResolve += LSPDFRResolveEventHandler;
        }

        public override void Finally()
        {
            Game.LogTrivial("LAcallout has been cleand up.");
        }

        private static void OnOnDutyStateChangedHandler(bool OnDuty)
        {
            // Only a change to on duty acts. Each such change calls RegisterCallout again, and
            // going off duty does nothing.
            if (OnDuty)
            {
                RegisterCallout();
                Game.DisplayNotification("3dtextures", "mpgroundlogo_cops", "~b~LAcallouts~w~", "by BrimeLin", "Version 1.0.5 - ~g~Successfully loaded!");
            }
        }

        /// <summary>
        /// Each type passed here must be a Callout subclass carrying CalloutInfo, as
        /// ActiveShooterCallout does.
        /// </summary>
        private static void RegisterCallout()
        {
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.ArrestWarrantCallout));
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.IntoxicatedIndividual));
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.PursuitCallout));
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.ActiveShooterCallout));
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.GasStationRobbery));
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.Suspicious_Vehicle_Search));
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.WantedPersonSearch));
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.Shoplifting));
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.SearchingForAMurderer));
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.Protest));
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.OfficerDown));
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.FamilyDispute));
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.AssultWithDeadlyWeapon));
            Functions.RegisterCallout(typeof(LAcallouts.Callouts.Silent_Alarm));
            
        }

        // Event handler to handle the resolving of any missing references
        public static Assembly LSPDFRResolveEventHandler(object sender, ResolveEventArgs args)
        {
            foreach (Assembly assembly in Functions.GetAllUserPlugins())
            {
                if (args.Name.ToLower().Contains(assembly.GetName().Name.ToLower()))
                    return assembly;
            }

            // Returning null leaves resolution to the runtime, which then fails to load the
            // reference.
            return null;
        }
        
        // Check whether a particular plugin is loaded (optional minimum version)
        public static bool IsLSPDFRPluginRunning(string Plugin, Version minversion = null)
        {
            foreach (Assembly assembly in Functions.GetAllUserPlugins())
            {
                AssemblyName an = assembly.GetName();
                // Unlike the resolver, this needs an exact name match, ignoring case.
                if (an.Name.ToLower() == Plugin.ToLower()) {
                    if (minversion == null || an.Version.CompareTo(minversion) >= 0) {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
