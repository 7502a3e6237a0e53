using System;
using System.Collections.Generic;
using System.Linq;
using Updater.Constructs.UpdaterWorkbooks;
using QuavaNix.ColumnManagement.Construct;
using XlInterface;
using WorkbookDiffer.Constructs;
using WorkbookDiffer.Constructs.CellModifications;
using System.Drawing;
using Aspose;
using Serilog;

namespace Updater
{
    /// <summary>
    /// Writes forecasted and reported values per outdated period beside their difference and
    /// percentage change, into a new workbook or a "Variance Report" tab of the result workbook,
    /// appending columns when that tab exists.
    /// </summary>
    public class VarianceReport
    {
        private const string VarianceReportWorksheetName = "Variance Report";
        private const int FirstHeaderRow = 2;
        /// <summary>
        /// Header rows are 2 and 3 plus the merged period row 4; data rows start at HeaderRowHeight
        /// + 2 = 5, where the panes are frozen.
        /// </summary>
        private const int HeaderRowHeight = 3;
        private const int TitleColumn = 1;
        private const string PercentageFormat = "_(* 0.0%_);_(* -0.0%_);_(* \"-\"??_);_(@_)";
        /// <summary>
        /// Offsets inside one period block: +0 Forecasted, +1 Reported, +2 a narrow spacer, +3
        /// Difference, +4 % Change; blocks are ChangeOffset + 2 = 6 columns apart.
        /// </summary>
        private const int ReportedOffset = 1;
        private const int DifferenceOffset = 3;
        private const int ChangeOffset = 4;
        private readonly IWorksheet Sheet;
        private readonly bool varianceReportTabExisted;
        private readonly bool varianceReportAsTab;
        private readonly int columnCount;
        private readonly int rowCount;
        private readonly string companyName;
        private readonly ILogger logger;
        private int startRow = TitleColumn;
        private int startCol = TitleColumn;
        /// <summary>
        /// Columns 1 and 2 hold titles, so the first block starts at 3 unless an existing tab moves
        /// it.
        /// </summary>
        private int firstForecastedColumn = 3;
        private Dictionary<Column, int> PeriodToColumn { get; }
        private Dictionary<string, int> titleRows = new Dictionary<string, int>();

        /// <summary>
        /// Creates output variance report file with rows of modified cell values compared across outdated periods.
        /// Outputs in Excel format, with passed List of comparedCell values identifying which row and column to go to and extract
        /// the modified cell value into the outputuated file.
        /// </summary>
        public VarianceReport(ResultUpdaterWorkbook resultUpdaterWorkbook, bool varianceReportAsTab,
        List<Column> outdatedPeriods, List<ComparisonCell> comparisonCells, ILogger logger)
        {

            this.companyName = resultUpdaterWorkbook.Meta.CompanyName;
            this.varianceReportTabExisted = resultUpdaterWorkbook.Workbook.CheckWorksheetExists(VarianceReportWorksheetName);
            this.varianceReportAsTab = varianceReportAsTab;
            this.logger = logger;
            // Rows are counted from the first outdated period only, so rows found only in later
            // periods can fall past the limit in IterateRows; an empty outdatedPeriods list
            // throws.
            IEnumerable<ComparisonCell> uniqueRows = comparisonCells.Where(x => x.Column.CompareTo(outdatedPeriods.First()) == 0);
            this.rowCount = uniqueRows.Count();
            // Two title columns plus six per period: 3 periods give 2 + 3 * 6 = 20.
            this.columnCount = 2 + outdatedPeriods.Count * (ChangeOffset + 2);
            Sheet = GetOutputSheet(resultUpdaterWorkbook);
            // Order matters: the column variables must be set before whitening and block layout,
            // and PeriodToColumn must be filled before IterateRows looks periods up in it.
            InitializeColumnVariables(resultUpdaterWorkbook);
            SetWhiteBackground();
            PeriodToColumn = BuildPeriodToColumnMap(outdatedPeriods);
            IterateRows(resultUpdaterWorkbook, comparisonCells);
            Sheet.GetRange(1, 1, 1, columnCount).AutoFit();
            Sheet.Zoom = 85;
        }

        public IWorkbook VarianceReportWorkbook => Sheet.Workbook;

        /// <summary>
        /// Gets the VarianceReport Tab from Output file, or creates a new one based on varianceReportAsTab boolean
        /// </summary>
        public IWorksheet GetOutputSheet(ResultUpdaterWorkbook resultUpdaterWorkbook)
        {
            if (!varianceReportAsTab)
            {
                // A separate report gets a fresh workbook whose first sheet is renamed; nothing is
                // added to the result workbook.
                Aspose.Workbook workbook = new Aspose.Workbook();
                workbook.Application.Calculate();
                IWorksheet worksheet = workbook.GetWorksheet(1);
                worksheet.Name = VarianceReportWorksheetName;
                return worksheet;
            }
            if (!varianceReportTabExisted)
            {
                return resultUpdaterWorkbook.Workbook.AddNewWorksheet(VarianceReportWorksheetName);
            }
            return resultUpdaterWorkbook.Workbook.GetWorksheet(VarianceReportWorksheetName);
        }

