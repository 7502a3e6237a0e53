/*
 * Inserts guidance rows into the model sheet's bottom tables for named model rows. Add checks the
 * workbook-wide preconditions once, then tries each distinct non-null name against the quarter,
 * half-year and annual tables in turn. AddToBottomTable skips a table when its range is missing,
 * the name has no workbook range, the name is already in the table, or the name is not among the
 * guidance tab's item names. For an accepted name it inserts one row per Group entry, then writes
 * description, name, formulas and formatting over those rows in that order. Inserting rows reloads
 * the shared GuidanceTables, so later lookups see the grown table.
 */
using System.Collections.Generic;
using System.Linq;
using XlInterface;
using QuavaNix;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.Construct;
using MdsRequests.MdsPricing;
using ResearchUtilities.GuidanceBottomTable.Constructs;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using ResearchUtilities.TimeSeriesUnitsTool;
using ResearchUtilities.TimeSeriesUnitsTool.Constructs;
using static Castle.Core.Internal.CollectionExtensions;

namespace ResearchUtilities.GuidanceBottomTable
{
    using MdsRequests = global::MdsRequests;
    public class GuidanceTableDataRowAdder
    {
        /// <summary>
        /// Each entry pairs a column-A label prefix with the guidance-tab range that the row's
        /// formula sums. The count sets how many rows are inserted per name. The order maps a row's
        /// offset to an entry in ConstructFormula, so reordering changes which value each inserted
        /// row reads.
        /// </summary>
        public static readonly List<(string prefix, string location)> Group =
            new List<(string prefix, string location)>
            {
                ("Low - ", "GD_Guidance_Low"),
                ("High - ", "GD_Guidance_High"),
                ("Mid - ", "GD_Guidance_Mid")
            };

        private readonly LanvoraWorkbook _lanvoraWorkbook;
        internal readonly GuidanceTables _tables;
        /// <summary>
        /// Read once at construction and used as the right edge of every inserted row range and
        /// formula fill.
        /// </summary>
        private readonly int _lastModelTabColNumber;
        private readonly ITimeSeriesUnitsFinder _unitsFinder;

        public GuidanceTableDataRowAdder(LanvoraWorkbook lanvoraWorkbook, ITimeSeriesUnitsFinder unitsFinder = null)
        {
            _lanvoraWorkbook = lanvoraWorkbook;
            _tables = new GuidanceTables(lanvoraWorkbook);
            _lastModelTabColNumber = lanvoraWorkbook.Model.GetLastColumnNumber(false);
            // With no injected finder, a default one is built here, which fetches a token at
            // construction time; passing a finder skips that.
            _unitsFinder = unitsFinder ?? new TimeSeriesUnitsFinder(MdsRequests.Auth.App.Jwt.Get(), new MdsUnits(),
                new MdsRequests.MdsTimeSeriesDefaultUnitStrings.MdsTimeSeriesDefaultUnitStrings(), null);
        }
        /// <summary>
        /// Add new rows to the guidance tables for each of the rows as per the condition. Copy over formulae as well as required.
        /// </summary>
        /// <param name="rowNames">List to row names to add the rows for.</param>
        /// <returns>Row names that were added, keyed by table name</returns>
        public Dictionary<string, List<string>> Add(List<string> rowNames)
        {
            // All three table names are keys even when nothing is added, so callers can index the
            // result without checking first.
            var addedRows = new Dictionary<string, List<string>>
            {
                {_tables.QuarterlyGuidanceTable.TableName, new List<string>()},
                {_tables.HalfYearGuidanceTable.TableName, new List<string>()},
                {_tables.AnnualGuidanceTable.TableName, new List<string>()}
            };

            if (!ConditionMet(rowNames))
            {
                return addedRows;
            }

            // Nulls and duplicates are dropped so each name is processed once; one name can end up
            // in any subset of the three tables.
            foreach (var rowName in rowNames.Where(r => r != null).Distinct())
            {
                if (AddToBottomTable(_tables.QuarterlyGuidanceTable, rowName))
                {
                    addedRows[_tables.QuarterlyGuidanceTable.TableName].Add(rowName);
                }

                if (AddToBottomTable(_tables.HalfYearGuidanceTable, rowName))
                {
                    addedRows[_tables.HalfYearGuidanceTable.TableName].Add(rowName);
                }

                if (AddToBottomTable(_tables.AnnualGuidanceTable, rowName))
                {
                    addedRows[_tables.AnnualGuidanceTable.TableName].Add(rowName);
                }
            }

            return addedRows;
        }

