using SourceFileManagement.TableGenerator.Constructs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using XlInterface;
using Microsoft.Office.Interop.Excel;
using System.Threading;
using static FunctionsMapper.Services.FunctionsMapperHelper;
using SourceFileManagement.PeriodIdentification;
using static FunctionsMapper.Services.FunctionsMapperConstants;

namespace FunctionsMapper.Constructs
{
    /// <summary>
    /// Reads a worksheet into a TableBlock made of the period header row plus rows whose period
    /// cells hold numeric values. It keeps maps both ways between worksheet and table rows and
    /// columns. Building it may write zeroes into blank worksheet cells.
    /// </summary>
    public class CustomModelTable
    {
        #region constants 
        /// <summary>
        /// The minimum number of cells for a row that should be updated with value but no formula to be considered relevant
        /// </summary>
        private const int MIN_NUMBER_OF_NUMERIC_CELL_VALUES_FOR_RELEVANT_ROW = 2;
        #endregion constants

        #region PROPERTIES
        /// <summary>
        /// Worksheet row to the period columns to load for it; its keys are the data rows of the
        /// table.
        /// </summary>
        private readonly Dictionary<int, List<int>> cellsWithNumericConstantValueCache;

        public TableBlock TableBlock { get; set; }

        public CustomModelColumnManager ColumnManager { get; set; }

        /// <summary>
        /// Table indexes are 1-based, and table row 1 is always the period header.
        /// </summary>
        internal Dictionary<int, int> ExcelRowToTableRowMap { get; set; } = new Dictionary<int, int>();

        internal Dictionary<int, int> ExcelColumnToTableColumnMap { get; set; } = new Dictionary<int, int>();

        internal Dictionary<int, int> TableRowToExcelRowMap { get; set; } = new Dictionary<int, int>();

        internal Dictionary<int, int> TableColumnToExcelColumnMap { get; set; } = new Dictionary<int, int>();

        /// <summary>
        /// (worksheet row, number of filled period cells) for rows with formulas in their period
        /// columns; these rows are reported, not loaded.
        /// </summary>
        public List<(int, int)> RowsWithInsufficientHistoricalData = new List<(int, int)>();

        /// <summary>
        /// Each list stored here is the same instance that
        /// IdentifyRowsThatRequireAdditionalBacktesting later clears and refills.
        /// </summary>
        public List<(int rowToCheck, List<int> periodColumns)> RowsThatRequireAdditionalBacktesting = new List<(int, List<int>)>();

        /// <summary>
        /// Worksheet cells this constructor set to 0, kept so they can be reported.
        /// </summary>
        public List<IRange> BlankCellsReplacedWithZeroes = new List<IRange>();

        public HashSet<int> RowsWithOnlyBlankHistoricalCells = new HashSet<int>();
        #endregion PROPERTIES

