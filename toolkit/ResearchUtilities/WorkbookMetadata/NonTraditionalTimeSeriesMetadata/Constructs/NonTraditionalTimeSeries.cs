/*
 * Holds one time-series row name taken from the stored workbook metadata record, or set directly
 * when metadata is generated from the sheet.
 */
using QuavaNix.Constructs;

namespace ResearchUtilities.WorkbookMetadata.NonTraditionalTimeSeriesMetadata.Constructs {
    public class NonTraditionalTimeSeries {
        public string RowName { get; set; }

        public NonTraditionalTimeSeries() {}

        public NonTraditionalTimeSeries(QuavaNix.Constructs.NonTraditionalTimeSeries timeSeries) {
            RowName = timeSeries.Row_Name;
        }
    }
}
