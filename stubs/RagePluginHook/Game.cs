// Stand-in for RAGE Plugin Hook's Rage.Game: what the plug-in logs and shows is written as one tagged line to standard
// output; the host drives the game clock and the player's controls through the host-side members.
using System;
using System.Linq;

namespace Rage
{
    public static class Game
    {
        private static string _subtitle;
        private static double _subtitleUntil;
        private static string _help;
        private static int _pressedControl = -1;

        public static Player LocalPlayer { get; private set; }

        // Seconds the current frame lasts.
        public static float FrameTime
        {
            get { return 1f / 30f; }
        }

        // Host side: milliseconds of game time gone by, and the control that counts as just pressed in this frame.
        public static double GameTime { get; private set; }

        internal static int JustPressedControl { get; private set; }

        public static void LogTrivial(string text)
        {
            Write("log", text);
        }

        public static void DisplayNotification(string text)
        {
            Write("notification", text);
        }

        public static void DisplayNotification(string textureDictionary, string textureName, string title, string subtitle, string text)
        {
            Write("notification", title + " | " + subtitle + " | " + text);
        }

        // Shown only when it differs from the subtitle still on screen.
        public static void DisplaySubtitle(string text, int duration)
        {
            if (text == _subtitle && GameTime < _subtitleUntil)
            {
                return;
            }
            _subtitle = text;
            _subtitleUntil = GameTime + duration;
            Write("subtitle", text);
        }

        // Shown only when it differs from the help already shown.
        public static void DisplayHelp(string text, bool keepForever = false)
        {
            if (text == _help)
            {
                return;
            }
            _help = text;
            Write("help", text);
        }

        // Host side: a new world with the player's ped at the origin.
        public static void Reset()
        {
            World.Clear();
            GameFiber.Clear();
            GameTime = 0;
            _subtitle = null;
            _help = null;
            _pressedControl = -1;
            JustPressedControl = -1;
            LocalPlayer = new Player { Character = new Ped("PLAYER_ZERO", new Vector3(0f, 0f, 0f), 0f) { IsPersistent = true } };
        }

        // Host side: the player presses a control, which counts as just pressed in the next frame.
        public static void PressControl(int control)
        {
            _pressedControl = control;
        }

        // Host side: one frame: the clock goes on, tasks update, then every fiber runs until it yields.
        public static void ProcessFrame()
        {
            GameTime += FrameTime * 1000.0;
            JustPressedControl = _pressedControl;
            _pressedControl = -1;
            foreach (Ped ped in World.Objects.OfType<Ped>())
            {
                ped.Tasks.Update();
            }
            GameFiber.RunFrame();
            JustPressedControl = -1;
        }

        // Host side: one tagged line to standard output.
        public static void Write(string tag, string text)
        {
            Console.WriteLine("[" + tag + "] " + text);
        }
    }
}
