/*
 * Lets hash-based collections treat distinct range objects with the same address key as one; the
 * shared instance is stateless.
 */
using System.Collections.Generic;

namespace XlInterface
{
    /// <summary>Compares ranges by their address with the worksheet name.</summary>
    public class RangeComparer : IEqualityComparer<IRange>
    {
        public static readonly RangeComparer Instance = new RangeComparer();

        public bool Equals(IRange x, IRange y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            // Two nulls matched above; one null is unequal; keys compare case-sensitively.
            return x != null && y != null && Key(x) == Key(y);
        }

        public int GetHashCode(IRange obj) => obj == null ? 0 : Key(obj).GetHashCode();

        private static string Key(IRange range) => range.GetAddress(true, true, false, true);
    }
}
