using XlInterface;

namespace ResearchUtilities
{
    /// <summary>XlInterface calls in the argument names the research utilities use.</summary>
    public static class XlInterfaceCallExtensions
    {
        public static IRange ChangeColumns(this IRange range, int worksheetFirstColumn, int worksheetLastColumn)
        {
            return range.ChangeColumns(startColumnIndex: worksheetFirstColumn, endColumnIndex: worksheetLastColumn);
        }

        public static IRange GetCell(this IWorksheet worksheet, int row, int column)
        {
            return worksheet.GetCell(rowIndex: row, columnIndex: column);
        }

        public static string GetAddress(this IRange range, bool addWorksheetName, bool isRowAbsolute)
        {
            return range.GetAddress(rowAbsolute: isRowAbsolute, includeWorksheetName: addWorksheetName);
        }

        /// <summary>
        /// A row name is workbook-scoped, referring to the row on its own sheet either way: QuavaNix counts only
        /// workbook-scoped y_/z_ names as row names, and BlockOfRowsAdder reads the name it adds back unscoped.
        /// </summary>
        public static IName AddName(this IWorkbook workbook, string identifier, IRange refersTo, bool isLocalToSheet)
        {
            return workbook.AddName(identifier, refersTo);
        }
    }
}
