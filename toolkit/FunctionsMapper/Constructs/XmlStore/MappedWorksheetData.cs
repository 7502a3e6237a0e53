using System.Collections.Generic;

namespace FunctionsMapper.Constructs.XmlStore {
    /// <summary>
    /// The function mappings of one worksheet of a custom model.
    /// </summary>
    public class MappedWorksheetData {
        public string WorksheetName { get; set; }
        /// <summary>
        /// Null or 0 means the header row is detected again from the worksheet.
        /// </summary>
        public int? PeriodHeaderRow { get; set; }
        public string MetricColumn { get; set; }
        /// <summary>
        /// Read from the first worksheet only. It moves the default start period to the first
        /// period after this one.
        /// </summary>
        public MappedColumn LastMappedPeriod { get; set; }
        public List<MappedFunctionData> MappedFunctions { get; set; }
    }
}
