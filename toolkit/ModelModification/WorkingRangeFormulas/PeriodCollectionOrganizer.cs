/*
 * Sorts a worksheet's periods into named subsets that formulas can apply to, such as all,
 * historical, forecast, annual, parent, leaf, quarter and half-year periods, each keyed by a
 * PeriodCollection value. Most subsets are LINQ queries over the one periods list, and many are
 * built from others: for example, ForecastQ1PeriodsExcludingFirst filters ForecastQ1Periods, which
 * filters ForecastQPeriods, which filters ForecastPeriods. The historical/forecast split compares
 * each period with Mrfp, which is read through StandardWorksheet each time a query runs.
 * PeriodCollectionDict builds the lookup table once, on first access, and then returns the same
 * dictionary.
 */
using QuavaNix.Construct;
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.ColumnManagement.Construct;

namespace ModelModification.WorkingRangeFormulas
{
    /// <summary>
    /// Every collection property runs its query again on each enumeration, so results follow the
    /// current periods list and the current Mrfp, not the state at construction.
    /// </summary>
    public class PeriodCollectionOrganizer
    {
        /// <summary>
        /// The source sequence for every collection; membership and order in all subsets come from
        /// this list.
        /// </summary>
        private readonly List<Period> periods;
        /// <summary>
        /// Stays null until PeriodCollectionDict is first read, then holds the cached table for the
        /// life of the instance.
        /// </summary>
        Dictionary<PeriodCollection, IEnumerable<Period>> periodCollections = null;