        #region CONSTRUCTORS
        public CustomModelTable(IWorksheet worksheet, int periodHeaderRow,
            List<int> rowsToIgnore, List<int> periodColumnsToLoad, int descriptionColumn, int columnToGenerateFunctionsIn, List<int> additionalPeriodColumns,
            string mrp, string periodToGenerateFunctionsFor,
            CancellationToken cancellationToken = default)
        {
            // ColumnManager must exist before the period filters below use it.
            ColumnManager = new CustomModelColumnManager(periodHeaderRow, worksheet);

            // The passed columnsToLoad might not all actually be period columns, so limit the ones loaded to only valid period columns
            List<int> columnsToLoadWithValidPeriods = periodColumnsToLoad
                .Where(c => ColumnManager.GetPeriodByColumn(c) != null).ToList();            

            // Ignore the header row
            rowsToIgnore.Add(periodHeaderRow);            

            // Must run before the backtesting step, because it fills
            // RowsThatRequireAdditionalBacktesting, which that step reads. Adding the header row
            // to rowsToIgnore above also changes the caller's list.
            cellsWithNumericConstantValueCache = IdentifyRelevantTableRows(worksheet, columnsToLoadWithValidPeriods, rowsToIgnore,
                columnToGenerateFunctionsIn, periodHeaderRow, cancellationToken);
            // On cancellation the result is null and TableBlock stays unset.
            if (cancellationToken.IsCancellationRequested) return;
            
            additionalPeriodColumns = additionalPeriodColumns.Where(c => ColumnManager.GetPeriodByColumn(c) != null).ToList();
      
            // This may add rows to the cache, append columns to columnsToLoadWithValidPeriods and
            // write 0 into blank worksheet cells.
            IdentifyRowsThatRequireAdditionalBacktesting(worksheet,
                                                         columnToGenerateFunctionsIn,
                                                         additionalPeriodColumns,
                                                         columnsToLoadWithValidPeriods,
                                                         cellsWithNumericConstantValueCache,
                                                         RowsWithOnlyBlankHistoricalCells,
                                                         descriptionColumn,
                                                         mrp,
                                                         periodHeaderRow,
                                                         periodToGenerateFunctionsFor,
                                                         cancellationToken);
            if (cancellationToken.IsCancellationRequested) return;

            // Backtesting can append repeated columns; e.g. [5, 7, 5, 3] becomes [3, 5, 7].
            columnsToLoadWithValidPeriods = columnsToLoadWithValidPeriods.Distinct().OrderBy(c => c)
                .ToList(); ;

            // Load data
            TableBlock tableBlock = new TableBlock();
            tableBlock.CellBlocks = new List<CellBlock>();
            // This is the same list instance, so adding the description column also changes
            // columnsToLoadWithValidPeriods. Sorting keeps table column order equal to worksheet
            // column order.
            List<int> allColumnsToLoad = columnsToLoadWithValidPeriods; 
            allColumnsToLoad.Add(descriptionColumn);
            allColumnsToLoad.Sort();
            int firstTableRowNumber = 1;            

            // The header step returns the number of rows it wrote (1), so data rows start at table
            // row 2.
            firstTableRowNumber += LoadSpecialRowsIntoTable(tableBlock, firstTableRowNumber, periodHeaderRow, allColumnsToLoad, descriptionColumn);

            // Data rows follow the cache's key enumeration order, not worksheet row order.
            List<int> allDataRowsToLoad = cellsWithNumericConstantValueCache.Keys.ToList();
            LoadDataRowsIntoTable(tableBlock, firstTableRowNumber, allColumnsToLoad, allDataRowsToLoad, worksheet);

            this.TableBlock = tableBlock;
        }
        #endregion CONSTRUCTORS



        #region INSTANCE METHODS
        /// <summary>
        /// Finds the column in the period header row whose period matches the passed MRP
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="periodHeaderRow"></param>
        /// <param name="descriptionColumn"></param>
        /// <param name="mrp"></param>
        /// <returns>The matching column number, or 0 if there is none</returns>
        private int GetMrpColumnNumber(IWorksheet worksheet, int periodHeaderRow, int descriptionColumn, string mrp)
        {
            // An empty MRP, or one FullIdentifiedPeriod cannot give a Lanvora format for, yields
            // 0, the no-column value.
            if (string.IsNullOrEmpty(mrp)) return 0;

            var fullIdentifiedPeriod = new FullIdentifiedPeriod(mrp);
            var periodToMatch = fullIdentifiedPeriod?.LanvoraFormatPeriod;
            if (string.IsNullOrEmpty(periodToMatch)) return 0;

            var lastColumn = worksheet.GetLastColumnNumber(periodHeaderRow);
            var columns = worksheet.GetRange(periodHeaderRow, descriptionColumn, periodHeaderRow, lastColumn);
            var headerCells = columns.GetCells();

            // The scan starts at the description column and the first matching header wins.
            foreach(IRange headerCell in headerCells)
            {
                if (headerCell.Value?.ToString() == null) continue;
                var lanvoraPeriodFromHeader = new FullIdentifiedPeriod(headerCell.Value.ToString())?.LanvoraFormatPeriod;
                if(lanvoraPeriodFromHeader == periodToMatch)
                {
                    // This is the same period in the header - the MRP from the available backtests is MORE RECENT,
                    // so update the column for that header row
                    return headerCell.Column;
                }
            }

            // No header period matches the MRP
            return 0;
        }

