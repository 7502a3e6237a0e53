/*
 * Classifies worksheet rows by type and gathers the types for every standard sheet in a workbook.
 * IdentifyAndCreateStandardWorksheetRow tests the row against a fixed sequence of row kinds and
 * wraps the entire row in the first match. GetAllRowTypes runs that classification over the Model
 * sheet and each supplemental sheet, from row 1 to the expected last row, and collects the results
 * keyed by Row. The last row comes from GetExpectedLastRow, and the whole collection fails if any
 * sheet lacks it.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using ModelModification.RowDefinitions.Constructs;
using ModelModification.WorkingRangeFormulas;
using XlInterface;
using XlInterface.Exceptions;
using XlInterfaceOOXML.Extensions;
using Row = ModelModification.RowDefinitions.Constructs.Row;

namespace ModelModification.RowDefinitions
{
    public class RowIdentifier
    {
        /// <summary>
        /// Matches by substring: any name on the row whose Identifier contains rowTypeIdentifier
        /// counts, so a short identifier can match longer ones.
        /// </summary>
        public static bool RowNameContainsIdentifier(IRange rowRange, string rowTypeIdentifier,
            WorksheetNamesManager namesManager)
        {
            return namesManager.GetAllNamesByRow(rowRange.Row).Any(n => n.Identifier.Contains(rowTypeIdentifier));
        }

        /// <summary>
        /// The order of the checks decides the result when a row fits several kinds: blank is
        /// tested first and DataRow is the fallback. Callers may pass any cell of the row, since
        /// the created row is built from EntireRow.
        /// </summary>
        public static StandardWorksheetRow IdentifyAndCreateStandardWorksheetRow(IRange rowToIdentify, StandardWorksheet standardWorksheet)
        {
            var rowRange = rowToIdentify.EntireRow;

            if (BlankRow.IsBlankRow(rowToIdentify, standardWorksheet))
            {
                return new BlankRow(rowRange, standardWorksheet);
            }
            if (CheckRow.IsCheckRow(rowToIdentify, standardWorksheet))
            {
                return new CheckRow(rowRange, standardWorksheet);
            }
            if (CommonHeaderRow.IsCommonHeaderRow(rowToIdentify, standardWorksheet))
            {
                return new CommonHeaderRow(rowRange, standardWorksheet);
            }
            if (SectionHeaderRow.IsSectionHeaderRow(rowToIdentify, standardWorksheet))
            {
                return new SectionHeaderRow(rowRange, standardWorksheet);
            }
            if (SubsectionHeaderRow.IsSubsectionHeaderRow(rowToIdentify, standardWorksheet))
            {
                return new SubsectionHeaderRow(rowRange, standardWorksheet);
            }
            if (UnstructuredRow.IsUnstructuredRow(rowToIdentify, standardWorksheet))
            {
                return new UnstructuredRow(rowRange, standardWorksheet);
            }

            return new DataRow(rowRange, standardWorksheet);
        }
        
        public static Dictionary<Row, (StandardWorksheetRowType RowType, IRange Range)> GetAllRowTypes(LanvoraWorkbook lanvoraWorkbook)
        {
            var rowsToCompare = new Dictionary<Row, (StandardWorksheetRowType RowType, IRange Range)>();

            foreach (var standardWorksheet in GetStandardWorkingRangeSheetsWithRowsToCompare(lanvoraWorkbook))
            {
                var firstRow = 1;
                // Rows past the expected last row are not classified.
                var lastRow = GetLastRowToApplyCompanySpecificNamesTo(standardWorksheet);
                
                for (int i = firstRow; i <= lastRow; i++)
                {
                    var row = IdentifyAndCreateStandardWorksheetRow(standardWorksheet.Worksheet.GetCell(i,1), standardWorksheet);
                    // Dictionary.Add throws if two rows produce equal Row keys, including rows on
                    // different sheets.
                    rowsToCompare.Add(new Row(row.Range), (row.RowType,row.Range));
                }
            }

            return rowsToCompare;
        }

        /// <summary>
        /// Throws InvalidRangeException naming the sheet and its LastRowName when
        /// GetExpectedLastRow returns null; otherwise it returns that range's row number.
        /// </summary>
        public static int GetLastRowToApplyCompanySpecificNamesTo(StandardWorksheet standardWorksheet)
        {
            return (standardWorksheet.GetExpectedLastRow() ?? throw new 
                InvalidRangeException(
                    $"{standardWorksheet.Name} is missing {standardWorksheet.LastRowName}"))
                .Row;
        }

        private static List<StandardWorksheet> GetStandardWorkingRangeSheetsWithRowsToCompare(LanvoraWorkbook lanvoraWorkbook)
        {
            // The Model sheet always comes first, followed by the supplemental sheets in the order
            // their dictionary enumerates them.
            var standardWorkingRangeSheetsWithRowsToCompare = new List<StandardWorksheet>() { lanvoraWorkbook.Model };
            standardWorkingRangeSheetsWithRowsToCompare.AddRange(lanvoraWorkbook.StandardSupplementalWorksheets.Values);
            return standardWorkingRangeSheetsWithRowsToCompare;
        }
    }
}
