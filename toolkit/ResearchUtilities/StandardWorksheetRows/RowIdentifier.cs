/*
 * Classifies worksheet rows into typed row objects and finds the last row each sheet is processed
 * to. Classification tries each row type's recognizer in a fixed order and falls back to a data
 * row. The same last-row bound and classifier serve both the naming client and the workbook-wide
 * row-type snapshot built here across the Model and supplemental sheets.
 */
using System.Collections.Generic;
using System.Linq;

using static GardaNia.LanvoraNames;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.NamesManagement;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using XlInterface;
using XlInterface.Exceptions;

namespace ResearchUtilities.StandardWorksheetRows
{
    public class RowIdentifier
    {

        /// <summary>
        /// Substring match against every name on the row, so "Rev" also matches a name containing
        /// "Revenue".
        /// </summary>
        public static bool RowNameContainsIdentifier(IRange rowRange, string identifier, WorksheetNamesManager namesManager)
        {
            return namesManager.GetAllNamesByRow(rowRange.Row).Any(n => n.Identifier.Contains(identifier));
        }

        /// <summary>
        /// The first recognizer that accepts the row wins, so this order decides ties: a row that
        /// is both blank and check-like becomes a BlankRow. Checks run on the passed range, while
        /// each object is built on its entire row.
        /// </summary>
        public static StandardWorksheetRow IdentifyAndCreateStandardWorksheetRow(IRange rowToIdentify, StandardWorksheet standardWorksheet)
        {
            IRange entireRow = rowToIdentify.EntireRow;
            if (BlankRow.IsBlankRow(rowToIdentify, standardWorksheet, false))
                return new BlankRow(entireRow, standardWorksheet);
            if (CheckRow.IsCheckRow(rowToIdentify, standardWorksheet))
                return new CheckRow(entireRow, standardWorksheet);
            if (CommonHeaderRow.IsCommonHeaderRow(rowToIdentify, standardWorksheet))
                return new CommonHeaderRow(entireRow, standardWorksheet);
            if (SectionHeaderRow.IsSectionHeaderRow(rowToIdentify, standardWorksheet))
                return new SectionHeaderRow(entireRow, standardWorksheet);
            if (SubsectionHeaderRow.IsSubsectionHeaderRow(rowToIdentify, standardWorksheet))
                return new SubsectionHeaderRow(entireRow, standardWorksheet);
            if (UnstructuredRow.IsUnstructuredRow(rowToIdentify, standardWorksheet))
                return new UnstructuredRow(entireRow, standardWorksheet);
            // Anything no recognizer accepts is treated as a DataRow.
            return new DataRow(entireRow, standardWorksheet);
        }

        /// <summary>
        /// Covers the Model first, then each supplemental sheet, from row 1 to that sheet's
        /// expected last row, keyed by a Row built from each row's range.
        /// </summary>
        public static Dictionary<CompareCompanySpecificRows.Constructs.Row, (StandardWorksheetRowType, IRange)> GetAllRowTypes(LanvoraWorkbook lanvoraWorkbook)
        {
            Dictionary<ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows.Constructs.Row, (StandardWorksheetRowType, IRange)> rows = new Dictionary<CompareCompanySpecificRows.Constructs.Row, (StandardWorksheetRowType, IRange)>();
            foreach (StandardWorksheet standardWorksheet in GetStandardWorkingRangeSheetsWithRowsToCompare(lanvoraWorkbook))
            {
                int initialRow = 1;
                int finalRow = GetLastRowToApplyCompanySpecificNamesTo(standardWorksheet);
                
                for (int currentRow = initialRow; currentRow <= finalRow; currentRow++)
                {
                    var row = RowIdentifier.IdentifyAndCreateStandardWorksheetRow(standardWorksheet.Worksheet.GetCell(currentRow, 1), standardWorksheet);
                    // Dictionary.Add throws if an equal key is already present, so two rows
                    // yielding equal Row keys stop the whole scan.
                    rows.Add(new CompareCompanySpecificRows.Constructs.Row(row.Range), (row.RowType, row.Range));
                }
            }
            return rows;
        }

        /// <summary>
        /// Throws InvalidRangeException, naming the sheet and its expected last-row name, when that
        /// row cannot be found rather than returning a default.
        /// </summary>
        public static int GetLastRowToApplyCompanySpecificNamesTo(StandardWorksheet standardWorksheet)
        {
            return (standardWorksheet.GetExpectedLastRow() 
                ?? throw new InvalidRangeException($"{standardWorksheet.Name} is missing {standardWorksheet.LastRowName}")).Row;
        }

        private static List<StandardWorksheet> GetStandardWorkingRangeSheetsWithRowsToCompare(LanvoraWorkbook lanvoraWorkbook)
        {
            // Model comes first, followed by the supplemental sheets in the dictionary's
            // enumeration order.
            return new List<StandardWorksheet>() { lanvoraWorkbook.Model }.Concat(lanvoraWorkbook.StandardSupplementalWorksheets.Values).ToList();
        }
    }
}
