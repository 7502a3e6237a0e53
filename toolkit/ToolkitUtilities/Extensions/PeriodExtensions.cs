using System;
using System.Collections.Generic;
using QuavaNix.ColumnManagement.Construct;

namespace ToolkitUtilities.Extensions
{
    public static class PeriodExtensions
    {
        /// <summary>
        /// Overrides QuavaNix's Period CompareTo, used only for mixed period types.
        /// If neither period is transitional and both fall in the same year, compares their position within the year.
        /// </summary>
        /// <param name="thisPeriod"></param>
        /// <param name="obj"></param>
        public static int ToolkitPeriodCompareTo(this Period thisPeriod, object obj)
        {
            if (obj != null && obj is Period comparedPeriod)
            {
                // Transition periods and non-Period arguments fall through to the default Period
                // comparison.
                if (!thisPeriod.IsTransition && !comparedPeriod.IsTransition)
                {
                    if (thisPeriod.Year != comparedPeriod.Year)
                    {
                        return thisPeriod.CompareTo(comparedPeriod);
                    }

                    // In the same year, periods rank by position within the year, so H1 ties Q2
                    // and FY ties Q4 and H2.
                    return SameTransitionTypeComparison(thisPeriod, comparedPeriod);
                }
            }

            return thisPeriod.CompareTo(obj);
        }

        private static int SameTransitionTypeComparison(Period thisPeriod, Period comparedPeriod)
        {
            // Casting period 1 to be 1-based index, and now is from {1, 2, 3, 4}. Annual == 4
            Dictionary<string, int> periodType2PeriodNum =
                new Dictionary<string, int>()
                {
                    { "Q1", 1 },
                    { "Q2", 2 }, { "H1", 2 },
                    { "Q3", 3 },
                    { "Q4", 4 }, { "H2", 4 }, { "FY", 4 },
                };
            // Annual periods look up PeriodType alone, e.g. FY; others append the number, so type
            // Q with number 3 looks up Q3.
            string typeConcat = thisPeriod.IsAnnual ? thisPeriod.PeriodType : thisPeriod.PeriodType + thisPeriod.PeriodNumber;
            periodType2PeriodNum.TryGetValue(typeConcat, out int periodNum1);
            string typeConcat2 = comparedPeriod.IsAnnual
                ? comparedPeriod.PeriodType
                : comparedPeriod.PeriodType + comparedPeriod.PeriodNumber;
            periodType2PeriodNum.TryGetValue(typeConcat2, out int periodNum2);
            // TryGetValue leaves 0 for an unknown key, so any type outside the table throws
            // instead of sorting as earliest.
            if (!(periodNum1 > 0 && periodNum2 > 0))
            {
                throw new ArgumentException($"Cannot compare period numbers: {thisPeriod} and {comparedPeriod}");
            }

            return periodNum1.CompareTo(periodNum2);
        }
    }
}
