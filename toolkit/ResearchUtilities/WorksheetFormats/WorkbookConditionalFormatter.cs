/*
 * Rebuilds the workbook's conditional formats when Format is called. The constructor fixes the
 * front-page address of the stock price override cells, taken from the FP_StockPriceOverride name
 * or from a fixed fallback. Format clears existing conditions on the five core sheets and removes
 * isformula conditions from every sheet. It then adds the override grey-out, recomputes the
 * extents of the bottom check names and colours each check range green or red. The extents must be
 * recomputed before the check ranges are read, because two of those ranges come from the
 * recomputed names.
 */
using GardaNia;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.LanvoraWorksheets;
using System.Linq;
using System.Collections.Generic;
using Serilog;
using ICell = XlInterface.IRange;
using XlInterface;

namespace ResearchUtilities.WorksheetFormats
{
    public class WorkbookConditionalFormatter
    {
        readonly LanvoraWorkbook lanvoraWorkbook;
        /// <summary>
        /// The rule holds only when both FP.RealTimeToggle and MO.RealTime evaluate to ON.
        /// </summary>
        private static string StockPriceOverrideFormatConditionFormula => "=AND(FP.RealTimeToggle=\"ON\",MO.RealTime=\"ON\")";

        private readonly string StockPriceOverrideFormatConditionRange;

        public WorkbookConditionalFormatter(LanvoraWorkbook lanvoraWorkbook)
        {
            this.lanvoraWorkbook = lanvoraWorkbook;
            if (lanvoraWorkbook.NamesManager.CheckNameExists("FP_StockPriceOverride"))
            {
                // The name's RefersTo text is kept as an address string and resolved against the
                // front page in FormatStockPriceOverrideToggle.
                StockPriceOverrideFormatConditionRange = lanvoraWorkbook.Workbook.GetNamedItem("FP_StockPriceOverride").RefersTo;
            }
            else
            {
                StockPriceOverrideFormatConditionRange = "$C$20:$H$20"; // older templates don't have FP_StockPriceOverride
            }
        }

        public void Format()
        {
            // Clearing before adding keeps a repeated run from stacking duplicate conditions on
            // these sheets.
            RemoveFormattingFromRelevantSheets();
            RemoveIsFormulaFormattingFromAllSheets();

            FormatStockPriceOverrideToggle();
            ResetBottomModelCheckRanges();
            FormatModelChecks();
        }

        private void RemoveFormattingFromRelevantSheets()
        {
            var lanvoraSheets = new List<LanvoraWorksheet>
            {
                lanvoraWorkbook.FrontPage,
                lanvoraWorkbook.Model,
                lanvoraWorkbook.SummaryPage,
                lanvoraWorkbook.HistoricalPricing,
                lanvoraWorkbook.UpdateLog
            };

            // Sheets absent from the workbook are skipped.
            foreach (var sheet in lanvoraSheets.Where(sheet => sheet.Exists()))
            {
                sheet.Worksheet.DeleteFormatConditions();
            }
        }

        private void RemoveIsFormulaFormattingFromAllSheets()
        {
            foreach(var worksheet in lanvoraWorkbook.Workbook.GetWorksheets())
            {
                worksheet.DeleteFormatConditions("isformula");
                worksheet.DeleteFormatConditions("ISFORMULA");
            }
        }

        private void FormatStockPriceOverrideToggle()
        {
            var stockPriceToggleRange = lanvoraWorkbook.FrontPage.Worksheet.GetRange(StockPriceOverrideFormatConditionRange);
            // While real-time is on, both fill and font turn light grey, so the override cells
            // fade.
            var condition = stockPriceToggleRange.AddFormatConditionExpression(StockPriceOverrideFormatConditionFormula);
            condition.InteriorColor = ColorLibrary.LanvoraDefaultInterior.LightGrey;
            condition.FontColor = ColorLibrary.LanvoraDefaultFont.LightGrey;
        }