        /// <summary>
        /// Keeps a reference to the caller's list rather than a copy, so later additions or
        /// removals by the caller show up in every collection.
        /// </summary>
        public PeriodCollectionOrganizer(List<Period> periodsToOrganize, StandardWorksheet standardWorksheet)
        {
            periods = periodsToOrganize;
            StandardWorksheet = standardWorksheet;
        }
        /// <summary>
        /// Takes its periods from the worksheet's column manager instead of from the caller.
        /// </summary>
        public PeriodCollectionOrganizer(StandardWorksheet standardWorksheet)
        {
            StandardWorksheet = standardWorksheet;
            // ToList copies the header keys at this moment, so headers added to the column manager
            // later are not included.
            periods = StandardWorksheet.ColumnManager.PeriodHeaders.Keys.ToList();
        }
        // Most recent fiscal period
        Period Mrfp => StandardWorksheet.ColumnManager.GetPeriodByColumnNumber(StandardWorksheet.LanvoraWorkbook.Meta.MrqColumnNumber);
        /// <summary>
        /// Also backs Mrfp, which looks up the period in the column whose number the workbook meta
        /// stores as MrqColumnNumber.
        /// </summary>
        public StandardWorksheet StandardWorksheet { get; }
        /// <summary>
        /// Maps each PeriodCollection value to its subset, so a caller can pick a set of periods by
        /// enum value instead of by property name.
        /// </summary>
        public Dictionary<PeriodCollection, IEnumerable<Period>> PeriodCollectionDict
        {
            get
            {
                // Most entries store deferred queries that still run against current state, but
                // the three single-period entries are fixed when the table is built.
                // FirstForecastStandAloneFyPeriod, FirstForecastQPeriod and FirstForecastHPeriod
                // are read once here. For the quarter and half-year entries, when no such forecast
                // period exists, the entry is the empty query itself rather than an array holding
                // a default value.
                return periodCollections ??
                    (periodCollections = new Dictionary<PeriodCollection, IEnumerable<Period>>
                    {
                        [PeriodCollection.AllPeriods] = AllPeriods,
                        [PeriodCollection.AllPeriodsExceptForecastParents] = AllPeriodsExceptForecastParents,
                        [PeriodCollection.AllPeriodsExceptForecastLeafs] = AllPeriodsExceptForecastLeafs,
                        [PeriodCollection.AllPeriodsExceptSecondNestedOrDeeper] = AllPeriodsExceptSecondNestedOrDeeper,

                        [PeriodCollection.FyPeriods] = FyPeriods,
                        [PeriodCollection.FyPeriodsExceptFirst] = FyPeriodsExceptFirst,
                        [PeriodCollection.ParentPeriods] = ParentPeriods,
                        [PeriodCollection.LeafPeriods] = LeafPeriods,
                        [PeriodCollection.FirstNestedPeriods] = FirstNestedPeriods,
                        [PeriodCollection.QPeriods] = QPeriods,
                        [PeriodCollection.HPeriods] = HPeriods,

                        [PeriodCollection.HistoricalPeriods] = HistoricalPeriods,
                        [PeriodCollection.HistoricalPeriodsExceptSecondNestedOrDeeper] = HistoricalPeriodsExceptSecondNestedOrDeeper,
                        [PeriodCollection.HistoricalFyPeriods] = HistoricalFyPeriods,
                        [PeriodCollection.HistoricalParentPeriods] = HistoricalParentPeriods,
                        [PeriodCollection.HistoricalFyPeriodsExceptFirst] = HistoricalFyPeriodsExceptFirst,
                        [PeriodCollection.HistoricalStandAloneFyPeriods] = HistoricalStandAloneFyPeriods,
                        [PeriodCollection.HistoricalStandAloneFyPeriodsExceptFirst] = HistoricalStandAloneFyPeriodsExceptFirst,
                        [PeriodCollection.HistoricalFyWithSubPeriods] = HistoricalFyWithSubPeriods,
                        [PeriodCollection.HistoricalLeafPeriods] = HistoricalLeafPeriods,
                        [PeriodCollection.HistoricalFirstNestedPeriods] = HistoricalFirstNestedPeriods,
                        [PeriodCollection.HistoricalQPeriods] = HistoricalQPeriods,
                        [PeriodCollection.HistoricalQPeriodsExceptFirstSet] = HistoricalQPeriodsExceptFirstSet,
                        [PeriodCollection.HistoricalQ1Periods] = HistoricalQ1Periods,
                        [PeriodCollection.HistoricalQ2Periods] = HistoricalQ2Periods,
                        [PeriodCollection.HistoricalQ3Periods] = HistoricalQ3Periods,
                        [PeriodCollection.HistoricalQ4Periods] = HistoricalQ4Periods,
                        [PeriodCollection.HistoricalHPeriods] = HistoricalHPeriods,
                        [PeriodCollection.HistoricalHPeriodsExceptFirstSet] = HistoricalHPeriodsExceptFirstSet,
                        [PeriodCollection.HistoricalH1Periods] = HistoricalH1Periods,
                        [PeriodCollection.HistoricalH2Periods] = HistoricalH2Periods,

                        [PeriodCollection.ForecastPeriods] = ForecastPeriods,
                        [PeriodCollection.ForecastPeriodsExceptSecondNestedOrDeeper] = ForecastPeriodsExceptSecondNestedOrDeeper,
                        [PeriodCollection.ForecastFyPeriods] = ForecastFyPeriods,
                        [PeriodCollection.ForecastParentPeriods] = ForecastParentPeriods,
                        [PeriodCollection.FirstForecastStandAloneFyPeriod] = new[] { FirstForecastStandAloneFyPeriod },
                        [PeriodCollection.ForecastStandAloneFyPeriodsExcludingFirst] = ForecastStandAloneFyPeriodsExcludingFirst,
                        [PeriodCollection.ForecastStandAloneFyPeriods] = ForecastStandAloneFyPeriods,
                        [PeriodCollection.ForecastFyWithSubPeriods] = ForecastFyWithSubPeriods,
                        [PeriodCollection.ForecastLeafPeriods] = ForecastLeafPeriods,
                        [PeriodCollection.ForecastFirstNestedPeriods] = ForecastFirstNestedPeriods,
                        [PeriodCollection.ForecastFirstNestedPeriodsExcludingFirst] = ForecastFirstNestedPeriodsExcludingFirst,
                        [PeriodCollection.ForecastQPeriods] = ForecastQPeriods,
                        [PeriodCollection.ForecastQPeriodsExcludingFirst] = ForecastQPeriodsExcludingFirst,
                        [PeriodCollection.ForecastQ1Periods] = ForecastQ1Periods,
                        [PeriodCollection.ForecastQ2Periods] = ForecastQ2Periods,
                        [PeriodCollection.ForecastQ3Periods] = ForecastQ3Periods,
                        [PeriodCollection.ForecastQ4Periods] = ForecastQ4Periods,
                        [PeriodCollection.FirstForecastQPeriod] =
                            ForecastQPeriods.Count() > 0 ? new[] { FirstForecastQPeriod } : ForecastQPeriods,
                        [PeriodCollection.ForecastQ1PeriodsExcludingFirst] = ForecastQ1PeriodsExcludingFirst,
                        [PeriodCollection.ForecastQ2PeriodsExcludingFirst] = ForecastQ2PeriodsExcludingFirst,
                        [PeriodCollection.ForecastQ3PeriodsExcludingFirst] = ForecastQ3PeriodsExcludingFirst,
                        [PeriodCollection.ForecastQ4PeriodsExcludingFirst] = ForecastQ4PeriodsExcludingFirst,
                        [PeriodCollection.ForecastHPeriods] = ForecastHPeriods,
                        [PeriodCollection.ForecastH1Periods] = ForecastH1Periods,
                        [PeriodCollection.ForecastH2Periods] = ForecastH2Periods,
                        [PeriodCollection.FirstForecastHPeriod] =
                            ForecastHPeriods.Count() > 0 ? new[] { FirstForecastHPeriod } : ForecastHPeriods,
                        [PeriodCollection.ForecastH1PeriodsExcludingFirst] = ForecastH1PeriodsExcludingFirst,
                        [PeriodCollection.ForecastH2PeriodsExcludingFirst] = ForecastH2PeriodsExcludingFirst
                    });
            }
        }
        // Full Period Collections

