// Stand-in for RAGE Plugin Hook's Rage.GameFiber: cooperative fibers that run one at a time inside the host's frames.
// Yield hands the turn on to the next frame; Sleep yields until the game clock has gone on that long.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Rage
{
    public sealed class GameFiber
    {
        private static readonly List<GameFiber> _fibers = new List<GameFiber>();

        [ThreadStatic]
        private static GameFiber _current;

        private readonly SemaphoreSlim _resume = new SemaphoreSlim(0);
        private readonly SemaphoreSlim _paused = new SemaphoreSlim(0);
        private bool _finished;

        private GameFiber()
        {
        }

        public static GameFiber StartNew(ThreadStart start)
        {
            GameFiber fiber = new GameFiber();
            Thread thread = new Thread(delegate ()
            {
                _current = fiber;
                fiber._resume.Wait();
                // An exception thrown in the fiber is only logged here and the other fibers go on
                // running, unlike RAGE Plugin Hook, which terminates the plug-in whose fiber threw
                // it.
                try
                {
                    start();
                }
                catch (Exception ex) when (!(ex is ThreadAbortException))
                {
                    Game.LogTrivial("GameFiber exception: " + ex);
                }
                fiber._finished = true;
                fiber._paused.Release();
            });
            thread.IsBackground = true;
            thread.Start();
            _fibers.Add(fiber);
            return fiber;
        }

        public static void Yield()
        {
            _current._paused.Release();
            _current._resume.Wait();
        }

        public static void Sleep(int duration)
        {
            double until = Game.GameTime + duration;
            do
            {
                Yield();
            }
            while (Game.GameTime < until);
        }

        internal static void RunFrame()
        {
            foreach (GameFiber fiber in _fibers.ToArray())
            {
                fiber._resume.Release();
                fiber._paused.Wait();
                if (fiber._finished)
                {
                    _fibers.Remove(fiber);
                }
            }
        }

        internal static void Clear()
        {
            _fibers.Clear();
        }
    }
}
