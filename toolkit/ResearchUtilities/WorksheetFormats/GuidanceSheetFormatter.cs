/*
 * Applies the fixed look of the guidance sheet in one pass started by FormatGuidanceSheet. It
 * first reads row and column positions from named ranges in the workbook. It then records which
 * body rows and which header columns are blank, keeping all of this in instance fields that every
 * later step reads. Formatting is laid down in layers, each painting over the last: a reset of
 * fill, font and bold over the whole area, the header band, a grey body, background fill again on
 * the blank rows and columns, and finally bold and hyperlink fonts on chosen columns.
 */
using GardaNia;
using QuavaNix;

namespace ResearchUtilities.WorksheetFormats
{
    public class GuidanceSheetFormatter
    {
        // variables
        XlInterface.IWorksheet guidanceSheet;
        XlInterface.IWorkbook workbook;

        int lastRow;
        int typeCol;
        int updateLinkCol;
        int headerColumnRow;
        int itemCol;
        int differenceMidAbsoluteCol;
        int differenceMidRelativeCol;

        System.Collections.Generic.List<int> blankRows = new System.Collections.Generic.List<int>();
        System.Collections.Generic.List<int> blankColumns = new System.Collections.Generic.List<int>();

        public void FormatGuidanceSheet(LanvoraWorkbook lanvoraWorkbook)
        {
            guidanceSheet = lanvoraWorkbook.Guidance.Worksheet;
            workbook = lanvoraWorkbook.Workbook;

            // AssignIndices must run first because every later step reads the positions it sets;
            // GetBlankIndices reads cell contents, so the formatting that follows does not affect
            // it.
            AssignIndices();
            GetBlankIndices();
            FormatWhiteBackground();
            FormatHeader();
            FormatGreyColumns();
            FormatBlankRanges();
            FormatFonts();
        }

        void AssignIndices()
        {
            typeCol = workbook.GetRangeByName("GD_Type").Column;
            updateLinkCol = workbook.GetRangeByName("GD_Update_Link").Column;

            // The body ends at the last row found in the type column, and every later range uses
            // this as its bottom row.
            lastRow = guidanceSheet.GetLastRowNumber(typeCol, 0);

            headerColumnRow = workbook.GetRangeByName("GD_Header_Column").Row;
            itemCol = workbook.GetRangeByName("GD_Item").Column;
            differenceMidAbsoluteCol = workbook.GetRangeByName("GD_Difference_Mid_Absolute").Column;
            differenceMidRelativeCol = workbook.GetRangeByName("GD_Difference_Mid_Relative").Column;
        }

        void GetBlankIndices()
        {
            // With no rows under the header, both lists stay empty and FormatBlankRanges does
            // nothing.
            if (lastRow > headerColumnRow)
            {
                // A row whose type cell is blank counts as a spacer row; a null range is treated
                // as having no blanks.
                foreach (var range in guidanceSheet.GetRange(headerColumnRow + 1, typeCol, lastRow, typeCol)?.GetEnumerableBlankCells() ?? new System.Collections.Generic.List<XlInterface.IRange>())
                {
                    blankRows.Add(range.Row);
                }

                // Blank header cells between the type column and the update-link column mark
                // spacer columns.
                foreach (var range in guidanceSheet.GetRange(headerColumnRow, typeCol, headerColumnRow, updateLinkCol)?.GetEnumerableBlankCells() ?? new System.Collections.Generic.List<XlInterface.IRange>())
                {
                    blankColumns.Add(range.Column);
                }
            }
        }

        void FormatWhiteBackground()
        {
            // The reset reaches one row and one column past the data, so the row and column just
            // outside the area are reset as well.
            guidanceSheet.GetRange(1, 1, lastRow + 1, updateLinkCol + 1).InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
            guidanceSheet.GetRange(1, typeCol, lastRow + 1, updateLinkCol + 1).FontColor = ColorLibrary.LanvoraDefaultFont.DefaultValue;
            guidanceSheet.GetRange(1, 1, lastRow + 1, updateLinkCol + 1).FontBold = false;
            guidanceSheet.GetRange(1, 1, lastRow + 1, 1).FontColor = ColorLibrary.LanvoraDefaultFont.LowContrastFont;

            // Sets the company name to bold
            guidanceSheet.GetCell(workbook.GetRangeByName("GD.CompanyName").Row + 1, workbook.GetRangeByName("GD.CompanyName").Column).FontBold = true;
        }

        void FormatHeader()
        {
            // The header band is two rows deep: the header row and the row above it.
            var headerRange = guidanceSheet.GetRange(headerColumnRow - 1, typeCol, headerColumnRow, updateLinkCol);
            headerRange.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Header;
            headerRange.FontBold = true;
            headerRange.FontColor = ColorLibrary.LanvoraDefaultFont.Header;
        }

        void FormatGreyColumns()
        {
            if (lastRow > headerColumnRow)
            {
                // Grey is laid over the whole body; FormatBlankRanges runs after this and takes it
                // back off the spacer rows and columns.
                guidanceSheet.GetRange(headerColumnRow + 1, typeCol, lastRow, updateLinkCol).InteriorColor = ColorLibrary.LanvoraDefaultInterior.LightGrey;
            }
        }

        void FormatBlankRanges()
        {
            foreach (var row in blankRows)
            {
                guidanceSheet.GetRange(row, 1, row, updateLinkCol).InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
            }

            foreach (var col in blankColumns)
            {
                // Spacer columns are cleared from row 1 down, so they also lose the header fill
                // set by FormatHeader.
                guidanceSheet.GetRange(1, col, lastRow, col).InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
            }
        }

        void FormatFonts()
        {
            if (lastRow > headerColumnRow)
            {
                guidanceSheet.GetRange(headerColumnRow + 1, itemCol, lastRow, itemCol).FontBold = true;
                // Bolds every column from the absolute difference column to the relative
                // difference column inclusive, including any columns between them.
                guidanceSheet.GetRange(headerColumnRow + 1, differenceMidAbsoluteCol, lastRow, differenceMidRelativeCol).FontBold = true;
                guidanceSheet.GetRange(headerColumnRow + 1, updateLinkCol, lastRow, updateLinkCol).FontColor = ColorLibrary.LanvoraDefaultFont.Hyperlink;
            }
        }      
    }
}
