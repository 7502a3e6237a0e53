/*
 * Per-worksheet mapping settings of a custom model: whether the sheet is selected, its period
 * header row and metric column, which periods to map and back-test, and its last used row and
 * column.
 */
using System.Collections.Generic;

namespace FunctionsMapper.Constructs {
    /// <summary>
    /// The mapping settings of one worksheet of a custom model.
    /// </summary>
    public class CustomModelWorksheetInformation {
        public string WorksheetName { get; set; }
        public bool IsSelected { get; set; }
        public int PeriodHeaderRow { get; set; }
        public string MetricColumn { get; set; }
        public List<PeriodInformation> PeriodsInformation { get; set; }
        public List<string> PeriodsToBackTestMapping { get; set; }
        public bool HasCircularReferece { get; set; }
        public int LastRow { get; set; }
        public int LastColumn { get; set; }
    }
}