        public IEnumerable<Period> AllPeriods => periods;

        /// <summary>
        /// Except is a set difference, so besides removing forecast parents it also drops any
        /// repeated period and keeps only the first occurrence of each.
        /// </summary>
        public IEnumerable<Period> AllPeriodsExceptForecastParents => periods.Except(ForecastParentPeriods);

        /// <summary>
        /// Also a set difference: what remains is the historical periods plus forecast periods that
        /// have sub-periods, with any repeats removed.
        /// </summary>
        public IEnumerable<Period> AllPeriodsExceptForecastLeafs => periods.Except(ForecastLeafPeriods);
        /// <summary>
        /// Keeps periods whose NestedLevel is below 2, that is, top-level periods and their direct
        /// children.
        /// </summary>
        public IEnumerable<Period> AllPeriodsExceptSecondNestedOrDeeper => periods.Where(p => p.NestedLevel < 2);

        public IEnumerable<Period> FyPeriods => periods.Where(p => p.IsAnnual);

        /// <summary>
        /// Drops any annual period for which GetPreviousConsecutiveAnnualPeriod returns null, not
        /// only the earliest one: with years FY1, FY2, FY3 where each has a consecutive predecessor
        /// except FY1, the result is FY2, FY3.
        /// </summary>
        public IEnumerable<Period> FyPeriodsExceptFirst => FyPeriods.Where(p => p.GetPreviousConsecutiveAnnualPeriod() != null);

        /// <summary>
        /// A period is a parent when HasSubPeriods is true; LeafPeriods below is the exact
        /// complement of this test.
        /// </summary>
        public IEnumerable<Period> ParentPeriods => periods.Where(p => p.HasSubPeriods);

        public IEnumerable<Period> LeafPeriods => periods.Where(p => !p.HasSubPeriods);

        public IEnumerable<Period> FirstNestedPeriods => periods.Where(p => p.NestedLevel == 1);

        /// <summary>
        /// Quarters are found by matching PeriodType to the Quarter identifier, not by nesting
        /// depth.
        /// </summary>
        public IEnumerable<Period> QPeriods => periods.Where(p => p.PeriodType == PeriodTypeRelations.Quarter.Identifier);

        public IEnumerable<Period> HPeriods => periods.Where(p => p.PeriodType == PeriodTypeRelations.Half.Identifier);

        // Historical Only Period Collections
        public IEnumerable<Period> HistoricalPeriods => periods.Where(p => p <= Mrfp);

        /// <summary>
        /// HistoricalPeriods holds periods ordered at or before Mrfp, using Period's comparison
        /// operators; ForecastPeriods uses the strict opposite test, so Mrfp itself counts as
        /// historical.
        /// </summary>
        public IEnumerable<Period> HistoricalPeriodsExceptSecondNestedOrDeeper => HistoricalPeriods.Where(p => p.NestedLevel < 2);

        public IEnumerable<Period> HistoricalFyPeriods => HistoricalPeriods.Where(p => p.IsAnnual);

        public IEnumerable<Period> HistoricalParentPeriods => HistoricalPeriods.Where(p => p.HasSubPeriods);

