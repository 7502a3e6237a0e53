namespace ResearchUtilities.TimeSeriesUnitsTool.Constructs
{
    public class ModelUnitsMap
    {
        public const string DefaultUnitString = "mm";

        // The index of the array is the row index, and the corresponding element is the unitString object for that row.
        public UnitMetadataForRow[] UnitStringObjects { get; set; }

        /// <summary>
        /// Capacity is the last row number plus one, so row numbers index the array directly and
        /// rows with no unit data stay null.
        /// </summary>
        public ModelUnitsMap(int capacity)
        {
            UnitStringObjects = new UnitMetadataForRow[capacity];
        }
    }
}
