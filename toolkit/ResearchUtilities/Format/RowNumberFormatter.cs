/*
 * Copies number formats along the rows of a standard worksheet. NumberFormatterStartColumn picks
 * the column just right of the Mrq column, from two rows below the column header down to the end
 * of the data. SetFormat gives each row, from the first working column to the last column, the
 * number format of that row's cell in the picked column.
 */
using QuavaNix;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.Construct;
using XlInterface;

namespace ResearchUtilities.Format
{
    public class RowNumberFormatter
    {
        public void SetFormat(StandardWorksheet standardWorksheet)
        {
            IRange numbersFormatRange = NumberFormatterStartColumn(standardWorksheet);
            int firstWorkingColumnNumber = standardWorksheet.FirstWorkingColumnNumber;
            int lastColumnNumner = standardWorksheet.GetLastColumnNumber(false);
            foreach (IRange numberFormatCell in numbersFormatRange.GetCells())
            {
                // One row at a time, so each row can carry its own format.
                IRange range = standardWorksheet.Worksheet.GetRange(numberFormatCell.Row, firstWorkingColumnNumber, numberFormatCell.Row, lastColumnNumner);
                range.NumberFormat = numberFormatCell.NumberFormat;
            }
        }
        public virtual IRange NumberFormatterStartColumn(StandardWorksheet standardWorksheet)
        {
            // On the Model the rows stop just above the tables section name; other sheets run to
            // their last working row.
            int endRow = standardWorksheet is Model ? standardWorksheet.Worksheet.Workbook.GetRangeByName("MO_Section_Tables").Row - 1 : standardWorksheet.GetLastWorkingRow().Row;
            // Example: a column header on row 4 and Mrq column 10 give a source column K starting
            // at row 6.
            return standardWorksheet.Worksheet.GetRange(standardWorksheet.Worksheet.Workbook.GetRangeByName(standardWorksheet.ColumnHeaderName).Row + 2, standardWorksheet.LanvoraWorkbook.Meta.MrqColumnNumber + 1, endRow, standardWorksheet.LanvoraWorkbook.Meta.MrqColumnNumber + 1);
        }
    }
}
