// Stand-in for LSPDFR's callout base: a callout keeps its message, advisory and position, its area blip until it is
// accepted, and the minimum distance the host checks before it offers the callout; End marks it ended.
using System;
using Rage;

namespace LSPD_First_Response.Mod.Callouts
{
    public enum CalloutProbability
    {
        Low,
        Medium,
        High
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CalloutInfoAttribute : Attribute
    {
        public CalloutInfoAttribute(string name, CalloutProbability probability)
        {
            Name = name;
            Probability = probability;
        }

        public string Name { get; private set; }

        public CalloutProbability Probability { get; private set; }
    }

    public abstract class Callout
    {
        public string CalloutMessage { get; protected set; }

        public string CalloutAdvisory { get; protected set; }

        public Vector3 CalloutPosition { get; protected set; }

        // Host side: the area blip shown before accepting, the minimum distance check, and whether End has run.
        public Blip AreaBlip { get; private set; }

        public float MinimumDistance { get; private set; }

        public Vector3 MinimumDistancePosition { get; private set; }

        public bool HasEnded { get; private set; }

        public virtual bool OnBeforeCalloutDisplayed()
        {
            return true;
        }

        public virtual bool OnCalloutAccepted()
        {
            if (AreaBlip.Exists())
            {
                AreaBlip.Delete();
            }
            return true;
        }

        public virtual void Process()
        {
        }

        public virtual void End()
        {
            HasEnded = true;
        }

        protected void ShowCalloutAreaBlipBeforeAccepting(Vector3 position, float radius)
        {
            AreaBlip = new Blip(position, radius);
        }

        protected void AddMinimumDistanceCheck(float minimumDistance, Vector3 position)
        {
            MinimumDistance = minimumDistance;
            MinimumDistancePosition = position;
        }
    }
}
