/*
 * Treats two ranges as equal when their absolute addresses without sheet or workbook match, so A1
 * on two different sheets compares equal.
 */
using System.Collections.Generic;
using XlInterface;

namespace ResearchUtilities.MiscUtilities
{
    public class RangeComparerByAddress : EqualityComparer<IRange>
    {
        public override bool Equals(IRange x, IRange y)
        {
            return x.GetAddress(rowAbsolute: true, columnAbsolute: true, includeSheet: false, includeWorkbook: false) == y.GetAddress(rowAbsolute: true, columnAbsolute: true, includeSheet: false, includeWorkbook: false);
        }

        public override int GetHashCode(IRange obj)
        {
            // Equal addresses share a row, so hashing by row agrees with Equals; every range on
            // one row gets the same hash.
            return obj.Row;
        }
    }
}
