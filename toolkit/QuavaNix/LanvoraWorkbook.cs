using QuavaNix.ColumnManagement;
using QuavaNix.LanvoraWorkbookExtensions;
using QuavaNix.LanvoraWorksheets;
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.NamesManagement;
using QuavaNix.Construct;
using QuavaNix.RelationalTranslating;
using QuavaNix.RelationalTranslating.Constructs;
using XlInterface;

namespace QuavaNix
{
    /// <summary>
    /// This class represents a Lanvora workbook. Currently, you can use this class to get access to the construct classes for specific Lanvora worksheets.
    /// </summary>
    public class LanvoraWorkbook : ICloneable
    {
        /// <summary>
        /// The lazily created objects below are built on first use and kept for the life of this
        /// instance.
        /// </summary>
        private Meta meta;

        private WorkbookMetadata workbookmetadata;

        private WorkbookStaticMetadata workbookStaticMetadata;

        private NamesManager namesManager;

        /// <summary>
        /// Gets an IWorkbook object that represents this workbook.
        /// </summary>
        /// <returns>An IWorkbook object that represents this workbook</returns>
        public virtual IWorkbook Workbook { get; }

        /// <summary>
        /// Gets a FrontPage object that represents this workbook's front page.
        /// </summary>
        /// <returns>A FrontPage object that represents this workbook's front page</returns>
        public virtual FrontPage FrontPage { get; }

        /// <summary>
        /// Gets a Model object that represents this workbook's model page.
        /// </summary>
        /// <returns>A Model object that represents this workbook's model page</returns>
        public virtual Model Model { get; }

        /// <summary>
        /// Gets a Guidance object that represents this workbook's guidance page.
        /// </summary>
        /// <returns>A Guidance object that represents this workbook's guidance page</returns>
        public virtual Guidance Guidance { get; }

        /// <summary>
        /// Gets a SummaryPage object that represents this workbook's models' summary page.
        /// </summary>
        /// <returns>A SummaryPage object that represents this workbook's models' summary page</returns>
        public virtual SummaryPage SummaryPage { get; }

        /// <summary>
        /// Gets a HistoricalPricing object that represents this workbook's historical pricing page.
        /// </summary>
        /// <returns>A HistoricalPricing object that represents this workbook's historical pricing page</returns>
        public virtual HistoricalPricing HistoricalPricing { get; }

        /// <summary>
        /// Gets an UpdateLog object that represents this workbook's update log page.
        /// </summary>
        /// <returns>A UpdateLog object that represents this workbook's update log page</returns>
        public virtual UpdateLog UpdateLog { get; }

        /// <summary>
        /// Gets a Drivers object that represents this workbook's forecast sheet.
        /// </summary>
        /// <returns>A Drivers object that represents this workbook's drivers page</returns>
        public virtual Drivers Drivers { get; }

        /// <summary>
        /// Gets the ColumnManager used by the Model worksheet - the main worksheet. You can use this property to get information regarding the columns of the main worksheet.
        /// </summary>
        /// <returns>The ColumnManager object for the main worksheet</returns>
        [Obsolete("This property is obsolete. Use the ColumnManager property from the StandardWorksheet class instead.")]
        public virtual ColumnManager ColumnManager => Model.ColumnManager;

        /// <summary>
        /// Gets an object of Meta class.
        /// </summary>
        /// <returns>An object if Meta class</returns>
        public virtual Meta Meta => meta ?? (meta = new Meta(Workbook, ColumnManager.SubYearType));

        /// <summary>
        /// Gets a NamesManager object that manages interaction with the workbook's defined names.
        /// </summary>
        /// <returns>A NamesManager that manages interaction with the workbook's defined names</returns>
        public virtual NamesManager NamesManager => namesManager ?? (namesManager = InitializeNamesManager());

        /// <summary>
        /// Gets a list of the LanvoraWorksheets.
        /// </summary>
        /// <returns>A list of the LanvoraWorksheets</returns>
        public List<LanvoraWorksheet> LanvoraWorksheets { get; }

        /// <summary>
        /// Gets a list of the names of the worksheets in the workbook.
        /// </summary>
        /// <returns>A list of worksheet names</returns>
        public List<string> WorksheetNames { get; } = new List<string>();