        private bool ConditionMet(List<string> rowNames)
        {
            bool rowNamesNotNullOrEmpty = !rowNames.IsNullOrEmpty();
            bool hasGuidanceTab = _lanvoraWorkbook.Guidance.Exists();
            bool hasFields = _lanvoraWorkbook.Workbook.GetRangeByName("GD_Item_Name") != null;
            bool guidanceTabHasHeader = _lanvoraWorkbook.Workbook.GetRangeByName("GD_Header_Column") != null;
            // The non-short-circuit & evaluates all four checks; any single failure makes Add
            // return the empty-list dictionary.
            return rowNamesNotNullOrEmpty & hasGuidanceTab & hasFields & guidanceTabHasHeader;
        }

        private bool AddToBottomTable(IGuidanceTable guidanceTable, string rowName)
        {
            if (!guidanceTable.TableRangeExists() || rowName == null)
                return false;

            var rangeDataRowRefersTo = _lanvoraWorkbook.Workbook.GetRangeByName(rowName);
            if (rangeDataRowRefersTo == null)
                return false;

            // A name counts as having guidance only if it appears in the guidance tab's item-name
            // column; already-added names are skipped so repeated calls do not duplicate rows.
            if (guidanceTable.GetAddedDataNames().Contains(rowName) || !NameHasGuidance(rowName))
                return false;

            // Rows must be inserted and the tables reloaded before the writes below, because the
            // formula step reads table positions after the insert.
            var addedRows = Add3EmptyRows(guidanceTable);

            AddDescriptionToColA(addedRows, rangeDataRowRefersTo);
            AddRowNameToColB(addedRows, rowName);
            AddFormulaToWorkingRange(addedRows, guidanceTable);
            FormatRow(addedRows, rangeDataRowRefersTo);
            return true;
        }

        private bool NameHasGuidance(string rowName)
        {
            var guidanceTab = _lanvoraWorkbook.Guidance;
            var nameField = _lanvoraWorkbook.Workbook.GetRangeByName("GD_Item_Name");
            var headerColumn = _lanvoraWorkbook.Workbook.GetRangeByName("GD_Header_Column");
            int lastRow = guidanceTab.Worksheet.GetLastRowNumber(1, 0);

            // Scans the item-name column from the row after the header down to the tab's last row,
            // comparing each non-empty cell's text to rowName with ordinal string equality.
            return nameField.ChangeRows(headerColumn.Row + 1, lastRow).GetCells()
                .Where(c => c.Value != null)
                .Any(c => c.Value.ToString() == rowName);
        }

        private List<IRange> Add3EmptyRows(IGuidanceTable guidanceTable)
        {
            // Example: a table starting at row 40 with 10 rows gives lastRow 49; with three Group
            // entries the returned rows are 49 to 51, spanning column 1 to the last model column.
            var lastRow = guidanceTable.TableRange.Row + guidanceTable.TableRange.RowsCount - 1;
            int numberOfRowsAdded = Group.Count;
            _lanvoraWorkbook.Model.Worksheet.InsertRows(lastRow, numberOfRowsAdded);
            // Reload so the shared table objects reflect the enlarged range for this and later
            // names.
            _tables.Reload();
            return _lanvoraWorkbook.Model.Worksheet
                .GetRange(lastRow, 1, lastRow + numberOfRowsAdded - 1, _lastModelTabColNumber).EnumerableRows
                .ToList();
        }

        private void AddDescriptionToColA(List<IRange> addedRows, IRange rangeDataRowRefersTo)
        {
            string unit = AddUnitToDescription(rangeDataRowRefersTo);
            // Zip pairs each new row with its Group entry by position, so the rows get the "Low -
            // ", "High - " and "Mid - " prefixes in that order.
            foreach (var (range, (prefix, _)) in addedRows.Zip(Group, (range, tuple) => (range, tuple)))
                range.ChangeColumns(1).Value = prefix + unit;
        }