        /// <summary>
        /// Gets the worksheet row that the row of the passed cellBlock was loaded from
        /// </summary>
        /// <param name="cellBlockFromTable"></param>
        /// <returns></returns>
        public int GetCustomWorksheetRow(CellBlock cellBlockFromTable)
        {
            // Throws KeyNotFoundException for a table row that was never loaded.
            return TableRowToExcelRowMap[cellBlockFromTable.RowIndex];
        }

        /// <summary>
        /// Loads Header and Description columns into base table object
        /// </summary>
        /// <param name="tableToAppendTo"></param>
        /// <param name="tableRowNumberForFirstRowToLoad"></param>
        /// <param name="periodHeaderRow"></param>
        /// <param name="allColumnsToLoad"></param>
        /// <param name="descriptionColumn"></param>
        private int LoadSpecialRowsIntoTable(TableBlock tableToAppendTo, int tableRowNumberForFirstRowToLoad, int periodHeaderRow, List<int> allColumnsToLoad, int descriptionColumn)
        {

            // First row of the table loaded here is always the period header
            int tableColumnNumber = 1;
            int tableRowNumber = tableRowNumberForFirstRowToLoad;
            // Period Header Row
            this.ExcelRowToTableRowMap[periodHeaderRow] = tableRowNumber;
            this.TableRowToExcelRowMap[tableRowNumber] = periodHeaderRow;

            foreach (int columnNumber in allColumnsToLoad)
            {
                // Every column here except the description column passed the GetPeriodByColumn
                // filter, so the period is non-null. The description column gets an empty header.
                string cellText = columnNumber == descriptionColumn ? string.Empty : ColumnManager.GetPeriodByColumn(columnNumber).LanvoraFormatPeriod;

                tableToAppendTo.CellBlocks.Add(new CellBlock() { RowIndex = tableRowNumber, ColumnIndex = tableColumnNumber, IsHeader = true, Text = cellText });
                this.ExcelColumnToTableColumnMap[columnNumber] = tableColumnNumber;
                this.TableColumnToExcelColumnMap[tableColumnNumber] = columnNumber;
                tableColumnNumber++;
            }
            // Number of table rows this method used.
            return 1;
        }

        /// <summary>
        /// Loads data into base table object
        /// </summary>
        /// <param name="tableToAppendTo"></param>
        /// <param name="tableRowNumberForFirstRowToLoad"></param>
        /// <param name="allColumnsToLoad"></param>
        /// <param name="allDataRowsToLoad"></param>
        /// <param name="worksheet"></param>
        private void LoadDataRowsIntoTable(TableBlock tableToAppendTo, int tableRowNumberForFirstRowToLoad, List<int> allColumnsToLoad, List<int> allDataRowsToLoad, IWorksheet worksheet)
        {

            // Data columns start on column 1
            int tableColumnNumber = 1;
            // Loop through all the relevant Data Rows           
            foreach (int columnNumber in allColumnsToLoad)
            {
                // The table is filled column by column. With data starting at table row 2,
                // worksheet rows [10, 14] and columns [2, 5] give cells (2,1), (3,1), (2,2),
                // (3,2). The row maps are rewritten with the same values for each column.
                int tableRowNumber = tableRowNumberForFirstRowToLoad;
                foreach (int rowNumber in allDataRowsToLoad)
                {
                    // Load the relevant data with the default table row and column numbers
                    IRange cell = worksheet.GetCell(rowNumber, columnNumber);
                    string cellText = cell.Value?.ToString();

                    // Copy cell formatting over from Excel row            
                    if (cell.NumberFormat?.ToString().Contains("%") == true)
                    {
                        // Only the text is marked and the value is not scaled, so 0.25 formatted
                        // as a percent becomes "0.25%".
                        cellText = cellText + "%";
                    }

                    // A null value becomes an empty string, so every cell block has text.
                    tableToAppendTo.CellBlocks.Add(new CellBlock() { RowIndex = tableRowNumber, ColumnIndex = tableColumnNumber, IsHeader = false, Text = cellText ?? string.Empty });
                    this.ExcelRowToTableRowMap[rowNumber] = tableRowNumber;
                    this.TableRowToExcelRowMap[tableRowNumber] = rowNumber;
                    tableRowNumber++;
                }
                this.ExcelColumnToTableColumnMap[columnNumber] = tableColumnNumber;
                this.TableColumnToExcelColumnMap[tableColumnNumber] = columnNumber;
                tableColumnNumber++;
            }
        }

