using MdsRequests.MdsUnits;

namespace ResearchUtilities.TimeSeriesUnitsTool.Constructs
{
    /// <summary>The unit of a time series row, and where it was found.</summary>
    public class UnitMetadataForRow
    {
        public UnitMetadataForRow(UnitStringLookupsResult unitMetadata, RowUnitDeterminationSource source)
        {
            this.unitMetadata = unitMetadata;
            this.source = source;
        }

        /// <summary>
        /// May be null when even the default unit lookup failed. In that case source is still
        /// DefaultUnit.
        /// </summary>
        public UnitStringLookupsResult unitMetadata { get; }

        public RowUnitDeterminationSource source { get; }
    }
}
