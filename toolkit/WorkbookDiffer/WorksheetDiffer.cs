/*
 * Compares one worksheet of a modified workbook with its origin worksheet. Diff first walks every
 * row in the modified range and maps it to an origin row through shared company-specific names.
 * Matched rows go to RowDiffer, and unmatched ones go to WorkbookDiffer.HandleAddedRow. It then
 * compares period headers, added custom columns and scratchwork columns, and last lists origin
 * rows whose names are gone. The row pass must come first, because scratchwork labelling reads the
 * AddedRows it fills. DiffKnownRows instead diffs only the given names that exist in both
 * workbooks.
 */
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using QuavaNix.RelationalTranslating.Constructs;
using WorkbookDiffer.Constructs;
using WorkbookDiffer.Constructs.CellModifications;
using WorkbookDiffer.Constructs.Mods;
using WorkbookDiffer.Constructs.WorkbookDifferCells;
using WorkbookDiffer.Exceptions;
using XlInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.ColumnManagement.Construct;

namespace WorkbookDiffer
{
    public class WorksheetDiffer
    {
        /// <summary>
        /// Built once over the modified and origin worksheets and reused for every row this
        /// instance compares.
        /// </summary>
        private readonly RowDiffer rowDiffer;
        /// <summary>
        /// Only AddedColumn headers whose identifier starts with this prefix are reported as added
        /// custom columns.
        /// </summary>
        private readonly string addedColumnPrefix = "AddedColumn_";

        public WorksheetDiffer(WorksheetDifferProperties worksheetDifferProperties, WorkbookDiffer workbookDiffer)
        {
            this.Properties = worksheetDifferProperties;
            this.WorkbookDiffer = workbookDiffer;
            this.WorkbookDifferProperties = workbookDiffer.Properties;
            WorksheetName = this.Properties.WorksheetName;
            rowDiffer = new RowDiffer(worksheetDifferProperties.ModifiedWorksheet, worksheetDifferProperties.OriginWorksheet);
        }
        public WorksheetDifferProperties Properties { get; }

        public WorkbookDifferProperties WorkbookDifferProperties { get; }

        public WorkbookDiffer WorkbookDiffer { get; }

        public string WorksheetName { get; }

        /// <summary>
        /// With no modified range set, the result is an empty, named container.
        /// </summary>
        public virtual WorksheetDetectedChanges Diff()
        {
            WorksheetDetectedChanges detectChanges = InitializeDetectedChanges();
            if (Properties.ModifiedRangeToDiff != null)
            {
                IterateRows(detectChanges);
                CheckColumns(detectChanges);
                CheckForDeletedRows(detectChanges);
            }
            return detectChanges;
        }

        /// <summary>
        /// Looks each name up unchanged in both workbooks, with no shared-name mapping, and skips
        /// any name that does not resolve in either one. Columns and deleted rows are not checked
        /// here.
        /// </summary>
        public virtual WorksheetDetectedChanges DiffKnownRows(List<string> modifiedRowsToDiff)
        {
            WorksheetDetectedChanges detectChanges = InitializeDetectedChanges();

            // Records added rows in the order they arrive, which AddAddedRowName walks backwards
            // when two additions claim the same predecessor.
            var addedRowsList = new List<KeyValuePair<string, AddedRowMod>>();
            foreach (var modifiedRowName in modifiedRowsToDiff)
            {
                var modifiedRow = GetModifiedWorkingRow(modifiedRowName, false);
                if (modifiedRow == null)
                    continue;
                var originalRow = GetOriginWorkingRow(modifiedRowName, false);
                if (originalRow == null)
                    continue;

                var mod = CheckRowModification(modifiedRowName, detectChanges.WorksheetName, modifiedRow, originalRow);
                AddWorkbookDifferModification(detectChanges, mod, addedRowsList);
            }

            return detectChanges;
        }

        public virtual WorksheetDetectedChanges InitializeDetectedChanges()
        {
            var detectedChanges = new WorksheetDetectedChanges(WorksheetName);
            return detectedChanges;
        }

