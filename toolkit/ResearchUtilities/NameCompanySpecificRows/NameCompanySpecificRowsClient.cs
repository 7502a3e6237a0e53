/*
 * Names rows of a standard worksheet with company-specific workbook names. After checking the
 * workbook's Csin, it walks rows 1 to the sheet's expected last row. Any row still missing a Z
 * name, or a RowId name when RowId naming is on, is classified through RowIdentifier, and the
 * resulting row object writes the missing names. The Z names written are returned in row order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using static GardaNia.LanvoraNames;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.Exceptions;
using QuavaNix.NamesManagement;
using ResearchUtilities.MiscUtilities;
using ResearchUtilities.StandardWorksheetRows;
using XlInterface;

namespace ResearchUtilities.NameCompanySpecificRows
{
    public class NameCompanySpecificRowsClient
    {
        /* Constructor */
        public NameCompanySpecificRowsClient(bool enableRowIdNaming)
        {
            EnableRowIdNaming = enableRowIdNaming;
            sectionHeaderUpdater = new SectionHeaderUpdater();
        }
        
        /* Properties */
        private readonly SectionHeaderUpdater sectionHeaderUpdater;
        /// <summary>
        /// Fixed at construction. When false, RowId names are never written, and rows are checked
        /// only for a Z name.
        /// </summary>
        public bool EnableRowIdNaming { get; }
        public List<string> NameAllCompanySpecificRows(StandardWorksheet worksheet)
        {
            LanvoraWorkbook lanvoraWorkbook = worksheet.LanvoraWorkbook;
            
            // A null, empty or blank Csin gives NoCsinException. Any other value that fails the
            // pattern gives InvalidCsinException, and no row is touched in either case.
            if (string.IsNullOrWhiteSpace(lanvoraWorkbook.Meta.Csin))
                throw new NoCsinException();
            if (!csinRegex.IsMatch(lanvoraWorkbook.Meta.Csin))
                throw new InvalidCsinException();

            /*======== GET INPUTS==============================================================================*/
            List<string> existingNamesInTheBook = lanvoraWorkbook.Workbook.GetNames().Select(n => n.Identifier).ToList();
            int finalRowName = RowIdentifier.GetLastRowToApplyCompanySpecificNamesTo(worksheet);

            /*======== RENAME ROWS TO TARGET COMPANY SPECIFIC CELLS =========================================*/
            List<string> appliedRowIdentifiers = new List<string>();

            for (int rowNumber = 1; rowNumber <= finalRowName; rowNumber++)
            {
                var rowRange = worksheet.Worksheet.GetCell(rowNumber, 1).EntireRow;
                bool hasZRowName = worksheet.WorksheetNamesManager.RowHasZName(rowRange.Row);
                bool rowHasRowIdName = worksheet.WorksheetNamesManager.RowHasRowIdName(rowRange.Row);

                // A row is classified only when it has work to do. For example, a row that has a Z
                // name but no RowId name is skipped entirely when EnableRowIdNaming is false.
                if (!hasZRowName || (!rowHasRowIdName && EnableRowIdNaming))
                {
                    var dataRow = RowIdentifier.IdentifyAndCreateStandardWorksheetRow(rowRange, worksheet);
                    if (!hasZRowName)
                    {
                        /* WRITE ZNAME */
                        var sectionHeader = GetSectionHeader(worksheet, rowNumber);
                        string rowIdName = dataRow.ApplyZRowName(existingNamesInTheBook, sectionHeader);
                        // Only Z names are collected, so RowId names written below are not
                        // reported.
                        appliedRowIdentifiers.Add(rowIdName);
                    }
                    if (!rowHasRowIdName && EnableRowIdNaming)
                    {
                        /* WRITE RowId NAME */
                        dataRow.ApplyRowIdName();
                    }
                }
            }
            return appliedRowIdentifiers;
        }

        /// <summary>
        /// Filled on the first Model lookup and kept for the life of this client, so later calls
        /// reuse it, even for a different Model sheet.
        /// </summary>
        private Dictionary<int, SectionHeader> ModelSectionHeaders { get; set; }

        private SectionHeader GetSectionHeader(StandardWorksheet standardWorksheet, int row)
        {
            // Non-Model sheets skip the map and always get the operating-stats header. On Model
            // sheets, a row missing from the map gets null.
            if (standardWorksheet is Model)
            {
                if (ModelSectionHeaders == null)
                {
                    ModelSectionHeaders = sectionHeaderUpdater.GetSectionHeadersForRows(standardWorksheet, false);
                }
                if (ModelSectionHeaders.TryGetValue(row, out var sectionHeader))
                    return sectionHeader;
                else
                    return null;
            }
            else
            {
                return SectionHeaders.OperatingStats;
            }
        }

        /// <summary>
        /// Anchored only at the start: six uppercase letters or digits, then four digits, with
        /// anything allowed after. So "ABC1234567X" passes and "abc1234567" fails.
        /// </summary>
        private readonly Regex csinRegex = new Regex(@"^[A-Z0-9]{6}\d{4}");
    }
}
