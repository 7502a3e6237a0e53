/*
 * Wraps a loaded workbook and resolves cells by row name and column across its standard
 * worksheets. Construction first reads model properties such as layout grouping, most recent
 * period and model version. It then indexes each standard worksheet by name and adds scratchwork
 * columns to all but the summary page. Row and column-manager lookups go through the names
 * manager. When MightChange is false, their results are memoized per row name, so the caches
 * assume names and layout stay fixed for the object's lifetime.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using QuavaNix;
using ToolkitUtilities;
using WorkbookDiffer.Constructs;
using XlInterface;
using Aspose;
using System;

namespace Updater.Constructs.UpdaterWorkbooks
{
    public abstract class UpdaterWorkbook : LanvoraWorkbook
    {
        /// <summary>
        /// Filled only by LoadProperties, which runs before AddScratchworkColumns; that method
        /// iterates this dictionary, so the constructor order matters.
        /// </summary>
        public Dictionary<string, StandardWorksheet> StandardWorksheets { get; } = new Dictionary<string, StandardWorksheet>();
        /// <summary>
        /// Both caches are read and written only when MightChange is false, and they may hold null
        /// entries for rows whose name has no range.
        /// </summary>
        private Dictionary<string, ColumnManager> columnManagerByRowNameCache = new Dictionary<string, ColumnManager>();
        private Dictionary<string, IRange> rowNameToRowCache = new Dictionary<string, IRange>();

        protected abstract bool MightChange { get; }

        virtual public WorkbookType WorkbookType { get; protected set; }
        virtual public ModelVersion ModelVersion { get; private set; }
        virtual public Period MrqPeriod { get; private set; }
        public PeriodLayout PeriodLayout => Model.ColumnManager.PeriodLayout;
        virtual public Period AnnualMrqPeriod { get; private set; }
        virtual public string PeriodOrderType { get; protected set; }
        virtual public bool IsAnnualGrouped { get; protected set; }
        virtual public string ModelColorScheme { get; protected set; }

        public UpdaterWorkbook(LanvoraWorkbook lanvoraWorkbook)
            : base(lanvoraWorkbook.Workbook)
        {
            LoadProperties();
            AddScratchworkColumns();
        }

        /// <summary>
        /// Opens the file at path and runs the same two setup steps as the other constructor.
        /// </summary>
        public UpdaterWorkbook(string path)
            : base(new Workbook(path))
        {
            LoadProperties();
            AddScratchworkColumns();
        }

        protected override NamesManager InitializeNamesManager()
        {
            return new NamesManager(Workbook, MightChange);
        }

        /// <summary>
        /// Covers rows from the worksheet's first working-range row down to the row of the workbook
        /// name MO_Section_ModelChecks, across columns from the first working column to the last
        /// column.
        /// </summary>
        public static IEnumerable<IRange> GetWorksheetWorkingRangeRows<T>(T worksheet) where T : SpecialStandardWorksheet
        {
            var modelChecksRange = worksheet.Worksheet.Workbook.GetRangeByName("MO_Section_ModelChecks");

            return worksheet.Worksheet.GetRange(
                    worksheet.FirstWorkingRangeRowNumber,
                    worksheet.FirstWorkingColumnNumber,
                    modelChecksRange.Row,
                    worksheet.GetLastColumnNumber()
                ).EnumerableRows;
        }

        /// <summary>
        /// Hides the base Clone and returns the copy typed as a plain LanvoraWorkbook, not as an
        /// UpdaterWorkbook.
        /// </summary>
        public new LanvoraWorkbook Clone()
        {
            return (LanvoraWorkbook)base.Clone();
        }

        public bool SameTypeAs(UpdaterWorkbook otherWorkbook)
        {
            return otherWorkbook.WorkbookType == WorkbookType;
        }

        /// <summary>
        /// Looks the column up again by the found cell's column number in that worksheet's own
        /// column manager. The returned IndexedCell therefore carries this workbook's Column
        /// object, which can differ from the argument. It returns null if the cell, manager or
        /// column can't be found.
        /// </summary>
        public IndexedCell GetIndexedCell(string rowName, Column column)
        {
            var cell = GetCell(rowName, column);
            if (cell != null)
            {
                var columns = GetStandardWorksheet(cell.Worksheet.Name).ColumnManager;
                if (columns != null)
                {
                    var newColumn = columns.GetColumnByColumnNumber(cell.Column);
                    if (newColumn != null)
                    {
                        return new IndexedCell(cell, rowName, newColumn);
                    }
                }
            }

            return null;
        }

        public IndexedCell GetIndexedCell(CellIndex cellIndex)
        {
            return GetIndexedCell(cellIndex.RowName, cellIndex.Column);
        }

        public IRange GetCell(CellIndex cellIndex)
        {
            return GetCell(cellIndex.RowName, cellIndex.Column);
        }

        /// <summary>
        /// Finds the named row, then locates the header of the matching column and moves the row
        /// range onto that header's column.
        /// </summary>
        public IRange GetCell(string rowName, Column column)
        {
            var row = GetRow(rowName);
            if (row != null)
            {
                var columns = GetColumnManager(rowName);
                if (columns != null)
                {
                    IRange header;

                    // The column's worksheet is read through its row-5 cell. When the column
                    // belongs to a different worksheet than this row, it is matched by Identifier
                    // string; otherwise the Column object is matched directly.
                    if (columns.StandardWorksheet.Name != column.GetRowCell(5).Worksheet.Name)
                    {
                        header = columns.GetHeaderCellByIdentifierString(column.Identifier);
                    }
                    else
                    {
                        header = columns.GetHeaderCellByColumn(column);
                    }

                    if (header != null)
                    {
                        return row.ChangeColumns(header.Column);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the row has no row names or no company-specific name.
        /// </summary>
        public string GetRowName(IRange cell)
        {
            return GetRowNames(cell)?.CompanySpecific?.Identifier;
        }

        public RowNames GetRowNames(IRange cell)
        {
            var namesManager = GetNamesManager(cell);
            return namesManager.GetRowNamesByRow(cell.Row);
        }

        public Period GetPeriodByCellsColumnNumber(IRange cell)
        {
            return GetColumnManagerByWorksheet(cell.Worksheet.Name).GetPeriodByColumnNumber(cell.Column);
        }

        /// <summary>
        /// The row name is resolved through its workbook name to the worksheet that the name refers
        /// to. An unknown name returns null and is not cached.
        /// </summary>
        public ColumnManager GetColumnManager(string rowName)
        {
            if (!MightChange && columnManagerByRowNameCache.ContainsKey(rowName))
            {
                return columnManagerByRowNameCache[rowName];
            }

            var name = NamesManager.GetName(rowName);
            if (name != null)
            {
                var columnManager = GetColumnManagerByWorksheet(name.RefersToRange?.Worksheet.Name);
                if (!MightChange)
                {
                    columnManagerByRowNameCache.Add(rowName, columnManager);
                }
                return columnManager;
            }

            return null;
        }

        public ColumnManager GetColumnManagerByWorksheet(string worksheetName)
        {
            if (worksheetName != null)
            {
                var worksheet = GetLanvoraWorksheetByWorksheetName(worksheetName) as StandardWorksheet;
                if (worksheet != null)
                {
                    return worksheet.ColumnManager;
                }
            }

            return null;
        }

        public WorksheetNamesManager GetNamesManager(IRange row)
        {
            var worksheetName = row.Worksheet.Name;
            if (worksheetName != null)
            {
                var worksheet = GetLanvoraWorksheetByWorksheetName(worksheetName) as StandardWorksheet;
                if (worksheet != null)
                {
                    return worksheet.WorksheetNamesManager;
                }
            }

            return null;
        }

        public StandardWorksheet GetStandardWorksheet(string worksheetName)
        {
            if (StandardWorksheets.ContainsKey(worksheetName))
            {
                return StandardWorksheets[worksheetName];
            }

            return null;
        }

        /// <summary>
        /// Checks every worksheet in the underlying workbook, not only those in StandardWorksheets.
        /// </summary>
        public bool HasWorksheet(string worksheetName)
        {
            return Workbook.GetWorksheets().Any(x => x.Name == worksheetName);
        }

        public string GetSharedCompanySpecificName(RowNames rowNames)
        {
            return NamesManager.GetSharedCompanySpecificName(rowNames, Meta.Csin);
        }

        /// <summary>
        /// For an MRQ with period number 1 or 3, returns the half-year one step back through
        /// GetRelativePeriod. For 2 or 4, returns the MRQ's ParentPeriod. Any other number throws.
        /// </summary>
        public Period GetMostRecentHalfyearForAnnualGroupedHybrid(Period mrq)
        {
            var manager = Model.ColumnManager;
            Period result;

            switch (mrq.PeriodNumber)
            {
                case 1:
                case 3:
                    result = manager.GetRelativePeriod(mrq, -1, "H");
                    break;
                case 2:
                case 4:
                    result = mrq.ParentPeriod;
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"The MRQ's period number ({mrq.PeriodNumber}) is not supported.");
            }

            return result;
        }

        /// <summary>
        /// The order is required. IsAnnualGrouped is read by GetMrq, and MrqPeriod must be set
        /// before GetMostRecentAnnual reads it.
        /// </summary>
        private void LoadProperties()
        {
            IsAnnualGrouped = LanvoraWorkbookExtensions.IsAnnualGrouped(this);
            if (IsAnnualGrouped)
            {
                //Annual-only-are-summed model or annual-only-are-imported hybrid
                //Recalc to ensure annual historical ModelChecks
                Workbook.Application.Calculate();
            }
            PeriodOrderType = LanvoraWorkbookExtensions.PeriodOrderType(this);
            MrqPeriod = GetMrq();
            ModelVersion = GetModelVersion();
            AnnualMrqPeriod = GetMostRecentAnnual();
            ModelColorScheme = LanvoraWorkbookExtensions.ModelColorScheme(this);

            // Only worksheets that resolve to a StandardWorksheet are indexed; other worksheet
            // types and unresolved names are skipped.
            foreach (var worksheetName in WorksheetNames)
            {
                var worksheet = GetLanvoraWorksheetByWorksheetName(worksheetName);

                if (worksheet != null)
                {
                    if (worksheet is StandardWorksheet standardWorksheet)
                    {
                        StandardWorksheets.Add(worksheetName, standardWorksheet);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the period at the metadata MRQ column. In an annual-grouped model whose MRQ
        /// column is annual, it swaps in one of that year's contained periods at a fixed index
        /// chosen by the period layout. Layouts other than HFY, QFY and QHFY throw.
        /// </summary>
        private Period GetMrq()
        {
            var mrq = Model.ColumnManager.GetPeriodByColumnNumber(Meta.MrqColumnNumber);

            if (IsAnnualGrouped && mrq.IsAnnual)
            {
                switch (PeriodLayout)
                {
                    case PeriodLayout.HFY:
                        mrq = mrq.ContainedPeriods[5];
                        break;
                    case PeriodLayout.QFY:
                        mrq = mrq.ContainedPeriods[1];
                        break;
                    case PeriodLayout.QHFY:
                        mrq = mrq.ContainedPeriods[3];
                        break;
                    default:
                        throw new NotImplementedException("PeriodLayout should be QFY, HFY, or QHFY");
                }
            }

            return mrq;
        }

        /// <summary>
        /// An MRQ whose identifier contains Q4 or H2 closes its year, so that year's annual period
        /// is used. A Q2 MRQ, for example, falls to the previous annual period.
        /// </summary>
        private Period GetMostRecentAnnual()
        {
            if (MrqPeriod.Identifier.Contains("Q4") || MrqPeriod.Identifier.Contains("H2"))
            {
                return MrqPeriod.AnnualPeriod;
            }
            else
            {
                return MrqPeriod.GetPreviousAnnualPeriod();
            }
        }

        /// <summary>
        /// Stays null when the AA.ModelVersion name is absent or its value is null.
        /// </summary>
        private ModelVersion GetModelVersion()
        {
            ModelVersion version = null;

            if (NamesManager.CheckNameExists("AA.ModelVersion"))
            {
                var stringVersion = Workbook.GetValueByName("AA.ModelVersion")?.ToString();
                if (stringVersion != null)
                {
                    version = new ModelVersion(stringVersion);
                }
            }

            return version;
        }

        /// <summary>
        /// The lookup result, including a null range, is cached only when MightChange is false, so
        /// later calls skip the names manager.
        /// </summary>
        private IRange GetRow(string rowName)
        {
            IRange range;
            if (!MightChange && rowNameToRowCache.ContainsKey(rowName))
            {
                range = rowNameToRowCache[rowName];
            }
            else
            {
                range = NamesManager.GetName(rowName)?.RefersToRange;
                if (!MightChange)
                {
                    rowNameToRowCache.Add(rowName, range);
                }
            }

            return range;
        }

        private void AddScratchworkColumns()
        {
            // Don't mess with the summary page. Too many tests fail because of the recalc issues
            var orderedStandardWorksheets = StandardWorksheets.Values.Where(ws => !ws.Name.Equals(GardaNia.LanvoraNames.WorksheetStructure.WorksheetTypes.SummaryPage));

            foreach (StandardWorksheet standardWorksheet in orderedStandardWorksheets)
            {
                standardWorksheet.ColumnManager.AddScratchworkColumns();
            }
        }
    }
}
