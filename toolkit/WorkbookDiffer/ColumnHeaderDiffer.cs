/*
 * Finds period columns that are in the modified header map but not in the original, and sorts them
 * into annual and non-annual sorted collections that keep accumulating across calls to RunDiffer.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using WorkbookDiffer.Constructs.Mods;
using XlInterface;

namespace WorkbookDiffer
{
    public class ColumnHeaderDiffer
    {
        public SortedDictionary<Period, IRange> ModifiedOnlyAnnuals { get; } = new SortedDictionary<Period, IRange>();
        public SortedDictionary<Period, IRange> ModifiedOnlyIntermittents { get; } = new SortedDictionary<Period, IRange>();

        public bool RunDiffer(Dictionary<Period, IRange> modified, Dictionary<Period, IRange> original)
        {
            // Only the direction modified-minus-original is taken, so periods present only in the
            // original are ignored; the return value is true when at least one period exists only
            // in the modified map.
            var modifiedOnly = modified.Where(x => !original.ContainsKey(x.Key)).ToDictionary(x => x.Key, x => x.Value);
            SetModifiedOnlyFYAndQorHColumns(modifiedOnly);
            return modifiedOnly.Count != 0;
        }

        private void SetModifiedOnlyFYAndQorHColumns(Dictionary<Period, IRange> modifiedOnlyColumns)
        {
            foreach (var pair in modifiedOnlyColumns)
            {
                var period = pair.Key;

                if (period.IsAnnual)
                {
                    // Blocks duplicates across repeated RunDiffer calls, so the first range
                    // recorded for a period is kept.
                    if (!ModifiedOnlyAnnuals.ContainsKey(period))
                    {
                        ModifiedOnlyAnnuals.Add(period, pair.Value);
                    }
                }
                else
                {
                    if (!ModifiedOnlyIntermittents.ContainsKey(period))
                    {
                        ModifiedOnlyIntermittents.Add(period, pair.Value);
                    }
                }
            }
        }
    }
}
