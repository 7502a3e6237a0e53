using System.Collections.Generic;
using GardaNia;
using QuavaNix.ColumnManagement;
using QuavaNix.RelationalTranslating;
using XlInterface;

namespace QuavaNix.Construct
{
    /// <summary>
    /// A Lanvora worksheet with a working range: a period header row (one column per period, see ColumnManager),
    /// row titles in column A and one row per line item. Its structure is read from the worksheet-scoped WS.* names
    /// (LanvoraNames.WorksheetStructure); SpecialStandardWorksheet reads the older workbook-scoped names instead.
    /// </summary>
    public abstract class StandardWorksheet : LanvoraWorksheet
    {
        /// <summary>
        /// Cached columns and periods; set to null in Load so the next read of ColumnManager
        /// rebuilds them from the newly loaded worksheet.
        /// </summary>
        private ColumnManager columnManager;

        public StandardWorksheet(LanvoraWorkbook lanvoraWorkbook, string worksheetName) : base(lanvoraWorkbook, worksheetName)
        {
        }

        public StandardWorksheet(LanvoraWorkbook lanvoraWorkbook, IWorksheet worksheet) : base(lanvoraWorkbook, worksheet)
        {
        }

        /// <summary>
        /// The worksheet's columns and periods, read from its period header row when first used.
        /// </summary>
        public virtual ColumnManager ColumnManager => columnManager ?? (columnManager = new ColumnManager(this));

        /// <summary>
        /// The parser of this worksheet's formulas into relational formulas.
        /// </summary>
        internal RelationalParser RelationalParser => new RelationalParser(this);

        /// <summary>
        /// These names are scoped to this worksheet through GetWsName, so each StandardWorksheet
        /// resolves its own WS.* names even though they share identifiers.
        /// </summary>
        public virtual string ColumnHeaderName => GetWsName(LanvoraNames.WorksheetStructure.WorkingRange.PeriodColumnIndexRow);

        public virtual string RowTitleColumnName => GetWsName(LanvoraNames.WorksheetStructure.WorkingRange.RowTitleIndexColumn);

        public virtual string LastWorkingRowName => GetWsName(LanvoraNames.WorksheetStructure.WorkingRange.LastRow);

        public virtual string LastRowName => GetWsName(LanvoraNames.WorksheetStructure.LastRow);

        /// <summary>
        /// Read from the worksheet-scoped name each time it is used; nothing here is cached.
        /// </summary>
        public virtual int FirstWorkingColumnNumber => GetRangeByWsName(LanvoraNames.WorksheetStructure.WorkingRange.FirstColumn).Column;

        public virtual int FirstWorkingRangeRowNumber => GetRangeByWsName(LanvoraNames.WorksheetStructure.WorkingRange.FirstRow).Row;

        public virtual int GetLastColumnNumber(bool recalculate = false)
        {
            return GetRangeByWsName(LanvoraNames.WorksheetStructure.WorkingRange.LastColumn).Column;
        }

        public virtual IRange GetLastWorkingRow()
        {
            return Worksheet.Workbook.GetRangeByName(LastWorkingRowName);
        }

        /// <summary>
        /// The row after the working range that closes the worksheet (its LastRowName), or null.
        /// </summary>
        public virtual IRange GetExpectedLastRow()
        {
            return Worksheet.Workbook.GetRangeByName(LastRowName);
        }

        /// <summary>
        /// The period header row (its ColumnHeaderName), or null when the worksheet has none.
        /// </summary>
        public IRange GetCommonColumnHeaderRange()
        {
            return Worksheet.Workbook.GetRangeByName(ColumnHeaderName);
        }

        /// <summary>
        /// The working range: from the first working row and column to the last working row and column;
        /// with the scratchwork area right of the last column when includeScratchworkColumns.
        /// </summary>
        public IRange GetEntireWorkingRange(bool includeScratchworkColumns = false)
        {
            // With scratchwork columns, the range is widened right of the last working column by
            // ColumnManager.ScratchAreaColumnOffset.
            var lastColumn = GetLastColumnNumber() + (includeScratchworkColumns ? ColumnManager.ScratchAreaColumnOffset : 0);
            return Worksheet.GetRange(FirstWorkingRangeRowNumber, FirstWorkingColumnNumber, GetLastWorkingRow().Row, lastColumn);
        }

        /// <summary>
        /// The working range up to the column of the most recent period (Meta.MrqPeriod).
        /// </summary>
        public IRange GetHistoricalWorkingRange()
        {
            // Narrows the full working range to its historical columns while keeping the same
            // rows.
            return GetEntireWorkingRange().ChangeColumns(FirstWorkingColumnNumber, GetMostRecentPeriodColumnNumber());
        }

        /// <summary>
        /// The working range right of the column of the most recent period (the forecast periods); with the
        /// scratchwork area when includeScratchworkColumns.
        /// </summary>
        public IRange GetFutureWorkingRange(bool includeScratchworkColumns = false)
        {
            var range = GetEntireWorkingRange(includeScratchworkColumns);
            // The end column is the last column of the range; for example, a range starting in
            // column 3 with 10 columns ends at column 3 + 10 - 1 = 12.
            return range.ChangeColumns(GetMostRecentPeriodColumnNumber() + 1, range.Column + range.ColumnsCount - 1);
        }

        /// <summary>
        /// The cells of the given row from the first working column to the column of the most recent period.
        /// </summary>
        public IEnumerable<IRange> GetHistoricalCells(IRange row)
        {
            return Worksheet.GetRange(row.Row, FirstWorkingColumnNumber, row.Row, GetMostRecentPeriodColumnNumber()).GetCells();
        }

        public bool IsHistoricalColumn(int columnNumber)
        {
            // A column with no period is neither historical nor forecast, so both this method and
            // IsForecastColumn return false for it.
            var period = ColumnManager.GetPeriodByColumnNumber(columnNumber);
            return period != null && !period.IsForecastPeriod;
        }

        public bool IsForecastColumn(int columnNumber)
        {
            return ColumnManager.GetPeriodByColumnNumber(columnNumber)?.IsForecastPeriod ?? false;
        }

        /// <summary>
        /// Whether the column is a forecast period that holds assumptions (not a fiscal year summing its sub-periods).
        /// </summary>
        public bool IsAssumptionColumn(int columnNumber)
        {
            return ColumnManager.GetPeriodByColumnNumber(columnNumber)?.IsAssumptionPeriod ?? false;
        }

        protected override void Load(IWorksheet worksheet)
        {
            base.Load(worksheet);
            // base.Load runs first so the new worksheet is in place before the cached
            // ColumnManager is dropped.
            columnManager = null;
        }

        protected string GetWsName(string identifier)
        {
            // Builds the worksheet-scoped full name from the identifier and this worksheet's Name.
            return new NameIdentifier(identifier, Name).FullIdentifier;
        }

        private IRange GetRangeByWsName(string identifier)
        {
            return Worksheet.Workbook.GetNotNullRangeByName(identifier, Name);
        }

        private int GetMostRecentPeriodColumnNumber()
        {
            var mostRecentPeriod = ColumnManager.MostRecentPeriod;
            // With no most recent period, this returns the column before the first working column;
            // for example, with first working column 3 it returns 2, so the future range starts at
            // column 3.
            return mostRecentPeriod == null ? FirstWorkingColumnNumber - 1 : ColumnManager.GetHeaderCellByPeriod(mostRecentPeriod).Column;
        }
    }
}