        /// <summary>
        /// Gets a dictionary containing the standard supplemental worksheets in this workbook - the keys are the worksheet names.
        /// </summary>
        /// <returns>A dictionary containing the standard supplemental worksheets in this workbook</returns>
        public Dictionary<string, StandardSupplementalWorksheet> StandardSupplementalWorksheets {
            // The dictionary instance never changes; ReloadSupplementalSheets clears and refills
            // it in place.
            get;
        } = new Dictionary<string, StandardSupplementalWorksheet>();

        /// <summary>
        /// Gets a WorkbookMetadata object that represents this workbook's workbook metadata.
        /// </summary>
        /// <returns>A WorkbookMetadata object that represents this workbook's workbook metadata.</returns>
        public virtual WorkbookMetadata WorkbookMetadata => workbookmetadata ?? (workbookmetadata = new WorkbookMetadata(Workbook));

        /// <summary>
        /// Gets a WorkbookStaticMetadata object that represents this workbook's workbook metadata.
        /// </summary>
        /// <returns>A WorkbookStaticMetadata object that represents this workbook's workbook metadata.</returns>
        public virtual WorkbookStaticMetadata WorkbookStaticMetadata => workbookStaticMetadata ?? (workbookStaticMetadata = new WorkbookStaticMetadata(Workbook));

        /// <summary>
        /// The fixed worksheet objects must exist before ReloadSupplementalSheets runs, because a
        /// supplemental worksheet with the same name replaces its entry in LanvoraWorksheets.
        /// </summary>
        public LanvoraWorkbook(IWorkbook workbook)
        {
            Workbook = workbook;

            FrontPage = new FrontPage(this);
            Model = new Model(this);
            Guidance = new Guidance(this);
            SummaryPage = new SummaryPage(this);
            HistoricalPricing = new HistoricalPricing(this);
            UpdateLog = new UpdateLog(this);
            Drivers = new Drivers(this);
            // The fixed worksheets come first in the list; supplemental worksheets are appended
            // after them.
            LanvoraWorksheets = new List<LanvoraWorksheet> { FrontPage, Model, Guidance, SummaryPage, HistoricalPricing, UpdateLog, Drivers };

            foreach (IWorksheet w in Workbook.GetWorksheets()) {
                // Filled only here; ReloadSupplementalSheets does not refresh this list.
                WorksheetNames.Add(w.Name);
            }

            ReloadSupplementalSheets();
        }

        /// <summary>
        /// Initializes this workbook's NamesManager object.
        /// </summary>
        /// <returns>A NamesManager object</returns>
        protected virtual NamesManager InitializeNamesManager()
        {
            return new NamesManager(Workbook, true);
        }

        /// <summary>
        /// Resets this LanvoraWorkbook instance's dictionary of standard supplemental worksheets and list of Lanvora worksheets based on the current worksheets in the workbook.
        /// </summary>
        public void ReloadSupplementalSheets()
        {
            // Cleared first so the dictionary matches only the worksheets present now.
            StandardSupplementalWorksheets.Clear();

            foreach (IWorksheet worksheet in Workbook.GetWorksheets()) {
                if (StandardSupplementalWorksheet.IsStandardSupplementalWorksheet(worksheet)) {
                    StandardSupplementalWorksheet ssw = new StandardSupplementalWorksheet(this, worksheet);
                    // Dictionary.Add throws on a duplicate key; keys are worksheet names taken
                    // from the workbook.
                    StandardSupplementalWorksheets.Add(worksheet.Name, ssw);

                    // SingleOrDefault throws if two entries share the name. Removing any earlier
                    // match before adding keeps at most one entry per name across reloads. The
                    // match can also be one of the fixed worksheets.
                    LanvoraWorksheet match = LanvoraWorksheets.Where(w => w.Name == ssw.Name).SingleOrDefault();

                    if (match != null) {
                        LanvoraWorksheets.Remove(match);
                    }

                    LanvoraWorksheets.Add(ssw);
                }
            }

            // Remove standard supplemental worksheets that have been renamed or no longer exist.
            LanvoraWorksheets.Where(w => w is StandardSupplementalWorksheet && (!w.Exists() || w.Name != w.Worksheet.Name)).ToList().ForEach(w => LanvoraWorksheets.Remove(w));
        }

