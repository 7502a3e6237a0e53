/*
 * Reduces the per-period values of one worksheet row to a map from period collection to value,
 * recording for each group of equal values the first collection, in a fixed order, whose periods
 * all share that value. The generic collector takes a per-period value function. Three wrappers
 * supply functions that read a cell's translated formula, its numeric forecast input or its
 * comment text, and they drop null results. IteratePeriodCollection expands such a map back into
 * individual periods so that callers can write the stored values to cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GardaNia;
using ResearchUtilities.WorkingRangeFormulas;
using ResearchUtilities.MiscUtilities;

namespace ResearchUtilities.ModelModifications.RowDefinitions
{
    /// <summary>
    /// class definining the iteration order for when we try to consolidate periodcollections that contain the same value to the widest periodcollection
    /// </summary>
    public class PeriodCollectionUtilities
    {
        /// <summary>
        /// Order matters because the collector records the first collection in this list whose
        /// periods share one value, so earlier entries win. General collections come first, then
        /// historical ones, then forecast ones. Only collections listed here can become keys of the
        /// collector's result.
        /// </summary>
        internal static List<PeriodCollection> PeriodCollectionLoadIterationOrder { get; } = new List<PeriodCollection>()
        {
            //// general
            PeriodCollection.AllPeriods,
            PeriodCollection.AllPeriodsExceptForecastParents,
            PeriodCollection.AllPeriodsExceptForecastLeafs,
            PeriodCollection.AllPeriodsExceptSecondNestedOrDeeper,
            PeriodCollection.FyPeriods,
            PeriodCollection.FyPeriodsExceptFirst,
            PeriodCollection.ParentPeriods,
            PeriodCollection.LeafPeriods,
            PeriodCollection.FirstNestedPeriods,
            PeriodCollection.QPeriods,
            PeriodCollection.HPeriods,
            //// historical periodcollections
            PeriodCollection.HistoricalPeriods,
            PeriodCollection.HistoricalPeriodsExceptSecondNestedOrDeeper,
            PeriodCollection.HistoricalFyPeriods,
            PeriodCollection.HistoricalParentPeriods,
            PeriodCollection.HistoricalFyPeriodsExceptFirst,
            PeriodCollection.HistoricalStandAloneFyPeriods,
            PeriodCollection.HistoricalStandAloneFyPeriodsExceptFirst,
            PeriodCollection.HistoricalFyWithSubPeriods,
            PeriodCollection.HistoricalLeafPeriods,
            PeriodCollection.HistoricalFirstNestedPeriods,
            PeriodCollection.HistoricalQPeriods,
            PeriodCollection.HistoricalQPeriodsExceptFirstSet,
            PeriodCollection.HistoricalQ1Periods,
            PeriodCollection.HistoricalQ2Periods,
            PeriodCollection.HistoricalQ3Periods,
            PeriodCollection.HistoricalQ4Periods,
            PeriodCollection.HistoricalHPeriods,
            PeriodCollection.HistoricalHPeriodsExceptFirstSet,
            PeriodCollection.HistoricalH1Periods,
            PeriodCollection.HistoricalH2Periods,
            //// forecast periodcollections
            PeriodCollection.ForecastPeriods,
            PeriodCollection.ForecastPeriodsExceptSecondNestedOrDeeper,
            PeriodCollection.ForecastParentPeriods,
            PeriodCollection.ForecastFyPeriods,
            PeriodCollection.ForecastStandAloneFyPeriods,
            PeriodCollection.FirstForecastStandAloneFyPeriod,
            PeriodCollection.ForecastStandAloneFyPeriodsExcludingFirst,
            PeriodCollection.ForecastFyWithSubPeriods,
            PeriodCollection.ForecastLeafPeriods,
            PeriodCollection.ForecastFirstNestedPeriods,
            PeriodCollection.ForecastFirstNestedPeriodsExcludingFirst,
            PeriodCollection.ForecastQPeriods,
            PeriodCollection.ForecastQPeriodsExcludingFirst,
            PeriodCollection.ForecastQ1Periods,
            PeriodCollection.ForecastQ2Periods,
            PeriodCollection.ForecastQ3Periods,
            PeriodCollection.ForecastQ4Periods,
            PeriodCollection.FirstForecastQPeriod,
            PeriodCollection.ForecastQ1PeriodsExcludingFirst,
            PeriodCollection.ForecastQ2PeriodsExcludingFirst,
            PeriodCollection.ForecastQ3PeriodsExcludingFirst,
            PeriodCollection.ForecastQ4PeriodsExcludingFirst,
            PeriodCollection.ForecastHPeriods,
            PeriodCollection.ForecastH1Periods,
            PeriodCollection.ForecastH2Periods,
            PeriodCollection.FirstForecastHPeriod,
            PeriodCollection.ForecastH1PeriodsExcludingFirst,
            PeriodCollection.ForecastH2PeriodsExcludingFirst,
        };

        /// <summary>
        /// Precondition: every listed collection must be a key of PeriodCollectionDict, and each of
        /// its periods must also be in AllPeriods; otherwise the lookups throw
        /// KeyNotFoundException. A period repeated in AllPeriods makes ToDictionary throw. A period
        /// that no listed collection covers with a single value is left out of the result.
        /// </summary>
        public static Dictionary<PeriodCollection, T> CollectSameValuesByWidestPeriodCollection<T>(PeriodCollectionOrganizer periodCollectionOrganizer, Func<QuavaNix.ColumnManagement.Construct.Period, T> getValueFunction)
        {
            Dictionary<QuavaNix.ColumnManagement.Construct.Period, T> uncollectedPeriodsToValueMap = periodCollectionOrganizer.AllPeriods.ToDictionary(p => p, p => getValueFunction(p));
            // This full copy is never shrunk, so the agreement test below still sees the values of
            // periods that an earlier collection has already covered.
            Dictionary<QuavaNix.ColumnManagement.Construct.Period, T> periodToValueMap = new Dictionary<QuavaNix.ColumnManagement.Construct.Period, T>(uncollectedPeriodsToValueMap);
            //// only write "effective" comments - collect by the widest periodcollection that all contain the same comment
            Dictionary<PeriodCollection, T> effectiveComments = new Dictionary<PeriodCollection, T>();
            foreach (PeriodCollection periodCollection in PeriodCollectionLoadIterationOrder)
            {
                List<QuavaNix.ColumnManagement.Construct.Period> periodsOfCollection = periodCollectionOrganizer.PeriodCollectionDict[periodCollection].ToList();
                List<QuavaNix.ColumnManagement.Construct.Period> uncollectedPeriods = periodsOfCollection.Where(p => uncollectedPeriodsToValueMap.ContainsKey(p)).ToList();
                // A collection that is empty, or whose periods are all covered already, is
                // skipped, so a narrower collection is not recorded once wider ones hold all its
                // periods.
                if (uncollectedPeriods.Any())
                {
                    // The test spans every period in the collection, covered ones included, so
                    // every recorded collection has one value across all its periods, and two
                    // recorded collections that share a period agree on its value. Example: if the
                    // first collection holds the values 5 and 7, it is skipped; a later collection
                    // whose periods all give 5 is then recorded with 5. Null counts as a value, so
                    // all-null collections are recorded here and removed by the wrappers.
                    if (periodsOfCollection.Select(p => periodToValueMap[p]).Distinct().Count() == 1)
                    {
                        effectiveComments.Add(periodCollection, periodToValueMap[uncollectedPeriods.First()]);
                        uncollectedPeriods.ForEach(p => uncollectedPeriodsToValueMap.Remove(p));
                    }
                }
                // Once every period is covered, the remaining collections could only be skipped,
                // so the loop returns early.
                if (!uncollectedPeriodsToValueMap.Any())
                {
                    return effectiveComments;
                }
            }
            return effectiveComments;
        }

        public static Dictionary<PeriodCollection, string> CollectSameStandardFormulasByWidestPeriodCollection(PeriodCollectionOrganizer periodCollectionOrganizer, int row)
        {
            // defining a standard row formula translator that uses the specified workbook
            StandardRowFormulaTranslator translator = new StandardRowFormulaTranslator(periodCollectionOrganizer.StandardWorksheet.LanvoraWorkbook);

            return CollectSameValuesByWidestPeriodCollection(periodCollectionOrganizer, p =>
            {
                XlInterface.IRange cell = p.GetRowCell(row);
                if (!cell.HasFormula)
                {
                    // A cell without a formula gives null. A collection mixing such cells with
                    // formula cells therefore fails the agreement test, and an all-null collection
                    // is dropped by the Where below while its periods still count as covered.
                    return null;
                }
                    // The formula is parsed to its relational form and then translated, with the
                    // cell as context, into the standard formula text that is compared across
                    // periods.
                    string cellRelationalFormula = periodCollectionOrganizer.StandardWorksheet.LanvoraWorkbook.ParseFormula(cell).RelationalFormulaString;
                    return translator.TransformFormulaToCompleteStandardFormula(cellRelationalFormula, cell);
            }).Where(kvp => kvp.Value != null).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        public static Dictionary<PeriodCollection, string> CollectSameForecastAssumptionsByWidestPeriodCollection(PeriodCollectionOrganizer periodCollectionOrganizer, int row)
        {
            return CollectSameValuesByWidestPeriodCollection(periodCollectionOrganizer, p =>
            {
                XlInterface.IRange cell = p.GetRowCell(row);

                // Only constant, non-empty cells in forecast columns whose text parses as a double
                // give a value; formula, historical and non-numeric cells give null.
                if (periodCollectionOrganizer.StandardWorksheet.IsForecastColumn(cell.Column) && !cell.HasFormula && cell.Value != null)
                {
                    if (double.TryParse(cell.Value.ToString(), out double val))
                    {
                        // Comparing doubles makes inputs such as 5 and 5.0 equal. The result is
                        // turned back into text with double.ToString, which uses the current
                        // culture.
                        return (double?)val;
                    }
                }
                return null;
            }).Where(kvp => kvp.Value.HasValue).ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Value.ToString());
        }

        public static Dictionary<PeriodCollection, string> CollectSameCommentsByWidestPeriodCollection(PeriodCollectionOrganizer periodCollectionOrganizer, int row)
        {
            return CollectSameValuesByWidestPeriodCollection(periodCollectionOrganizer, p =>
            {
                XlInterface.IRange cell = p.GetRowCell(row);
                if (cell.HasComment())
                {
                    // Only the second item of the tuple returned for the comment text is compared
                    // and kept; cells without a comment give null and are filtered out.
                    return LanvoraCommentUtilities.GetAuthorComment(cell.Comment.Text).Item2;
                }
                return null;
            }).Where(kvp => kvp.Value != null).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// The action runs once for each period of each key. A null map does nothing, and keys
        /// missing from the organizer are skipped. A period under two keys receives the action
        /// twice, which stays consistent for collector output because shared periods carry one
        /// value.
        /// </summary>
        public static void IteratePeriodCollection<T>(Dictionary<PeriodCollection, T> itemsByPeriodCollection, PeriodCollectionOrganizer periodCollectionOrganizer, Action<QuavaNix.ColumnManagement.Construct.Period, T> action)
        {
            if (itemsByPeriodCollection == null)
            {
                return;
            }

            foreach (KeyValuePair<PeriodCollection, T> kvp in itemsByPeriodCollection)
            {
                if (periodCollectionOrganizer.PeriodCollectionDict.TryGetValue(kvp.Key, out IEnumerable<QuavaNix.ColumnManagement.Construct.Period> periods))
                {
                    foreach (QuavaNix.ColumnManagement.Construct.Period p in periods)
                    {
                        action(p, kvp.Value);
                    }
                }
            }
        }
    }
}