        private void ResetBottomModelCheckRanges()
        {
            var workbook = lanvoraWorkbook.Workbook;
            var modelRange = workbook.GetNamedItem("MO_Checks_Bottom");
            var modelSectionRange = workbook.GetRangeByName("MO_Section_ModelChecks");
            // If either name is missing, that check name is left as it was.
            if (modelRange != null && modelSectionRange != null)
            {
                var firstRowUnderModelChecks = modelSectionRange.Row + 1;
                var expectedLastRow = RangeTools.FindLastRowOfSectionOrEndOfWorksheet(firstRowUnderModelChecks, lanvoraWorkbook.Model);
                // Example: with the section header in row 120 and the section ending at row 150,
                // the name becomes ='Model'!$C$121:$XFD$150, running from column C to the last
                // column of the sheet.
                modelRange.RefersTo = $"='Model'!$C${firstRowUnderModelChecks}:$XFD${expectedLastRow}";
            }

            var summaryPageModelRange = workbook.GetNamedItem("SP_Checks_SummaryPage");
            var summaryPageModelSectionRange = workbook.GetRangeByName("SP_Section_Checks");
            if (summaryPageModelRange != null && summaryPageModelSectionRange != null)
            {
                var firstRowUnderModelChecks = summaryPageModelSectionRange.Row + 1;
                var expectedLastRow = RangeTools.FindLastRowOfSectionOrEndOfWorksheet(firstRowUnderModelChecks, lanvoraWorkbook.SummaryPage);
                summaryPageModelRange.RefersTo = $"='Summary Page'!$C${firstRowUnderModelChecks}:$XFD${expectedLastRow}";
            }
        }

        //formats the cells for the dynamics model checks
        private void FormatModelChecks()
        {
            var workbook = lanvoraWorkbook.Workbook;

            var modelChecksAndWorksheets = new List<(IRange, StandardWorksheet)>
            {
                (workbook.GetRangeByName("MO_Checks_IS"), lanvoraWorkbook.Model),
                (workbook.GetRangeByName("MO_Checks_CF"), lanvoraWorkbook.Model),
                (workbook.GetRangeByName("MO_Checks_BS"), lanvoraWorkbook.Model),
                (workbook.GetRangeByName("MO_Checks_Bottom"), lanvoraWorkbook.Model),
                (workbook.GetRangeByName("SP_Checks_SummaryPage"), lanvoraWorkbook.SummaryPage),
            }.Where(r => r.Item1 != null);
            // Each range's columns are changed to run from its own sheet's first working column to
            // that sheet's last column, so Model and Summary Page ranges follow their own widths.
            var modelChecks = new List<IRange>(modelChecksAndWorksheets.Select(r => r.Item1.ChangeColumns(r.Item2.FirstWorkingColumnNumber, r.Item2.GetLastColumnNumber())));
            modelChecks.ForEach(AddCheckCellConditionalFormatting);
            // This runs after the conditions are added, so any check cell carrying a comment ends
            // up with no conditional colour.
            modelChecks.SelectMany(range => range.GetCells().Where(cell => cell.HasComment())).ToList().ForEach(cell => cell.DeleteFormatConditions()); // delete formatting for cells with comments
        }

        public static void AddCheckCellConditionalFormatting(ICell range)
        {
            // A value of exactly 0 turns the cell green and any other value turns it red; the two
            // conditions cover complementary cases.
            var greenEqual = range.AddFormatCondition(FormatConditionType.CellValue, FormatConditionOperator.Equal, "=0");
            greenEqual.InteriorColor = XlInterface.Constants.ColorLibrary.ModelCheckGreen;

            var redNotEqual = range.AddFormatCondition(FormatConditionType.CellValue, FormatConditionOperator.NotEqual, "=0");
            redNotEqual.InteriorColor = XlInterface.Constants.ColorLibrary.ModelCheckRed;
        }
    }
}
