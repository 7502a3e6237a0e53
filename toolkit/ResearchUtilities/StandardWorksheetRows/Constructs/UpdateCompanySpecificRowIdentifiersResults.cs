/*
 * Holds the row pairs whose names were changed during an identifier update, split into
 * non-equivalent and equivalent lists. Both lists start empty, and callers fill them through
 * AddRange.
 */
using System.Collections.Generic;
using ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows.Constructs;

namespace ResearchUtilities.StandardWorksheetRows.Constructs
{
    public class UpdateCompanySpecificRowIdentifiersResults
    {
        public UpdateCompanySpecificRowIdentifiersResults()
        {
            RowNonEquivalentPairs = new List<RowPair>();
            RowEquivalentPairs = new List<RowPair>();
        }

        public List<RowPair> RowNonEquivalentPairs { get; }
        public List<RowPair> RowEquivalentPairs { get; }

        public int RowNonEquivalentPairsCount => RowNonEquivalentPairs.Count;
        public int RowEquivalentPairsCount => RowEquivalentPairs.Count;

        /// <summary>
        /// The counts are read from the lists on every access, so the total is always the sum of
        /// both sizes; for example, 3 + 5 gives 8.
        /// </summary>
        public int TotalRowIdentifierChangesMade => RowNonEquivalentPairsCount + RowEquivalentPairsCount;
    }
}
