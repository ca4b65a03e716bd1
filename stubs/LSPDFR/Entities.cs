// Stand-in for LSPDFR's Gender, Persona and ELicenseState: a persona keeps what the plug-in sets on it.
using System;
using Rage;

namespace LSPD_First_Response
{
    public enum Gender
    {
        Male,
        Female
    }
}

namespace LSPD_First_Response.Engine.Scripting.Entities
{
    public enum ELicenseState
    {
        None,
        Unlicensed,
        Expired,
        Suspended,
        Valid
    }

    public class Persona
    {
        public string Forename { get; set; }

        public string Surname { get; set; }

        public Gender Gender { get; set; }

        public DateTime Birthday { get; set; }

        public ELicenseState ELicenseState { get; set; }

        public int TimesStopped { get; set; }

        public bool Wanted { get; set; }

        public int Citations { get; set; }

        public static Persona FromExistingPed(Ped ped)
        {
            // Only the gender is filled in: names stay null and the birthday stays default,
            // whereas LSPDFR gives a complete persona.
            return new Persona { Gender = ped.IsFemale ? Gender.Female : Gender.Male };
        }

        public override string ToString()
        {
            return Forename + " " + Surname + ", " + Gender + ", born " + Birthday.ToString("yyyy-MM-dd") + ", licence " + ELicenseState
                + ", stopped " + TimesStopped + ", wanted " + Wanted + ", citations " + Citations;
        }
    }
}
