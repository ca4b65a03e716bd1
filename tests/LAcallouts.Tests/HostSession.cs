// Test helper: feeds typed lines to stubs/Host's command loop and gives back what each printed.
using System;
using System.IO;
using System.Linq;
using Host;
using LSPD_First_Response.Mod.API;
using Rage;

namespace LAcallouts.Tests
{
    internal sealed class HostSession
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly CommandLoop _loop;
        private int _read;

        public HostSession(params string[] pluginPaths)
        {
            // Console output is redirected process-wide, so whatever any code writes after this
            // lands in this session's buffer.
            Console.SetOut(_output);
            _loop = new CommandLoop(pluginPaths);
        }

        public string Type(params string[] lines)
        {
            foreach (string line in lines)
            {
                _loop.Execute(line);
            }
            string text = _output.ToString();
            // Only text added since the previous call is returned; _read marks how far the buffer
            // was already handed out.
            string added = text.Substring(_read);
            _read = text.Length;
            return added;
        }

        // Runs the whole loop on the lines, up to quit and Finally.
        public string Run(params string[] lines)
        {
            _loop.Run(new StringReader(string.Join("\n", lines)));
            // Typing no lines just collects what the loop printed during Run.
            return Type();
        }

        // Goes on duty and takes the named callout, answering with what accepting it printed.
        public string Accept(string callout)
        {
            return Type("duty on", "start " + callout, "accept");
        }

        public Ped[] Peds
        {
            get { return World.Objects.OfType<Ped>().Where(p => p != Game.LocalPlayer.Character).ToArray(); }
        }

        public Ped Suspect
        {
            // Single throws unless exactly one non-player ped has a persona.
            get { return Peds.Single(p => Functions.GetPersonaForPed(p) != null); }
        }

        public Blip[] Blips
        {
            get { return World.Objects.OfType<Blip>().ToArray(); }
        }
    }
}