        /// <summary>
        /// Same rule as FyPeriodsExceptFirst, applied only to historical years.
        /// </summary>
        public IEnumerable<Period> HistoricalFyPeriodsExceptFirst =>
            HistoricalFyPeriods.Where(p => p.GetPreviousConsecutiveAnnualPeriod() != null);

        /// <summary>
        /// Stand-alone means an annual period with no sub-periods; HistoricalFyWithSubPeriods is
        /// its complement within the historical years.
        /// </summary>
        public IEnumerable<Period> HistoricalStandAloneFyPeriods => HistoricalFyPeriods.Where(p => !p.HasSubPeriods);

        public IEnumerable<Period> HistoricalStandAloneFyPeriodsExceptFirst =>
            HistoricalStandAloneFyPeriods.Where(p => p.GetPreviousConsecutiveAnnualPeriod() != null);

        public IEnumerable<Period> HistoricalFyWithSubPeriods => HistoricalFyPeriods.Where(p => p.HasSubPeriods);

        public IEnumerable<Period> HistoricalLeafPeriods => HistoricalPeriods.Where(p => !p.HasSubPeriods);

        public IEnumerable<Period> HistoricalFirstNestedPeriods => HistoricalPeriods.Where(p => p.NestedLevel == 1);

        public IEnumerable<Period> HistoricalQPeriods => HistoricalPeriods.Where(p => p.PeriodType == PeriodTypeRelations.Quarter.Identifier);

        /// <summary>
        /// A quarter is kept only when GetPreviousAnnualPeriod returns a year that itself has
        /// sub-periods. A null result counts as false, so quarters with no earlier annual period
        /// are dropped.
        /// </summary>
        public IEnumerable<Period> HistoricalQPeriodsExceptFirstSet =>
            HistoricalQPeriods.Where(p => p.GetPreviousAnnualPeriod()?.HasSubPeriods ?? false);

        /// <summary>
        /// PeriodNumber gives the position within the year, so 1 to 4 split the quarters into Q1 to
        /// Q4 sets.
        /// </summary>
        public IEnumerable<Period> HistoricalQ1Periods => HistoricalQPeriods.Where(p => p.PeriodNumber == 1);

        public IEnumerable<Period> HistoricalQ2Periods => HistoricalQPeriods.Where(p => p.PeriodNumber == 2);

        public IEnumerable<Period> HistoricalQ3Periods => HistoricalQPeriods.Where(p => p.PeriodNumber == 3);

        public IEnumerable<Period> HistoricalQ4Periods => HistoricalQPeriods.Where(p => p.PeriodNumber == 4);

        public IEnumerable<Period> HistoricalHPeriods => HistoricalPeriods.Where(p => p.PeriodType == PeriodTypeRelations.Half.Identifier);

        /// <summary>
        /// Uses the same previous-year test as HistoricalQPeriodsExceptFirstSet, applied to
        /// half-year periods.
        /// </summary>
        public IEnumerable<Period> HistoricalHPeriodsExceptFirstSet =>
            HistoricalHPeriods.Where(p => p.GetPreviousAnnualPeriod()?.HasSubPeriods ?? false);

        public IEnumerable<Period> HistoricalH1Periods => HistoricalHPeriods.Where(p => p.PeriodNumber == 1);

        public IEnumerable<Period> HistoricalH2Periods => HistoricalHPeriods.Where(p => p.PeriodNumber == 2);



        // Forecast Only Period Collections

        public IEnumerable<Period> ForecastPeriods => periods.Where(p => p > Mrfp);

        /// <summary>
        /// Every forecast subset below starts from ForecastPeriods, that is, periods strictly after
        /// Mrfp.
        /// </summary>
        public IEnumerable<Period> ForecastPeriodsExceptSecondNestedOrDeeper => ForecastPeriods.Where(p => p.NestedLevel < 2);

        public IEnumerable<Period> ForecastFyPeriods => ForecastPeriods.Where(p => p.IsAnnual);

        public IEnumerable<Period> ForecastStandAloneFyPeriods => ForecastFyPeriods.Where(p => !p.HasSubPeriods);

        /// <summary>
        /// Repeats the ForecastStandAloneFyPeriods filter and takes the earliest match in list
        /// order.
        /// </summary>
        public Period FirstForecastStandAloneFyPeriod => ForecastFyPeriods.Where(p => !p.HasSubPeriods).FirstOrDefault();

