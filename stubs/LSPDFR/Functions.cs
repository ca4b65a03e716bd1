// Stand-in for LSPDFR's plug-in API (Plugin, LHandle, Functions): keeps what the plug-in registers and sets, and writes
// scanner audio and pursuits as tagged lines. The host-side members let stubs/Host do LSPDFR's part.
using System;
using System.Collections.Generic;
using System.Reflection;
using Rage;
using LSPD_First_Response.Engine.Scripting.Entities;

namespace LSPD_First_Response.Mod.API
{
    public abstract class Plugin
    {
        public abstract void Initialize();

        public abstract void Finally();
    }

    public delegate void OnDutyStateChangedEventHandler(bool onDuty);

    // A pursuit: its number and the peds in it.
    public class LHandle
    {
        internal LHandle(int number)
        {
            Number = number;
            Peds = new List<Ped>();
        }

        public int Number { get; private set; }

        public List<Ped> Peds { get; private set; }

        public bool IsActiveForPlayer { get; internal set; }
    }

    public static class Functions
    {
        private static readonly List<Type> _callouts = new List<Type>();
        private static readonly List<LHandle> _pursuits = new List<LHandle>();
        private static readonly Dictionary<Ped, Persona> _personas = new Dictionary<Ped, Persona>();
        private static readonly HashSet<Ped> _arrested = new HashSet<Ped>();
        private static readonly HashSet<Ped> _pursuitAIDisabled = new HashSet<Ped>();
        private static Assembly[] _plugins = new Assembly[0];

        public static event OnDutyStateChangedEventHandler OnOnDutyStateChanged;

        public static void RegisterCallout(Type calloutType)
        {
            _callouts.Add(calloutType);
        }

        public static Assembly[] GetAllUserPlugins()
        {
            return _plugins;
        }

        public static void PlayScannerAudio(string sound)
        {
            // Only writes the sound names as a scanner line; LSPDFR plays them as police scanner
            // audio.
            Game.Write("scanner", sound);
        }

        public static void PlayScannerAudioUsingPosition(string sound, Vector3 position)
        {
            Game.Write("scanner", sound + " at " + position);
        }

        public static void SetPersonaForPed(Ped ped, Persona persona)
        {
            _personas[ped] = persona;
        }

        public static LHandle CreatePursuit()
        {
            LHandle pursuit = new LHandle(_pursuits.Count + 1);
            _pursuits.Add(pursuit);
            Game.Write("pursuit", "#" + pursuit.Number + " created");
            return pursuit;
        }

        public static void AddPedToPursuit(LHandle pursuit, Ped ped)
        {
            pursuit.Peds.Add(ped);
            Game.Write("pursuit", "#" + pursuit.Number + " adds " + ped);
        }

        public static void SetPursuitIsActiveForPlayer(LHandle pursuit, bool isActive)
        {
            pursuit.IsActiveForPlayer = isActive;
            Game.Write("pursuit", "#" + pursuit.Number + " active for the player: " + isActive);
        }

        public static void SetPursuitDisableAIForPed(Ped ped, bool disabled)
        {
            if (disabled)
            {
                _pursuitAIDisabled.Add(ped);
            }
            else
            {
                _pursuitAIDisabled.Remove(ped);
            }
            Game.Write("pursuit", "AI disabled for " + ped + ": " + disabled);
        }

        public static bool IsPedArrested(Ped ped)
        {
            // Only peds passed to ArrestPed, which the host's arrest command calls, count as
            // arrested here, whereas LSPDFR reports peds the player arrests in the game.
            return _arrested.Contains(ped);
        }

        // Host side.
        public static IList<Type> RegisteredCallouts
        {
            get { return _callouts; }
        }

        public static IList<LHandle> Pursuits
        {
            get { return _pursuits; }
        }

        public static bool IsPursuitAIDisabledForPed(Ped ped)
        {
            return _pursuitAIDisabled.Contains(ped);
        }

        public static Persona GetPersonaForPed(Ped ped)
        {
            Persona persona;
            return _personas.TryGetValue(ped, out persona) ? persona : null;
        }

        public static void SetUserPlugins(Assembly[] plugins)
        {
            _plugins = plugins;
        }

        public static void SetOnDuty(bool onDuty)
        {
            if (OnOnDutyStateChanged != null)
            {
                OnOnDutyStateChanged(onDuty);
            }
        }

        // The player arrests the ped, which also cuffs it.
        public static void ArrestPed(Ped ped)
        {
            _arrested.Add(ped);
            ped.IsCuffed = true;
        }

        public static void Reset()
        {
            _callouts.Clear();
            _pursuits.Clear();
            _personas.Clear();
            _arrested.Clear();
            _pursuitAIDisabled.Clear();
            _plugins = new Assembly[0];
            OnOnDutyStateChanged = null;
        }
    }
}
