/*
 * Runs a callout in which the player finds a randomly placed pedestrian who walks as if drunk and
 * talks to them. OnBeforeCalloutDisplayed picks the location and heading, and OnCalloutAccepted
 * uses them to spawn the ped, give it a random persona and blood alcohol value, and route the
 * player there. A background fiber then passes that value to Policing Redefined through
 * reflection, or flags the ped through Stop The Ped, with Config choosing by checking for plugin
 * files on disk. Process advances a short dialogue on each key press near the ped, and TriggerEnd
 * schedules End exactly once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LSPD_First_Response;
using LSPD_First_Response.Engine.Scripting.Entities;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using Rage;
using Rage.Native;

namespace LAcallouts.Callouts
{
    /// <summary>
    /// South LS Intoxicated Individual.
    /// </summary>
    [CalloutInfo("IntoxicatedIndividual", CalloutProbability.Medium)]
    public class IntoxicatedIndividual : Callout
    {
        /// <summary>
        /// Spawned in OnCalloutAccepted and checked for existence before every use in Process and
        /// End.
        /// </summary>
        private Ped _suspect;
        private Blip _suspectBlip;
        private Vector3 _spawnpoint;
        private float _heading;
        /// <summary>
        /// Counts interaction presses made within 10 units of the ped. Process maps 1 to 4 to
        /// dialogue lines and anything higher to a help hint, and the count never resets.
        /// </summary>
        private int _counter = 0;
        /// <summary>
        /// Set to "ma'am" or "sir" from the same gender roll that picks the model and persona, so
        /// the officer's first line matches the ped.
        /// </summary>
        private string _salutation = "sir";
        /// <summary>
        /// Chosen on accept as 0.15 plus NextDouble times 0.20, rounded to three places, so
        /// NextDouble 0.4 gives 0.230 and 0.35 itself is never reached. Only the Policing Redefined
        /// path reads it; the Stop The Ped path ignores the number.
        /// </summary>
        private float _bac = 0f;
        /// <summary>
        /// Guards TriggerEnd so the scanner audio and the delayed End are scheduled once, even
        /// though Process meets the end conditions again on every tick.
        /// </summary>
        private bool _endTriggered = false;

        /// <summary>
        /// Candidate spawn points. One is picked per callout and used as both the callout position
        /// and the ped's spawn point.
        /// </summary>
        private readonly List<Vector3> _locations = new List<Vector3>
        {
            new Vector3( 97.4f, -1638.2f, 29.3f),
            new Vector3(-177.34f, -1607.12f, 33.99f),
            new Vector3(105.34f, -1937.12f, 20.39f),
            new Vector3(-166.41f, -1620.18f, 32.84f),
            new Vector3 (343.85f, -2026.34f, 20.35f),
            new Vector3 (-467.42f, -1711.23f, 18.28f),
            new Vector3 (138.7f, -1863.5f, 26.2f),
            new Vector3 (489.7f, -1350.2f, 27.1f),
        };

        /// <summary>
        /// Model pool for male suspects. The female pool below is used instead when the gender roll
        /// comes out female.
        /// </summary>
        private readonly string[] _maleModels = new string[]
        {
            "S_M_Y_AMMUCITY_01", "S_M_M_AUTOSHOP_01", "G_M_Y_ARMGOON_02"
        };
        private readonly string[] _femaleModels = new string[]
        {
            "A_F_M_EASTSA_02", "G_F_Y_BALLAS_01", "A_F_Y_EASTSA_02"
        };

        /// <summary>
        /// First names are split by gender so the persona name agrees with the spawned model;
        /// surnames are shared.
        /// </summary>
        private readonly string[] _maleFirstNames = new string[]
        {
            "Darnell", "Marcus", "Tyrone", "Andre", "DeShawn", "James",
            "Robert", "Michael", "David", "Anthony"
        };
        private readonly string[] _femaleFirstNames = new string[]
        {
            "Maria", "Latoya", "Shonda", "Keisha", "Jasmine", "Diamond",
            "Crystal", "Nikki", "Tasha", "Ebony"
        };
        private readonly string[] _lastNames = new string[]
        {
            "Johnson", "Williams", "Davis", "Jackson", "Thompson", "Miller",
            "Wilson", "Moore", "Taylor", "Anderson", "White", "Harris", "Martin",
            "Garcia", "Robinson"
        };

        public override bool OnBeforeCalloutDisplayed()
        {
            Random rand = new Random();
            // Next(Count) yields 0 to Count-1, so with eight entries any index 0 to 7 can be
            // picked.
            _spawnpoint = _locations[rand.Next(_locations.Count)];
            // Whole degrees 0 to 359, kept so OnCalloutAccepted spawns the ped facing this way.
            _heading = rand.Next(0, 360);

            ShowCalloutAreaBlipBeforeAccepting(_spawnpoint, 30f);
            // Keeps the callout from being offered when the player is already within 30 units of
            // the spawn point.
            AddMinimumDistanceCheck(30f, _spawnpoint);

            CalloutMessage = "Intoxicated Individual";
            CalloutAdvisory = "Reports of an intoxicated person in South LS.";
            CalloutPosition = _spawnpoint;

            Functions.PlayScannerAudio("Intoxicated_Individual_LA");

            return base.OnBeforeCalloutDisplayed();
        }

        public override bool OnCalloutAccepted()
        {
            base.OnCalloutAccepted();

            Random rand = new Random();
            // Rolls 0 to 49 out of 0 to 99 mean female, giving an even split.
            bool isFemale = rand.Next(0, 100) < 50;

            // BAC randomised between 0.15 and 0.35.
            _bac = (float)Math.Round(0.15 + (rand.NextDouble() * 0.20), 3);

            // Model picked by gender.
            string model = isFemale
                ? _femaleModels[rand.Next(_femaleModels.Length)]
                : _maleModels[rand.Next(_maleModels.Length)];

            _suspect = new Ped(model, _spawnpoint, _heading);

            // Returning false rejects the callout when the ped could not be created, before any
            // blip or persona code touches it.
            if (_suspect == null || !_suspect.Exists()) return false;

            // Persistence keeps the game from removing the ped while the player drives over.
            // Blocking permanent events keeps it on its scripted tasks instead of reacting to the
            // world.
            _suspect.IsPersistent = true;
            _suspect.BlockPermanentEvents = true;

            _salutation = isFemale ? "ma'am" : "sir";

            // Blip + route - the player drives to the scene.
            _suspectBlip = _suspect.AttachBlip();
            _suspectBlip.Color = System.Drawing.Color.DarkGreen;
            _suspectBlip.IsRouteEnabled = true;
            _suspectBlip.Name = "Intoxicated Person";

            // Persona errors are logged and swallowed, so a failed name or record setup still
            // leaves a working callout with the ped and blip in place.
            try
            {
                string first = isFemale
                    ? _femaleFirstNames[rand.Next(_femaleFirstNames.Length)]
                    : _maleFirstNames[rand.Next(_maleFirstNames.Length)];
                string last = _lastNames[rand.Next(_lastNames.Length)];

                // The persona is read from the ped, edited field by field, then handed to
                // SetPersonaForPed at the end of this block.
                Persona suspectPersona = Persona.FromExistingPed(_suspect);

                suspectPersona.Forename = first;
                suspectPersona.Surname  = last;
                suspectPersona.Gender = isFemale ? Gender.Female : Gender.Male;
                // Years run 1975 to 1999 and days 1 to 28 only, so every month and day pair is a
                // valid date. For example, rolls 10, 2 and 28 give 28 February 1985.
                suspectPersona.Birthday = new DateTime(
                    1975 + rand.Next(0, 25), rand.Next(1, 13), rand.Next(1, 29));

                // Because Next's upper bound is exclusive, TimesStopped is 1 to 5 and citations
                // are 0 to 4; the wanted flag is set one time in five.
                suspectPersona.TimesStopped = rand.Next(1, 6);
                suspectPersona.Wanted = rand.Next(0, 100) < 20;
                suspectPersona.Citations = rand.Next(0, 5);
                ELicenseState[] licenseStates = new ELicenseState[]
                {
                    ELicenseState.None,
                    ELicenseState.Suspended,
                    ELicenseState.Expired,
                    ELicenseState.Valid
                };
                // Each of the four license states is equally likely.
                suspectPersona.ELicenseState = licenseStates[rand.Next(licenseStates.Length)];
                Functions.SetPersonaForPed(_suspect, suspectPersona);
            }
            catch (Exception e)
            {
                Game.LogTrivial("[IntoxicatedIndividual] Persona error: " + e.Message);
            }

            // Intoxicated walk - a drunk movement clipset plus the engine's drunk-ped flag.
            NativeFunction.Natives.SET_PED_MOVEMENT_CLIPSET(_suspect, "move_m@drunk@verydrunk", 1f);
            // The drunk flag is set inside an empty catch, so a failing native call still lets the
            // ped be told to wander below.
            try
            {
                NativeFunction.Natives.SET_PED_IS_DRUNK(_suspect, true);
            }
            catch { }
            _suspect.Tasks.Wander();

            // Raise blood alcohol only through PR or STP, if installed.
            GameFiber.StartNew(delegate
            {
                // The delay runs on a separate fiber, so OnCalloutAccepted returns at once. The
                // ped already exists and is persistent when the plugins are called.
                GameFiber.Sleep(2000);

                // Policing Redefined takes precedence. Stop The Ped is used only when the Policing
                // Redefined file is absent, and with neither file no alcohol state is applied.
                if (Config.PRinstalled)
                {
                    SetPolicingRedefinedBAC();
                }
                else if (Config.STPinstalled)
                {
                    // STP: sets the ped's alcohol-over-limit state.
                    STP.SetPedDrunk(_suspect);
                }
            });

            Game.DisplayNotification("3dtextures", "mpgroundlogo_cops",
                "~y~Intoxicated Individual~w~", "South LS",
                "~b~Dispatch:~w~ Report of an intoxicated person causing a disturbance. Respond Code 2.");

            return true;
        }

        public override void Process()
        {
            base.Process();

            // Existence is checked before any other read of the ped. A missing or dead ped, or a
            // dead player, ends the call.
            if (_suspect == null || !_suspect.Exists() || _suspect.IsDead ||
                Game.LocalPlayer.Character.IsDead)
            {
                TriggerEnd();
                return;
            }

            // Cuffing the ped is the successful outcome and ends the call the same way.
            if (_suspect.IsCuffed)
            {
                TriggerEnd();
                return;
            }

            float distance = Game.LocalPlayer.Character.DistanceTo(_suspect);

            // Only act on the suspect once the player is close.
            if (distance <= 10.0f)
            {
                // Shown on every tick while within 10 units, so the prompt stays up as long as the
                // player is close.
                Game.DisplayHelp("Press ~INPUT_CONTEXT~ to talk to the suspect.", false);

                // Only a fresh press counts, so holding the key advances the dialogue by one step,
                // not one step per tick.
                if (NativeFunction.Natives.IS_CONTROL_JUST_PRESSED<bool>(0, 51))
                {
                    _counter++;

                    switch (_counter)
                    {
                        case 1:
                            Game.DisplaySubtitle("~b~Officer:~w~ Excuse me " + _salutation + ", I need to speak with you.", 4000);
                            break;
                        case 2:
                            Game.DisplaySubtitle("~y~Suspect:~w~ *hic* What? I ain't done nothin'...", 4000);
                            break;
                        case 3:
                            Game.DisplaySubtitle("~b~Officer:~w~ You appear to be intoxicated. I'm going to conduct a breathalyzer test.", 4000);
                            break;
                        case 4:
                            Game.DisplaySubtitle("~y~Suspect:~w~ Man... I only had a couple drinks... *hic*", 4000);
                            // From the fourth line on, the ped stops wandering and stays in place
                            // for the plugin's breathalyzer.
                            _suspect.Tasks.StandStill(-1);
                            break;
                        default:
                            // The fifth and later presses only repeat this hint; the dialogue does
                            // not restart.
                            Game.DisplayHelp("Use the Policing Redefined / Stop The Ped menu for the breathalyzer test.", false);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the intoxication through the Policing Redefined API.
        /// </summary>
        private void SetPolicingRedefinedBAC()
        {
            // Runs on the fiber started in OnCalloutAccepted. There is no compile-time reference:
            // the plugin is found among the assemblies already loaded in the domain.
            try
            {
                System.Reflection.Assembly prAssembly = null;

                var allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (var asm in allAssemblies)
                {
                    string name = asm.GetName().Name;
                    // Matches either spelling anywhere in the assembly name, ignoring case, and
                    // the first loaded match wins.
                    if (name.IndexOf("PolicingRedefined", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        name.IndexOf("PoliceRedefined", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        prAssembly = asm;
                        Game.LogTrivial("[IntoxicatedIndividual] Found PR assembly: " + name);
                        break;
                    }
                }

                if (prAssembly == null)
                {
                    Game.LogTrivial("[IntoxicatedIndividual] Policing Redefined assembly not found.");
                    return;
                }

                // Find the BAC type by scanning for SetPedDrunk — no hardcoded namespace
                Type bacType = null;
                // Takes the first type, in GetTypes order, that has any public static method named
                // SetPedDrunk. Overloads are then resolved on that type only.
                foreach (var t in prAssembly.GetTypes())
                {
                    var methods = t.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    foreach (var method in methods)
                    {
                        if (method.Name == "SetPedDrunk")
                        {
                            bacType = t;
                            break;
                        }
                    }
                    if (bacType != null) break;
                }

                if (bacType == null)
                {
                    Game.LogTrivial("[IntoxicatedIndividual] PR: SetPedDrunk not found in any type. Listing all types:");
                    // Every type name is logged so the method's location can be traced when the
                    // search fails.
                    foreach (var t in prAssembly.GetTypes())
                        Game.LogTrivial("  → " + t.FullName);
                    return;
                }

                Game.LogTrivial("[IntoxicatedIndividual] Found SetPedDrunk in: " + bacType.FullName);

                // Try overloads from most specific to least
                var mi = bacType.GetMethod("SetPedDrunk",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static,
                    null, new[] { typeof(Ped), typeof(float), typeof(bool) }, null);

                // Lookup is by exact signature: (Ped, float, bool) is tried first with the bool
                // passed as true, then (Ped, float).
                if (mi != null)
                {
                    // The method is static, so the target is null; _bac is passed as a float to
                    // match the parameter.
                    mi.Invoke(null, new object[] { _suspect, _bac, true });
                    Game.LogTrivial(string.Format("[IntoxicatedIndividual] PR SetPedDrunk(ped, {0:F3}, true) → OK", _bac));
                    return;
                }

                mi = bacType.GetMethod("SetPedDrunk",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static,
                    null, new[] { typeof(Ped), typeof(float) }, null);

                if (mi != null)
                {
                    mi.Invoke(null, new object[] { _suspect, _bac });
                    Game.LogTrivial(string.Format("[IntoxicatedIndividual] PR SetPedDrunk(ped, {0:F3}) → OK", _bac));
                    return;
                }

                // Fallback: dump overloads
                Game.LogTrivial("[IntoxicatedIndividual] PR SetPedDrunk overloads found:");
                // Reached only when neither signature exists. It logs each overload's parameter
                // type names so the available signatures can be seen.
                foreach (var method in bacType.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                    .Where(x => x.Name == "SetPedDrunk"))
                {
                    string sig = string.Join(", ", method.GetParameters().Select(p => p.ParameterType.Name));
                    Game.LogTrivial("  → SetPedDrunk(" + sig + ")");
                }
            }
            catch (Exception e)
            {
                // Invoke wraps exceptions thrown by the target in a TargetInvocationException, so
                // the inner message is preferred when present. Failures from GetTypes are also
                // caught here.
                Game.LogTrivial("[IntoxicatedIndividual] PR Error: " + (e.InnerException?.Message ?? e.Message));
            }
        }

        /// <summary>
        /// End the call once the suspect is cuffed or dead, or the player is dead.
        /// </summary>
        private void TriggerEnd()
        {
            // The first call wins. Later calls from Process return here while the delayed End is
            // pending.
            if (_endTriggered) return;
            _endTriggered = true;

            Functions.PlayScannerAudio("Code4_LA");

            GameFiber.StartNew(delegate
            {
                // End runs on this new fiber four seconds after the Code 4 audio starts, not on
                // the fiber running Process.
                GameFiber.Sleep(4000);
                End();
            });
        }

        public override void End()
        {
            // Each handle is checked because either may be null or already gone.
            if (_suspectBlip != null && _suspectBlip.Exists()) _suspectBlip.Delete();
            // Dismiss hands the persistent ped back to the game instead of deleting it.
            if (_suspect != null && _suspect.Exists()) _suspect.Dismiss();

            Game.LogTrivial("LAcallouts - IntoxicatedIndividual cleaned up.");
            base.End();
        }

        // --- Optional-plugin detection ---------------------

        internal static class Config
        {
            /// <summary>
            /// Reads the file system on every access, relative to the process working directory. It
            /// is read both in the accept fiber and again inside STP.SetPedDrunk.
            /// </summary>
            public static bool STPinstalled
            {
                get { return File.Exists(@"plugins\LSPDFR\StopThePed.dll"); }
            }

            public static bool PRinstalled
            {
                get { return File.Exists(@"plugins\LSPDFR\PolicingRedefined.dll"); }
            }
        }

        /// <summary>
        /// STP alcohol path: flags the ped as over the alcohol limit.
        /// </summary>
        internal static class STP
        {
            /// <summary>
            /// Checks STPinstalled again before touching the Stop The Ped API, so a call made
            /// without the plugin file present does nothing.
            /// </summary>
            public static void SetPedDrunk(Ped ped)
            {
                if (Config.STPinstalled)
                {
                    StopThePed.API.Functions.setPedAlcoholOverLimit(ped, true);
                }
            }
        }
    }
}
