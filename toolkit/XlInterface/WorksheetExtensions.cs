namespace XlInterface
{
    public static class WorksheetExtensions
    {
        /// <summary>
        /// The entire row of the worksheet's last cell that holds data.
        /// </summary>
        public static IRange GetLastRow(this IWorksheet worksheet)
        {
            // Returns null when the worksheet has no last data cell. Unlike the instance
            // GetLastRow, this takes no column.
            return worksheet.GetLastDataCell()?.EntireRow;
        }
    }
}
