/*
 * Groups per-period values from one worksheet row into named period collections, so that a value
 * shared by many periods is stored once under a collection key. The generic collector takes a
 * value-extraction function. Three wrappers supply functions for formulas, hard-coded forecast
 * numbers and cell comments, then drop null results. IteratePeriodCollection does the reverse: it
 * expands a collection-keyed dictionary back into per-period calls. The fixed order of
 * PeriodCollectionLoadIterationOrder decides which collections can win.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.MiscUtilities;
using ModelModification.WorkingRangeFormulas;
using GardaNia;
using XlInterface;

namespace ModelModification.Utilities
{
    public class PeriodCollectionUtilities
    {
        /// <summary>
        /// Evaluates the function once per period, then walks the collections in load order. A
        /// collection is recorded when it still contains an uncollected period and every period in
        /// it, collected or not, has the same value. Its uncollected periods are then marked done.
        /// Example with periods A–D valued 1,1,2,2 and order {A,B,C,D}, {A,B}, {A,B,C}, {C,D}: the
        /// first fails on two values, {A,B} records 1, {A,B,C} fails (1,1,2), and {C,D} records 2.
        /// Periods that no collection covers uniformly are left out of the result.
        /// </summary>
        public static Dictionary<PeriodCollection, T> CollectSameValuesByWidestPeriodCollection<T>(PeriodCollectionOrganizer periodCollectionOrganizer,
            Func<Period, T> getValueFunction)
        {
            var uncollectedPeriodsToValueMap =
                periodCollectionOrganizer.AllPeriods.ToDictionary(p => p, p => getValueFunction(p));
            // Full copy that never shrinks, so uniformity is always tested against the whole
            // collection, including periods an earlier collection already claimed.
            var periodToValueMap = new Dictionary<Period, T>(uncollectedPeriodsToValueMap);
            var valuesByPeriodCollection = new Dictionary<PeriodCollection, T>();
            foreach (var periodCollection in PeriodCollectionLoadIterationOrder)
            {
                var entirePC = periodCollectionOrganizer.PeriodCollectionDict[periodCollection].ToList();
                // A collection whose periods are all already collected is skipped. This keeps
                // later, narrower collections from repeating a value an earlier one already
                // recorded.
                var pcIntersectionListOfPeriodValuesRemaining = entirePC.Where(p => uncollectedPeriodsToValueMap.ContainsKey(p)).ToList();
                if (pcIntersectionListOfPeriodValuesRemaining.Any())
                {
                    var entirePCIntersectionListOfPeriodValuesRemainingMap = entirePC.Select(p => periodToValueMap[p]);
                    // Null is treated as an ordinary value here, so a collection where every
                    // period returns null is recorded with null. The wrappers remove such entries
                    // afterwards.
                    if (entirePCIntersectionListOfPeriodValuesRemainingMap.Distinct().Count() == 1)
                    {
                        var value = periodToValueMap[pcIntersectionListOfPeriodValuesRemaining.First()];
                        valuesByPeriodCollection.Add(periodCollection,value);
                        pcIntersectionListOfPeriodValuesRemaining.ForEach(p =>
                        {
                            uncollectedPeriodsToValueMap.Remove(p);
                        });
                    }
                }

                // Stops as soon as every period is covered, so collections later in the order are
                // never examined.
                if (!uncollectedPeriodsToValueMap.Any()) return valuesByPeriodCollection;
            }

            return valuesByPeriodCollection;
        }

        /// <summary>
        /// The per-period value is the cell's relational formula translated to a complete standard
        /// formula, or null when the cell has no formula. Collections that are uniformly
        /// formula-less are therefore dropped from the result.
        /// </summary>
        public static Dictionary<PeriodCollection, string> CollectSameStandardFormulasByWidestPeriodCollection(
            PeriodCollectionOrganizer periodCollectionOrganizer, int row)
        {
            var translator =
                new StandardRowFormulaTranslator(periodCollectionOrganizer.StandardWorksheet.LanvoraWorkbook);
            return
                CollectSameValuesByWidestPeriodCollection(periodCollectionOrganizer,
                        (p) =>
                        {
                            var c = p.GetRowCell(row);
                            if (!c.HasFormula) return null;
                            var r = periodCollectionOrganizer.StandardWorksheet.LanvoraWorkbook.ParseFormula(c)
                                .RelationalFormulaString;
                            return translator.TransformFormulaToCompleteStandardFormula(r, c);
                        }).Where(kvp => kvp.Value != null)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// Only constant numeric inputs in forecast columns count. Historical columns, formula
        /// cells, empty cells and unparsable text all yield null. Values are compared as double?
        /// and converted to strings only at the end, so equality is numeric rather than textual.
        /// </summary>
        public static Dictionary<PeriodCollection, string> CollectSameForecastAssumptionsByWidestPeriodCollection(
            PeriodCollectionOrganizer periodCollectionOrganizer, int row)
        {
            return
                CollectSameValuesByWidestPeriodCollection<double?>(periodCollectionOrganizer,
                        (p) =>
                        {
                            var c = p.GetRowCell(row);
                            if (!periodCollectionOrganizer.StandardWorksheet.IsForecastColumn(c.Column)) return null;
                            if (c.HasFormula) return null;
                            if (c.Value == null) return null;
                            if (double.TryParse(c.Value.ToString(),out var d)) return d;
                            return null;
                        }).Where(kvp => kvp.Value != null)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToString());
        }

        /// <summary>
        /// Each value is the comment part that LanvoraCommentUtilities.GetAuthorComment extracts
        /// from the cell comment text. Cells without a comment yield null and are filtered out.
        /// </summary>
        public static Dictionary<PeriodCollection, string> CollectSameCommentsByWidestPeriodCollection(
            PeriodCollectionOrganizer periodCollectionOrganizer, int row)
        {
            return
                CollectSameValuesByWidestPeriodCollection(periodCollectionOrganizer,
                        (p) =>
                        {
                            var c = p.GetRowCell(row);
                            if (c.HasComment()) return LanvoraCommentUtilities.GetAuthorComment(c.Comment.Text).comment;
                            return null;
                        }).Where(kvp => kvp.Value != null)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// A null dictionary is a no-op, and keys unknown to the organizer are skipped. Collections
        /// in one dictionary may overlap, so a period can receive the action more than once. With
        /// the collector above, overlapping collections always carry equal values.
        /// </summary>
        public static void IteratePeriodCollection<T>(Dictionary<PeriodCollection, T> itemsByPeriodCollection,
            PeriodCollectionOrganizer periodCollectionOrganizer, Action<Period, T> action)
        {
            if (itemsByPeriodCollection == null) return;
            foreach (var kvp in itemsByPeriodCollection)
            {
                if (periodCollectionOrganizer.PeriodCollectionDict.TryGetValue(kvp.Key, out var periods))
                {
                    foreach (var p in periods)
                    {
                        action(p,kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Order of precedence for the collector. An entry only claims periods not taken by an
        /// earlier one, so moving an entry changes which collection names appear in the output.
        /// </summary>
        internal static List<PeriodCollection> PeriodCollectionLoadIterationOrder { get; } =
            new List<PeriodCollection>()
            {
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
                PeriodCollection.ForecastH2PeriodsExcludingFirst
            };
    }
}
