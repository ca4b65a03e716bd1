// Stand-in for StopThePed's API: marks a ped over the alcohol limit, kept in the ped's Metadata, and logs it.
using Rage;

namespace StopThePed.API
{
    public static class Functions
    {
        public static void setPedAlcoholOverLimit(Ped ped, bool isOverLimit)
        {
            ped.Metadata.AlcoholOverLimit = isOverLimit;
            Game.LogTrivial("[StopThePed] " + ped + " over the alcohol limit: " + isOverLimit);
        }
    }
}