        /// <summary>
        /// Some rows have so little value in the header columns (generally <MIN_NUMBER_OF_NUMERIC_CELL_VALUES_FOR_RELEVANT_ROW)
        /// that the system won't be able to identify what source data to map to. These are very odd/nonstandard rows, so find
        /// them and bring them to the attention of the user
        /// </summary>
        /// <returns></returns>
        private void IdentifyRowsThatRequireAdditionalBacktesting(IWorksheet worksheet,
                                                                  int columnToGenerateFunctionsIn,
                                                                  List<int> additionalPeriodColumns,
                                                                  List<int> columnsToLoadWithValidPeriods,
                                                                  Dictionary<int, List<int>> cellsWithNumericConstantValueCache,
                                                                  HashSet<int> rowsWithOnlyBlankHistoricalCells,
                                                                  int descriptionColumn,
                                                                  string mrp,
                                                                  int periodHeaderRow,
                                                                  string periodToGenerateFunctionsFor,
                                                                  CancellationToken cancellationToken)
        {
            // It's more efficient to loop through the sheet by rows first and pull all the backtesting when we find a row that needs it
            foreach (var row in worksheet.UsedRange.EnumerableRows)
            {
                if (cancellationToken.IsCancellationRequested) return;
      
                // Find this row in the cache                
                (int, List<int>) rowThatRequiresAdditionalBacktesting = RowsThatRequireAdditionalBacktesting
                    .FirstOrDefault(ri => ri.Item1 == row.Row);
                // FirstOrDefault returns (0, null) when the row is not listed, and Excel rows
                // start at 1, so > 0 means found. Item2 is the list stored in
                // RowsThatRequireAdditionalBacktesting, not a copy.
                if(rowThatRequiresAdditionalBacktesting.Item1 > 0)
                {
                    IRange updateColumnCell = row.ChangeColumns(columnToGenerateFunctionsIn);

                    // Only rows whose update cell gets no same-period-last-year formula and holds
                    // a value passing the stricter check for the cell to update.
                    if (string.IsNullOrEmpty(GetConstructedFormula(periodHeaderRow, columnToGenerateFunctionsIn, updateColumnCell, worksheet))
                        && CellHasRelevantConstantValue(updateColumnCell, true))
                    {
                        // Look for any available backtesting
                        List<int> periodColumns = rowThatRequiresAdditionalBacktesting.Item2.ToList();
                        
                        IEnumerable<IRange> additionalPeriodCells = additionalPeriodColumns.Select(c => row.ChangeColumns(c));
                        // Aim for three period values per row: a row with one filled cell needs 2
                        // more, and one with none needs 3.
                        int numberOfAdditionalBacktestingColumnsNeeded = 3 
                                                                            - periodColumns.Count();
                        // Take keeps the first matches in additionalPeriodColumns order.
                        List<int> availableBacktestColumns = additionalPeriodCells.Where(c => CellHasRelevantConstantValue(c)).Take(numberOfAdditionalBacktestingColumnsNeeded).Select(c => c.Column)
                            .ToList();
                        // Add the now available backtesting to columns to update
                        periodColumns.AddRange(availableBacktestColumns);
                        // This row was not put in the cache by IdentifyRelevantTableRows, since it
                        // had fewer than two filled cells, so Add cannot hit a duplicate key.
                        if (availableBacktestColumns.Count() >= numberOfAdditionalBacktestingColumnsNeeded)
                        {
                            // Found additional columns of numerical data from backtests
                            // Add this row to the cache of rows to update          
                            cellsWithNumericConstantValueCache.Add(row.Row, periodColumns.ToList());
                        } else
                        {
                            IEnumerable<IRange> allAvailablePeriodCells = columnsToLoadWithValidPeriods.Select(c => row.ChangeColumns(c));
                            // Blank means no formula and empty text; a cell holding 0 is not
                            // blank.
                            var blankCells = allAvailablePeriodCells.Where(c => !c.HasFormula && string.IsNullOrEmpty(c.Value?.ToString()));                            
                            // When all loaded period cells and every historical period cell are
                            // blank, the row is loaded with no period columns and recorded so the
                            // user can be warned.
                            if (blankCells.Count() == allAvailablePeriodCells.Count() && AreAllHistoricalCellsBlank(worksheet, row, descriptionColumn, periodHeaderRow, mrp, periodToGenerateFunctionsFor))
                            {
                                // Want to track rows this happened to so that the user can be warned
                                rowsWithOnlyBlankHistoricalCells.Add(row.Row);
                                cellsWithNumericConstantValueCache.Add(row.Row, new List<int>());
                            } else
                            {
                                // Still not enough cells - we'll fill the remainder with zeroes for consistency 
                                int numberOfBlankCellsToUpdate = numberOfAdditionalBacktestingColumnsNeeded - availableBacktestColumns.Count();
                                // E.g. two needed and one found: one blank cell, the first in
                                // columnsToLoadWithValidPeriods order, is set to 0. Fewer blanks
                                // than needed leave the row short.
                                var remainder = blankCells.Take(numberOfBlankCellsToUpdate).ToList();
                                List<int> remainderUpdateColumns = remainder.Select(c => c.Column).ToList();
                                periodColumns.AddRange(remainderUpdateColumns);
                                cellsWithNumericConstantValueCache.Add(row.Row, remainderUpdateColumns);
                                BlankCellsReplacedWithZeroes.AddRange(remainder);
                                foreach (IRange cell in remainder)
                                {
                                    // This writes to the worksheet itself.
                                    cell.Value = 0;
                                }
                            }                     
                        }
                       

                        // Add the cell(s) to update to the list of data items to be updated from source
                        rowThatRequiresAdditionalBacktesting.Item2.Clear();
                        // Refills the shared list so RowsThatRequireAdditionalBacktesting holds
                        // the final columns.
                        rowThatRequiresAdditionalBacktesting.Item2.AddRange(periodColumns);
                        // Appends to the caller's list, which the constructor de-duplicates and
                        // sorts after this returns.
                        columnsToLoadWithValidPeriods.AddRange(periodColumns);
                    }
                }
            }
        }

