using System;
using System.Collections.Generic;
using System.Linq;
using XlInterface;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using ModelModification.RowDefinitions.Constructs;

namespace ModelModification.RowDefinitions
{
    /// <summary>
    /// Standard worksheet row base
    /// </summary>
    public abstract class StandardWorksheetRow
    {
        /// <summary>
        /// Company specific range name prefix char
        /// </summary>
        public virtual string CompanySpecificNamePrefix => "z_";

        /// <summary>
        /// Standard worksheet row type
        /// </summary>
        public abstract StandardWorksheetRowType RowType { get; }
        
        /// <summary>
        /// Identifier for referencing the row's unique Id name after applying. Not used for z-row name structure.  
        /// </summary>
        public virtual string Identifier { get; }
        
        /// <summary>
        /// Standard worksheet row range
        /// </summary>
        public IRange Range { get; }        
        
        /// <summary>
        /// This standard worksheet's names manager
        /// </summary>
        public WorksheetNamesManager NamesManager { get; }

        /// <summary>
        /// The workbook's CSIN fetched from the standard worksheet in the constructor
        /// </summary>
        public string Csin { get; }

        /// <summary>
        /// The row's worksheet specific row name start convention ('z', 'y' or 'x') that is a read only source of truth
        /// </summary>
        public string WorksheetSpecificRowConvention { get; }

        /// <summary>
        /// Company specific range name applied to this row if any
        /// </summary>
        public IName CompanySpecificName => NamesManager.GetRowNamesByRow(Range.Row)?.CompanySpecific;

        /// <summary>
        /// Character used to separate words in worksheet names
        /// </summary>
        public const string CompanySpecificNamesSeparator = "_";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rowRange">Row's range</param>
        /// <param name="standardWorksheet">Row's standard worksheet instance</param>
        public StandardWorksheetRow(IRange rowRange, StandardWorksheet standardWorksheet)
        {
            // Stores the entire row, so the row number and naming are the same whichever cell was
            // passed in.
            Range = rowRange.EntireRow;
            // CSIN and the row-name convention are read once here; later changes on the worksheet
            // are not seen.
            Csin = standardWorksheet.LanvoraWorkbook.Meta.Csin;
            NamesManager = standardWorksheet.WorksheetNamesManager;
            WorksheetSpecificRowConvention = standardWorksheet.RowNameStartConvention;
        }

        /// <summary>
        /// Defines name structure for z-row
        /// </summary>
        /// <param name="sectionHeader">Section clasification for naming</param>
        /// <returns>CompanySpecificNamePrefix_Csin_Identifier_SectionShortName_TrimmedRowTitle(CompanySpecificNamePrefix_123_Y_GBS_Total_revenues)</returns>
        public abstract string CreateZRowNameStructure(GardaNia.LanvoraNames.SectionHeader sectionHeader);

        /// <summary>
        /// Applies a row name structure to row
        /// </summary>
        /// <param name="namesInWorkbook">Easier than searching for an existing name in the entire workbook</param>
        /// <param name="sectionHeader">For scoping based on section</param>
        /// <param name="rowNameToAttempt">Override default naming structure and attempt to label row with provided row name if it does exist</param>
        /// <returns>Name of the range (if any) applied to the row</returns>
        public virtual string ApplyZRowName(List<string> namesInWorkbook, GardaNia.LanvoraNames.SectionHeader sectionHeader, string rowNameToAttempt = null)
        {
            // A supplied name replaces the derived structure but still goes through
            // de-duplication.
            var rowName = rowNameToAttempt ?? this.CreateZRowNameStructure(sectionHeader);
            var nameToApply = GetIncrementedNameToApply(rowName, namesInWorkbook);
            Range.AddNameToWorkbookScope(nameToApply);
            // Adds the name to the shared list, so rows named later in the same pass avoid it.
            // Callers must pass the same list each time.
            namesInWorkbook.Add(nameToApply);

            return nameToApply;
        }

        /// <summary>
        /// Creates an ID for this row following Row ID Convention
        /// </summary>
        /// <returns>RowId instance</returns>
        public abstract RowId CreateRowIdNameStructure();

        /// <summary>
        /// Applies this row's structured (see `RowId.cs`) Id to the workbook
        /// </summary>
        public void ApplyRowIdName()
        {
            Range.AddNameToWorkbookScope(CreateRowIdNameStructure().ToString());
        }

        /// <summary>
        /// If column A has text, then it will be cleaned (trimmed out bad or extra characters)
        /// </summary>
        /// <param name="trimOutUnits">False by default to make sure no rows are identical as units removed</param>
        protected string TrimRowTitle(bool trimOutUnits = false)
        {
            // The title comes from column A of this row; a blank cell gives an empty string.
            var title = this.Range.Worksheet.GetCell(this.Range.Row, 1).Value?.ToString() ?? string.Empty;
            return string.IsNullOrEmpty(title) ? string.Empty : KeepAlphaNumeric(trimOutUnits ? TrimOutUnits(title) : title);
        }

        private static string KeepAlphaNumeric(string str)
        {
            var rgx = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9]");
            // Removes everything except ASCII letters and digits, e.g. "Total revenues" becomes
            // "Totalrevenues".
            return rgx.Replace(str, string.Empty).Replace(" ", string.Empty);
        }

        private static string TrimOutUnits(string str)
        {
            // Units are taken to start at the last comma, e.g. "Revenue, net, $m" becomes
            // "Revenue, net". A title with no comma is left unchanged.
            var unitsStart = str.LastIndexOf(",", StringComparison.Ordinal);
            return unitsStart != -1 ? str.Substring(0, unitsStart) : str;
        }

        private string GetIncrementedNameToApply(string nameToApply, List<string> namesInWorkbook)
        {
            // Counts existing names that contain the base name, ignoring case. Longer names that
            // merely contain it are counted too.
            var possibleRangeNames = namesInWorkbook.Where(n => n.ToLower().Contains(nameToApply.ToLower()));

            // When nothing matches, the base name is used without a suffix.
            if (!possibleRangeNames.Any())
            {
                return nameToApply;
            }

            var rangeNamesCount = possibleRangeNames.Count();

            // The suffix starts at that count and skips any suffix already used. For example, with
            // "z_A" and "z_A_1" present the count is 2, giving "z_A_2". If "z_A_2" also exists,
            // the result is "z_A_3".
            for (var i = rangeNamesCount; namesInWorkbook.Contains(CreateIncrementedName(nameToApply, i), StringComparer.CurrentCultureIgnoreCase); i++)
            {
                rangeNamesCount++;
            }

            return CreateIncrementedName(nameToApply, rangeNamesCount);
        }

        private string CreateIncrementedName(string nameToApply, int increment)
        {
            return $"{nameToApply}{CompanySpecificNamesSeparator}{increment}";
        }
    }
}