        /// <summary>
        /// Initiates the first n third row headers for the outdated periods
        /// </summary>
        public void WriteHeaders(int reportEachPeriodStartColumn, Period period)
        {
            Sheet.GetCell(FirstHeaderRow, reportEachPeriodStartColumn).Value = "Model";
            Sheet.GetRange(FirstHeaderRow, reportEachPeriodStartColumn, FirstHeaderRow, reportEachPeriodStartColumn + ReportedOffset).HorizontalAlignment = XlHorizontalAlignment.Center;
            Sheet.GetCell(FirstHeaderRow, reportEachPeriodStartColumn + DifferenceOffset).Value = "Variance";
            Sheet.GetRange(FirstHeaderRow, reportEachPeriodStartColumn + DifferenceOffset, FirstHeaderRow, reportEachPeriodStartColumn + ChangeOffset).HorizontalAlignment = XlHorizontalAlignment.Center;

            // Add names to all SecondSubheaderRows
            int secondHeaderRow = FirstHeaderRow + 1;
            Sheet.GetCell(secondHeaderRow, reportEachPeriodStartColumn).Value = "Forecasted";
            Sheet.GetCell(secondHeaderRow, reportEachPeriodStartColumn + ReportedOffset).Value = "Reported";
            Sheet.GetCell(secondHeaderRow, reportEachPeriodStartColumn + DifferenceOffset).Value = "Difference";
            Sheet.GetCell(secondHeaderRow, reportEachPeriodStartColumn + ChangeOffset).Value = "% Change";
            Sheet.GetRange(FirstHeaderRow, reportEachPeriodStartColumn, secondHeaderRow, reportEachPeriodStartColumn + ChangeOffset).FontBold = true;
            Sheet.GetRange(FirstHeaderRow, reportEachPeriodStartColumn, FirstHeaderRow, reportEachPeriodStartColumn + ChangeOffset).ApplyBorder(BorderIndex.TopBorder, LineWeightStyle.Thin, Color.Black);
            // The spacer column is narrowed and loses its top border, breaking the header border
            // into two segments.
            Sheet.GetCell(FirstHeaderRow, reportEachPeriodStartColumn + 2).EntireColumn.ColumnWidth = 1;
            Sheet.GetCell(FirstHeaderRow, reportEachPeriodStartColumn + 2).RemoveBorders(BorderIndex.TopBorder);
            Sheet.GetRange(TitleColumn, reportEachPeriodStartColumn, HeaderRowHeight + 1, reportEachPeriodStartColumn + ChangeOffset).InteriorColor = Color.White;

            int thirdHeaderRow = secondHeaderRow + 1;
            WritePeriodHeader(reportEachPeriodStartColumn, thirdHeaderRow, period);
        }

        /// <summary>
        /// Iterates through all comparison cells, and writes in the periodRow data for each of those (date, cell values/changes).
        /// Handles cross-tab and separate-tab referencing.
        /// </summary>
        public void IterateRows(ResultUpdaterWorkbook resultUpdaterWorkbook, List<ComparisonCell> seenRows)
        {
            // Both source workbooks are recalculated so formula values are current before copying;
            // an empty list throws on First.
            TryCalculatingWorkbook(seenRows.First().NewCell.Workbook);
            TryCalculatingWorkbook(seenRows.First().CustomCell.Workbook);
            // At most rowCount new rows are added, e.g. rowCount 10 allows rows 5 to 14; further
            // new rows are dropped without notice.
            int rowCountLimit = HeaderRowHeight + 2 + rowCount;
            int nextUnusedRow = HeaderRowHeight + 2;
            foreach (ComparisonCell comparisonCell in seenRows)
            {
                string rowName = comparisonCell.Mod.ModifiedCell.RowName;
                IRange namedRange = resultUpdaterWorkbook.Workbook.GetRangeByName(
                   $"VR_{rowName}"
                );
                // In tab mode a row named by an earlier run keeps its place, and nextUnusedRow
                // moves past it so new rows go below it.
                if (namedRange != null && varianceReportAsTab)
                {
                    WritePeriodRowData(namedRange.Row, comparisonCell);
                    nextUnusedRow = Math.Max(nextUnusedRow, namedRange.Row + 1);
                }
                else if (titleRows.ContainsKey(rowName))
                {
                    WritePeriodRowData(titleRows[rowName], comparisonCell);
                }
                else if (nextUnusedRow < rowCountLimit)
                {
                    // The workbook-scope VR_ name lets a later run appending to the tab find this
                    // row again.
                    Sheet.GetCell(nextUnusedRow, TitleColumn).EntireRow.AddNameToWorkbookScope($"VR_{rowName}", false);
                    titleRows.Add(rowName, nextUnusedRow);
                    HandleRowTitle(nextUnusedRow, comparisonCell.Mod);
                    WritePeriodRowData(nextUnusedRow, comparisonCell);
                    nextUnusedRow++;
                }
            }
        }
        /// <summary>
        /// A failed calculation is only logged; the report then copies whatever values the workbook
        /// holds.
        /// </summary>
        private void TryCalculatingWorkbook(IWorkbook workbook)
        {
            try
            {
                logger.Information($"Starting workbook calculation. Workbook Path: {workbook.FullName}");
                workbook.Application.Calculate();
                logger.Information($"Finished workbook calculation.");
            }
            catch (Exception e)
            {
                //This should never fail, but logging just in case.
                logger.Error(e, $"Unable to calculate workbook. Workbook Path: {workbook.FullName}");
            }
        }