        private bool AreAllHistoricalCellsBlank(IWorksheet worksheet, IRange row, int descriptionColumn, int periodHeaderRow, string mrp, string periodToGenerateFunctionsFor)
        {

            // An MRP that does not parse counts as not all blank, so the row takes the zero-fill
            // path.
            if (!FullIdentifiedPeriod.TryParse(mrp, out FullIdentifiedPeriod identifiedMRP)) return false;
            FullIdentifiedPeriod identifiedPeriodToGenerateFunctionsFor = new FullIdentifiedPeriod(periodToGenerateFunctionsFor);

            var lastColumn = worksheet.GetLastColumnNumber(periodHeaderRow);
            var columns = worksheet.GetRange(periodHeaderRow, descriptionColumn + 1, periodHeaderRow, lastColumn);
            var periodHeaderCells = columns.GetCells();

            // Historical means a header period earlier than both the MRP and the period to
            // generate functions for.
            var historicalPeriodHeaderCells = new HashSet<int>(periodHeaderCells.Where(c => 
                                                                                    !String.IsNullOrEmpty((c)?.Value?.ToString()) 
                                                                                    && FullIdentifiedPeriod.TryParse(c.Value.ToString(), out FullIdentifiedPeriod identifiedPeriodFromHeaderCell)
                                                                                    && identifiedPeriodFromHeaderCell < identifiedMRP
                                                                                    && identifiedPeriodFromHeaderCell < identifiedPeriodToGenerateFunctionsFor).Select(c=>c.Column));

            var periodCells = row.ChangeColumns(descriptionColumn + 1, lastColumn).GetCells();
            // With no historical headers, All over nothing returns true.
            return periodCells.Where(c => historicalPeriodHeaderCells.Contains(c.Column))
                .All(c => !c.HasFormula && String.IsNullOrEmpty(c.Value?.ToString()));
        }