        private void IterateRows(WorksheetDetectedChanges detectedChanges)
        {
            /*
             * Iterate through every row in the worksheet range.
             * For those rows, we need to know whether its a custom or original row.
             * If there is an original row, make sure there are no changes.
             * If it is a custom row, record it as a detected change.
             * If it is a custom row we need to break it down further.
             */
            List<string> originalRowsDifferGot = new List<string>();
                // A single list for the whole pass, so chaining of added rows sees every earlier
                // addition in worksheet row order.
                var addedRowsList = new List<KeyValuePair<string, AddedRowMod>>();

            // The origin workbook's Csin, used to translate each modified row name into the origin
            // workbook's company-specific name.
            string originCsin = Properties.OriginWorksheet.LanvoraWorkbook.Meta.Csin;
            // Start and end row numbers are both inclusive.
            for (int rowNumber = Properties.ModifiedStartRowNumber; rowNumber <= Properties.ModifiedEndRowNumber; rowNumber++)
            {
                var modifiedRow = GetModifiedWorkingRow(rowNumber);
                if (modifiedRow == null)
                    continue;

                var worksheetRowName = Properties.ModifiedWorksheet.WorksheetNamesManager.GetRowNamesByRow(rowNumber);
                IWorkbookDifferModification modification = null;
                // A null result means the modified row shares no name with the origin workbook, so
                // it is handled as an added row below.
                var originalName = Properties.OriginWorksheet.LanvoraWorkbook.NamesManager
                                                        .GetSharedCompanySpecificName(worksheetRowName, originCsin);
                if (originalName != null)
                {
                    var originalRow = GetOriginWorkingRow(originalName, false);
                    // When the origin name exists but has no range on the origin sheet, only names
                    // starting with "a_" become added rows; for other names the modification stays
                    // null and nothing is recorded.
                    if (originalRow == null) // in the custom but not in the old model
                    {
                        if (originalName.StartsWith("a_")) // additional standalone
                        {
                            modification = WorkbookDiffer.HandleAddedRow(modifiedRow, ref originalRowsDifferGot); // writes out contents of the added row
                            originalRowsDifferGot.Add(originalName);
                        }
                    }
                    else
                    {
                        originalRowsDifferGot.Add(originalName);
                        // The origin name, not the modified one, is passed on, so ExistingRowMods
                        // ends up keyed by origin names.
                        modification = CheckRowModification(originalName, WorksheetName, modifiedRow, originalRow);
                    }
                }
                else
                {
                    modification = WorkbookDiffer.HandleAddedRow(modifiedRow, ref originalRowsDifferGot); // writes out contents of the added row
                }
                // Null modifications are ignored inside this call.
                AddWorkbookDifferModification(detectedChanges, modification, addedRowsList);
            }
        }

        private void CheckColumns(WorksheetDetectedChanges detectChanges)
        {
            // When RunDiffer reports true, the periods found only in the modified headers are
            // recorded. Annual ones are stored directly, and intermittent ones are split at
            // MostRecentPeriod into historical and forecasted columns.
            var differ = new ColumnHeaderDiffer();
            var results = differ.RunDiffer(Properties.ModifiedWorksheet.ColumnManager.PeriodHeaders,
                Properties.OriginWorksheet.ColumnManager.PeriodHeaders);
            
            if (results)
            {
                detectChanges.AddedAnnualColumns = differ.ModifiedOnlyAnnuals;
                AddAddedSubYearHistoricalColumns(detectChanges, differ.ModifiedOnlyIntermittents);
                AddAddedSubYearForecastedColumns(detectChanges, differ.ModifiedOnlyIntermittents);
            }

            foreach (var customColumn in Properties.ModifiedWorksheet.ColumnManager.ColumnHeaders.Where(c =>
                         c.Key is AddedColumn && c.Key.Identifier.StartsWith(this.addedColumnPrefix)))
            {
                // Finds the header one column to the left. FirstOrDefault yields a default pair
                // when there is none, so the stored column may be a default value.
                var relatedCol = Properties.ModifiedWorksheet.ColumnManager.ColumnHeaders.Where(c => c.Value.Column == customColumn.Value.Column - 1).FirstOrDefault();
                detectChanges.AddedCustomColumns.Add(customColumn.Key, new ValueTuple<IRange, Column>(customColumn.Value, relatedCol.Key));
            }

            // Scratchwork should be all columns left of the historical start up to the financial statements label.
            // For each, we need to know if it's unmodified or custom.
            for (int colNumber = Properties.ScratchworkStartColumnNumber; colNumber <= Properties.ScratchworkEndColumnNumber; colNumber++)
            {
                // First throws if a scratchwork column number has no header. Add throws if two
                // scratchwork columns share an identifier.
                var column = Properties.ModifiedWorksheet.ColumnManager.ColumnHeaders.Where(ch => ch.Value.Column == colNumber).First().Key;
                detectChanges.ScratchworkColumns.Add(column.Identifier, GetScratchworkRange(colNumber, column, detectChanges.AddedRows));
            }
        }