        /// <summary>
        /// Initializes the correct startCol, and firstForecastColumn variables depiending on the boolean varianceReportAsTab
        /// and the state of the Variance Report worksheet in the target file.
        /// </summary>
        private void InitializeColumnVariables(ResultUpdaterWorkbook workbook)
        {
            if (varianceReportTabExisted && varianceReportAsTab)
            {
                IWorksheet vrWorksheet = workbook.Workbook.GetWorksheet(VarianceReportWorksheetName);
                // Appending starts three columns after the last used cell in header row 2, e.g.
                // last at 14 gives 17.
                startCol = vrWorksheet.GetLastColumn(FirstHeaderRow).Column;
                firstForecastedColumn = startCol + 3;
            }
        }

        /// <summary>
        /// Iterates through outdated periods, and builds Periods to Column mapping and writes colun/row headers. 
        /// Returns Periods to Column mapping.
        /// </summary>
        private Dictionary<Column, int> BuildPeriodToColumnMap(List<Column> outdatedPeriods)
        {
            Dictionary<Column, int> PeriodToColumn = new Dictionary<Column, int>();
            int reportEachPeriodStartColumn = firstForecastedColumn;
            // The company title is written unless appending to an existing tab.
            if (!varianceReportAsTab && varianceReportTabExisted)
            {
                WriteTitle();

            }
            else if (!varianceReportTabExisted)
            {
                WriteTitle();

            }
            ((Cell) Sheet.GetCell(5, 2)).FreezePanes(true);
            foreach (Period outdatedPeriod in outdatedPeriods)
            {

                // Add throws on a duplicate period in outdatedPeriods.
                PeriodToColumn.Add(outdatedPeriod, reportEachPeriodStartColumn);
                WriteHeaders(reportEachPeriodStartColumn, outdatedPeriod);

                reportEachPeriodStartColumn = reportEachPeriodStartColumn + 4 + 2;

            }
            return PeriodToColumn;
        }
        /// <summary>
        /// Initializes and styles the headers for each outdated period
        /// </summary>
        private void WritePeriodHeader(int reportEachPeriodStartColumn, int thirdHeaderRow, Period period)
        {
            IRange periodHeader = Sheet.GetCell(thirdHeaderRow, reportEachPeriodStartColumn);
            periodHeader.Value = period;
            periodHeader.FontBold = true;

            IRange mergedPeriodHeader = Sheet.GetRange(thirdHeaderRow, reportEachPeriodStartColumn, thirdHeaderRow, reportEachPeriodStartColumn + ChangeOffset);
            // Merged across the five block columns so the period label spans the block.
            mergedPeriodHeader.Merge();
            mergedPeriodHeader.HorizontalAlignment = XlHorizontalAlignment.Left;
        }

        /// <summary>
        /// Outputs the Company Name as the main title if you're not writing to the Variance Report tab,
        /// or if the variance report tab does not already exist. 
        /// </summary>
        private void WriteTitle()
        {
            IRange summaryTitle = Sheet.GetCell(1, TitleColumn);
            summaryTitle.Value = companyName;
            summaryTitle.FontSize = 22;
            // Whitens rows 1 to 4 from column 1 up to the column before the first block.
            Sheet.GetRange(1, 1, HeaderRowHeight + 1, firstForecastedColumn - TitleColumn).InteriorColor = Color.White;
            Sheet.GetCell(2, 1).Value = VarianceReportWorksheetName;


        }

