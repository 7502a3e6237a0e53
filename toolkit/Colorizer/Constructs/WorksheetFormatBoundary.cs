/*
 * Computes the two rectangles in which a standard worksheet is colored. Both start at a row taken
 * from a sheet-specific named range. They start at the MO_Common_Column_B column on Model, or at
 * the sheet's first working column elsewhere, and both end at the sheet's last column. The font
 * range ends at the row of the sheet's LastRowName range, and the fill range at the last working
 * row. Missing names and unknown worksheet types throw during construction.
 */
using QuavaNix.Construct;
using QuavaNix.LanvoraWorksheets;
using Colorizer.Exceptions;
using XlInterface;

namespace Colorizer.Constructs
{
    public class WorksheetFormatBoundary
    {
        public IRange WorkingRangeToFormatFont { get; }

        public IRange WorkingRangeToFormatFill { get; }

        public WorksheetFormatBoundary(StandardWorksheet standardWorksheet)
        {
            var workbook = standardWorksheet.LanvoraWorkbook.Workbook;

            int firstRowToFormat = GetFirstRowToFormat(standardWorksheet, workbook);
            int firstColumnToFormat = GetFirstColumnToFormat(standardWorksheet, workbook);

            int lastColumnToFormat = standardWorksheet.GetLastColumnNumber();

            int finalFontFormatRow = GetFontFormatLastRow(standardWorksheet, workbook);
            int finalFillFormatRow = GetFillFormatLastRow(standardWorksheet);

            // Start and width are the same for both; only the last row differs, so the font and
            // fill passes can cover different rows.
            WorkingRangeToFormatFont = standardWorksheet.Worksheet.GetRange(firstRowToFormat, firstColumnToFormat, finalFontFormatRow, lastColumnToFormat);
            WorkingRangeToFormatFill = standardWorksheet.Worksheet.GetRange(firstRowToFormat, firstColumnToFormat, finalFillFormatRow, lastColumnToFormat);
        }

        private int GetFontFormatLastRow(StandardWorksheet standardWorksheet, IWorkbook workbook)
        {
            // The ?? throw turns a missing name into a descriptive exception before .Row is read.
            return (workbook.GetRangeByName(standardWorksheet.LastRowName) ?? 
                throw new RequiredNameDoesntExistException($"Required name {standardWorksheet.LastRowName} doesn't exist", standardWorksheet.LanvoraWorkbook))
                .Row;
        }

        private int GetFillFormatLastRow(StandardWorksheet standardWorksheet)
        {
            return standardWorksheet.GetLastWorkingRow().Row;
        }

        private int GetFirstColumnToFormat(StandardWorksheet standardWorksheet, IWorkbook workbook)
        {
            // The Model check goes by class type; every other standard sheet uses its own first
            // working column.
            if (standardWorksheet is Model)
            {
                return (workbook.GetRangeByName("MO_Common_Column_B") ?? 
                    throw new RequiredNameDoesntExistException("Required name MO_Common_Column_B doesn't exist", standardWorksheet.LanvoraWorkbook))
                    .Column;
            }
            else
            {
                return standardWorksheet.FirstWorkingColumnNumber;
            }
        }

        private int GetFirstRowToFormat(StandardWorksheet standardWorksheet, IWorkbook workbook)
        {
            string nameToReference = string.Empty;
            // Supplemental worksheets take their first row from MO_Common_FPDays, the same name
            // Model uses.
            if (standardWorksheet is Model)
            {
                nameToReference = "MO_Common_FPDays";
            }
            else if (standardWorksheet is SummaryPage)
            {
                nameToReference = "SP_Common_QEndDate";
            }
            else if (standardWorksheet is Drivers)
            {
                nameToReference = "DW_Common_FPDays";
            }
            else if(standardWorksheet is StandardSupplementalWorksheet)
            {
                nameToReference = "MO_Common_FPDays";
            }
            else
            {
                throw new InvalidWorksheetException($"Invalid Standard Worksheet: {standardWorksheet.Name}", standardWorksheet.LanvoraWorkbook);
            }

            // The ?? throw turns a missing name into a descriptive exception before .Row is read.
            return (workbook.GetRangeByName(nameToReference) ?? 
                throw new RequiredNameDoesntExistException($"Required name {nameToReference} doesn't exist", standardWorksheet.LanvoraWorkbook))
                .Row;
        }
    }
}
