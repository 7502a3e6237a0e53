/*
 * Adds a fixed comment to historical cells that are formatted as drivers on the Model and Drivers
 * worksheets. AddCommentsToHistoricalAssumptionCells walks both worksheet names and skips any that
 * the workbook lacks. For each one present, it selects the cells of the entire working range whose
 * column is historical and which DriverDeterminer reports as driver-formatted. Only cells without
 * a comment are touched, so running it again leaves existing comments as they are.
 */
using static GardaNia.ColorLibrary;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.MiscUtilities;
using QuavaNix.Construct;

namespace Colorizer
{
    public class ClassicHistoricalAssumptionCommentHandler
    {
        private const string LanvoraCommentHeader = "Lanvora:";
        private const string LanvoraCommentBody = "Assumption by Lanvora";

        private readonly LanvoraWorkbook lanvoraWorkbook;
        private readonly List<string> standardWorksheetNames = new List<string> { "Model", "Drivers" };

        public ClassicHistoricalAssumptionCommentHandler(LanvoraWorkbook lanvoraWorkbook)
        {
            this.lanvoraWorkbook = lanvoraWorkbook;
        }

        public void AddCommentsToHistoricalAssumptionCells()
        {
            foreach (var standardWorksheetName in standardWorksheetNames)
            {
                if (lanvoraWorkbook.Workbook.CheckWorksheetExists(standardWorksheetName))
                {
                    // The cast assumes the worksheet found under these names is a
                    // StandardWorksheet; any other type fails the cast and throws
                    // InvalidCastException.
                    var standardWorksheet = (StandardWorksheet)lanvoraWorkbook.GetLanvoraWorksheetByWorksheetName(standardWorksheetName);
                    // ToList is needed because ForEach is a List method, and it fixes the set of
                    // matching cells before any comment is added.
                    GetHistoricalAssumptionCells(standardWorksheet).Where(c => !c.HasComment()).ToList().ForEach(AddLanvoraComment);
                }
            }
        }

        private IEnumerable<XlInterface.IRange> GetHistoricalAssumptionCells(StandardWorksheet standardWorksheet)
        {
            return standardWorksheet.GetEntireWorkingRange()
                                    .GetCells()
                                    .Where(c => standardWorksheet.IsHistoricalColumn(c.Column))
                                    .Where(historicalCell => DriverDeterminer.IsFormattedAsDriver(historicalCell));
        }

        private void AddLanvoraComment(XlInterface.IRange cell)
        {
            cell.AddCommentWithHeader(LanvoraCommentHeader, LanvoraCommentBody);
        }
    }
}