        /// <summary>
        /// Formats background color of outdated periods output to be white.
        /// </summary>
        private void SetWhiteBackground()
        {
            // When appending, only the new blocks are whitened, from the first new block to
            // startCol + columnCount.
            int sheetStartCol = varianceReportAsTab && varianceReportTabExisted ? firstForecastedColumn : startCol;
            int sheetEndCol = varianceReportAsTab && varianceReportTabExisted ? startCol + columnCount : columnCount;
            Sheet.GetRange(startRow, sheetStartCol, rowCount, sheetEndCol).InteriorColor = Color.White;
        }

        /// <summary>
        /// Formats the title of the outdated periods output and appends it to the array that will be output.
        /// </summary>
        private void HandleRowTitle(int row, CellDiff cellMod)
        {
            IRange summaryTitle = Sheet.GetCell(row, TitleColumn);
            // Make sure to get range of beginning value of row because cellMod.ModifiedCell.Cell will be located
            // at various places depending on if custom file data was shifted over on new worksheet.
            IRange rowBeginningRange = cellMod.ModifiedCell.Cell.ChangeColumns(1);
            // Title text and style come from column 1 of the modified cell's row in its own
            // workbook.
            summaryTitle.Value = rowBeginningRange.Value;
            DuplicateStyling(summaryTitle, rowBeginningRange);
        }

        /// <summary>
        /// Handles the writing and formatting of the values in a given row.
        /// </summary>
        private void WritePeriodRowData(int row, ComparisonCell comparisonCell)
        {
            // A comparison cell whose column is not an outdated period throws
            // KeyNotFoundException.
            int column = PeriodToColumn[comparisonCell.Column];
            IRange customValue = Sheet.GetCell(row, column);
            Cell newValue = (Cell)Sheet.GetCell(row, column + ReportedOffset);
            DuplicateStyling(customValue, comparisonCell.CustomCell);
            // The forecast side uses the stored CustomCellValue; the reported side reads the new
            // cell live.
            DuplicateValue(customValue, comparisonCell.CustomCellValue);
            DuplicateStyling(newValue, comparisonCell.NewCell);
            DuplicateValue(newValue, comparisonCell.NewCell);
            // change goes to the Difference column and difference to the % Change column.
            Cell change = (Cell)Sheet.GetCell(row, column + DifferenceOffset);
            Cell difference = (Cell)Sheet.GetCell(row, column + ChangeOffset);
            string resultWorkbookCellAddress = newValue.GetAddress(true, true, false, false);
            string customWorkbookCellAddress = customValue.GetAddress(true, true, false, false);
            // Example: forecast 100 and reported 110 give 10 and 10.0%; IFERROR writes 0 on errors
            // such as a zero forecast.
            change.Formula = $@"=IFERROR({resultWorkbookCellAddress}-{customWorkbookCellAddress}, 0)";
            difference.Formula = $@"=IFERROR({resultWorkbookCellAddress}/{customWorkbookCellAddress}-1, 0)";
            DuplicateStyling(change, newValue);
            DuplicateStyling(difference, newValue);
            // Whitens the column left of the Forecasted cell, e.g. column 2 for a block at 3.
            customValue.ChangeColumns(customValue.Column - 1).InteriorColor = Color.White;
            // Set after the styling copy, which would otherwise replace the percentage format.
            difference.NumberFormat = PercentageFormat;
        }

        private void DuplicateValue(IRange targetCell, IRange sourceCell)
        {
            targetCell.Value = sourceCell.Value;
        }

        private void DuplicateValue(IRange targetCell, double customCellValue)
        {
            targetCell.Value = customCellValue;
        }

        /// <summary>
        /// Duplicates formatting from the sourceCell object onto the targetCell object
        /// </summary>
        private void DuplicateStyling(IRange targetCell, IRange sourceCell)
        {
            // Handle when being passed a range of cells instead of a cell. Only if only 1 cell in range is passed in can it be handeled.
            if (sourceCell is Aspose.Range)
            {
                // A single-cell range is unwrapped to its cell; wider ranges on either side throw
                // ArgumentException.
                if (sourceCell.Count == 1)
                {
                    sourceCell = sourceCell.GetCells().First();
                }
                else
                {
                    throw new ArgumentException("Can't copy formats from a range to a cell");
                }
            }
            if (targetCell is Aspose.Range)
            {
                if (targetCell.Count == 1)
                {
                    targetCell = targetCell.GetCells().First();
                }
                else
                {
                    throw new ArgumentException("Can't copy formats from a cell to a range");
                }
            }
            ((Cell)targetCell).CopyFormats((Cell)sourceCell);
            targetCell.RemoveBorders(BorderIndex.LeftBorder, BorderIndex.RightBorder);
        }

    }
}
