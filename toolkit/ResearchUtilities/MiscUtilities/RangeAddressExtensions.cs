using XlInterface;

namespace ResearchUtilities.MiscUtilities
{
    /// <summary>The address form its callers ask for: with or without the sheet, with or without the workbook.</summary>
    public static class RangeAddressExtensions
    {
        public static string GetAddress(this IRange range, bool rowAbsolute, bool columnAbsolute, bool includeSheet, bool includeWorkbook)
        {
            // includeWorkbook maps onto the library's external flag.
            return range.GetAddress(rowAbsolute: rowAbsolute, columnAbsolute: columnAbsolute, external: includeWorkbook, includeWorksheetName: includeSheet);
        }
    }
}
