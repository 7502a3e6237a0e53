/*
 * Holds the settings read when a diff is set up: whether to look for added worksheets, which
 * period categories to compare, and which worksheets to diff.
 */
using System.Collections.Generic;

namespace WorkbookDiffer
{
    public class WorkbookDiffingOptions
    {
        public WorkbookDiffingOptions(bool detectCustomWorksheets, List<PeriodCellToDiff> periodCellsToDiff,
                                      List<Constructs.WorksheetDiffingOptions> worksheetDiffingOptions)
        {
            DetectCustomWorksheets = detectCustomWorksheets;
            PeriodsToDiff = periodCellsToDiff;
            WorksheetDiffingOptions = worksheetDiffingOptions;
        }

        /// <summary>
        /// Unlike the two lists, this flag can still be changed after construction.
        /// </summary>
        public bool DetectCustomWorksheets { get; set; }
        public List<PeriodCellToDiff> PeriodsToDiff { get; }
        public List<Constructs.WorksheetDiffingOptions> WorksheetDiffingOptions { get; }
    }
}
