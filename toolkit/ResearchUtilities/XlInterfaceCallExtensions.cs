using XlInterface;

namespace ResearchUtilities
{
    /// <summary>XlInterface calls in the argument names the research utilities use.</summary>
    public static class XlInterfaceCallExtensions
    {
        /// <summary>
        /// Maps the names the research utilities use onto XlInterface's
        /// startColumnIndex/endColumnIndex.
        /// </summary>
        public static IRange ChangeColumns(this IRange range, int worksheetFirstColumn, int worksheetLastColumn)
        {
            return range.ChangeColumns(startColumnIndex: worksheetFirstColumn, endColumnIndex: worksheetLastColumn);
        }

        public static IRange GetCell(this IWorksheet worksheet, int row, int column)
        {
            return worksheet.GetCell(rowIndex: row, columnIndex: column);
        }

        /// <summary>The worksheet's last row holding data.</summary>
        public static int GetLastRowNumber(this IWorksheet worksheet)
        {
            return worksheet.GetLastDataCell().Row;
        }

        /// <summary>
        /// A null edgeRowsToCheck is passed on as 0.
        /// </summary>
        public static int GetLastRowNumber(this IWorksheet worksheet, int column, int? edgeRowsToCheck = null)
        {
            return worksheet.GetLastRowNumber(columnNumber: column, edgeRowsToCheck: edgeRowsToCheck ?? 0);
        }

        public static IName AddName(this IWorkbook workbook, string identifier, string worksheetName, string refersTo, bool overwrite)
        {
            // overwrite is passed on as overrideExistingName.
            return workbook.AddName(identifier, worksheetName, refersTo, overrideExistingName: overwrite);
        }

        /// <summary>
        /// Only row absoluteness and the worksheet-name prefix can be chosen here. Every other
        /// GetAddress option keeps its default.
        /// </summary>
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
