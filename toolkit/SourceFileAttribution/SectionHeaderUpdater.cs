/*
 * Assigns every working row of a worksheet to a section header by scanning from top to bottom and
 * carrying the last header found forward. TryUpdateSectionHeader checks one row. It returns a new
 * header when the row is a header row and otherwise hands back the current one.
 * GetSectionHeadersForRows drives it over the whole working range. On request, header names
 * missing from the lookup table are added to this instance's table.
 */
using GardaNia;
using QuavaNix.Construct;
using System;
using System.Collections.Generic;
using System.Linq;
using XlInterface;

namespace SourceFileAttribution
{
    public class SectionHeaderUpdater
    {
        /// <summary>
        /// Filled once per updater instance; entries added by TryUpdateSectionHeader stay for later
        /// calls on the same instance.
        /// </summary>
        public Dictionary<string, LanvoraNames.SectionHeader> SectionHeadersDict { get; } = LanvoraNames.SectionHeaders.GetSectionHeaderDict();
        public LanvoraNames.SectionHeader TryUpdateSectionHeader(IRange row, LanvoraNames.SectionHeader sectionHeader,
            StandardWorksheet standardWorksheet, bool checkName = true, bool addNewSectionHeaderIfNotExist = false)
        {
            // Format checking is left at its default, so a row with header fill in column A counts
            // even without a matching name.
            if (SectionHeaderRow.IsSectionHeaderRow(row.EntireRow, standardWorksheet, checkName))
            {
                IName headerName;
                if (standardWorksheet.WorksheetNamesManager != null)
                {
                    var rn = standardWorksheet.WorksheetNamesManager.GetRowNamesByRow(row.Row);
                    // A name starting with "MO_" wins over the company-specific name.
                    headerName = rn?.OtherNames?.Where(n => n.Identifier.StartsWith("MO_"))?.FirstOrDefault();
                    if (headerName == null)
                    {
                        headerName = rn?.CompanySpecific;
                    }
                } else
                {
                    // Any exception from reading the row's name is treated as no name.
                    try { headerName = row.EntireRow.Name; } catch (Exception) { headerName = null; }
                }

                if (headerName != null && SectionHeadersDict.ContainsKey(headerName.Identifier))
                {
                    return SectionHeadersDict[headerName.Identifier];
                } else if (addNewSectionHeaderIfNotExist && headerName != null)
                {
                    SectionHeadersDict[headerName.Identifier] =
                        new LanvoraNames.SectionHeader(headerName.Identifier, null);
                    return SectionHeadersDict[headerName.Identifier];
                }

                // A header row whose name is missing or unknown still starts a new section,
                // falling back to OperatingStats.
                return LanvoraNames.SectionHeaders.OperatingStats;
            }
            return sectionHeader;
        }

        public Dictionary<int, LanvoraNames.SectionHeader> GetSectionHeadersForRows(
            StandardWorksheet worksheet, bool addNewSectionHeaderIfNotExist = false)
        {
            var start = worksheet.FirstWorkingRangeRowNumber;
            var end = worksheet.GetLastWorkingRow().Row;
            var dict = new Dictionary<int, LanvoraNames.SectionHeader>(end - start + 1);
            // Rows above the first header row belong to OperatingStats; e.g. working rows 5 to 9
            // with a known header at row 7 give rows 5 and 6 OperatingStats and rows 7 to 9 that
            // header.
            var sectionHeader = LanvoraNames.SectionHeaders.OperatingStats;
            for (int r = start; r <= end; r++)
            {
                sectionHeader = TryUpdateSectionHeader(worksheet.Worksheet.GetCell(r, 1), sectionHeader, worksheet, 
                    addNewSectionHeaderIfNotExist: addNewSectionHeaderIfNotExist);
                dict.Add(r, sectionHeader);
            }
            return dict;
        }
    }
}
