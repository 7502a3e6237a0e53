/*
 * Treats rows as equivalent when their titles match (trimmed and case-insensitive, or by identical
 * title formulas) or when both rows carry a shared library-wide row name. Being certainly not
 * equivalent is just the negation of that, and the threshold overload throws.
 */
using System;
using QuavaNix;
using QuavaNix.Construct;
using XlInterface;

namespace ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows
{
    public class NonDataRowComparer : RowComparer
    {
        public NonDataRowComparer(LanvoraWorkbook originalWorkbook, LanvoraWorkbook newWorkbook) : base(originalWorkbook, newWorkbook) { }

        public override bool RowsAreCertainlyNotEquivalent(IRange newRow, IRange originalRow)
        {
            // With no data to weigh, any failure to match by title or library-wide name counts as
            // certain non-equivalence.
            return !RowsAreEquivalent(newRow, originalRow);
        }

        public override bool RowsAreEquivalent(IRange newRow, IRange originalRow, double equivalentDataPointsThreshold)
        {
            throw new NotSupportedException($"{nameof(NonDataRowComparer)} does not use an equivalent data points threshold.");
        }

        public override bool RowsAreEquivalent(IRange newRow, IRange originalRow)
        {
            return TitleCellsAreEqual(newRow, originalRow) || AnyLibraryWideNameIsEqual(newRow, originalRow);
        }
    }
}