        private List<ScratchworkCell> GetScratchworkRange(int colNumber, Column column, Dictionary<string, AddedRowMod> addedRows)
        {
            // Reads from row 1, not the modified start row, so cells above the data range get
            // labelled too.
            IRange colRange = Properties.ModifiedWorksheet.Worksheet.GetRange(1, colNumber, Properties.ModifiedEndRowNumber, colNumber);
            string rowIdentifier;
            var scratchworkCells = new List<ScratchworkCell>();
            foreach (IRange cell in colRange.GetCells())
            {
                // A cell in the same sheet row as an added row's old row takes that added row's
                // name, so scratchwork links to rows with no name of their own.
                if (addedRows.Any(row => row.Value.RowObject.OldRow.Row == cell.Row))
                {
                    rowIdentifier = addedRows.Where(row => row.Value.RowObject.OldRow.Row == cell.Row).FirstOrDefault().Value.RowName;
                }
                else
                {
                    // Otherwise the label is the row's company-specific identifier, which is null
                    // for unnamed rows.
                    rowIdentifier = Properties.ModifiedWorksheet.WorksheetNamesManager.GetRowNamesByRow(cell.Row)?.CompanySpecific?.Identifier;
                }
                scratchworkCells.Add(new ScratchworkCell(rowIdentifier, column, cell));
            }

            return scratchworkCells;
        }

        private void CheckForDeletedRows(WorksheetDetectedChanges detectedChanges)
        {
            // Deletion is judged by company-specific identifier strings inside each sheet's diff
            // range. For example, origin [a, b, c] and modified [a, c, d] report only b. Unnamed
            // rows yield null identifiers, which are compared like any other value.
            var names = Properties.OriginWorksheet.WorksheetNamesManager.RowNames
                .Where(kvp => kvp.Key >= Properties.OriginStartRowNumber && kvp.Key <= Properties.OriginEndRowNumber)
                .Select(kvp => kvp.Value.CompanySpecific?.Identifier).ToList();

            var modRowNames = Properties.ModifiedWorksheet.WorksheetNamesManager.RowNames
                .Where(kvp => kvp.Key >= Properties.ModifiedStartRowNumber && kvp.Key <= Properties.ModifiedEndRowNumber)
                .Select(kvp => kvp.Value.CompanySpecific?.Identifier).ToList();

            detectedChanges.DeletedRows.AddRange(names.Where(n => !modRowNames.Contains(n)));
        }

        private void AddAddedSubYearForecastedColumns(WorksheetDetectedChanges detectedChanges,
            SortedDictionary<Period, IRange> modifiedOnlyIntermittents)
        {
            foreach (Period intPeriod in modifiedOnlyIntermittents.Keys)
            {
                // Only intermittent periods after the modified sheet's most recent period count as
                // forecasted; the historical method takes those at or before it.
                if (intPeriod > Properties.ModifiedWorksheet.ColumnManager.MostRecentPeriod)
                {
                    detectedChanges.AddedSubYearForecastedColumns.Add(intPeriod,
                        modifiedOnlyIntermittents[intPeriod]);
                }
            }
        }

        private void AddAddedSubYearHistoricalColumns(WorksheetDetectedChanges detectedChanges,
            SortedDictionary<Period, IRange> modifiedOnlyIntermittents)
        {
            foreach (Period intPeriod in modifiedOnlyIntermittents.Keys)
            {
                if (intPeriod <= Properties.ModifiedWorksheet.ColumnManager.MostRecentPeriod)
                {
                    detectedChanges.AddedSubYearHistoricalColumns.Add(intPeriod,
                        modifiedOnlyIntermittents[intPeriod]);
                }
            }
        }

        /// <summary>
        /// Returns the sheet row cut to the modified start and end columns; IterateRows still
        /// checks the result for null before using it.
        /// </summary>
        private IRange GetModifiedWorkingRow(int rowNumber)
        {
            return Properties.ModifiedWorksheet.Worksheet.GetRange(rowNumber,
                Properties.ModifiedStartColumnNumber, rowNumber,
                Properties.ModifiedEndColumnNumber);
        }

        private IRange GetModifiedWorkingRow(string rowName, bool missingNameThrowsException = true)
        {
            return GetWorkingRow(rowName, Properties.ModifiedWorksheet, missingNameThrowsException);
        }