        private string AddUnitToDescription(IRange range)
        {
            var description = range.GetColADescription() ?? string.Empty;
            var modelRowNames = _lanvoraWorkbook.NamesManager.GetModelRowNamesByRow(range.Row);
            var unitString = _unitsFinder.GetUnitDataForRow(range, modelRowNames).unitMetadata.UnitString;
            // Example: description "Revenue" with unit "USD m" becomes "Revenue, USD m", while
            // "Revenue, USD m" is kept as is; a null description becomes ", USD m".
            if (!description.EndsWith(", " + unitString)) //ignore rows that came with a unit ending in the Query string
                return description + ", " + unitString;
            return description;
        }

        private void AddRowNameToColB(List<IRange> addedRows, string rowName)
        {
            foreach (var range in addedRows)
                range.ChangeColumns(2).Value = rowName;
        }

        /// <summary>
        /// The column picked here is used for every inserted row, and each cell from it through the
        /// last model column gets its own formula.
        /// </summary>
        private void AddFormulaToWorkingRange(List<IRange> addedRows, IGuidanceTable guidanceTable)
        {
            //Get the first column with values
            //If there are no values in the whole range, use the column after the MRQ column
            var fyFirstColumnInTable = RangeTools
                .GetHistoricalWorkingRange(guidanceTable.ReportDate, _lanvoraWorkbook.Model)
                .GetCells()
                .FirstOrDefault(c => c.Value != null)?.Column
                                       ?? _lanvoraWorkbook.Meta.MrqColumnNumber + 1;

            foreach (var range in addedRows)
            {
                foreach (var cell in range.ChangeColumns(fyFirstColumnInTable, _lastModelTabColNumber).GetCells())
                    cell.Formula = ConstructFormula(guidanceTable, cell);
            }
        }

        /// <summary>
        /// entryNumber is the row's offset from the table's first data row, modulo the Group count.
        /// Example: first data row 40, cell row 44 gives 4 % 3 = 1, so the sum reads
        /// GD_Guidance_High. This holds only while every name's block starts a multiple of three
        /// rows below the first data row. The formula shows "N/A" when the applicable period is
        /// blank, shows "NR" when no guidance row matches that period, name and update date, and
        /// otherwise sums the matching values.
        /// </summary>
        public string ConstructFormula(IGuidanceTable guidanceTable, IRange cell)
        {
            var firstRow = guidanceTable.GetDataRowRange().Row;
            var entryNumber = ((cell.Row - firstRow) % Group.Count);
            var rowNameCell = cell.ChangeColumns(2).GetAddress(false, true);
            var updateDateCell = guidanceTable.ReportDate.ChangeColumns(cell.Column).GetAddress(true);
            var applicablePeriodCell = guidanceTable.ApplicablePeriod
                .ChangeColumns(cell.Column).GetAddress(true);
            return
                $@"=IF(ISBLANK({applicablePeriodCell}),""N/A"",IF(COUNTIFS(GD_Item_FiscalPeriod,{applicablePeriodCell},GD_Item_Name,{rowNameCell},GD_Update_Date,{updateDateCell})=0,""NR"",SUMIFS({Group[entryNumber].location},GD_Item_Name,{rowNameCell},GD_Item_FiscalPeriod,{applicablePeriodCell},GD_Update_Date,{updateDateCell})))";
        }

        private void FormatRow(List<IRange> addedRows, IRange range)
        {
            // The number format comes from the source row's cell in MrqColumnNumber and is applied
            // to every cell of the new rows, which are also set to non-bold with the default font
            // colour.
            var format = range.ChangeColumns(_lanvoraWorkbook.Meta.MrqColumnNumber).NumberFormat;
            foreach (var r in addedRows.SelectMany(r => r.GetCells()))
            {
                r.NumberFormat = format;
                r.FontBold = false;
                r.FontColor = GardaNia.ColorLibrary.LanvoraDefaultFont.DefaultValue;
            }
        }
    }
}
