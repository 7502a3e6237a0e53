using QuavaNix;
using XlInterface;

namespace ModelModification.RowDefinitions.Constructs
{
    /// <summary>
    /// Workbook row construct used for logging changes to rows limited to a worksheet in a workbook
    /// </summary>
    public struct Row
    {
        /// <summary>
        /// Workbook Worksheet Row Number
        /// </summary>
        public int RowNumber { get; }

        /// <summary>
        /// Workbook Worksheet Name
        /// </summary>
        public string WorksheetName { get; }

        /// <summary>
        /// Row Constructor
        /// </summary>
        /// <param name="row">IRange row of interest</param>
        public Row(IRange row)
        {
            // Only the sheet name and row number are kept, not the range, so the row can be looked
            // up again later by position.
            RowNumber = row.Row;
            WorksheetName = row.Worksheet.Name;
        }

        /// <summary>
        /// Row Constructor
        /// </summary>
        /// <param name="worksheetName">Row of interest's worksheet name</param>
        /// <param name="rowNumber">Row of interest's worksheet row number</param>
        public Row(string worksheetName, int rowNumber)
        {
            WorksheetName = worksheetName;
            RowNumber = rowNumber;
        }

        public override string ToString()
        {
            return $"{WorksheetName} row {RowNumber}";
        }

        public override int GetHashCode()
        {
            // The hash comes from the text form, so equal sheet names and row numbers hash alike,
            // e.g. "Sheet1 row 5".
            return ToString().GetHashCode();
        }
    }

    /// <summary>
    /// Extension methods on Row construct
    /// </summary>
    public static class RowExtensions
    {
        /// <summary>
        /// Gets the constructed Row from an IRange
        /// </summary>
        /// <param name="row">IRange row</param>
        /// <returns>Row construct from row</returns>
        public static Row GetRow(this IRange row)
        {
            return new Row(row);
        }

        /// <summary>
        /// Gets company specific name (if any) from row range
        /// </summary>
        /// <param name="row">Row construct instance</param>
        /// <param name="lanvoraWorkbook">Lanvora workbook instance</param>
        /// <returns>IName instance (if any) application to z-row in LanvoraWorksheet</returns>
        public static IName GetCompanySpecificName(this Row row, LanvoraWorkbook lanvoraWorkbook)
        {
            // Returns null when the sheet is not a Lanvora worksheet or the row has no names.
            return lanvoraWorkbook.GetLanvoraWorksheetByWorksheetName(row.WorksheetName)?.WorksheetNamesManager.GetRowNamesByRow(row.RowNumber)?.CompanySpecific;
        }

        /// <summary>
        /// Gets row range from construct
        /// </summary>
        /// <param name="row">Row construct instance</param>
        /// <param name="lanvoraWorkbook">Lanvora workbook instance</param>
        /// <returns>Row range instance</returns>
        public static IRange GetRange(this Row row, LanvoraWorkbook lanvoraWorkbook)
        {
            // Returns null when no sheet has that name. Column 1 is used only as a way to reach
            // the entire row.
            return lanvoraWorkbook.Workbook.GetWorksheet(row.WorksheetName)?.GetCell(row.RowNumber, 1).EntireRow;
        }
    }
}