        /// <summary>
        /// Finds all the table rows that have numerical constants in their Excel rows
        /// Stores the data in a Dictionary. Rendered tables are wildly trimmed down compared to the original Excel rows
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="relevantPeriodColumns"></param>
        /// <param name="rowsToIgnore"></param>
        /// <param name="columnToGenerateFunctionsIn"></param>
        /// <param name="periodHeaderRow"></param>
        /// <param name="cancellationToken"></param>
        private Dictionary<int, List<int>> IdentifyRelevantTableRows(IWorksheet worksheet, IEnumerable<int> relevantPeriodColumns, 
                                                                        List<int> rowsToIgnore, int columnToGenerateFunctionsIn, 
                                                                        int periodHeaderRow, CancellationToken cancellationToken)
        {
            Dictionary<int, List<int>> cellsWithNumericConstantValueCache = new Dictionary<int, List<int>>();
            // Each scanned row ends up in at most one place: the cache,
            // RowsThatRequireAdditionalBacktesting or RowsWithInsufficientHistoricalData.
            foreach (var row in worksheet.UsedRange.EnumerableRows)
            {
                // Returns null on cancellation; the constructor checks the token and returns
                // without using the result.
                if (cancellationToken.IsCancellationRequested) return null;

                if (rowsToIgnore.Contains(row.Row)) continue;
                
                IEnumerable<IRange> cellsToUpdate = relevantPeriodColumns.Select(c => row.ChangeColumns(c));
                // If the cell to generate functions in already has a formula, skip it because it's not manual
                IRange updateColumnCell = row.ChangeColumns(columnToGenerateFunctionsIn);
                // Check if we can construct a formula from this cell
                if (string.IsNullOrEmpty(GetConstructedFormula(periodHeaderRow, columnToGenerateFunctionsIn, updateColumnCell, worksheet)))
                {
                    // A cell with a formula counts only if its value parses as a number.
                    var filledCells = cellsToUpdate.Where(c => CellHasRelevantConstantValue(c));
                    if (filledCells.Count() >= MIN_NUMBER_OF_NUMERIC_CELL_VALUES_FOR_RELEVANT_ROW)  // There has to be at least two values to attempt to automatically create a function
                    {
                        // Add this row to the cache and add the cells with numeric constant value and that are blank
                        cellsWithNumericConstantValueCache.Add(row.Row, filledCells.Select(c => c.Column).ToList());
                    }
                    else
                    {
                        // Look for any available backtesting
                        if (!cellsToUpdate.Any(r => r.HasFormula))
                        {
                            // No formulas in the historical columns, so backtest it
                            RowsThatRequireAdditionalBacktesting.Add((row.Row, filledCells.Select(c => c.Column).ToList()));
                        } else
                        {
                            // Formulas in the historical columns - just warn the user that we can't handle it
                            RowsWithInsufficientHistoricalData.Add((row.Row, filledCells.Count()));
                        }
                    }                    
                }
            }
            return cellsWithNumericConstantValueCache;
        }
        #endregion INSTANCE METHODS

        #region STATIC METHODS



        /// <summary>
        /// An empty string means no formula can be derived: there is no same-period-last-year
        /// column, or that cell holds a constant. A non-empty result marks the row as
        /// formula-driven, and both callers skip such rows.
        /// </summary>
        private static string GetConstructedFormula(int periodHeaderRow, int columnToGenerateFunctionsIn, IRange updateColumnCell, IWorksheet worksheet)
        {
            string newFormula = string.Empty;
            // Built on every call, which is once per row scanned.
            var customModelColumnManager = new CustomModelColumnManager(periodHeaderRow, worksheet);
            int samePeriodLastYearColumn = customModelColumnManager.GetSamePeriodLastYearColumn(columnToGenerateFunctionsIn);
            if (samePeriodLastYearColumn > 0)
            {
                IRange samePeriodLastYearCell = updateColumnCell.ChangeColumns(samePeriodLastYearColumn);
                if (samePeriodLastYearCell.HasFormula)
                {
                    Dictionary<int, int> relativeRowCounts = new Dictionary<int, int>();
                    newFormula = ConstructFormulaForSamePeriodNextYearCell(samePeriodLastYearCell,
                                    customModelColumnManager, relativeRowCounts, new List<int>(), new List<int>());
                }
            }

            return newFormula;
        }

