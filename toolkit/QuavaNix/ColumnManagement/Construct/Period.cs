using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using XlInterface;

namespace QuavaNix.ColumnManagement.Construct
{
    /// <summary>
    /// Describes the annual, semi-annual, or quarterly length of a phase. Control to set the time-scale over which the model operates.
    /// </summary>
    public class Period : Column
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Period"/> class.
        /// </summary>
        /// <param name="year">Specify the year that the period-string represents (FY2018, for example).</param>
        /// <param name="periodType">Specify the type of period (FY, H, or Q).</param>
        /// <param name="periodNumber">Specify the number of the period (1,2,3, or 4 for Q). Ignored if type is FY.</param>
        /// <param name="transitionPeriodType">Specify the type of transition period if this is one. (T, C, S). This is usually just an empty string.</param>
        /// <param name="endDate">Specify the end date for this period if it is known.</param>
        /// <exception cref="InvalidPeriodException">Throw if the year given for the period is not valid (must be four digits).</exception>
        [Obsolete("Using this to construct Periods will not load all properties. Get a Period from the ColumnManager instead to have all properties populated.")]
        public Period(int year, string periodType, int periodNumber = 5, string transitionPeriodType = "", DateTime? endDate = null)
        {
            #region Load with given values

            Year = year;
            // The check counts the characters of the decimal text: 2018 passes, while 218 and
            // 20180 throw.
            if (year.ToString().Length != 4) throw new InvalidPeriodException(String.Format("{0} is not a valid year", year));
            // Matched by prefix only. PeriodType gets the canonical constant, but PeriodString
            // below uses periodType exactly as passed.
            PeriodType = LoadPeriodType(periodType);
            // transitionPeriodType is not checked here and goes into PeriodString as given.
            TransitionPeriodType = transitionPeriodType;
            EndDate = endDate;

            #endregion Load with given values

            #region Generate period string

            if (IsAnnual)
            {
                // Annual periods ignore periodNumber and keep 5, so (2018, "FY", 1, "T") gives
                // "FYT2018".
                PeriodNumber = FyPeriodNumber;
                PeriodString = String.Format("{0}{1}{2}", periodType, transitionPeriodType, year);
                return;
            }
            else
            {
                // Assign this before the check, because CheckPeriodNumber tests the PeriodNumber
                // property, not its argument.
                PeriodNumber = periodNumber;

                CheckPeriodNumber(periodNumber);

                // The number comes first, then the transition letter, then the separator: (2019,
                // "Q", 3, "S") gives "Q3S-2019".
                PeriodString = String.Format("{0}{1}{2}{3}{4}", periodType, periodNumber, transitionPeriodType, PeriodSeperator, year);
            }

            #endregion Generate period string
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Period"/> class.
        /// </summary>
        /// <param name="periodString">Specify the id of the period, such as FY2019 or Q1-2019.</param>
        /// <param name="endDate">Specify the end date for this period if it is known</param>
        /// <exception cref="InvalidPeriodException">The period string provided is invalid. (Must follow the format that is produced by the LanvoraWorkbookExtensions.GenerateAllPeriods() method.</exception>
        [Obsolete("Using this to construct Periods will not load all properties. Get a Period from the ColumnManager instead to have all properties populated.")]
        public Period(string periodString, DateTime? endDate = null)
        {
            // SubPeriods stays null here, so HasSubPeriods reports false.
            LoadPeriodWithString(periodString, endDate);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Period"/> class.
        /// </summary>
        /// <param name="cell">Specify the cell that is expected to hold the Period as its value.</param>
        /// <param name="columnManager">The column manager that manages this period.</param>
        /// <param name="endDate">Specify the end date for this period if it is known.</param>
        /// <exception cref="InvalidPeriodException">Thrown when the given cell does not hold a valid Period string or if the cell does not contain a string</exception>
        [Obsolete("Using this to construct Periods will not load all properties. Get a Period from the ColumnManager instead to have all properties populated. This constructor should only be used by the ColumnManager")]
        public Period(IRange cell, ColumnManager columnManager, DateTime? endDate = null) : base(cell, columnManager)
        {
            string value = null;
            try
            {
                value = cell.Value as string;
            }
            catch (InvalidCastException)
            {
                throw new InvalidPeriodException($@"Cannot create Period object with cell of value ""{PeriodString}"" because its value cannot be converted to a string");
            }

            // `as` also yields null for a number or date value, so any non-string cell ends up
            // here.
            if (null == value) throw new InvalidPeriodException(@"Period value is null");

            LoadPeriodWithString(value, endDate);

            // Starts empty, so ContainedPeriods and LeafPeriods can walk this period before any
            // subperiods are attached.
            SubPeriods = new List<Period>();
        }

        #region Compare Operators

        public static bool operator ==(Period periodA, Period periodB)
        {
            // Cast to object so the null tests don't call this operator again and recurse.
            if (null == (object)periodA || null == (object)periodB)
            {
                if (null == (object)periodA && null == (object)periodB) return true;
                else return false;
            }
            // Equality goes through CompareTo, not Equals. It throws wherever CompareTo throws,
            // and a stub and a normal period with the same EndDate compare equal even though their
            // strings differ.
            return periodA.CompareTo(periodB) == ThisEqual;
        }

        public static bool operator !=(Period periodA, Period periodB)
        {
            // Must stay the exact negation of ==, including the null cases.
            if (null == (object)periodA || null == (object)periodB)
            {
                if (null == (object)periodA && null == (object)periodB) return false;
                else return true;
            }
            return periodA.CompareTo(periodB) != ThisEqual;
        }

        public static bool operator >(Period periodA, Period periodB)
        {
            // Unlike == and !=, these operators take no null. A null left side throws
            // NullReferenceException, and a null right side throws ArgumentException from
            // CompareTo.
            return periodA.CompareTo(periodB) > 0;
        }

        public static bool operator <(Period periodA, Period periodB)
        {
            return periodA.CompareTo(periodB) < 0;
        }

        public static bool operator >=(Period periodA, Period periodB)
        {
            return periodA.CompareTo(periodB) >= 0;
        }

        public static bool operator <=(Period periodA, Period periodB)
        {
            return periodA.CompareTo(periodB) <= 0;
        }

        #endregion Compare Operators

        /// <summary>
        /// Gets the end date for this period. May be null.
        /// </summary>
        public DateTime? EndDate { get; private set; }

        /// <summary>
        /// Period columns are identified by their period string, such as "Q1-2019".
        /// </summary>
        public override string Identifier { get { return PeriodString; } }

        /// <summary>
        /// Gets this period's period string id.
        /// </summary>
        public string PeriodString { get; private set; }

        /// <summary>
        /// Gets the type of this period (FY, Q, or H).
        /// </summary>
        public string PeriodType { get; private set; }

        /// <summary>
        /// 5 marks an annual period. Annual strings never parse a number, so they keep this
        /// default.
        /// </summary>
        public int PeriodNumber { get; private set; } = FyPeriodNumber;

        public string TransitionPeriodType { get; private set; }

        /// <summary>
        /// Gets the subperiods contained within this period.
        /// </summary>
        public List<Period> SubPeriods { get; internal set; }

        /// <summary>
        /// Gets the subperiods contained within this subperiod or any of this subperiod's subperiods.
        /// </summary>
        public List<Period> ContainedPeriods
        {
            get
            {
                List<Period> containedPeriods = new List<Period>();

                // Post-order: each subperiod's contents come before it. An FY with H1 {Q1, Q2} and
                // H2 {Q3, Q4} yields Q1, Q2, H1, Q3, Q4, H2. Every level needs a non-null
                // SubPeriods.
                SubPeriods.ForEach(p =>
                {
                    containedPeriods.AddRange(p.ContainedPeriods);
                    containedPeriods.Add(p);
                });

                return containedPeriods;
            }
        }

        /// <summary>
        /// Gets the periods in this period that contain no periods.
        /// </summary>
        public List<Period> LeafPeriods { get { return ContainedPeriods.Where(p => !p.SubPeriods.Any()).ToList(); } }

        /// <summary>
        /// Gets a value indicating whether gets whether this period has sub periods.
        /// </summary>
        public bool HasSubPeriods { get { return null != SubPeriods && SubPeriods.Count > 0; } }

        /// <summary>
        /// Gets the period that contains this period as a subperiod.
        /// </summary>
        public Period ParentPeriod { get; internal set; }

        /// <summary>
        /// Gets this Period's Annual Period.
        /// </summary>
        public Period AnnualPeriod { get; internal set; }

        /// <summary>
        /// Gets this period's year.
        /// </summary>
        /// <example>
        /// In the period Q1-2018, the Year value is 2018.
        /// </example>
        public int Year { get; private set; }

        /// <summary>
        /// Gets the first letter of this period's type, followed by "T" if this is a transition period.
        /// </summary>
        public string PeriodPrefix => string.Concat(PeriodType[0].ToString(), IsTransition ? "T" : string.Empty);

        /// <summary>
        /// Gets a value indicating whether this period is a transition period.
        /// </summary>
        public bool IsTransition => TransitionPeriodType != "";

        /// <summary>
        /// Gets a value indicating whether this period is annuals.
        /// </summary>
        public bool IsAnnual => PeriodType == PeriodTypeRelations.FiscalYear.PeriodTypeString;

        /// <summary>
        /// Gets a value indicating whether this period is quarter.
        /// </summary>
        public bool IsQuarter => PeriodType == PeriodTypeRelations.Quarter.PeriodTypeString;

        /// <summary>
        /// Gets a value indicating whether this period is half year.
        /// </summary>
        public bool IsHalfYear => PeriodType == PeriodTypeRelations.Half.PeriodTypeString;

        /// <summary>
        /// Gets a value indicating whether this period is a forecast period.
        /// </summary>
        public bool IsForecastPeriod
        {
            get
            {
                if (ColumnManager == null) throw new ColumnManagerException($"This Period ({PeriodString}) was constructed without a ColumnManager, and thus the Column Manager could not be loaded. To use this method, access the Period through the ColumnManager.");
                // Ordered by CompareTo, so its transition rules apply and its exceptions pass
                // through. For example, a T or C period ranks above every normal period of its
                // year.
                return this > ColumnManager.MostRecentPeriod;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this period is an assumption period.
        /// </summary>
        public bool IsAssumptionPeriod
        {
            get
            {
                if (ColumnManager == null) throw new ColumnManagerException($"This Period ({PeriodString}) was constructed without a ColumnManager, and thus the Column Manager could not be loaded. To use this method, access the Period through the ColumnManager.");
                // A forecast FY that has subperiods is excluded; a forecast FY without any still
                // counts.
                return IsForecastPeriod && !(IsAnnual && HasSubPeriods);
            }
        }

        /// <summary>
        /// Gets the nested level of this period within its top level period (the level is based on how nested it is, so FY is 0, H is 1, Q is 2 if it is in the FY, H, Q layout).
        /// </summary>
        public int NestedLevel
        {
            get
            {
                if (IsAnnual) return 0;
                // Walks ParentPeriod up to the annual period, so every non-annual period needs a
                // parent chain. A quarter directly under FY is 1; one under an H is 2.
                return ParentPeriod.NestedLevel + 1;
            }
        }

        /// <summary>
        /// Gets the number of periods in this Period's year type (FY = 1, H = 2, Q = 4). Excludes transition periods.
        /// </summary>
        public int PeriodsInYear
        {
            get
            {
                if (PeriodType == PeriodTypeRelations.FiscalYear.PeriodTypeString) return 1;
                else if (PeriodType == PeriodTypeRelations.Half.PeriodTypeString) return LanvoraWorkbookExtensions.SubyearTypes.HalfYears.NumberOfPeriods;
                else if (PeriodType == PeriodTypeRelations.Quarter.PeriodTypeString) return LanvoraWorkbookExtensions.SubyearTypes.Quarters.NumberOfPeriods;
                else throw new InvalidPeriodException($"The Period ({PeriodString}) has an invalid PeriodType (\"{PeriodType}\")");
            }
        }

        /// <summary>
        /// "FY2019" is the shortest form. This minimum keeps the loaders' index 1, index 2 and
        /// last-four-character reads in range.
        /// </summary>
        private const int MinimumPeriodStringLength = 6;

        /// <summary>
        /// The digit after the one-letter type in "Q3-2019", so period numbers are a single digit.
        /// </summary>
        private const int PeriodNumberIndex = 1;
        private const int YearStringLength = 4;

        private const int FyPeriodNumber = 5;
        /// <summary>
        /// The third character holds the transition letter in "FYT2019" or "Q1T-2019"; a digit or
        /// '-' there means none.
        /// </summary>
        private const int PeriodTypeCharPosition = 2;
        /// <summary>
        /// Splits the sub-year part from the year. LoadYear rejects a year that contains it.
        /// </summary>
        private const char PeriodSeperator = '-';

        /// <summary>
        /// Determines whether given string is a valid period string.
        /// </summary>
        /// <param name="periodString">String to be checked for validity.</param>
        /// <returns>
        ///   <c>true</c> if [is valid period string] [the specified period string]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidPeriodString(string periodString)
        {
            if (String.IsNullOrEmpty(periodString)) return false;

            // The dash tells the two forms apart: quarters and halves carry one, FY never does. FY
            // accepts T or C but not S, as LoadTransitionPeriodType does.
            if (periodString.Contains('-'))
            {
                return Regex.IsMatch(periodString, @"\A(Q[1-4]|H[1-2])[TSC]?-\d{4}\Z");
            }
            else
            {
                return Regex.IsMatch(periodString, @"\AFY[TC]?\d{4}\Z");
            }
        }

        /// <summary>
        /// Gets the next annual period after this period.
        /// </summary>
        /// <returns>If this period is an annual period, the next annual period. If this period is an H or Q, this period's annual period. `null` if there is no such period.</returns>
        /// <exception cref="ColumnManagerException">Thrown if this Period was not constructed with a ColumnManager</exception>
        public Period GetNextAnnualPeriod()
        {
            if (ColumnManager == null) throw new ColumnManagerException($"This Period ({PeriodString}) was constructed without a ColumnManager, and thus can't get relative periods. To use this method, access the Period through the ColumnManager.", new NotImplementedException());

            // An annual period steps to the same period next year. Any other period returns its
            // own year's annual period, not the next one.
            if (IsAnnual) return ColumnManager.GetRelativePeriod(PeriodRelation.SamePeriodNextYear, this)?.AnnualPeriod;
            else return AnnualPeriod;
        }

        /// <summary>
        /// Gets the previous annual period.
        /// </summary>
        /// <returns>The annual period of the year before this period's annual period (for Q2-2018, the value would be FY2017). `null` if there is no previous annual period.</returns>
        /// <exception cref="ColumnManagerException">Thrown if this Period was not constructed with a ColumnManager</exception>
        public Period GetPreviousAnnualPeriod()
        {
            if (ColumnManager == null) throw new ColumnManagerException($"This Period ({PeriodString}) was constructed without a ColumnManager, and thus can't get relative periods. To use this method, access the Period through the ColumnManager.", new NotImplementedException());

            // Starts from AnnualPeriod, so Q2-2018 and FY2018 both give FY2017.
            return ColumnManager.GetRelativePeriod(PeriodRelation.SamePeriodPreviousYear, AnnualPeriod);
        }

        /// <summary>
        /// Gets the next period of the specified nested level relative to this period.
        /// </summary>
        /// <param name="nestedLevel">The nested level of the expected next period.
        /// 0 for FY, 1 for H, and 2 for Q.</param>
        /// <returns>The next period of the specified nested level, or `null` if none exists.</returns>
        /// <exception cref="ColumnManagerException">Thrown if this Period was not constructed with a ColumnManager</exception>
        public Period GetNextPeriod(int nestedLevel)
        {
            if (ColumnManager == null) throw new ColumnManagerException($"This Period ({PeriodString}) was constructed without a ColumnManager, and thus can't get relative periods. To use this method, access the Period through the ColumnManager.", new NotImplementedException());

            // Row 5 is used only to read this period's column.
            int currentColumn = GetRowCell(5).Column;

            // Takes the nearest column to the right at the wanted level. NestedLevel is evaluated
            // only for headers to the right. When nothing matches, FirstOrDefault gives a default
            // pair whose Key is null, which becomes the null result.
            return ColumnManager
                        .PeriodHeaders
                        .OrderBy(ph => ph.Value.Column)
                        .Where(ph => ph.Value.Column > currentColumn && ph.Key.NestedLevel == nestedLevel)
                        .FirstOrDefault().Key;
        }

        /// <summary>
        /// Gets the previous period of the specified nested level relative to this period.
        /// </summary>
        /// <param name="nestedLevel">The nested level of the expected previous period.
        /// 0 for FY, 1 for H, and 2 for Q.</param>
        /// <returns>The previous period of the specified nested level, or `null` if none exists.</returns>
        /// <exception cref="ColumnManagerException">Thrown if this Period was not constructed with a ColumnManager</exception>
        public Period GetPreviousPeriod(int nestedLevel)
        {
            if (ColumnManager == null) throw new ColumnManagerException($"This Period ({PeriodString}) was constructed without a ColumnManager, and thus can't get relative periods. To use this method, access the Period through the ColumnManager.", new NotImplementedException());

            int currentColumn = GetRowCell(5).Column;

            // Ordered ascending, so LastOrDefault gives the nearest matching column to the left.
            return ColumnManager
                        .PeriodHeaders
                        .OrderBy(ph => ph.Value.Column)
                        .Where(ph => ph.Value.Column < currentColumn && ph.Key.NestedLevel == nestedLevel)
                        .LastOrDefault().Key;
        }

        /// <summary>
        /// Gets the next period after this one defined in the worksheet. (Would be in the next visual period column)
        /// </summary>
        /// <param name="skipQPeriodInQhfy">if set to <c>true</c> [skip q period in qhfy].</param>
        /// <returns>The next period, or `null` if none exists.</returns>
        /// <exception cref="ColumnManagerException">Thrown if this Period was not constructed with a ColumnManager</exception>
        public Period GetNextConsecutivePeriod(bool skipQPeriodInQhfy = true)
        {
            if (ColumnManager == null) throw new ColumnManagerException($"This Period ({PeriodString}) was constructed without a ColumnManager, and thus can't get relative periods. To use this method, access the Period through the ColumnManager.", new NotImplementedException());

            int currentColumn = GetRowCell(5).Column;

            // In the QHFY layout with skipping on, quarter headers are passed over, so after H1
            // comes the next H or FY column rather than Q3. Other layouts keep every header.
            return ColumnManager
                        .PeriodHeaders
                        .OrderBy(ph => ph.Value.Column)
                        .Where(ph => (ColumnManager.PeriodLayout != PeriodLayout.QHFY) || !skipQPeriodInQhfy || ph.Key.PeriodType != PeriodTypeRelations.Quarter.PeriodTypeString)
                        .Where(ph => ph.Value.Column > currentColumn)
                        .FirstOrDefault()
                        .Key;
        }

        /// <summary>
        /// Gets the previous period before this one that is defined in the worksheet (would be in the above visual period column).
        /// </summary>
        /// <param name="skipQPeriodInQhfy">if set to <c>true</c> [skip q period in qhfy].</param>
        /// <returns>The previous period, or `null` if none exists.</returns>
        /// <exception cref="ColumnManagerException">Thrown if this Period was not constructed with a ColumnManager</exception>
        public Period GetPreviousConsecutivePeriod(bool skipQPeriodInQhfy = true)
        {
            if (ColumnManager == null) throw new ColumnManagerException($"This Period ({PeriodString}) was constructed without a ColumnManager, and thus can't get relative periods. To use this method, access the Period through the ColumnManager.", new NotImplementedException());

            int currentColumn = GetRowCell(5).Column;

            // Same filter as GetNextConsecutivePeriod; LastOrDefault picks the nearest remaining
            // column to the left.
            return ColumnManager
                        .PeriodHeaders
                        .OrderBy(ph => ph.Value.Column)
                        .Where(ph => (ColumnManager.PeriodLayout != PeriodLayout.QHFY) || !skipQPeriodInQhfy || ph.Key.PeriodType != PeriodTypeRelations.Quarter.PeriodTypeString)
                        .Where(ph => ph.Value.Column < currentColumn)
                        .LastOrDefault()
                        .Key;
        }

        /// <summary>
        /// Gets the next annual period after this period defined in the worksheet.
        /// </summary>
        /// <returns>The next annual period, or `null` if none exists.</returns>
        /// <exception cref="ColumnManagerException">Thrown if this Period was not constructed with a ColumnManager</exception>
        public Period GetNextConsecutiveAnnualPeriod()
        {
            // Level 0 holds exactly the FY periods, since NestedLevel returns 0 only for annual
            // ones.
            return GetNextPeriod(0);
        }

        /// <summary>
        /// Gets the previous annual period before this period defined in the worksheet.
        /// </summary>
        /// <returns>The previous annual period, or `null` if none exists.</returns>
        /// <exception cref="ColumnManagerException">Thrown if this Period was not constructed with a ColumnManager</exception>
        public Period GetPreviousConsecutiveAnnualPeriod()
        {
            return GetPreviousPeriod(0);
        }

        public override IRange GetRowCell(int rowNumber = 5)
        {
            // Null when this period was built without a cell.
            return LoadedCell?.ChangeRows(rowNumber);
        }

        public override string ToString()
        {
            return PeriodString;
        }

        public override bool Equals(object obj)
        {
            // Only the strings count: EndDate and transition ranking are ignored, and a Period
            // also equals a plain string such as "FY2019".
            if (obj is Period)
            {
                return PeriodString == (obj as Period).PeriodString;
            }

            if (obj is string)
            {
                return PeriodString == obj as string;
            }

            return false;
        }

        public override int CompareTo(object obj)
        {
            // A null argument throws rather than sorting first.
            if (null == obj || !(obj is Column)) throw new ArgumentException("Cannot compare Period objects with non Column objects");

            // Non-period columns defer to Column's ordering.
            if (!(obj is Period)) return base.CompareTo(obj);

            Period comparePeriod = obj as Period;

            // Neither are transition periods
            if (!IsTransition && !comparePeriod.IsTransition)
            {
                return NeitherAreTransitionComparison(this, comparePeriod);
            }
            // Both are transition periods
            else if (IsTransition && comparePeriod.IsTransition)
            {
                return BothAreTransitionComparison(this, comparePeriod);
            }

            // Reached only when exactly one side is a transition period. Years two or more apart
            // are decided by year alone.
            if (Math.Abs(Year - comparePeriod.Year) > 1) return DifferentYearComparison(this, comparePeriod);

            // One Transition Period
            if ((!IsTransition && comparePeriod.IsTransition) || (IsTransition && !comparePeriod.IsTransition))
            {
                // One of the periods is constant or transition
                if (TransitionPeriodType.Equals("C") || TransitionPeriodType.Equals("T"))
                {
                    return Year == comparePeriod.Year ? ThisHigher : DifferentYearComparison(this, comparePeriod);
                }
                else if (comparePeriod.TransitionPeriodType.Equals("C") || comparePeriod.TransitionPeriodType.Equals("T"))
                {
                    return Year == comparePeriod.Year ? ThisLower : DifferentYearComparison(this, comparePeriod);
                }

                // Here the transition side is a stub, which can fall anywhere in its year, so both
                // EndDates are required.
                return EndDatesComparison(this, comparePeriod);
            }

            throw new ArgumentException($"Invalid transition period type: {TransitionPeriodType}");
        }

        /// <summary>
        /// S and T rank as one kind, ordered by year and then by position in the year. C outranks
        /// every T or S period whatever the years, so FYC2019 is above Q1T-2020.
        /// </summary>
        private int BothAreTransitionComparison(Period thisPeriod, Period comparePeriod)
        {
            // Both are same type or shifting/transition
            if (thisPeriod.TransitionPeriodType.Equals(comparePeriod.TransitionPeriodType) ||
                (thisPeriod.TransitionPeriodType.Equals("S") && comparePeriod.TransitionPeriodType.Equals("T")) ||
                (thisPeriod.TransitionPeriodType.Equals("T") && comparePeriod.TransitionPeriodType.Equals("S")))
            {
                if (thisPeriod.Year != comparePeriod.Year) return DifferentYearComparison(thisPeriod, comparePeriod);
                // Transition type is ignored from here on, so Q1T-2020 and Q1S-2020 compare equal.
                return SameTransitionTypeComparison(thisPeriod, comparePeriod);
            }
            // This is Constant
            else if (thisPeriod.TransitionPeriodType.Equals("C")) return ThisHigher;
            // Compare is Constant
            else if (comparePeriod.TransitionPeriodType.Equals("C")) return ThisLower;
            // With different transition types can only have Shifting, Transition, & Constant
            else throw new ArgumentException($"Invalid transition period type: {TransitionPeriodType}");
        }

        private int EndDatesComparison(Period thisPeriod, Period comparePeriod)
        {
            // A missing EndDate on either side throws instead of guessing an order.
            if (thisPeriod.EndDate.HasValue && comparePeriod.EndDate.HasValue) return thisPeriod.EndDate.Value.CompareTo(comparePeriod.EndDate.Value);
            else throw new ArgumentException($"Comparing {thisPeriod} with {comparePeriod} requires that they have EndDate values");
        }

        private int NeitherAreTransitionComparison(Period thisPeriod, Period comparePeriod)
        {
            // The same year orders by position within the year; any other gap orders by year.
            if (Math.Abs(thisPeriod.Year - comparePeriod.Year) > 1) return DifferentYearComparison(thisPeriod, comparePeriod);
            else if (thisPeriod.Year == comparePeriod.Year) return SameTransitionTypeComparison(thisPeriod, comparePeriod);
            else return DifferentYearComparison(thisPeriod, comparePeriod);
        }

        /// <summary>
        /// Callers pass only different years; equal years throw.
        /// </summary>
        private int DifferentYearComparison(Period thisPeriod, Period comparePeriod)
        {
            if (thisPeriod.Year > comparePeriod.Year) return ThisHigher;
            else if (thisPeriod.Year < comparePeriod.Year) return ThisLower;
            else throw new ArgumentException($"Cannot compare period years: {this} and {comparePeriod}");
        }

        private int SameTransitionTypeComparison(Period thisPeriod, Period comparePeriod)
        {
            // Position within a year: each half follows its last quarter, and FY comes last. H1
            // against Q3 gives 2 versus 3, so H1 sorts first.
            List<string> sortedPeriods = new List<string>() { PeriodTypeRelations.Quarter.PeriodTypeString + "1",
                                                              PeriodTypeRelations.Quarter.PeriodTypeString + "2",
                                                              PeriodTypeRelations.Half.PeriodTypeString + "1",
                                                              PeriodTypeRelations.Quarter.PeriodTypeString + "3",
                                                              PeriodTypeRelations.Quarter.PeriodTypeString + "4",
                                                              PeriodTypeRelations.Half.PeriodTypeString + "2",
                                                              PeriodTypeRelations.FiscalYear.PeriodTypeString};
            string thisPeriodCompareString = thisPeriod.IsAnnual ? thisPeriod.PeriodType : thisPeriod.PeriodType + thisPeriod.PeriodNumber;
            int orderOfThisPeriod = sortedPeriods.FindIndex(x => x == thisPeriodCompareString);
            string comparePeriodCompareString = comparePeriod.IsAnnual ? comparePeriod.PeriodType : comparePeriod.PeriodType + comparePeriod.PeriodNumber;
            int orderOfComparePeriod = sortedPeriods.FindIndex(x => x == comparePeriodCompareString);

            // A type and number pair missing from the list throws rather than sorting.
            if (orderOfThisPeriod < 0 || orderOfComparePeriod < 0) throw new ArgumentException($"Cannot compare period numbers: {this} and {comparePeriod}");

            return orderOfThisPeriod.CompareTo(orderOfComparePeriod);
        }

        private void LoadPeriodWithString(string periodString, DateTime? endDate = null)
        {
            // Checked first so the index and Substring calls below stay in range.
            if (periodString.Length < MinimumPeriodStringLength) throw new InvalidPeriodException($"The period string \"{periodString}\" should contain at least {MinimumPeriodStringLength} characters");

            PeriodString = periodString;
            EndDate = endDate;

            // Order matters: PeriodType must be set before IsAnnual, the number check (via
            // PeriodsInYear) and the transition check (S only on non-annual periods).
            PeriodType = LoadPeriodType(periodString);
            // Annual strings skip this and keep PeriodNumber 5.
            if (!IsAnnual) LoadPeriodNumber();
            LoadYear();

            TransitionPeriodType = LoadTransitionPeriodType();
        }

        private string LoadPeriodType(string periodString)
        {
            string periodType = null;

            //Find period:
            if (periodString.StartsWith(PeriodTypeRelations.FiscalYear.PeriodTypeString))
            {
                periodType = PeriodTypeRelations.FiscalYear.PeriodTypeString;
            }
            else if (periodString.StartsWith(PeriodTypeRelations.Quarter.PeriodTypeString))
            {
                periodType = PeriodTypeRelations.Quarter.PeriodTypeString;
            }
            else if (periodString.StartsWith(PeriodTypeRelations.Half.PeriodTypeString))
            {
                periodType = PeriodTypeRelations.Half.PeriodTypeString;
            }
            else
            {
                throw new InvalidPeriodException($@"The period string ""{periodString}"" does not contain a valid period type. (Valid Periods: FY, Q, H.");
            }

            return periodType;
        }

        private void LoadYear()
        {
            // The last four characters, so "Q1-2019" gives "2019". A short year such as "Q1-201"
            // leaves "-201", which the separator check rejects.
            string yearString = PeriodString.Substring(PeriodString.Length - YearStringLength);

            if (yearString.Contains(PeriodSeperator))
            {
                throw new InvalidPeriodException($@"The year number ({yearString}) from the period ({PeriodString}) is not valid. " +
                    $@"The year must be a sequence of {YearStringLength} numeric digits.");
            }

            try
            {
                // Four characters never exceed Int16's range (9999 < 32767), so only
                // FormatException is expected.
                Year = Int16.Parse(yearString);
            }
            catch (FormatException e)
            {
                throw new InvalidPeriodException($@"The year number ({yearString}) could not be properly loaded from the period ({PeriodString}).", e);
            }
        }

        private void LoadPeriodNumber()
        {
            // One character only, so "Q4-2019" gives 4.
            string periodNumberString = PeriodString[PeriodNumberIndex].ToString();

            try
            {
                PeriodNumber = Int16.Parse(periodNumberString);
            }
            catch (FormatException e)
            {
                throw new InvalidPeriodException($@"The period number ({periodNumberString}) could not be properly loaded from the period ({PeriodString}).", e);
            }

            CheckPeriodNumber(PeriodNumber);
        }

        private void CheckPeriodNumber(int periodNumber)
        {
            // Reads the property, not the argument, so PeriodNumber must already hold the value.
            // Quarters pass 1–4 and halves pass 1–2.
            if (PeriodNumber > PeriodsInYear || PeriodNumber <= 0)
            {
                throw new InvalidPeriodException($"The period number ({PeriodNumber}) is not valid for {PeriodType} periods. " +
                    $"The period number should be < than {PeriodsInYear} and > 0.");
            }
        }

        private string LoadTransitionPeriodType()
        {
            char transitionType = PeriodString[PeriodTypeCharPosition];

            // "FY2019" has '2' here and "Q1-2019" has '-', both meaning no transition.
            if (!Char.IsLetter(transitionType)) return "";

            string transitionTypeString = transitionType.ToString();

            if (transitionTypeString.Equals("T")) return "T";
            if (transitionTypeString.Equals("C")) return "C";
            // S on an FY period falls through to the throw, as with "FYS2021".
            if (transitionTypeString.Equals("S") && !IsAnnual) return "S";

            // Any other letter, as in "Q1X-2019", throws.
            throw new InvalidPeriodException($@"The period string ""{PeriodString}"" does not contain a valid transition period type at the 3rd character placement." +
                System.Environment.NewLine +
                System.Environment.NewLine +
                $"Given transition period type: {transitionTypeString}." +
                "Valid transition period types: T, C, S (for non-annual periods).");
        }
    }
}