        private IRange GetOriginWorkingRow(string rowName, bool missingNameThrowsException = true)
        {
            return GetWorkingRow(rowName, Properties.OriginWorksheet, missingNameThrowsException);
        }

        /// <summary>
        /// Resolves a workbook-level name, widens or narrows its range to run from the modified
        /// start column to the sheet's last column, and accepts it only if it lies on this
        /// worksheet. A name may point elsewhere, and that case counts as missing. Missing rows
        /// throw by default or return null when the flag is false.
        /// </summary>
        private IRange GetWorkingRow(string rowName, StandardWorksheet standardWorksheet,
            bool missingNameThrowsException = true)
        {
            IRange workingRow = null;
            var namesManager = standardWorksheet.LanvoraWorkbook.NamesManager;
            if (namesManager.CheckNameExists(rowName))
            {
                var name = namesManager.GetName(rowName);
                if (name.RefersToRange != null)
                {
                    workingRow = name.RefersToRange
                        .ChangeColumns(Properties.ModifiedStartColumnNumber, standardWorksheet.GetLastColumnNumber(false));

                    if (workingRow != null && workingRow.Worksheet.Name.Equals(standardWorksheet.Name))
                        return workingRow;
                }
            }

            if (missingNameThrowsException)
            {
                throw new WorkbookDifferException(string.Format("Could not get an IRange with the name {0} from worksheet name {1} and workbook name {2}.",
                    rowName, standardWorksheet.Name, workingRow?.Workbook.Name));
            }

            return null;
        }

        /// <summary>
        /// A null modification is ignored, and an AddedRowMod goes through the chaining logic.
        /// Anything else is cast to RowModification and keyed by its row name, and Dictionary.Add
        /// throws if that name repeats.
        /// </summary>
        private void AddWorkbookDifferModification(WorksheetDetectedChanges changes,
            IWorkbookDifferModification modification, 
            List<KeyValuePair<string, AddedRowMod>> addedRowsList)
        {
            if (modification != null)
            {
                var rowName = modification.RowName;

                if (modification is AddedRowMod added)
                {
                    AddAddedRowName(changes.AddedRows, added, addedRowsList);
                }
                else
                {
                    changes.ExistingRowMods.Add(rowName, (RowModification)modification);
                }
            }
        }

        /// <summary>
        /// Keys each added row by the row it follows. If that key is taken, it walks earlier
        /// additions from newest to oldest and moves the new row after the first addition whose own
        /// name is not yet a key. Example: X and Y both follow "r1". X is stored under "r1". Y
        /// finds "r1" taken, so it is re-pointed to follow X and stored under X's name.
        /// </summary>
        private void AddAddedRowName(Dictionary<string, AddedRowMod> addedRows, 
            AddedRowMod addedRowToAdd,
            List<KeyValuePair<string, AddedRowMod>> addedRowsList)
        {
            var addedRowName = addedRowToAdd.PreviousLanvoraRowName;
            if (addedRows.ContainsKey(addedRowName))
            {
                // This Reverse is the LINQ one, which buffers a copy, and the loop breaks right
                // after appending, so changing the list inside it does not disturb the
                // enumeration.
                foreach (var kvp in addedRowsList.Reverse<KeyValuePair<string, AddedRowMod>>()) // reverse to iterate through last element
                {
                    if (!addedRows.ContainsKey(kvp.Value.RowName))
                    {
                        addedRowToAdd.PreviousLanvoraRowName = kvp.Value.RowName;
                        addedRows.Add(kvp.Value.RowName, addedRowToAdd);
                        addedRowsList.Add(
                            new KeyValuePair<string,
                                AddedRowMod>(kvp.Value.RowName, addedRowToAdd));
                        break;
                    }
                }
            }
            else
            {
                addedRows.Add(addedRowName, addedRowToAdd);
                addedRowsList.Add(new KeyValuePair<string, AddedRowMod>(addedRowName, addedRowToAdd));
            }
        }

        /// <summary>
        /// Passes RowDiffer the periods configured for this worksheet's name in the workbook-level
        /// properties.
        /// </summary>
        private IWorkbookDifferModification CheckRowModification(string rowName, string worksheetName, IRange customRowCellsToDiff,
            IRange originalRow)
        {
            return (IWorkbookDifferModification)rowDiffer.RecordCustomChanges(customRowCellsToDiff, originalRow,
                rowName, worksheetName, WorkbookDifferProperties.PeriodsToDiff[Properties.WorksheetName]);
        }
    }
}