        /// <summary>
        /// A constant counts only if its text parses as a decimal under the current culture; a
        /// label fails.
        /// </summary>
        private static bool CellHasRelevantConstantValue(IRange cell, bool isCellToUpdate = false)
        {
            if (cell.HasFormula)
            {
                return CellWithFormulaHasRelevantValue(cell, isCellToUpdate);
            }

            string value = cell.Value?.ToString();
            return !string.IsNullOrEmpty(value) && decimal.TryParse(value, out decimal _);
        }

        /// <summary>
        /// Checks whether a cell with a formula holds a relevant numeric value
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="isCellToUpdate"> If this cell is the cell for which we need to construct a function
        /// this is important to flag because it may have direct absolute sheet references that we want
        /// to shift the absolute row references in the referenced cells
        /// This is only important for cells with formulas, constant values have no impact. </param>
        /// <returns></returns>
        private static bool CellWithFormulaHasRelevantValue(IRange cell, bool isCellToUpdate)
        {          
            // For the cell to update, the formula must be function-free arithmetic with at least
            // one constant that is not a power of ten; otherwise the result is false.
            if (isCellToUpdate)
            {
                // Check for functions being called
                string cellFormula = cell.Formula.ToString();
                // Any upper-case name followed by "(" is a function call, e.g. "=SUM(B2:B4)".
                string pattern = @"\b([A-Z]+)\(";
                // If any functions, then we probably won't be able to just shift down a formula
                if (Regex.Matches(cellFormula, pattern).Count > 0)
                {
                    return false;
                }
                // Find all constants in the formula
                string patternConstant = @"\b(?<!\$)\d+\b";
                // Only standalone digit runs are found. The row part of B12 touches a letter and
                // $B$12 follows a $, so in "=B12*4" only "4" is found. Each distinct constant is
                // kept once.
                List<Match> matches =
                    (from Match m in Regex.Matches(cellFormula, patternConstant)
                     group m by m.Value into grp
                     select grp.First()).ToList();
                // A plain reference such as "=B12" has no constant and is rejected.
                if (matches.Count == 0)
                {
                    return false;
                }

                foreach (Match match in matches)
                {
                    if (double.TryParse(match.ToString(), out double constantValue))
                    {
                        // A power of ten (1, 10, 100, 1000) rejects the cell: "=B12/1000" fails,
                        // while "=B12*4" passes.
                        double logValue = Math.Log10(constantValue);

                        // Check if constantValue is a power of 10
                        if (logValue == (int)logValue)
                        {
                            return false;
                        }                       
                    } else
                    {
                        return false;
                    }
                }

            }

            string value = cell.Value?.ToString();
            return !string.IsNullOrEmpty(value) && decimal.TryParse(value, out decimal _);
        }

        /// <summary>
        /// Null for empty text, for text yielding no period or more than one, or for a period that
        /// is not fully qualified.
        /// </summary>
        internal static IdentifiedPeriod? TryGetFullIdentifiedPeriod(string period)
        {
            if (string.IsNullOrEmpty(period)) return null;           
            var identifiedPeriods = PeriodIdentifierUtilities.GetIdentifiedPeriods(period);
            
            // If the Period is not unique and fully qualified, we need CustomModel to do its own matching, we can't
            // use lanvora_period_identifier for this one 
            if (identifiedPeriods.Count() != 1 ||
                !identifiedPeriods.Single().IdentifiedAsFullyQualifiedLanvoraPeriod)
            {
                return null;
            }

            return identifiedPeriods.Single();
        }
        #endregion STATIC METHODS
    }

    
}
