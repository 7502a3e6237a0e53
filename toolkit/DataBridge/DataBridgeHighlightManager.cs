/*
 * Paints temporary fills on worksheet rows and columns and later puts back each cell's earlier
 * fill. Public calls check a feature flag read once at construction, then the private
 * HighlightRowColumn turns the value into an index for ApplyHighlighting. One dictionary lists,
 * per worksheet and identifier, the painted addresses, with the range's first cell first. Another
 * maps each address to its saved fill, or to null once restored. The period header row and the
 * description column bound each other, so moving one trims or extends the other's highlight before
 * new cells are painted and old ones reverted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FunctionsMapper.Constructs;
using Serilog;
using ToolkitUtilities.Extensions;
using ToolkitUtilities.FeatureFlags;
using XlInterface;
using Color = System.Drawing.Color;
using ResearchUtilities.MiscUtilities.ExtensionMethods;

namespace DataBridge
{
    public class DataBridgeHighlightManager : IDataBridgeHighlightManager
    {
        private ILogger Logger;
        /// <summary>
        /// Reserved identifiers: periodRow is the only one treated as a row, and metricColumn marks
        /// the description column, which is painted yellow and sets the left end of the period row.
        /// </summary>
        private readonly string periodHeaderRowIdentifier = "periodRow";
        private readonly string descriptionColumnIdentifier = "metricColumn";
        private readonly string jwt;

        private IWorkbook workbook;
        /// <summary>
        /// Last data cell per worksheet, captured on the first highlight of that sheet and never
        /// refreshed here, so it fixes where every later row or column highlight ends.
        /// </summary>
        private Dictionary<string, IRange> worksheetNameToLastCell;
        /// <summary>
        /// Per worksheet and identifier, the absolute addresses currently painted. The first
        /// address is the start of the range, which the same-index check, both resize methods and
        /// GetStartingIndex all read.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<string>>> worksheetToIdentifierToCellsAddressesMap;
        /// <summary>
        /// Per worksheet and address, the cell's fill before painting, with Color.Empty for no
        /// fill. Null marks a cell already restored, so RevertFormattedCells skips it.
        /// </summary>
        private Dictionary<string, Dictionary<string, Constructs.HighlightedCell>> worksheetToCellAddressToFormattedCellmap;
        private readonly bool isFeatureFlagEnabled;

        public DataBridgeHighlightManager(IWorkbook workbook, ILogger logger, string jwt)
        {
            this.workbook = workbook;
            Logger = logger;
            this.jwt = jwt;
            worksheetToIdentifierToCellsAddressesMap = new Dictionary<string, Dictionary<string, List<string>>>();
            worksheetToCellAddressToFormattedCellmap = new Dictionary<string, Dictionary<string, Constructs.HighlightedCell>>();
            worksheetNameToLastCell = new Dictionary<string, IRange>();
            // Task.Run with .Result blocks the constructor until the flag call completes. The
            // value is kept for the object's lifetime, so a flag change only takes effect in a new
            // manager.
            isFeatureFlagEnabled = Task.Run(() => FeatureFlagClient.IsEnabled(FeatureKeys.EnableDataBridgeHighlights, Logger, jwt)).Result.BoolValue;
        }
        
        public void HighlightRowColumn(string worksheetName, string identifier, string value)
        {
            if (!isFeatureFlagEnabled)
            {
                return;
            }
            var worksheet = workbook.GetWorksheet(worksheetName);
            worksheet.Activate();
            HighlightRowColumn(worksheet, identifier, value);
        }
        
        public void CleanAllHighlights()
        {
            if (!isFeatureFlagEnabled)
            {
                return;
            }
            // Reverts every tracked identifier on every sheet and empties its list but keeps the
            // keys, so later highlights find an empty list and paint afresh.
            foreach (var worksheetName in worksheetToIdentifierToCellsAddressesMap.Keys)
            {
                var worksheet = workbook.GetWorksheet(worksheetName);

                foreach (var identifier in worksheetToIdentifierToCellsAddressesMap[worksheetName].Keys)
                {
                    var previousFormattedCellAddresses = worksheetToIdentifierToCellsAddressesMap[worksheetName][identifier];
                    RevertPreviousHighlight(worksheet, previousFormattedCellAddresses);
                    previousFormattedCellAddresses.Clear();
                }
            }
        }

        public void HighlightCurrentSelection(
            string worksheetName,
            List<PeriodInformation> periodsInformation,
            string periodHeaderRow,
            string descriptionColumn)
        {
            if (!isFeatureFlagEnabled)
            {
                return;
            }
            var worksheet = workbook.GetWorksheet(worksheetName);
            worksheet.Activate();
            
            // Order matters here. The header row is placed first, then the description column,
            // which trims or extends the row to start at its column. The period columns come last
            // and start one row below the header.
            if (!string.IsNullOrEmpty(periodHeaderRow))
            {
                HighlightRowColumn(worksheet, periodHeaderRowIdentifier, periodHeaderRow);
            }

            if (!string.IsNullOrEmpty(descriptionColumn))
            {
                HighlightRowColumn(worksheet, descriptionColumnIdentifier, descriptionColumn);
            }

            // A null or empty list skips the period columns. Each period string becomes its own
            // identifier and is painted light blue.
            if (periodsInformation?.Count > 0)
            {
                foreach (var periodInformation in periodsInformation)
                {
                    HighlightRowColumn(worksheet, periodInformation.Period, periodInformation.ColumnToGenerateFunctionsIn);
                }
            }
        }

        private void HighlightRowColumn(IWorksheet worksheet, string identifier, string value)
        {
            // Without an identifier there is no key under which to track the cells, so nothing is
            // painted.
            if (string.IsNullOrEmpty(identifier))
            {
                return;
            }

            // Only the period header row is a row; every other identifier, each period included,
            // is a column.
            var isRow = identifier == periodHeaderRowIdentifier;
            var selectedIndex = GetSelectedIndex(value, isRow);

            // Must run before ApplyHighlighting, because GetEndIndex reads this entry.
            InitializeWorksheetLastCell(worksheet);
            
            try
            {
                ApplyHighlighting(worksheet, identifier, selectedIndex, isRow);
            }
            catch (Exception error)
            {
                Logger.Error(error, $"Error when applying highlight {identifier} {value} in worksheet {worksheet.Name}");
                // The error is logged with context and rethrown, so the caller still sees the
                // failure and the success log below is skipped.
                throw;
            }
        
            Logger.Information($"Highlight {identifier} {value} in worksheet {worksheet.Name}");
        }

        private void InitializeWorksheetLastCell(IWorksheet worksheet)
        {
            if (!worksheetNameToLastCell.ContainsKey(worksheet.Name))
            {
                worksheetNameToLastCell.Add(worksheet.Name, worksheet.GetLastDataCell());
            }
        }

        private int GetSelectedIndex(string value, bool isRow)
        {
            // Index 0 means no highlight, and ApplyHighlighting then only reverts the previous
            // one. An empty value maps to 0.
            if (string.IsNullOrEmpty(value))
            {
                value = "0"; //so column number is set to 0
            }
            value = value.ToUpper(); // AA = aa
            
            var selectedIndex = 0;
            // A non-numeric value fails to parse and leaves 0. For a row that clears the
            // highlight: "b" for a row gives 0, while "b" for a column goes on to
            // GetExcelColumnNumber.
            var selectedIndexIsNumeral = int.TryParse(value, out selectedIndex);
            
            if (!isRow && !selectedIndexIsNumeral)
            {
                selectedIndex = value.GetExcelColumnNumber();
            }
            
            // Negative numbers such as "-3" are clamped to 0, the no-highlight index.
            if (selectedIndex < 0)
            {
                selectedIndex = 0;
            }
            
            return selectedIndex;
        }
        
        private void ApplyHighlighting(
            IWorksheet worksheet,
            string identifier,
            int selectedIndex,
            bool isRow)
        {
            // Creates the sheet and identifier keys so that the lookups below cannot miss.
            InitializeHighlightMapWithKeys(worksheet, identifier);

            var shouldHighlight = selectedIndex != 0;
            // The first stored address stands for the whole current highlight. An empty list means
            // nothing is painted for this identifier.
            var firstCellAddressInMap = worksheetToIdentifierToCellsAddressesMap[worksheet.Name][identifier].FirstOrDefault();
            var cellsAddressesAreInMap = !string.IsNullOrEmpty(firstCellAddressInMap);
            List<string> previousFormattedCellAddresses = null;
            var cellsRevertedFromResizing = new List<string>();

            if (isRow)
            {
                // Same row as now: the method returns without repainting or reverting anything.
                if (cellsAddressesAreInMap && worksheetToCellAddressToFormattedCellmap[worksheet.Name][firstCellAddressInMap].Row == selectedIndex)
                {
                    return;
                }
                
                // Moving the header row trims or extends every column highlight so that each one
                // starts on the row below it.
                cellsRevertedFromResizing = ResizeHighlightedColumns(worksheet, selectedIndex);
            }
            else
            {
                if (cellsAddressesAreInMap && worksheetToCellAddressToFormattedCellmap[worksheet.Name][firstCellAddressInMap].Column == selectedIndex)
                {
                    return;
                }
                
                // Only the description column bounds the period row; period columns resize
                // nothing.
                if (identifier == descriptionColumnIdentifier)
                {
                    cellsRevertedFromResizing = ResizeHighlightedPeriodHeaderRow(worksheet, selectedIndex);
                }
            }

            if (cellsAddressesAreInMap)
            {
                // The old list is kept aside and the map gets a fresh empty list. ChangeCellsColor
                // can then store the new addresses before the old ones are reverted.
                previousFormattedCellAddresses = worksheetToIdentifierToCellsAddressesMap[worksheet.Name][identifier];
                CleanPreviousHighlightFromMap(worksheet.Name, identifier);
            }

            if (shouldHighlight)
            {
                ChangeCellsColor(worksheet, identifier, selectedIndex, isRow);
            }
            
            // Reverts after painting. Cells a resize already restored or repainted are passed in
            // to be skipped. When shouldHighlight is false, this call only clears the old
            // highlight.
            RevertPreviousHighlight(worksheet, previousFormattedCellAddresses, cellsRevertedFromResizing);
        }

        /// <summary>
        /// Makes the period row start at the given description column. Columns from it up to the
        /// row's current first column are painted and recorded, and existing row cells left of it
        /// are restored; only the restored addresses are returned. For example, if the row starts
        /// at column 6, new column 3 paints columns 3 to 5, while new column 8 restores columns 6
        /// and 7.
        /// </summary>
        private List<string> ResizeHighlightedPeriodHeaderRow(IWorksheet worksheet, int column)
        {
            var cellsRevertedFromResizing = new List<string>();

            if (!worksheetToIdentifierToCellsAddressesMap[worksheet.Name].ContainsKey(periodHeaderRowIdentifier))
            {
                return cellsRevertedFromResizing;
            }
            
            var remainingHighlightedCellsOnPeriodRow = new List<string>();
            var firstCellAddressInMap = worksheetToIdentifierToCellsAddressesMap[worksheet.Name][periodHeaderRowIdentifier].FirstOrDefault();

            if (string.IsNullOrEmpty(firstCellAddressInMap))
            {
                return cellsRevertedFromResizing;
            }
            
            var firstCell = worksheetToCellAddressToFormattedCellmap[worksheet.Name][firstCellAddressInMap];
            
            workbook.Application.TurnUpdatingOff();
            // A null first entry makes the lifted comparison false, so the loop does not run.
            for (var columnIndex = column; columnIndex < firstCell?.Column; columnIndex++)
            {
                // Skipping index 0 means a cleared description column extends the row to column 1,
                // matching the default of GetStartingIndex.
                if (columnIndex == 0)
                {
                    continue;
                }
                var cell = worksheet.GetCell(firstCell.Row, columnIndex);
                var color = cell.IsInteriorColorNoFill() ? Color.Empty : cell.InteriorColor;
                var cellAddress = cell.GetAddress(true, true, false, false);

                // A saved fill is recorded only when none exists, so a cell already painted by
                // another highlight keeps its true original fill rather than a highlight color.
                if (!worksheetToCellAddressToFormattedCellmap[worksheet.Name].ContainsKey(cellAddress))
                {
                    worksheetToCellAddressToFormattedCellmap[worksheet.Name].Add(cellAddress, null);
                }

                if (worksheetToCellAddressToFormattedCellmap[worksheet.Name][cellAddress] == null)
                {
                    worksheetToCellAddressToFormattedCellmap[worksheet.Name][cellAddress] = new Constructs.HighlightedCell(cellAddress, cell.Row, cell.Column, color, worksheet.Name);
                }
                cell.InteriorColor = Color.LightYellow;
                // New cells are added first, so the list's first address is the new left end.
                remainingHighlightedCellsOnPeriodRow.Add(cellAddress);
            }

            foreach (var cellAddressOnPeriodRow in worksheetToIdentifierToCellsAddressesMap[worksheet.Name][periodHeaderRowIdentifier])
            {
                var cellOnPeriodRow = worksheetToCellAddressToFormattedCellmap[worksheet.Name][cellAddressOnPeriodRow];
                if (cellOnPeriodRow.Column < column)
                {
                    var cell = worksheet.GetCell(cellOnPeriodRow.Row, cellOnPeriodRow.Column);
                    if (cellOnPeriodRow.InteriorColor == Color.Empty)
                    {
                        cell.RemoveInteriorColor();
                    }
                    else
                    {
                        cell.InteriorColor = cellOnPeriodRow.InteriorColor;
                    }
                    worksheetToCellAddressToFormattedCellmap[worksheet.Name][cellAddressOnPeriodRow] = null;
                    cellsRevertedFromResizing.Add(cellAddressOnPeriodRow);
                }
                else
                {
                    remainingHighlightedCellsOnPeriodRow.Add(cellAddressOnPeriodRow);
                }
            }
            workbook.Application.TurnUpdatingOn();
            worksheetToIdentifierToCellsAddressesMap[worksheet.Name][periodHeaderRowIdentifier] = remainingHighlightedCellsOnPeriodRow;
            return cellsRevertedFromResizing;
        }
        
        /// <summary>
        /// Counterpart for every column identifier when the header row moves. Rows between the new
        /// header and a column's first row are painted, and column cells at or above the header are
        /// restored. For example, a header moving from row 5 to row 2 paints rows 3 to 5 above a
        /// column that began at row 6. Unlike the row version, newly painted cells are also
        /// returned, so the later revert skips them.
        /// </summary>
        private List<string> ResizeHighlightedColumns(IWorksheet worksheet, int periodHeaderRow)
        {
            var highlightedColumnIdentifiers = worksheetToIdentifierToCellsAddressesMap[worksheet.Name].Keys.ToList();
            var cellsRevertedFromResizing = new List<string>();
            
            workbook.Application.TurnUpdatingOff();
            
            foreach (var highlightedColumnIdentifier in highlightedColumnIdentifiers)
            {
                // The header row itself is not a column.
                if (highlightedColumnIdentifier == periodHeaderRowIdentifier)
                {
                    continue;
                }
                // The description column keeps light yellow and period columns keep light blue.
                var highlightColor = DetermineHighlightColor(false, highlightedColumnIdentifier);
                var remainingHighlightedCellsOnColumn = new List<string>();

                var firstCellAddressInMap = worksheetToIdentifierToCellsAddressesMap[worksheet.Name][highlightedColumnIdentifier].FirstOrDefault();

                if (string.IsNullOrEmpty(firstCellAddressInMap))
                {
                    continue;
                }
                
                var firstCell = worksheetToCellAddressToFormattedCellmap[worksheet.Name][firstCellAddressInMap];

                for (var rowIndex = periodHeaderRow + 1; rowIndex < firstCell?.Row; rowIndex++)
                {
                    var cell = worksheet.GetCell(rowIndex, firstCell.Column);
                    var color = cell.IsInteriorColorNoFill() ? Color.Empty : cell.InteriorColor;
                    var cellAddress = cell.GetAddress(true, true, false, false);

                    if (!worksheetToCellAddressToFormattedCellmap[worksheet.Name].ContainsKey(cellAddress))
                    {
                        worksheetToCellAddressToFormattedCellmap[worksheet.Name].Add(cellAddress, null);
                    }
                    
                    if (worksheetToCellAddressToFormattedCellmap[worksheet.Name][cellAddress] == null)
                    {
                        worksheetToCellAddressToFormattedCellmap[worksheet.Name][cellAddress] = new Constructs.HighlightedCell(cellAddress, cell.Row, cell.Column, color, worksheet.Name);
                    }
                    cell.InteriorColor = highlightColor;
                    remainingHighlightedCellsOnColumn.Add(cellAddress);
                    cellsRevertedFromResizing.Add(cellAddress);
                }
                
                foreach (var cellAddressOnColumn in worksheetToIdentifierToCellsAddressesMap[worksheet.Name][highlightedColumnIdentifier])
                {
                    var cellOnColumn = worksheetToCellAddressToFormattedCellmap[worksheet.Name][cellAddressOnColumn];
                    if (cellOnColumn.Row <= periodHeaderRow)
                    {
                        var cell = worksheet.GetCell(cellOnColumn.Row, cellOnColumn.Column);
                        if (cellOnColumn.InteriorColor == Color.Empty)
                        {
                            cell.RemoveInteriorColor();
                        }
                        else
                        {
                            cell.InteriorColor = cellOnColumn.InteriorColor;
                        }
                        worksheetToCellAddressToFormattedCellmap[worksheet.Name][cellAddressOnColumn] = null;
                        cellsRevertedFromResizing.Add(cellAddressOnColumn);
                    }
                    else
                    {
                        remainingHighlightedCellsOnColumn.Add(cellAddressOnColumn);
                    }
                }

                // Extension rows come first, keeping the top cell at the head of the list.
                worksheetToIdentifierToCellsAddressesMap[worksheet.Name][highlightedColumnIdentifier] = remainingHighlightedCellsOnColumn;
            }
            
            workbook.Application.TurnUpdatingOn();
            return cellsRevertedFromResizing;
        }

        /// <summary>
        /// Replaces the list rather than clearing it, so the list the caller still holds for
        /// reverting is left intact.
        /// </summary>
        private void CleanPreviousHighlightFromMap(string worksheetName, string identifier)
        {
            worksheetToIdentifierToCellsAddressesMap[worksheetName][identifier] = new List<string>();
        }

        /// <summary>
        /// Rows and the description column get light yellow; any other column, meaning a period,
        /// gets light blue.
        /// </summary>
        private Color DetermineHighlightColor(bool isRow, string identifier)
        {
            var isColumn = identifier == descriptionColumnIdentifier;
            if (!isRow && !isColumn)
            {
                return Color.LightBlue;
            }

            return Color.LightYellow;
        }
        
        private void InitializeHighlightMapWithKeys(IWorksheet worksheet, string identifier)
        {
            if (!worksheetToIdentifierToCellsAddressesMap.ContainsKey(worksheet.Name))
            {
                worksheetToIdentifierToCellsAddressesMap.Add(worksheet.Name, new Dictionary<string, List<string>>());
            }

            if (!worksheetToIdentifierToCellsAddressesMap[worksheet.Name].ContainsKey(identifier))
            {
                worksheetToIdentifierToCellsAddressesMap[worksheet.Name].Add(identifier, new List<string>());
            }
        }

        private void ChangeCellsColor(
            IWorksheet worksheet,
            string identifier,
            int selectedIndex,
            bool isRow)
        {
            var highlightColor = DetermineHighlightColor(isRow, identifier);
            // A row runs from the description column to the last data column; a column runs from
            // the row below the header to the last data row.
            var startingIndex = GetStartingIndex(worksheet, isRow);
            var endingIndex = GetEndIndex(worksheet, isRow);

            var cells = (isRow ? 
                worksheet.GetRange(selectedIndex, startingIndex, selectedIndex, endingIndex) : 
                worksheet.GetRange(startingIndex, selectedIndex, endingIndex, selectedIndex)).GetCells().ToList();

            // FormatCells indexes this dictionary from worker tasks, so the sheet's entry has to
            // exist first.
            if (!worksheetToCellAddressToFormattedCellmap.ContainsKey(worksheet.Name))
            {
                worksheetToCellAddressToFormattedCellmap.Add(worksheet.Name, new Dictionary<string, Constructs.HighlightedCell>());
            }
            
            //Splits the column/row in 3 and executes the changes in parallel for better performance
            var cellsColorChanged = cells.ChunkBy(cells.Count/3+1).Select(chunk => Task.Run(() => FormatCells(highlightColor, chunk))).ToArray();
            
            // WaitAll blocks until every chunk finishes and rethrows a failure from any of them.
            workbook.Application.TurnUpdatingOff();
            Task.WaitAll(cellsColorChanged);
            workbook.Application.TurnUpdatingOn();

            // Results are joined in chunk order, so the first address is still the range's first
            // cell. With 10 cells the chunk size Count/3+1 is 4, giving chunks of 4, 4 and 2.
            worksheetToIdentifierToCellsAddressesMap[worksheet.Name][identifier] = cellsColorChanged.SelectMany(t => t.Result).ToList();
        }

        /// <summary>
        /// Saves each cell's current fill (Color.Empty for no fill), paints the cell, and returns
        /// the addresses in input order. It runs on several tasks at once, so writes to the shared
        /// map are locked.
        /// </summary>
        private List<string> FormatCells(
            Color highlightColor, 
            IEnumerable<IRange> cells)
        {
            var cellAddresses = new List<string>();
            foreach (var cell in cells)
            {
                var cellAddress = cell.GetAddress(true, true, false, false);
                var interiorColor = cell.IsInteriorColorNoFill() ? Color.Empty : cell.InteriorColor;
                var formattedCell = new Constructs.HighlightedCell(cellAddress, cell.Row, cell.Column, interiorColor, cell.Worksheet.Name);
                cellAddresses.Add(cellAddress);
                cell.InteriorColor = highlightColor;

                // Dictionary is not thread-safe, so the lock serializes the chunks' writes. An
                // existing entry is overwritten with the fill just read.
                lock (worksheetToCellAddressToFormattedCellmap)
                {
                    if (!worksheetToCellAddressToFormattedCellmap[cell.Worksheet.Name].ContainsKey(cellAddress))
                    {
                        worksheetToCellAddressToFormattedCellmap[cell.Worksheet.Name].Add(cellAddress, null);
                    }
                    worksheetToCellAddressToFormattedCellmap[cell.Worksheet.Name][cellAddress] = formattedCell;
                }
            }
            return cellAddresses;
        }
                
        private void RevertPreviousHighlight(
            IWorksheet worksheet, 
            List<string> previousFormattedCellAddresses,
            List<string> cellsRevertedFromResizing = null)
        {
            // Null means this identifier had no previous highlight.
            if (previousFormattedCellAddresses == null)
            {
                return;
            }
            
            var cellsAddressesToSkip = new HashSet<string>();
            if (cellsRevertedFromResizing?.Count > 0)
            {
                cellsAddressesToSkip = cellsRevertedFromResizing.ToHashSet();
            }
            
            // Three or fewer cells are reverted on the calling thread; larger lists are split into
            // parallel chunks the same way as in ChangeCellsColor.
            if (previousFormattedCellAddresses.Count <= 3)
            {
                RevertFormattedCells(worksheet, previousFormattedCellAddresses, cellsAddressesToSkip);
                return;
            }
            
            var chunks = previousFormattedCellAddresses.ChunkBy(previousFormattedCellAddresses.Count/3+1).ToArray();

            workbook.Application.TurnUpdatingOff();
            Task.WaitAll(chunks.Select(chunk => Task.Run(() => { RevertFormattedCells(worksheet, chunk, cellsAddressesToSkip); })).ToArray());
            workbook.Application.TurnUpdatingOn();
        }

        private void RevertFormattedCells(IWorksheet worksheet, IEnumerable<string> previousFormattedCellAddresses, HashSet<string> cellsAddressesToSkip = null)
        {
            if (cellsAddressesToSkip == null)
            {
                cellsAddressesToSkip = new HashSet<string>();
            }
            foreach (var cellAddress in previousFormattedCellAddresses)
            {
                // Skips cells a resize already handled and cells with no saved fill or a null one,
                // so no cell is restored twice.
                if (cellsAddressesToSkip.Contains(cellAddress) ||
                    !worksheetToCellAddressToFormattedCellmap.ContainsKey(worksheet.Name) || 
                    !worksheetToCellAddressToFormattedCellmap[worksheet.Name].ContainsKey(cellAddress) || 
                    worksheetToCellAddressToFormattedCellmap[worksheet.Name][cellAddress] == null)
                {
                    continue;
                }
                var formattedCell = worksheetToCellAddressToFormattedCellmap[worksheet.Name][cellAddress];
                var cell = worksheet.GetCell(formattedCell.Row, formattedCell.Column);
                
                // Color.Empty stands for no fill, so the fill is removed instead of set.
                if (formattedCell.InteriorColor == Color.Empty)
                {
                    cell.RemoveInteriorColor();
                }
                else
                {
                    cell.InteriorColor = formattedCell.InteriorColor;
                }

                // Null marks the cell as restored.
                worksheetToCellAddressToFormattedCellmap[worksheet.Name][cellAddress] = null;
            }
        }

        /// <summary>
        /// Ends at the last data cell captured by InitializeWorksheetLastCell. A missing entry
        /// makes the indexer throw, so that call has to come first.
        /// </summary>
        private int GetEndIndex(IWorksheet worksheet, bool isRow)
        {
            if (isRow)
            {
                return worksheetNameToLastCell[worksheet.Name].Column;
            }
            return worksheetNameToLastCell[worksheet.Name].Row;
        }

        private int GetStartingIndex(IWorksheet worksheet, bool isRow)
        {
            // A row starts at the description column's column, and a column starts one row below
            // the header row. For example, a header on row 4 gives columns starting at row 5.
            // Without the other highlight, both start at 1.
            var previousIdentifier = isRow? descriptionColumnIdentifier : periodHeaderRowIdentifier;
            
            if (worksheetToIdentifierToCellsAddressesMap[worksheet.Name].ContainsKey(previousIdentifier)
            && worksheetToIdentifierToCellsAddressesMap[worksheet.Name][previousIdentifier].Any())
            {
                var periodHeaderRowCellAddress = worksheetToIdentifierToCellsAddressesMap[worksheet.Name][previousIdentifier].First();
                var periodHeaderRowCell = worksheetToCellAddressToFormattedCellmap[worksheet.Name][periodHeaderRowCellAddress];
                if (isRow)
                {
                    return periodHeaderRowCell.Column;
                }
                return periodHeaderRowCell.Row + 1;
            }
            return 1;
        }
    }
}
