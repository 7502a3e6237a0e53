/*
 * Applies fixed cleanup formatting for the Classic scheme. It whitens the A2:B4 block on Model,
 * and on Drivers when that sheet exists. It resets dark grey fills in Model's added columns to
 * white. When a Summary Page exists, it turns the SP.ValuationToggle font black. Worksheet
 * presence is read once by name in the constructor. The Model steps run without any existence
 * check.
 */
using static GardaNia.ColorLibrary;
using QuavaNix;
using System.Linq;

namespace Colorizer
{
    public class ClassicMiscFormatter
    {
        private readonly LanvoraWorkbook lanvoraWorkbook;
        private readonly bool hasDriversWorksheet;
        private readonly bool hasSummaryPageWorksheet;

        public ClassicMiscFormatter(LanvoraWorkbook lanvoraWorkbook)
        {
            this.lanvoraWorkbook = lanvoraWorkbook;
            hasDriversWorksheet = this.lanvoraWorkbook.WorksheetNames.Contains("Drivers");
            hasSummaryPageWorksheet = this.lanvoraWorkbook.WorksheetNames.Contains("Summary Page");
        }

        public void Run()
        {
            CleanUpModelA2B4Range();
            CleanUpModelAddedColumns();

            if (hasSummaryPageWorksheet)
            {
                SetBlackFontOnSpValuationToggle();
            }

            if (hasDriversWorksheet)
            {
                CleanUpDriversA2B4Range();
            }
        }

        private void CleanUpModelA2B4Range()
        {
            // Arguments are first row, first column, last row, last column, so rows 2 to 4 by
            // columns 1 to 2 give A2:B4.
            lanvoraWorkbook.Model.Worksheet.GetRange(2,1,4,2).InteriorColor = GeneralColors.White;
        }

        private void SetBlackFontOnSpValuationToggle()
        {
            lanvoraWorkbook.Workbook.GetRangeByName("SP.ValuationToggle").FontColor = GeneralColors.Black;
        }

        private void CleanUpDriversA2B4Range()
        {
            lanvoraWorkbook.Drivers.Worksheet.GetRange(2, 1, 4, 2).InteriorColor = GeneralColors.White;
        }

        private void CleanUpModelAddedColumns()
        {
            // Added columns are recognised by the type of their header key; each value is that
            // column's range.
            var addedColumnRanges = lanvoraWorkbook.Model.ColumnManager
                                                          .ColumnHeaders
                                                          .Where(kvp => kvp.Key is QuavaNix.ColumnManagement.Construct.AddedColumn)
                                                          .Select(kvp => kvp.Value);
            foreach (var addedColumnRange in addedColumnRanges.ToList())
            {
                // Each added column is cut to run from the MO_Common_FPDays row down to Model's
                // last working row. Only cells whose fill is still DisplayDarkGrey become white;
                // any other fill in those columns is left alone.
                addedColumnRange.ChangeRows(lanvoraWorkbook.Workbook.GetRangeByName("MO_Common_FPDays").Row,
                                            lanvoraWorkbook.Model.GetLastWorkingRow().Row)
                                .GetCells()
                                .Where(cell => cell.InteriorColor == LanvoraDefaultInterior.DisplayDarkGrey).ToList()
                                .ForEach(cell => cell.InteriorColor = GeneralColors.White);
            }
        }

    }
}
