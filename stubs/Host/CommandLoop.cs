// stubs/Host: stands in for RAGE Plugin Hook and LSPDFR's host side. It loads the plug-in assemblies, creates and
// initializes their Plugin classes, and then does what the player and LSPDFR do, one typed command a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Callouts;
using Rage;

namespace Host
{
    public class CommandLoop
    {
        private readonly List<Plugin> _plugins = new List<Plugin>();
        private Callout _callout;
        private bool _accepted;

        public CommandLoop(string[] pluginPaths)
        {
            Game.Reset();
            Functions.Reset();
            if (pluginPaths.Length == 0)
            {
                pluginPaths = new[] { Path.Combine(Path.GetDirectoryName(typeof(CommandLoop).Assembly.Location), "LAcallouts.dll") };
            }
            Assembly[] assemblies = pluginPaths.Select(p => Assembly.LoadFrom(Path.GetFullPath(p))).ToArray();
            Functions.SetUserPlugins(assemblies);
            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(Plugin)) && !t.IsAbstract))
            {
                Plugin plugin = (Plugin)Activator.CreateInstance(type);
                _plugins.Add(plugin);
                plugin.Initialize();
            }
        }

        public static void Main(string[] args)
        {
            new CommandLoop(args).Run(Console.In);
        }

        // Reads commands until quit or the end of the input, then calls Finally on every plug-in.
        public void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                Execute(line);
            }
            foreach (Plugin plugin in _plugins)
            {
                plugin.Finally();
            }
        }

        public void Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            string command = words[0].ToLowerInvariant();
            string rest = line.Trim().Substring(command.Length).Trim();
            try
            {
                switch (command)
                {
                    case "duty":
                        if (rest != "on" && rest != "off")
                        {
                            Say("duty takes on or off");
                            return;
                        }
                        Functions.SetOnDuty(rest == "on");
                        Say("the player is " + (rest == "on" ? "on" : "off") + " duty");
                        break;
                    case "callouts":
                        foreach (Type type in Functions.RegisteredCallouts)
                        {
                            Say(Info(type).Name + " (" + Info(type).Probability + ") " + type.Name);
                        }
                        break;
                    case "start":
                        Start(rest);
                        break;
                    case "accept":
                        Accept();
                        break;
                    // Game time moves only when this command runs, one frame of 1/30 s at a time.
                    // A callout's end is noticed only after such a frame or an end command, unlike
                    // the game, which runs on its own.
                    case "tick":
                        int frames = 1;
                        if (rest.Length == 0 || Number(rest, out frames))
                        {
                            for (int i = 0; i < frames; i++)
                            {
                                Game.ProcessFrame();
                                CheckEnded();
                            }
                        }
                        break;
                    case "list":
                        foreach (WorldObject worldObject in World.Objects)
                        {
                            Say(Describe(worldObject));
                        }
                        break;
                    case "goto":
                        Goto(words);
                        break;
                    case "arrest":
                    case "kill":
                        Ped ped = Object(rest) as Ped;
                        if (ped == null)
                        {
                            Say("no ped " + rest);
                        }
                        else if (command == "arrest")
                        {
                            Functions.ArrestPed(ped);
                            Say("the player arrested " + ped);
                        }
                        else
                        {
                            ped.Health = 0;
                            Say("the player killed " + ped);
                        }
                        break;
                    case "aim":
                        // The target is whatever entity number was typed, and it stays until the
                        // next aim command.
                        Game.LocalPlayer.AimTarget = Object(rest) as Entity;
                        Say(Game.LocalPlayer.AimTarget != null ? "the player aims at " + Game.LocalPlayer.AimTarget
                            : rest.Length > 0 ? "no entity " + rest : "the player aims at nothing");
                        break;
                    case "press":
                        int control;
                        if (Number(rest, out control))
                        {
                            // The control counts as just pressed only during the next tick's first
                            // frame. Only one press can wait, so a later press replaces an earlier
                            // one.
                            Game.PressControl(control);
                            Say("the player pressed control " + control);
                        }
                        break;
                    case "end":
                        if (_callout == null)
                        {
                            Say("no callout is running");
                            return;
                        }
                        _callout.End();
                        CheckEnded();
                        break;
                    default:
                        Say("unknown command: " + command);
                        break;
                }
            }
            catch (Exception ex)
            {
                Say("error: " + ex);
            }
        }

        /// <summary>
        /// The player picks a callout by its type or CalloutInfo name, whereas LSPDFR offers
        /// registered callouts by chance, weighted by their probability.
        /// </summary>
        private void Start(string name)
        {
            if (_callout != null)
            {
                Say("refused: " + Info(_callout.GetType()).Name + " is still running");
                return;
            }
            Type type = Functions.RegisteredCallouts.FirstOrDefault(t =>
                string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Info(t).Name, name, StringComparison.OrdinalIgnoreCase));
            if (type == null)
            {
                Say("refused: no registered callout is named " + name);
                return;
            }
            Callout callout = (Callout)Activator.CreateInstance(type);
            if (!callout.OnBeforeCalloutDisplayed())
            {
                Say(Info(type).Name + ": OnBeforeCalloutDisplayed returned false");
                Discard(callout);
                return;
            }
            float distance = Game.LocalPlayer.Character.DistanceTo(callout.MinimumDistancePosition);
            if (distance < callout.MinimumDistance)
            {
                Say("refused: the player is " + distance.ToString("0.#", CultureInfo.InvariantCulture) + " m from " + Info(type).Name
                    + ", within its minimum distance of " + callout.MinimumDistance + " m");
                Discard(callout);
                return;
            }
            // OnCalloutDisplayed is never called, and a callout that is not accepted waits here
            // until ended. LSPDFR calls OnCalloutDisplayed and, when the player does not accept in
            // time, OnCalloutNotAccepted.
            _callout = callout;
            _accepted = false;
            Say("callout: " + Info(type).Name + ": " + callout.CalloutMessage);
            Say("advisory: " + callout.CalloutAdvisory);
            Say("position: " + callout.CalloutPosition);
        }

        private void Accept()
        {
            if (_callout == null || _accepted)
            {
                Say("no callout to accept");
                return;
            }
            _accepted = true;
            Callout callout = _callout;
            if (!callout.OnCalloutAccepted())
            {
                Say("OnCalloutAccepted returned false: the callout ends");
                callout.End();
                CheckEnded();
                return;
            }
            Say("accepted " + Info(callout.GetType()).Name);
            GameFiber.StartNew(delegate
            {
                while (!callout.HasEnded)
                {
                    callout.Process();
                    GameFiber.Yield();
                }
            });
        }

        private void CheckEnded()
        {
            if (_callout != null && _callout.HasEnded)
            {
                Say("callout ended: " + Info(_callout.GetType()).Name);
                _callout = null;
            }
        }

        private void Goto(string[] words)
        {
            float x, y, z;
            if (words.Length == 4 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                && float.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
            {
                Game.LocalPlayer.Character.Position = new Vector3(x, y, z);
            }
            else if (words.Length == 2 && Object(words[1]) != null)
            {
                WorldObject target = Object(words[1]);
                Game.LocalPlayer.Character.Position = target is Blip ? ((Blip)target).Position : ((Entity)target).Position;
            }
            else
            {
                Say("goto takes X Y Z or the number of something that exists");
                return;
            }
            Say("the player is at " + Game.LocalPlayer.Character.Position);
        }

        private static void Discard(Callout callout)
        {
            if (callout.AreaBlip.Exists())
            {
                callout.AreaBlip.Delete();
            }
        }

        private static string Describe(WorldObject worldObject)
        {
            Blip blip = worldObject as Blip;
            if (blip != null)
            {
                return "#" + blip.Number + " Blip " + (blip.Entity != null ? "on #" + blip.Entity.Number : "at " + blip.Position + " radius " + blip.Radius)
                    + " colour " + blip.Color.Name + " alpha " + blip.Alpha + " scale " + blip.Scale + " name \"" + blip.Name + "\" route " + blip.IsRouteEnabled
                    + (blip.IsFriendly ? " friendly" : "");
            }
            Entity entity = (Entity)worldObject;
            string text = "#" + entity.Number + " " + entity.GetType().Name + " " + entity.Model.Name + " at " + entity.Position
                + (entity.IsPersistent ? " persistent" : " not persistent");
            Ped ped = entity as Ped;
            if (ped != null)
            {
                text += (ped.IsDead ? " dead" : " alive") + (Functions.IsPedArrested(ped) ? " arrested" : "") + (ped.IsCuffed ? " cuffed" : "")
                    + (ped.CurrentVehicle != null ? " in #" + ped.CurrentVehicle.Number : "") + " task " + (ped.Tasks.Current ?? "none")
                    + " weapons [" + string.Join(", ", ped.Inventory.Weapons) + "]";
                foreach (LHandle pursuit in Functions.Pursuits.Where(p => p.Peds.Contains(ped)))
                {
                    text += " pursuit #" + pursuit.Number + (Functions.IsPursuitAIDisabledForPed(ped) ? " (AI off)" : "");
                }
                if (Functions.GetPersonaForPed(ped) != null)
                {
                    text += " persona {" + Functions.GetPersonaForPed(ped) + "}";
                }
            }
            IDictionary<string, object> metadata = entity.Metadata;
            if (metadata.Count > 0)
            {
                text += " metadata {" + string.Join(", ", metadata.Select(m => m.Key + "=" + Convert.ToString(m.Value, CultureInfo.InvariantCulture))) + "}";
            }
            return text;
        }

        private static CalloutInfoAttribute Info(Type type)
        {
            return (CalloutInfoAttribute)Attribute.GetCustomAttribute(type, typeof(CalloutInfoAttribute));
        }

        private static WorldObject Object(string word)
        {
            int number;
            return int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? World.GetObject(number) : null;
        }

        private static bool Number(string word, out int number)
        {
            if (int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                return true;
            }
            Say("bad number: " + word);
            return false;
        }

        private static void Say(string text)
        {
            Game.Write("host", text);
        }
    }
}
