/*
 * Decides whether a row in the new workbook and a row in the original workbook count as the same
 * blank row. Both rows are widened from column 1 to their standard worksheet's last column and
 * must both be empty. They then match if their company-specific row names are equal. Failing that,
 * they match if each has a nearest non-empty row above it at the same distance and those two
 * anchor rows share a company-specific name.
 */
using System;
using GardaNia;
using QuavaNix;
using ResearchUtilities.NameCompanySpecificRows;
using XlInterface;

namespace ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows
{
    public class BlankRowComparer : RowComparer
    {
        public BlankRowComparer(LanvoraWorkbook newWorkbook,
            LanvoraWorkbook originalWorkbook) : base(newWorkbook, originalWorkbook)
        {
        }
        
        /// <summary>
        /// This is the negation of the exact two-argument test, so any pair that fails the
        /// blank-row test is reported as certainly different.
        /// </summary>
        public override bool RowsAreCertainlyNotEquivalent(IRange newRow, IRange originalRow)
            => !RowsAreEquivalent(newRow, originalRow);

        /// <summary>
        /// Callers get NotSupportedException here; blank rows are compared only through the exact
        /// two-argument overload.
        /// </summary>
        public override bool RowsAreEquivalent(IRange newRow, IRange originalRow, double equivalentDataPointsThreshold) => throw new NotSupportedException();

        public override bool RowsAreEquivalent(IRange newRow, IRange originalRow)
        {
            // The range is rebuilt to span column 1 through the standard worksheet's last column.
            // Emptiness is therefore judged over the full sheet width rather than over whatever
            // columns the passed range covered.
            var newRowInRightFormat = newRow.ChangeColumns(1, NewWorkbook.GetStandardWorksheetByRange(newRow).GetLastColumnNumber());
            var originalRowInRightFormat = originalRow.ChangeColumns(1, OriginalWorkbook.GetStandardWorksheetByRange(originalRow).GetLastColumnNumber());

            bool newRowIsEverywhereEmpty = newRowInRightFormat.IsEmpty(), originalRowIsEverywhereEmpty = originalRowInRightFormat.IsEmpty();
            // A blank row is never equivalent to a row with content, so both rows must be empty to
            // go on.
            if (!(newRowIsEverywhereEmpty && originalRowIsEverywhereEmpty))
            {
                return false;
            }

            // An equal company-specific name settles the match; only unnamed or differently named
            // blank rows fall through to the position check.
            if (CompanySpecificRowNameIsEqual(newRow, originalRow))
            {
                return true;
            }

            return BlanksRowsShareSameNonBlankAnchor(newRow, originalRow);
        }

        /// <summary>
        /// Example: the new row is 12 and its anchor is 10, and the original row is 15 and its
        /// anchor is 13. Both distances are 2, so the result depends on whether rows 10 and 13
        /// carry equal company-specific names.
        /// </summary>
        private bool BlanksRowsShareSameNonBlankAnchor(IRange newRow, IRange originalRow)
        {
            var newRowAnchor = FindFirstNonBlankRowAbove(
                newRow.Row,
                1,
                NewWorkbook.GetStandardWorksheetByRange(newRow).GetLastColumnNumber(),
                newRow.Worksheet);
            var originalRowAnchor = FindFirstNonBlankRowAbove(
                originalRow.Row,
                1,
                OriginalWorkbook.GetStandardWorksheetByRange(originalRow).GetLastColumnNumber(),
                originalRow.Worksheet);

            // A row with nothing non-empty above it, such as row 1, has no anchor, and the pair is
            // then not matched.
            if (newRowAnchor == null || originalRowAnchor == null)
            {
                return false;
            }

            var newRowLastAnchoredRow = newRow.ChangeRows(newRowAnchor.Value);
            var originalRowLastAnchoredRow = originalRow.ChangeRows(originalRowAnchor.Value);

            // Both anchors are known to be non-null here, so the nullable subtraction yields real
            // distances to compare.
            var blankRowsHaveConsistentDistanceFromAnchorRow = (originalRow.Row - originalRowAnchor) ==
                                                          (newRow.Row - newRowAnchor);

            var lastAnchoredRowHaveSameCompanySpecificRowName =
                CompanySpecificRowNameIsEqual(newRowLastAnchoredRow, originalRowLastAnchoredRow);
            
            return blankRowsHaveConsistentDistanceFromAnchorRow &&
                   lastAnchoredRowHaveSameCompanySpecificRowName;
        }

        /// <summary>
        /// Scans upward from row - 1 to row 1, testing columns startColumn to endColumn. It returns
        /// the first row with any content, or null if the row is 1 or every row above is empty.
        /// </summary>
        private static int? FindFirstNonBlankRowAbove(int row, int startColumn, int endColumn, IWorksheet worksheet)
        {
            var rowAbove = row - 1;
            while (rowAbove > 0)
            {
                if (!worksheet.GetRange(rowAbove, startColumn, rowAbove, endColumn).IsEmpty())
                {
                    return rowAbove;
                }

                rowAbove--;
            }

            return null;
        }
    }
}
