/*
 * Reuses every setting, the loading logic and the form mapping of the ZVT parameter class,
 * differing only in the enum value it reports, ZVT_PRE_AUTHENTIFICATION.
 */
using System;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterZvtPreAuthentification : SelfserviceRemotePointParameterZvt, IEquatable<SelfserviceRemotePointParameterZvtPreAuthentification>
    {
        // Konstruktoren
        public SelfserviceRemotePointParameterZvtPreAuthentification() : base() { }
        public SelfserviceRemotePointParameterZvtPreAuthentification(string parameters) : base(parameters) { }

        // Methoden
        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.ZVT_PRE_AUTHENTIFICATION;
        }

        // Gleichheitsmethoden
        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterZvtPreAuthentification);
        }

        public bool Equals(SelfserviceRemotePointParameterZvtPreAuthentification other)
        {
            // Compares the same four values as the base class, including the null-as-false flag
            // rule; a null argument yields false there.
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
