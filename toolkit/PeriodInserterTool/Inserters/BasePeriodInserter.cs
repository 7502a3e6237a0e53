/*
 * Holds the shared logic for the period inserters. The central routine copies one cell into a new
 * period column. It copies the formatting, then a constant or a relationally translated formula.
 * Formulas that cannot be handled are flagged with a highlighted comment, and Summary Page working
 * rows go to a dedicated handler. It also offers static helpers that attach the tool's comments
 * and that trim unused rows and columns from the end of a worksheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolkitUtilities;
using QuavaNix;
using GardaNia;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.RelationalTranslating.Constructs;
using Serilog;
using Updater.Utilities;
using XlInterface;
using Construct = QuavaNix.Construct;

namespace PeriodInserterTool.Inserters
{
    public class BasePeriodInserter
    {
        protected LanvoraWorkbook OriginalWorkbook { get; }
        protected LanvoraWorkbook ResultWorkbook { get; }
        
        protected SummaryPageUtilities SummaryPageUtilities { get; }

        protected WorkbookMetadataHelper MetadataHelper { get; }

        /// <summary>
        /// These named tables are widened and re-bordered on the Model when annual columns are
        /// added. A name that is missing from the workbook is skipped.
        /// </summary>
        protected static readonly List<string> tablesToFixBorders = new List<string>()
        {
            "tb_ConsensusEstimate",
            "tb_StockPrice",
            "tb_Guidance_Q",
            "tb_Guidance_FY",
            "tb_EntireModel"
        };

        /// <summary>
        /// Set only when the result workbook has a Summary Page and left at 0 otherwise. It is read
        /// only for cells on that sheet.
        /// </summary>
        private readonly int summaryPageFirstWorkingRow;
        /// <summary>
        /// Rows kept below the detected last row when trimming.
        /// </summary>
        private const int LastRowOffset = 2;

        protected BasePeriodInserter(LanvoraWorkbook originalWorkbook, LanvoraWorkbook resultWorkbook, WorkbookMetadataHelper metadataHelper)
        {
            OriginalWorkbook = originalWorkbook;
            ResultWorkbook = resultWorkbook;
            MetadataHelper = metadataHelper;
            SummaryPageUtilities = new SummaryPageUtilities();

            if (ResultWorkbook.WorksheetNames.Contains("Summary Page"))
            {
                summaryPageFirstWorkingRow =
                    ((Construct.StandardWorksheet)ResultWorkbook.SummaryPage).FirstWorkingRangeRowNumber;
            }
        }
        

        /// <summary>
        /// Besides adding the comment text and setting its size in centimetres, this fills the cell
        /// orange so the flagged cell stands out.
        /// </summary>
        public static void AddPeriodInserterComment(PeriodInserterTool.Comments.PeriodInserterComment comment, IRange targetCell)
        {
            targetCell.AddComment(comment.Comment);
            targetCell.Comment.HeightCm = comment.Height;
            targetCell.Comment.WidthCm = comment.Width;
            targetCell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.HighlightOrange;
        }

        /// <summary>
        /// For Model and Drivers, the last row comes from a workbook-level named range. For
        /// supplemental sheets it comes from a sheet-level name. Any other sheet falls back to the
        /// last data cell. Every branch adds LastRowOffset, so a last row of 120 becomes 122. The
        /// supplemental branch throws if the sheet lacks that name.
        /// </summary>
        private static int GetLastDataCellRow(IWorksheet worksheet, string worksheetName, IRange lastDataCell)
        {
            if (worksheetName == "Model")
            {
                var modelLastRowName = "MO_Section_LastRow";
                return worksheet.Workbook.GetRangeByName(modelLastRowName).Row + LastRowOffset;
            }

            else if (worksheetName == "Drivers")
            {
                var driversLastRowName = "DW_Section_LastRow";
                return worksheet.Workbook.GetRangeByName(driversLastRowName).Row + LastRowOffset;
            }

            else if (StandardSupplementalWorksheet.IsStandardSupplementalWorksheet(worksheet))
            {
                var supplementalLastRowName = LanvoraNames.WorksheetStructure.LastRow;

                return worksheet.GetNames().ToList()
                    .First(n => n.Identifier == supplementalLastRowName).RefersToRange.Row + LastRowOffset;
            }
            else
            {
                return lastDataCell.Row + LastRowOffset;
            }
        }

        public static void TrimBlankWorksheetCells(IWorksheet worksheet)
        {
            var lastDataCell = worksheet.GetLastDataCell();
            var usedRange = worksheet.UsedRange;
            var totalRows = usedRange.RowsCount;
            var totalColumns = usedRange.ColumnsCount;

            var lastDataCellRow = GetLastDataCellRow(worksheet, worksheet.Name, lastDataCell);

            var lastDataCellColumn = lastDataCell.Column + 20;//clear excess columns for safety but with enough buffer to ensure attached data is not deleted

            // Delete any extra columns/rows from the used range
            if (lastDataCellColumn <= totalColumns) worksheet.DeleteColumns(lastDataCellColumn, totalColumns - lastDataCellColumn);
            // Rows are cut the same way as columns. The start row is the computed last row, and
            // the count is the used-range row count minus that value.
            if (lastDataCellRow <= totalRows) worksheet.DeleteRows(lastDataCellRow, totalRows - lastDataCellRow);
        }


        /// <summary>
        /// Formatting is duplicated before the empty check, so blank source cells still pass their
        /// look to the new column. If translation fails without any of the flagged cases, the
        /// target's formula and value are left as they were.
        /// </summary>
        protected void ExtrapolateCellData(IRange sourceCell, IRange targetCell, LanvoraWorkbook sourceWorkbook,
            bool duplicateFormatting = true)
        {
            bool summaryPageCell = targetCell.Worksheet.Name == "Summary Page";

            if (duplicateFormatting)
            {
                sourceCell.DuplicateFormatting(targetCell, true, true);
            }

            if (sourceCell.IsEmpty()) return;
            else if (sourceCell.HasFormula)
            {
                // Removes a comment that would otherwise carry over into the target, for example
                // from the paste done when columns were added.
                if (!sourceCell.HasComment() && targetCell.HasComment())
                {
                    targetCell.DeleteComment();
                }
                var translateResult = sourceWorkbook.TranslateFormula(sourceCell, targetCell, ResultWorkbook);

                // Runs before the https check, so a linked formula that also names an unsupported
                // sheet gets the unsupported-worksheet comment and keeps its old content.
                if (FormulaReferencesUnsupportedWorksheets(translateResult))
                {
                    AddPeriodInserterComment(PeriodInserterTool.Comments.PeriodInserterComments.FormulaReferencesUnsupportedWorksheet, targetCell);
                    return;
                }

                if (SourceCellFormulaContainsHttps(sourceCell))
                {
                    // External-link formulas are copied verbatim rather than translated, then
                    // highlighted for a manual check.
                    targetCell.Formula = sourceCell.Formula;
                    var highlightingComment = new CellComment(
                        "Could not translate links to an external workbook. Please ensure the links are still correct.",
                        3.5);

                    CellCommentHandler.HighlightAndComment(targetCell, highlightingComment);
                    return;
                }

                if (translateResult.Success)
                {
                    // Summary Page cells at or below the first working row get dedicated
                    // extrapolation, which uses the source Summary Page's column manager. Rows
                    // above that, such as headers, take the plain translated formula.
                    if (summaryPageCell && sourceCell.Row >= summaryPageFirstWorkingRow)
                    {
                        SummaryPageUtilities.ExtrapolateSummaryPageFormula(translateResult, sourceCell, targetCell,
                            ((Construct.StandardWorksheet)sourceWorkbook.SummaryPage).ColumnManager, ResultWorkbook);
                    }
                    else
                    {
                        targetCell.Formula = translateResult.Result;

                        // Clears a flag that an earlier failed attempt left, once this translation
                        // has succeeded.
                        if (targetCell.HasComment() && targetCell.Comment.Text.StartsWith(PeriodInserterTool.Comments.PeriodInserterComments.FormulaReferencesUnsupportedWorksheet.Comment))
                            targetCell.DeleteComment();
                    }

                }
                

            }
            else
            {
                targetCell.Value = sourceCell.Value;
            }
        }

        private bool SourceCellFormulaContainsHttps(IRange sourceCell)
        {
            var formula = sourceCell.Formula?.ToString();
            return formula != null && formula.Contains("https:");
        }

        /// <summary>
        /// True only when the parser could not parse every precedent and at least one precedent
        /// address names a worksheet outside the standard worksheet list.
        /// </summary>
        private bool FormulaReferencesUnsupportedWorksheets(RelationalTranslateResult translateResult)
        {
            return !translateResult.RelationalFormula.AllPrecedentsParsed && translateResult.RelationalFormula.Precedents.Any(precedent =>
                       AddressParser.GetWorksheetNameMatches(precedent.Address).Any(worksheetMatch =>
                           !MetadataHelper.StandardWorksheetNames.Contains(worksheetMatch.Value)));
        }
    }
}
