/*
 * Builds and registers workbook-scope names for custom rows. A name is either supplied by the
 * caller or built from the CSIN, a worksheet prefix and the cleaned title in column 1. If it
 * clashes with a listed name it gets a numeric suffix. After each registration the caller's list
 * grows by the new name, so repeated calls against one list give distinct names.
 */
using QuavaNix;
using QuavaNix.NamesManagement;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using XlInterface;
using ToolkitUtilities.Exceptions;

namespace Updater
{
    public class CustomRowNamer
    {
        /// <summary>
        /// Matches every character outside ASCII letters and digits, so spaces, punctuation and
        /// accented letters are all stripped from the title.
        /// </summary>
        public static readonly Regex NonAlphanumericRegex = new Regex("[^a-zA-Z0-9]");
        public const string CompanySpecificNamesSeparator = "_";

        public virtual string Identifier { get; }
        public IRange Range { get; }
        public Dictionary<int, RowNames> RowNames { get; }
        public string Csin { get; }

        /// <summary>
        /// True only when the row has an entry and that entry carries a company-specific name.
        /// </summary>
        public bool HasCompanySpecificName(IRange row)
        {
            return RowNames.ContainsKey(row.Row) && RowNames[row.Row].CompanySpecific != null;
        }

        public CustomRowNamer(IRange rowRange, string csin, Dictionary<int, RowNames> rowNames)
        {
            // Widened to the whole row so the name covers every column; Range.Row then also
            // locates the title cell in column 1.
            Range = rowRange.EntireRow;
            Csin = csin;
            RowNames = rowNames;
        }

        public virtual string ApplyCompanySpecificRowName(List<string> namesInWorkbook, LanvoraWorkbook workbook, string rowNameToAttempt = null)
        {
            string nameToApply = rowNameToAttempt ?? CreateRowNameStructure(workbook);
            string incrementedNameToApply = GetIncrementedNameToApply(nameToApply, namesInWorkbook);

            Range.AddNameToWorkbookScope(incrementedNameToApply, false);
            // The caller's list is changed here, so a later call with the same list treats this
            // name as taken.
            namesInWorkbook.Add(incrementedNameToApply);

            return incrementedNameToApply;
        }

        public string CreateRowNameStructure(LanvoraWorkbook workbook)
        {
            string worksheetPrefix;
            string worksheetName = Range.Worksheet.Name;

            // Model and any standard supplemental worksheet share MO_, Drivers gets DW_, and any
            // other sheet throws before a name is built.
            if (worksheetName.Equals("Model") || workbook.StandardSupplementalWorksheets.Keys.Contains(worksheetName))
            {
                worksheetPrefix = "MO_";
            }
            else if (worksheetName.Equals("Drivers"))
            {
                worksheetPrefix = "DW_";
            }
            else
            {
                throw new BaseToolkitException("The custom row's worksheet is not a supported Standard Worksheet and therefore cannot be properly named.");
            }

            // Example: CSIN ABC on Model with title "Revenue, $m" gives a_ABC_MO__Revenue, where
            // the prefix's underscore plus the separator make the double underscore.
            return $"a_{Csin}{CompanySpecificNamesSeparator}{worksheetPrefix}{CompanySpecificNamesSeparator}{TrimRowTitle()}";
        }

        protected string TrimRowTitle()
        {
            object rowName = Range.Worksheet.GetCell(Range.Row, 1).Value;

            if (rowName == null)
            {
                return string.Empty;
            }

            return RemoveNonAlphanumericChars(TrimOutUnits(rowName.ToString()));
        }

        private static string TrimOutUnits(string str, string unitIdentifier = ",")
        {
            // Cuts at the last comma only: "Sales, net, USD" becomes "Sales, net". A title with no
            // comma is kept whole.
            return str.Substring(0, str.LastIndexOf(unitIdentifier) == -1 ? str.Length : str.LastIndexOf(unitIdentifier));
        }

        private static string RemoveNonAlphanumericChars(string str)
        {
            return NonAlphanumericRegex.Replace(str, string.Empty).Replace(" ", string.Empty);
        }

        private string GetIncrementedNameToApply(string nameToApply, List<string> namesInWorkbook)
        {
            // This is a case-insensitive substring match, so longer names containing this one also
            // count and only raise the starting suffix.
            IEnumerable<string> similarNames = namesInWorkbook.Where(n => n.ToLower().Contains(nameToApply.ToLower()));

            if (!similarNames.Any())
            {
                return nameToApply;
            }

            // Example: the list holds a_X_MO__Rev and a_X_MO__Rev_1, so the count is 2 and
            // a_X_MO__Rev_2 is tried first. The loop raises the suffix while an exact
            // case-insensitive match exists.
            int currentUniqueIdentifier = similarNames.Count();

            while (namesInWorkbook.Contains(CreateIncrementedName(nameToApply, currentUniqueIdentifier), System.StringComparer.CurrentCultureIgnoreCase))
            {
                currentUniqueIdentifier++;
            }

            return CreateIncrementedName(nameToApply, currentUniqueIdentifier);
        }

        private string CreateIncrementedName(string nameToApply, int increment)
        {
            return nameToApply + CompanySpecificNamesSeparator + increment;
        }
    }
}
