// Stand-in for Policing Redefined's API: keeps a ped's blood alcohol in its Metadata and logs it.
using System.Globalization;
using Rage;

namespace PolicingRedefined.API
{
    public static class PedAPI
    {
        public static void SetPedDrunk(Ped ped, float bloodAlcohol)
        {
            ped.Metadata.BloodAlcohol = bloodAlcohol;
            Game.LogTrivial("[PolicingRedefined] " + ped + " blood alcohol " + bloodAlcohol.ToString("0.000", CultureInfo.InvariantCulture));
        }
    }
}
