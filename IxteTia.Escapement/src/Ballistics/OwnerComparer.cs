/*
 * Equality comparer for Owner keys that relies entirely on Owner's == operator and its own
 * GetHashCode. One shared instance is created on the first read of Default and reused afterwards.
 */
using System.Collections.Generic;

namespace IxteTia.Escapement.Ballistics
{
    public class OwnerComparer : IEqualityComparer<Owner>
    {
        static OwnerComparer defaultInstance;
        public static OwnerComparer Default {
            get {
                if (defaultInstance == null) defaultInstance = new OwnerComparer();
                return defaultInstance;
            } }
        public bool Equals(Owner x, Owner y)
        {
            return x == y;
        }

        public int GetHashCode(Owner obj)
        {
            return obj.GetHashCode();
        }
    }
}
