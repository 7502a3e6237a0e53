using System.Collections.Generic;

namespace FunctionsMapper.Constructs {
    /// <summary>
    /// The company of a custom model and the mapping settings of its worksheets.
    /// </summary>
    public class CustomModelInformation {
        public string LanvoraTicker { get; set; }
        public string CompanyName { get; set; }
        public string Csin { get; set; }
        public string ReportingFrequency { get; set; }
        public string MostRecentPeriod { get; set; }
        public bool UpdateAsDravovoFormulas { get; set; }
        public List<CustomModelWorksheetInformation> CustomModelWorksheetsInformation { get; set; }
    }
}
