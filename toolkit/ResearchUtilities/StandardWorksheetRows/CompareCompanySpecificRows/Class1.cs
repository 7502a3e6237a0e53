/*
 * Compares a data row from a new workbook with a row from an original workbook by their values
 * across historical periods. The constructor reads each workbook's historical period columns from
 * a reference worksheet and keeps the periods both share. Each comparison then reads the two rows'
 * cells for those shared periods into period-keyed string dictionaries. RowsAreEquivalent returns
 * the title match when the original row is empty; otherwise it needs an equal value when titles
 * match, or, when titles differ, an equal non-zero value and a share of equal values above the
 * threshold. RowsAreCertainlyNotEquivalent says yes only when titles differ, enough shared periods
 * are filled, and no non-zero value matches nor does every new value differ from the original by
 * one constant factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.Construct;
using Serilog;
using XlInterface;

namespace ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows
{
    public class DataRowComparer : RowComparer
    {
        /// <summary>
        /// Ratios and parsed values are rounded to 6 digits here, while the base CellsAreEqual
        /// rounds numbers to 3 digits.
        /// </summary>
        private const int RoundingDigits = 6;

        private const string ZeroString = "0";

        private readonly List<Period> newHistoricalPeriods;

        private readonly List<Period> originalHistoricalPeriods;

        private readonly List<Period> matchingHistoricalPeriods;

        public DataRowComparer(LanvoraWorkbook newWorkbook, LanvoraWorkbook originalWorkbook, StandardWorksheet newWorkbookReferenceWorksheetForPeriodCadence, StandardWorksheet originalWorkbookReferenceWorksheetForPeriodCadence) : base(newWorkbook, originalWorkbook)
        {
            newHistoricalPeriods = LoadHistoricalPeriods(newWorkbookReferenceWorksheetForPeriodCadence);
            originalHistoricalPeriods = LoadHistoricalPeriods(originalWorkbookReferenceWorksheetForPeriodCadence);
            // Intersect keeps the distinct periods present in both workbooks, in the original
            // workbook's order, so every comparison indexes only keys that exist in both row
            // dictionaries.
            matchingHistoricalPeriods = originalHistoricalPeriods.Intersect(newHistoricalPeriods).ToList();
        }

        public override bool RowsAreCertainlyNotEquivalent(IRange newRow, IRange originalRow)
        {
            // A matching title is enough to rule out certain non-equivalence, so no values are
            // read.
            if (TitleCellsAreEqual(newRow, originalRow))
            {
                return false;
            }

            var originalWorksheet = OriginalWorkbook.GetStandardWorksheetByRange(originalRow);
            var newWorksheet = NewWorkbook.GetStandardWorksheetByRange(newRow);
            var originalRowCellValues = GetHistoricalRowDict(originalRow.Row, originalWorksheet, originalHistoricalPeriods);
            var newRowCellValues = GetHistoricalRowDict(newRow.Row, newWorksheet, newHistoricalPeriods);
            // Both cells must be non-empty, and the period must be one both workbooks share.
            var periodsWithValues = matchingHistoricalPeriods.Where(p => !string.IsNullOrEmpty(newRowCellValues[p]) && !string.IsNullOrEmpty(originalRowCellValues[p]));
            var periodsWithoutZero = periodsWithValues.Where(p => newRowCellValues[p] != ZeroString && originalRowCellValues[p] != ZeroString);
            // Too little shared data, or data that is all zeros, is not enough to be certain, e.g.
            // a Quarters layout needs at least 10 filled shared periods.
            if (periodsWithValues.Count() < GetTwoFullFysOfDataCount(newWorksheet.ColumnManager.PeriodLayout) || !periodsWithoutZero.Any())
            {
                return false;
            }


            // any equal values mean at least some of the data rows are equivalent
            var anyValueIsEqual = AnyValueIsEqual(newRowCellValues, originalRowCellValues, periodsWithoutZero);

            // all values differentbut share the same factor across all data elements means these rows are certainly source from different versions of data
            var allDataValuesAreDifferentBySameFactor = AllValuesAreDifferentBySameFactor(newRowCellValues, originalRowCellValues, periodsWithoutZero);

            // Both tests run on the non-zero periods, which are known to be non-empty here, so the
            // factor check always has a first period to use.
            return !anyValueIsEqual && !allDataValuesAreDifferentBySameFactor;
        }

        public override bool RowsAreEquivalent(IRange newRow, IRange originalRow, double equivalentDataPointsThreshold)
        {
            var titlesMatch = TitleCellsAreEqual(newRow, originalRow);
            var originalWorksheet = OriginalWorkbook.GetStandardWorksheetByRange(originalRow);
            var newWorksheet = NewWorkbook.GetStandardWorksheetByRange(newRow);
            var originalRowCellValues = GetHistoricalRowDict(originalRow.Row, originalWorksheet, originalHistoricalPeriods);

            // acknowledging that row can have a single title that could repeat, so can't assume from title alone that its a match and calling it good
            if (!ContainsValues(originalRowCellValues)) return titlesMatch;

            // The new row is read only once the original row has values.
            var newRowCellValues = GetHistoricalRowDict(newRow.Row, newWorksheet, newHistoricalPeriods);
            var relevantPeriods = matchingHistoricalPeriods.Where(p => !string.IsNullOrEmpty(newRowCellValues[p]) && !string.IsNullOrEmpty(originalRowCellValues[p]));

            // don't disqualifying row for matching based on empty data or '0' based data alone if the title matches
            if (titlesMatch)
            {
                return AnyValueIsEqual(newRowCellValues, originalRowCellValues, relevantPeriods);
            }

            // Zeros are dropped from this set, but the proportion check below still counts zero
            // periods.
            var relevantPeriodsWithoutZero = relevantPeriods.Where(p => newRowCellValues[p] != ZeroString && originalRowCellValues[p] != ZeroString);

            // At a minimum, if there are any equal values then pass the check, acknowledging an inherent risk of there existing a valid difference that is being overlooked if not completely equal.
            // Overlook 0 values as data content when only determining whether or not to skip many the row checks because a prepopulate '0' is likely.

            var anyValueIsEqual = AnyValueIsEqual(newRowCellValues, originalRowCellValues, relevantPeriodsWithoutZero);
            // E.g. 3 equal of 4 relevant periods gives 0.75, which fails a threshold of 0.75
            // because the comparison is strict.
            var valuesAreEqual = ValuesAreEqual(newRowCellValues, originalRowCellValues, relevantPeriods, equivalentDataPointsThreshold);

            return anyValueIsEqual && valuesAreEqual;
        }

        public override bool RowsAreEquivalent(IRange newRow, IRange originalRow)
        {
            // This comparer always needs the threshold overload.
            throw new NotSupportedException($"{nameof(DataRowComparer)} requires an equivalent data points threshold.");
        }

        private bool ContainsValues(Dictionary<Period, string> rowCells)
        {
            // A row of only null or empty cells counts as having no values.
            return rowCells.Any(kvp => !string.IsNullOrEmpty(kvp.Value));
        }

        private bool AnyValueIsEqual(Dictionary<Period, string> newRowCells, Dictionary<Period, string> originalRowCells, IEnumerable<Period> periodsToCheck)
        {
            // CellsAreEqual returns false when either cell is empty, so empty periods never count
            // as a match.
            return periodsToCheck.Any(period => CellsAreEqual(originalRowCells[period], newRowCells[period]));
        }

        private bool ValuesAreEqual(Dictionary<Period, string> newRowCells, Dictionary<Period, string> originalRowCells, IEnumerable<Period> periodsToCheck, double equivalentDataPointsThreshold)
        {
            var computedDataPointEquivalentProportion = CalculateEquivalentValuesProportion(newRowCells, originalRowCells, periodsToCheck);
            // If periodsToCheck is empty the proportion is 0/0, which is NaN, and NaN > threshold
            // is false.
            return computedDataPointEquivalentProportion > equivalentDataPointsThreshold;
        }

        private double CalculateEquivalentValuesProportion(Dictionary<Period, string> newRowCells, Dictionary<Period, string> originalRowCells, IEnumerable<Period> periodsToCheck)
        {
            var equivalentValues = periodsToCheck.Where(p => CellsAreEqual(newRowCells[p], originalRowCells[p]));
            return (double)equivalentValues.Count() / periodsToCheck.Count();
        }

        /// <summary>
        /// checks whether every value of the new row differs from the original row's value by the same factor
        /// </summary>
        private bool AllValuesAreDifferentBySameFactor(Dictionary<Period, string> newRowCells, Dictionary<Period, string> originalRowCells, IEnumerable<Period> periodsToCheck)
        {
            var newRowCellDoubles = GetDoubleRowDict(newRowCells);
            var originalRowCellDoubles = GetDoubleRowDict(originalRowCells);
            var updateMultipleNumerator = periodsToCheck.First();
            // The first period's new/original ratio sets the factor that every other period must
            // reproduce.
            var baseFactor = Math.Round(newRowCellDoubles[updateMultipleNumerator] / originalRowCellDoubles[updateMultipleNumerator], RoundingDigits);
            // E.g. original 1, 2, 4 and new 1000, 2000, 4000 give 1000 for each period, so the
            // result is true; a value that failed to parse is NaN, which never equals the factor.
            return periodsToCheck.All(p => Math.Round(newRowCellDoubles[p] / originalRowCellDoubles[p], RoundingDigits) == baseFactor);
        }

        private int GetTwoFullFysOfDataCount(PeriodLayout periodLayout)
        {
            const int calendarizedPeriodsInAFy = 4;
            const int balanceDatesPeriodsInAFy = 6;
            const int nonCalendarizedYearlyPeriodsInAFy = 2;

            var periodsInAFy = 2;
            switch (periodLayout)
            {
                case PeriodLayout.Quarters:
                    periodsInAFy = calendarizedPeriodsInAFy;
                    break;
                case PeriodLayout.BalanceDates:
                    periodsInAFy = nonCalendarizedYearlyPeriodsInAFy;
                    break;
                case PeriodLayout.TTM:
                    periodsInAFy = balanceDatesPeriodsInAFy;
                    break;
                default:
                    throw new ArgumentException($@"{nameof(periodLayout)} has unknown value of '{periodLayout}'");
            }

            // The count is (periods per year + 1) * 2: Quarters gives (4+1)*2 = 10, BalanceDates
            // (2+1)*2 = 6, TTM (6+1)*2 = 14, and any other layout throws.
            return (periodsInAFy + 1) * nonCalendarizedYearlyPeriodsInAFy;
        }

        private Dictionary<Period, double> GetDoubleRowDict(Dictionary<Period, string> stringRowDict)
        {
            // Unparseable text becomes NaN rather than failing the conversion.
            return stringRowDict.ToDictionary(kvp => kvp.Key, kvp => double.TryParse(kvp.Value, out double d) ? Math.Round(d, RoundingDigits) : double.NaN);
        }

        private Dictionary<Period, string> GetHistoricalRowDict(int row, StandardWorksheet standardWorksheet, List<Period> historicalPeriods)
        {
            // Each period's header range is moved to the given row to read that cell; a null cell
            // value stays null, and duplicate periods would make ToDictionary throw.
            return historicalPeriods.ToDictionary(p => p, p => standardWorksheet.ColumnManager.PeriodHeaders[p].ChangeRows(row).Value?.ToString());
        }

        private List<Period> LoadHistoricalPeriods(StandardWorksheet worksheet)
        {
            // Each column of the historical working range is mapped to its period, keeping the
            // column order.
            return worksheet.GetHistoricalWorkingRange().EnumerableColumns.Select(c => c.Column).Select(c => worksheet.ColumnManager.GetPeriodByColumnNumber(c)).ToList();
        }
    }
}