        /// <summary>
        /// FirstForecastStandAloneFyPeriod is read again for each candidate, so each comparison
        /// runs the forecast query again.
        /// </summary>
        public IEnumerable<Period> ForecastStandAloneFyPeriodsExcludingFirst =>
            ForecastFyPeriods.Where(p => !p.HasSubPeriods && p != FirstForecastStandAloneFyPeriod);

        public IEnumerable<Period> ForecastParentPeriods => ForecastPeriods.Where(p => p.HasSubPeriods);

        public IEnumerable<Period> ForecastFyWithSubPeriods => ForecastFyPeriods.Where(p => p.HasSubPeriods);

        public IEnumerable<Period> ForecastLeafPeriods => ForecastPeriods.Where(p => !p.HasSubPeriods);

        public IEnumerable<Period> ForecastFirstNestedPeriods => ForecastPeriods.Where(p => p.NestedLevel == 1);

        /// <summary>
        /// Unlike the other ExcludingFirst sets, which remove by comparing with a stored first
        /// period, this one drops by position, whatever the first element is.
        /// </summary>
        public IEnumerable<Period> ForecastFirstNestedPeriodsExcludingFirst => ForecastFirstNestedPeriods.Skip(1);

        public IEnumerable<Period> ForecastQPeriods => ForecastPeriods.Where(p => p.PeriodType == PeriodTypeRelations.Quarter.Identifier);

        /// <summary>
        /// Each comparison calls FirstForecastQPeriod, which runs ForecastQPeriods again, so the
        /// cost grows with the square of the number of forecast quarters.
        /// </summary>
        public IEnumerable<Period> ForecastQPeriodsExcludingFirst => ForecastQPeriods.Where(p => p != FirstForecastQPeriod);

        public IEnumerable<Period> ForecastQ1Periods => ForecastQPeriods.Where(p => p.PeriodNumber == 1);

        public IEnumerable<Period> ForecastQ2Periods => ForecastQPeriods.Where(p => p.PeriodNumber == 2);

        public IEnumerable<Period> ForecastQ3Periods => ForecastQPeriods.Where(p => p.PeriodNumber == 3);

        public IEnumerable<Period> ForecastQ4Periods => ForecastQPeriods.Where(p => p.PeriodNumber == 4);

        /// <summary>
        /// The earliest forecast quarter in list order, whatever its PeriodNumber.
        /// </summary>
        public Period FirstForecastQPeriod => ForecastQPeriods.FirstOrDefault();

        /// <summary>
        /// Removes the first forecast quarter only if it is a Q1. If the forecast starts at Q3, the
        /// Q3 set loses that quarter and the Q1, Q2 and Q4 sets are unchanged.
        /// </summary>
        public IEnumerable<Period> ForecastQ1PeriodsExcludingFirst => ForecastQ1Periods.Where(p => p != FirstForecastQPeriod);

        public IEnumerable<Period> ForecastQ2PeriodsExcludingFirst => ForecastQ2Periods.Where(p => p != FirstForecastQPeriod);

        public IEnumerable<Period> ForecastQ3PeriodsExcludingFirst => ForecastQ3Periods.Where(p => p != FirstForecastQPeriod);

        public IEnumerable<Period> ForecastQ4PeriodsExcludingFirst => ForecastQ4Periods.Where(p => p != FirstForecastQPeriod);

        public IEnumerable<Period> ForecastHPeriods => ForecastPeriods.Where(p => p.PeriodType == PeriodTypeRelations.Half.Identifier);

        public IEnumerable<Period> ForecastH1Periods => ForecastHPeriods.Where(p => p.PeriodNumber == 1);

        public IEnumerable<Period> ForecastH2Periods => ForecastHPeriods.Where(p => p.PeriodNumber == 2);

        /// <summary>
        /// The earliest forecast half-year in list order, which may be an H1 or an H2.
        /// </summary>
        public Period FirstForecastHPeriod => ForecastHPeriods.FirstOrDefault();

        /// <summary>
        /// As with the quarter sets, only the one of H1 or H2 that contains the first forecast
        /// half-year loses an element.
        /// </summary>
        public IEnumerable<Period> ForecastH1PeriodsExcludingFirst => ForecastH1Periods.Where(p => p != FirstForecastHPeriod);

        public IEnumerable<Period> ForecastH2PeriodsExcludingFirst => ForecastH2Periods.Where(p => p != FirstForecastHPeriod);
    }
}
