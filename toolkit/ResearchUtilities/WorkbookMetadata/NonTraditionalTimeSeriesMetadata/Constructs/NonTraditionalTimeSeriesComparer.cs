/*
 * Treats two series as equal when their row names match exactly, with null series or null names
 * comparing equal to each other. Hashing lowercases the name, so names that differ only in case
 * share a hash while Equals still tells them apart.
 */
using System.Collections.Generic;

namespace ResearchUtilities.WorkbookMetadata.NonTraditionalTimeSeriesMetadata.Constructs {
    public class NonTraditionalTimeSeriesComparer : EqualityComparer<NonTraditionalTimeSeries> {
        public override bool Equals(NonTraditionalTimeSeries x, NonTraditionalTimeSeries y) {
            return x?.RowName == y?.RowName;
        }

        public override int GetHashCode(NonTraditionalTimeSeries obj) {
            return obj?.RowName?.ToLower().GetHashCode() ?? 0;
        }
    }
}
