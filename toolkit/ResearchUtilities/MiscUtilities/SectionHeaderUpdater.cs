/*
 * Works out which section header applies to each row of a standard worksheet.
 * GetSectionHeadersForRows walks the working rows top to bottom carrying the current header
 * forward, and TryUpdateSectionHeader replaces it only on rows recognised as section-header rows,
 * looking the row's name up in SectionHeadersDict. Rows before the first recognised header get
 * OperatingStats.
 */
using GardaNia;
using static GardaNia.LanvoraNames;
using QuavaNix;
using QuavaNix.Construct;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using XlInterface;

namespace ResearchUtilities.MiscUtilities
{
    public class SectionHeaderUpdater
    {
        /// <summary>
        /// Built per instance; TryUpdateSectionHeader may add entries, which then persist for this
        /// instance's later calls.
        /// </summary>
        public Dictionary<string, SectionHeader> SectionHeadersDict { get; } = SectionHeaders.GetSectionHeaderDict();


        public SectionHeader TryUpdateSectionHeader(IRange row, SectionHeader sectionHeader, StandardWorksheet standardWorksheet, bool checkName = true, bool addNewSectionHeaderIfNotExist = false)
        {
            if (StandardWorksheetRows.SectionHeaderRow.IsSectionHeaderRow(row.EntireRow, standardWorksheet, checkName))
            {
                IName name = null;
                if (standardWorksheet.WorksheetNamesManager != null)
                {
                    var rowNames = standardWorksheet.WorksheetNamesManager.GetRowNamesByRow(row.Row);
                    // A name starting with "MO_" takes priority, and the company-specific name is
                    // the fallback.
                    name = rowNames?.OtherNames?.Where(n => n.Identifier.StartsWith("MO_"))?.FirstOrDefault();

                    if (name == null)
                        name = rowNames?.CompanySpecific;
                }
                else
                {
                    // If reading the row's name throws, the row is treated as unnamed.
                    try
                    {
                        name = row.EntireRow.Name;
                    }
                    catch (Exception)
                    {
                        name = null;
                    }
                }

                if (name != null && SectionHeadersDict.ContainsKey(name.Identifier))
                {
                    return SectionHeadersDict[name.Identifier];
                }
                else if (addNewSectionHeaderIfNotExist && name != null)
                {
                    // Stores the new header under the identifier so later rows with the same name
                    // reuse it.
                    SectionHeadersDict[name.Identifier] = new SectionHeader(name: name.Identifier, identifierName: null);
                    return SectionHeadersDict[name.Identifier];
                }
                // Header rows whose name is missing or unknown fall back to OperatingStats.
                return SectionHeaders.OperatingStats;
            }

            // Rows that are not header rows keep the incoming header.
            return sectionHeader;
        }

        public Dictionary<int, SectionHeader> GetSectionHeadersForRows(StandardWorksheet worksheet, bool addNewSectionHeaderIfNotExist = false)
        {
            var firstRow = worksheet.FirstWorkingRangeRowNumber;
            var lastRow = worksheet.GetLastWorkingRow().Row;
            var sectionHeaderForRows = new Dictionary<int, SectionHeader>(lastRow - firstRow + 1);
            var currentSectionHeader = SectionHeaders.OperatingStats;
            for (var i = firstRow; i <= lastRow; i++)
            {
                // Column 1 of each row is checked with checkName false; if row 12 is a header row
                // with a known name, earlier rows map to OperatingStats and rows from 12 map to
                // that header until the next header row.
                currentSectionHeader = TryUpdateSectionHeader(worksheet.Worksheet.GetCell(i, 1), currentSectionHeader, worksheet, checkName: false, addNewSectionHeaderIfNotExist: addNewSectionHeaderIfNotExist);
                sectionHeaderForRows.Add(i, currentSectionHeader);
            }
            return sectionHeaderForRows;
        }
    }
}