        /// <summary>
        /// Gets a ColumnManager for a worksheet, given the name of a defined range in the workbook.
        /// </summary>
        /// <param name="rowName">The name of the defined range to get the worksheet's ColumnManager for</param>
        /// <returns>The ColumnManager object of the worksheet represented by the display name</returns>
        public ColumnManager GetColumnMangerByRowName(
            string rowName)
        {
            // Returns null when the name is missing or does not refer to a range; a null worksheet
            // name leads to null below.
            return NamesManager.CheckNameExists(rowName)
                ? GetColumnManagerByWorksheet(NamesManager.GetName(rowName)?.RefersToRange?.Worksheet.Name)
                : null;
        }

        /// <summary>
        /// Gets a ColumnManager for a worksheet, given the name of that worksheet in the workbook.
        /// </summary>
        /// <param name="worksheetName">The name of the worksheet to get the ColumnManager for</param>
        /// <returns>The ColumnManager object of the worksheet represented by the worksheet name</returns>
        public ColumnManager GetColumnManagerByWorksheet(
            string worksheetName)
        {
            if (worksheetName == null) {
                return null;
            }

            // The name comparison is case-sensitive. SingleOrDefault throws if two entries have
            // the name, whereas GetLanvoraWorksheetByWorksheetName takes the first match.
            LanvoraWorksheet worksheet = LanvoraWorksheets.SingleOrDefault(w => w.Name.Equals(worksheetName));
            // Null when no entry has the name or the entry is not a StandardWorksheet.
            return !(worksheet is StandardWorksheet standardWorksheet) ? null : standardWorksheet.ColumnManager;
        }

        /// <summary>
        /// Gets the LanvoraWorksheet that represents the worksheet with the given name.
        /// </summary>
        /// <param name="worksheetName">The name of the worksheet to get the LanvoraWorksheet instance for</param>
        /// <returns>The LanvoraWorksheet instance whose worksheet has the given name</returns>
        public LanvoraWorksheet GetLanvoraWorksheetByWorksheetName(
            string worksheetName)
        {
            // Case-sensitive comparison; returns null when no entry has the name.
            return LanvoraWorksheets.FirstOrDefault(w => w.Name.Equals(worksheetName));
        }

        /// <summary>
        /// Gets the StandardWorksheet instance that represents the worksheet of the given range.
        /// </summary>
        /// <param name="range">The range on the worksheet to get the StandardWorksheet instance for</param>
        /// <returns>The StandardWorksheet instance whose worksheet contains the given range</returns>
        public StandardWorksheet GetStandardWorksheetByRange(IRange range)
        {
            if (range == null) {
                throw new ArgumentNullException(nameof(range));
            }

            LanvoraWorksheet worksheet = LanvoraWorksheets.FirstOrDefault(w => w.Name.Equals(range.Worksheet.Name));
            // Null when the range's worksheet has no entry or its entry is not a
            // StandardWorksheet.
            return !(worksheet is StandardWorksheet ws) ? null : ws;
        }

        /// <summary>
        /// Gets a list of LanvoraWorksheets that exist in the workbook.
        /// </summary>
        /// <returns>A list LanvoraWorksheets that exist</returns>
        public IEnumerable<LanvoraWorksheet> GetExistingLanvoraWorksheets()
        {
            return LanvoraWorksheets.Where(w => w.Exists());
        }

        /// <summary>
        /// Gets a RelationalFormula object that contains details on the formula stored in the specified cell.
        /// </summary>
        /// <param name="cell">The cell with the formula to get a RelationalFormula object for</param>
        /// <param name="targetWorkbook">The existing_workbook of the original formula, if null, existing_workbook will be treated as the current LanvoraWorkbook instance</param>
        /// <returns>A RelationalFormula object that represents the formula within the specified cell</returns>
        public RelationalFormula ParseFormula(IRange cell, LanvoraWorkbook targetWorkbook = null)
        {
            CheckCellFormula(cell, nameof(cell));
            // The parser is taken from this workbook, so the cell must belong to it or
            // GetRelationalParserForCell throws.
            return GetRelationalParserForCell(cell, this).CreateRelationalFormula(cell, targetWorkbook);
        }

