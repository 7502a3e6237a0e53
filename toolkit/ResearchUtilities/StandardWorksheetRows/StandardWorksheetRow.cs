/*
 * Base for every row kind on a standard worksheet. It captures the whole row, the workbook's Csin,
 * the sheet's names manager and the row naming convention, and each subclass supplies its row
 * type, identifier, z-style name and row ID. ApplyZRowName makes the subclass's name unique
 * against a list the caller supplies, attaches it to the row at workbook scope and records it in
 * that list. Repeated calls over one shared list therefore keep names distinct. TrimRowTitle
 * supplies the column-A text that several subclasses append.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GardaNia;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using XlInterface;

namespace ResearchUtilities.StandardWorksheetRows
{
    public abstract class StandardWorksheetRow
    {
        public const string CompanySpecificNamesSeparator = "_";

        public abstract StandardWorksheetRowType RowType { get; }

        public abstract string CreateZRowNameStructure(
            LanvoraNames.SectionHeader sectionHeader);

        public abstract RowId CreateRowIdNameStructure();

        public virtual string Identifier { get; }

        public IRange Range { get; }

        public WorksheetNamesManager NamesManager { get; }
        public string Csin { get; }
        public string WorksheetSpecificRowConvention { get; }

        /// <summary>
        /// Null when the names manager holds no row names for this row number.
        /// </summary>
        public IName CompanySpecificName =>
            NamesManager.GetRowNamesByRow(Range.Row)?.CompanySpecific;

        public virtual string CompanySpecificNamePrefix { get; } =
            "z_";

        public StandardWorksheetRow(IRange rowRange, StandardWorksheet standardWorksheet)
        {
            // Any range passed in is widened to the entire row, so Range and the names applied to
            // it always cover the full row.
            Range = rowRange.EntireRow;
            Csin = standardWorksheet.LanvoraWorkbook.Meta.Csin;
            NamesManager = standardWorksheet.WorksheetNamesManager;
            WorksheetSpecificRowConvention = standardWorksheet.RowNameStartConvention;
        }

        public virtual string ApplyZRowName(List<string> namesInWorkbook,
            LanvoraNames.SectionHeader sectionHeader, string rowNameToAttempt = null)
        {
            string nameToAttempt = rowNameToAttempt ?? CreateZRowNameStructure(sectionHeader);
            string nameToApply = GetIncrementedNameToApply(nameToAttempt, namesInWorkbook);
            Range.AddNameToWorkbookScope(nameToApply);
            // Recording the applied name lets the next call over the same list see it and pick a
            // higher suffix.
            namesInWorkbook.Add(nameToApply);
            return nameToApply;
        }

        public void ApplyRowIdName()
        {
            Range.AddNameToWorkbookScope(CreateRowIdNameStructure().ToString());
        }

        protected string TrimRowTitle(bool trimOutUnits = false)
        {
            string cellText = ((object)Range.Worksheet.GetCell(Range.Row, 1)
                .Value)?.ToString() ?? string.Empty;
            if (string.IsNullOrEmpty(cellText))
            {
                return string.Empty;
            }
            else
            {
                // Example: "Revenue, USD m" gives "RevenueUSDm", or "Revenue" when units are
                // trimmed. Everything outside ASCII letters and digits is removed.
                return KeepAlphaNumeric(trimOutUnits ? TrimOutUnits(cellText) : cellText);
            }
        }

        private static string KeepAlphaNumeric(string str)
        {
            Regex rgx = new Regex("[^a-zA-Z0-9]");
            return rgx.Replace(str, string.Empty).Replace(" ", string.Empty);
        }

        private static string TrimOutUnits(string str)
        {
            int indexOfComma = str.LastIndexOf(",", StringComparison.Ordinal);
            if (indexOfComma != -1)
            {
                return str.Substring(0, indexOfComma);
            }

            return str;
        }

        private string GetIncrementedNameToApply(string nameToApply, List<string> namesInWorkbook)
        {
            // Matching is a case-insensitive substring test, so suffixed copies and longer names
            // also count. Example: with "z_A" and "z_A_1" present the count is 2, so the loop
            // tests "z_A_2", returns it if free, and otherwise keeps stepping up.
            var namesInWorkbookThatContainNameToApply =
                namesInWorkbook.Where(n => n.ToLower().Contains(nameToApply.ToLower()));
            if (namesInWorkbookThatContainNameToApply.Count() == 0)
            {
                return nameToApply;
            }

            int increment = namesInWorkbookThatContainNameToApply.Count();
            for (int i = increment;
                 namesInWorkbook.Contains(CreateIncrementedName(nameToApply, i),
                     StringComparer.CurrentCultureIgnoreCase);
                 i++)
            {
                increment++;
            }

            return CreateIncrementedName(nameToApply, increment);
        }

        private string CreateIncrementedName(string nameToApply, int increment)
        {
            return string.Format("{0}{1}{2}", nameToApply, CompanySpecificNamesSeparator,
                increment);
        }
    }
}
