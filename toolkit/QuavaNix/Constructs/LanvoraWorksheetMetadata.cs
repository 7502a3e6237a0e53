/*
 * Reads a sheet's structural settings from sheet-scoped named values once, at construction, so
 * later edits to those names are not reflected.
 */
using System;
using System.Collections.Generic;
using XlInterface;
using GardaNia;

namespace QuavaNix.Constructs
{
    public class LanvoraWorksheetMetadata
    {
        public LanvoraWorksheetMetadata(IWorksheet worksheet)
        {
            LanvoraName = worksheet.Workbook.GetValueByName(new NameIdentifier(LanvoraNames.WorksheetStructure.LanvoraName, worksheet.Name).FullIdentifier)?.ToString();
            var worksheetTypesString = worksheet.Workbook.GetValueByName(new NameIdentifier(LanvoraNames.WorksheetStructure.WorksheetType, worksheet.Name).FullIdentifier)?.ToString();
            // Missing or empty text gives an empty set. Entries are split on commas without
            // trimming, so "A, B" yields "A" and " B".
            WorksheetTypes = string.IsNullOrEmpty(worksheetTypesString) ? new HashSet<string>() : new HashSet<string>(worksheetTypesString.Split(new char[] { ',' }));
            var hasWorkingRangeString = worksheet.Workbook.GetValueByName(new NameIdentifier(LanvoraNames.WorksheetStructure.WorkingRange.HasWorkingRange, worksheet.Name).FullIdentifier)?.ToString();
            // Three-state: true or false when the text parses as a boolean, ignoring case, and
            // null when the name is missing or holds anything else.
            HasWorkingRange = bool.TryParse(hasWorkingRangeString, out bool hasWorkingRange) ? hasWorkingRange : null as bool?;
            WorkingRangeType = worksheet.Workbook.GetValueByName(new NameIdentifier(LanvoraNames.WorksheetStructure.WorkingRange.WorkingRangeType, worksheet.Name).FullIdentifier)?.ToString();
        }

        public string LanvoraName { get; }
        public HashSet<string> WorksheetTypes { get; }
        public bool? HasWorkingRange { get; }
        public string WorkingRangeType { get; }
    }
}