        /// <summary>
        /// Gets a RelationalTranslateResult object that represents a formula translated from a source cell to a target cell.
        /// </summary>
        /// <param name="sourceCell">The cell containing the source formula to translate</param>
        /// <param name="targetCell">The cell to translate the formula to</param>
        /// <param name="targetWorkbook">The workbook of the target cell, if null, it will be treated as the current LanvoraWorkbook instance</param>
        /// <returns>A RelationalTranslateResult object that represents the translated formula</returns>
        public RelationalTranslateResult TranslateFormula(IRange sourceCell, IRange targetCell, LanvoraWorkbook targetWorkbook = null)
        {
            CheckCellFormula(sourceCell, nameof(sourceCell));

            if (targetCell == null) {
                throw new ArgumentNullException(nameof(targetCell));
            }

            // The source parser uses this workbook and the target parser uses targetWorkbook or
            // this one, so each cell must belong to its own workbook.
            return new RelationalTranslater(GetRelationalParserForCell(sourceCell, this), GetRelationalParserForCell(targetCell, targetWorkbook ?? this)).CreateNewFormula(sourceCell, targetCell);
        }

        /// <summary>
        /// Gets a RelationalTranslateResult object that represents a translated RelationalFormula object, translated to a target cell.
        /// </summary>
        /// <param name="targetCell">The cell to translate the formula to</param>
        /// <param name="relationalFormula">The RelationalFormula object to translate</param>
        /// <returns>A RelationalTranslateResult object that represents the translated formula</returns>
        public RelationalTranslateResult TranslateFormula(IRange targetCell, RelationalFormula relationalFormula)
        {
            if (targetCell == null) {
                throw new ArgumentNullException(nameof(targetCell));
            }

            // The formula is already relational, so the target cell's parser is used for both
            // sides of the translation.
            return new RelationalTranslater(GetRelationalParserForCell(targetCell, this), GetRelationalParserForCell(targetCell, this)).CreateNewFormula(targetCell, relationalFormula);
        }

        /// <summary>
        /// Checks whether the specified cell contains a string formula.
        /// Throws an ArgumentNullException if the cell is null and an ArgumentException if it has no formula.
        /// </summary>
        /// <param name="cell">The cell to check the formula of</param>
        /// <param name="paramName">The name of the cell parameter</param>
        private void CheckCellFormula(IRange cell, string paramName)
        {
            if (cell == null) {
                throw new ArgumentNullException(paramName);
            }

            // An empty formula string is rejected the same way as a missing formula.
            if (string.IsNullOrEmpty(cell?.Formula?.ToString())) {
                throw new ArgumentException($"The provided {paramName} does not have a valid formula (got: '{cell?.Formula?.ToString()}')");
            }
        }

        /// <summary>
        /// Gets the RelationalParser object for the specified cell.
        /// </summary>
        /// <param name="cell">The cell to get the RelationalParser object for</param>
        /// <param name="workbook">The workbook that the cell belongs to</param>
        /// <returns>The RelationalParser object for the specified cell</returns>
        private RelationalParser GetRelationalParserForCell(IRange cell, LanvoraWorkbook workbook)
        {
            // Compares the cell's workbook with the given LanvoraWorkbook's workbook; a mismatch
            // throws before any parser is built.
            if (!cell.Workbook.Equals(workbook.Workbook)) {
                throw new ArgumentException($"The provided cell's workbook ('{cell.Workbook.FullName}') is not the same as this workbook's ('{Workbook.FullName}')");
            }

            StandardWorksheet w = workbook.GetStandardWorksheetByRange(cell);
            // A cell outside every StandardWorksheet gets a parser built from its raw worksheet
            // and the workbook.
            return w == null ? new RelationalParser(cell.Worksheet, workbook) : new RelationalParser(w);
        }

        public object Clone()
        {
            // Throws InvalidCastException if the IWorkbook is not ICloneable. The clone runs the
            // constructor again, so worksheet objects and the supplemental scan are rebuilt, and
            // the lazily created objects are not copied.
            return new LanvoraWorkbook((IWorkbook)((ICloneable)Workbook).Clone());
        }
    }
}
