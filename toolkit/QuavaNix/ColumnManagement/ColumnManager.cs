/*
 * Builds an index of a worksheet's header row. Each header cell becomes a title, a period or an
 * added column, and the class answers period and date lookups against that index. Reload fills the
 * dictionaries in a fixed order: headers, a reverse map by column number, reapplied scratchwork
 * columns, the sub-year layout, parent/annual links between periods, and start/end date maps. The
 * lookup methods read these shared dictionaries and return null when a period or column is not on
 * the sheet. Several of them resolve a computed Period back to the instance held in the header
 * maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GardaNia;
using QuavaNix.Construct;
using QuavaNix.Exceptions;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.ColumnManagement.Constants;
using XlInterface;

namespace QuavaNix.ColumnManagement
{
    /// <summary>
    /// Holds the column index for one StandardWorksheet. It is rebuilt from the sheet whenever
    /// Reload runs.
    /// </summary>
    public class ColumnManager
    {
        /// <summary>
        /// Number of scratchwork columns appended after the last period column. For example, if the
        /// last period is in column 30, the scratch area is columns 31 to 50.
        /// </summary>
        public const int ScratchAreaColumnOffset = 20;


        private readonly LanvoraWorkbook lanvoraWorkbook;
        /// <summary>
        /// Every recognised header column (titles, periods and added columns), keyed by column
        /// object and mapped to its header cell.
        /// </summary>
        public virtual Dictionary<Column, IRange> ColumnHeaders { get; set; } = new Dictionary<Column, IRange>();
        /// <summary>
        /// Only the period columns from ColumnHeaders, with the same header cells.
        /// </summary>
        public virtual Dictionary<Period, IRange> PeriodHeaders { get; set; } = new Dictionary<Period, IRange>();
        /// <summary>
        /// A list per date, because several periods can share an end date, such as a final quarter
        /// and its fiscal year.
        /// </summary>
        public Dictionary<DateTime, List<Period>> PeriodEndDateToPeriod { get; private set; } = new Dictionary<DateTime, List<Period>>();
        public Dictionary<Period, Tuple<DateTime, DateTime>> PeriodToStartAndEndDate { get; private set; } = new Dictionary<Period, Tuple<DateTime, DateTime>>();
        /// <summary>
        /// Reverse of ColumnHeaders by sheet column number. It is rebuilt in LoadBaseColumnData and
        /// extended by AddScratchworkColumns.
        /// </summary>
        private Dictionary<int, Column> headersByColumnNumber;
        private readonly bool allowSCTransitionPeriodTypes;
        /// <summary>
        /// Stays null until AddScratchworkColumns runs. Reload only recreates scratch columns when
        /// this list is non-empty.
        /// </summary>
        private List<AddedColumn> scratchworkColumns;
        private List<AddedColumn> addedColumns = new List<AddedColumn>();

        /// <summary>
        /// Loads everything at once through Reload, so construction throws the same exceptions as
        /// loading: no header row, duplicate periods, unsupported S/C periods, or an unknown
        /// sub-year layout.
        /// </summary>
        public ColumnManager(StandardWorksheet standardWorksheet, bool allowSCTransitionPeriodTypes = false)
        {
            this.allowSCTransitionPeriodTypes = allowSCTransitionPeriodTypes;
            StandardWorksheet = standardWorksheet;
            lanvoraWorkbook = standardWorksheet.LanvoraWorkbook;
            Reload();
        }

        public StandardWorksheet StandardWorksheet { get; }
        /// <summary>
        /// Set by LoadSubYearPeriodTypes. For a mixed Q and H layout it is left null, and
        /// SubYearsToYear is -1.
        /// </summary>
        [Obsolete("Not applicable for QHFY (i.e. Hybrid) models")]
        public virtual string SubYearType { get; private set; }

        [Obsolete("Not applicable for QHFY (i.e. Hybrid) models")]
        public virtual int SubYearsToYear { get; private set; }
        public PeriodLayout PeriodLayout { get; private set; }

        /// <summary>
        /// Resolves the workbook's MrqPeriod identifier through the header lookup. It is null when
        /// no header carries that identifier.
        /// </summary>
        public Period MostRecentPeriod
        {
            get
            {
                var mrq = lanvoraWorkbook.Meta.MrqPeriod;
                return GetPeriodByIdentifierString(mrq);
            }
        }

        /// <summary>
        /// Counts days from 1899-12-31. Serial 1 gives 1900-01-01, and serial 61 is reduced to 60,
        /// giving 1900-03-01.
        /// </summary>
        public static DateTime ExcelDateToDateTime(double serialDate)
        {
            if (serialDate > 59) serialDate -= 1;  // Excel/Lotus 2/29/1900 bug
            return new DateTime(1899, 12, 31).AddDays(serialDate);
        }

        /// <summary>
        /// Reads the cell of the MO_Common_QEndDate named range, shifted by ChangeColumns to the
        /// given column. The text is parsed as a date first, then as an Excel serial number. The
        /// result is null when the range is missing, the cell is empty, or neither parse succeeds.
        /// </summary>
        public DateTime? GetPeriodEndDate(int columnNumber)
        {
            const string lrOffsetRangeName = "MO_Common_QEndDate";
            var lrOffset = lanvoraWorkbook.Workbook.GetRangeByName(lrOffsetRangeName);
            var endDateCell = lrOffset?.ChangeColumns(columnNumber);
            var endDateCellValue = endDateCell?.Value;
            if (endDateCellValue != null)
            {
                var endDateCellString = endDateCellValue.ToString();
                if (DateTime.TryParse(endDateCellString, out var endDateCellDate)) return endDateCellDate;
                double endDateCellDouble;
                // Check if it's a date or number
                if (double.TryParse(endDateCellString, out endDateCellDouble)) return ExcelDateToDateTime(endDateCellDouble);
            }
            return null;
        }

        /// <summary>
        /// Collects the periods that make up one year ending at the given period. An annual period
        /// stands alone. A Transition period, or a null period, gives an empty list.
        /// </summary>
        public List<Period> GetLastTwelveMonths(Period period)
        {
            var lastTwelveMonths = new List<Period>();
            if (period == null) return lastTwelveMonths;
            // A period without an end date is swapped for the header instance with the same
            // identifier string.
            if (!period.EndDate.HasValue)
                period = GetPeriodByIdentifierString(period.PeriodString);
            if (period.TransitionPeriodType == TransitionPeriod.Transition)
                return lastTwelveMonths;
            if (period.IsAnnual)
            {
                lastTwelveMonths.Add(period);
                return lastTwelveMonths;
            }

            // Walks left from the period's own column, so offset 0 includes the period itself.
            // Columns of other period types, such as FY columns between quarters, are skipped
            // without counting. For example, Q3 with four periods per year collects Q3 and then
            // the three same-type columns to its left.
            var periodsInYear = period.PeriodsInYear;
            var periodsFound = 0;
            var offset = 0;
            while (periodsFound < periodsInYear)
            {
                var nextPeriodColumn = GetHeaderCellByPeriod(period).Column - offset;
                // Stops at the first working column rather than reading title columns.
                if (nextPeriodColumn < StandardWorksheet.FirstWorkingColumnNumber) break;
                var nextPeriod = GetPeriodByColumnNumber(nextPeriodColumn);
                if (nextPeriod != null && nextPeriod.PeriodType == period.PeriodType)
                {
                    // A Transition period of the same type ends the walk, so the year cannot reach
                    // across it.
                    if (nextPeriod.TransitionPeriodType == TransitionPeriod.Transition)
                        break;
                    lastTwelveMonths.Add(nextPeriod);
                    periodsFound++;
                }
                offset++;
            }
            // A partial year is never returned: fewer periods than PeriodsInYear empties the list.
            if (lastTwelveMonths.Count < period.PeriodsInYear)
                lastTwelveMonths.Clear();

            return lastTwelveMonths;
        }

        ///  This method DOES NOT GUARANTEE that the returned period is in the worksheet's ColumnManager
        ///  If that period is not in the ColumnManager, use the GetPeriodByColumnNumber method instead and then
        ///  perform any manipulations from the returned period in question.
        public virtual Period GetRelativePeriod(PeriodRelation periodRelation, Period period)
        {
            // Only the two same-period-one-year-apart relations are handled; any other relation
            // throws. The shifted Period is resolved through its string form, so the result is
            // null when that year's column is absent.
            int yearOffset;
            switch (periodRelation)
            {
                case PeriodRelation.SamePeriodNextYear:
                    yearOffset = 1;
                    break;
                case PeriodRelation.SamePeriodPreviousYear:
                    yearOffset = -1;
                    break;
                default:
                    throw new ColumnManagerException($"Period Relation of {periodRelation} is not supported");
            }
            var sourcePeriod = new Period(period.Year + yearOffset, period.PeriodType, period.PeriodNumber, "", null);
            return GetPeriodByIdentifierString(sourcePeriod.ToString());
        }

        /// <summary>
        /// This overload of the GetRelativePeriod method allows you to get a relative period where the basePeriod and the result
        /// can have different types (offset must still be an integer)
        /// </summary>
        public virtual Period GetRelativePeriod(Period basePeriod, int offset, string targetPeriodType)
        {
            // Converts the base period to the target type first, then applies the offset in that
            // type. It is null if no header has the target type or the conversion has no rule.
            var targetPeriod = GetPeriodWithTargetPeriodType(basePeriod, targetPeriodType);
            if (targetPeriod != null)
                return GetRelativePeriod(targetPeriod, offset);
            else
                return null;
        }

        /// <summary>
        /// This overload of the GetRelativePeriod method allows you to get a relative period where the basePeriod and the result
        /// both have the same period type.
        /// </summary>
        public virtual Period GetRelativePeriod(Period basePeriod, int offset)
        {
            // Returns a period only if the offset period is a key of PeriodHeaders. The header
            // instance is then fetched by identifier, so callers get the loaded object with its
            // links and end date.
            if (basePeriod == null) return null;
            var offsetPeriod = CalculateOffsetPeriod(basePeriod, offset);
            if (PeriodHeaders.ContainsKey(offsetPeriod))
            {
                return GetPeriodByIdentifierString(offsetPeriod.Identifier);
            }

            return null;
        }

        /// <summary>
        /// Shifts a period by a signed number of same-type periods and keeps its transition type.
        /// The remainder keeps the sign of the offset, and the division truncates toward zero
        /// before Math.Floor sees it. A single wrap step then normalises the period number.
        /// </summary>
        private Period CalculateOffsetPeriod(Period basePeriod, int offset)
        {
            var newPeriodNumber = basePeriod.PeriodNumber;
            var newFiscalYear = basePeriod.Year;
            var periodsInYear = basePeriod.PeriodsInYear;

            var allPeriodsOffset = offset % periodsInYear;
            // Whole years only. For example, offset 8 on quarters (4 per year) moves 2 years and
            // keeps the period number.
            if (allPeriodsOffset == 0)
            {
                var yearOffset = (offset / periodsInYear);
                newFiscalYear = basePeriod.Year + yearOffset;
            }
            else
            {
                // Here |offset| is never a multiple of periodsInYear. For example, Q1-2021 with
                // offset -5 gives remainder -1 and year shift -1, so period number 0 in 2020,
                // which wraps below to Q4-2019.
                if(Math.Abs(offset) > periodsInYear)
                {
                    newPeriodNumber += allPeriodsOffset;
                    newFiscalYear += (int)Math.Floor((double)(offset / periodsInYear));
                }
                else
                {
                    newPeriodNumber += offset;
                }
                // Because |remainder| is less than periodsInYear, one wrap is enough. For example,
                // Q1-2021 with offset -3 gives period number -2, which becomes 2 in 2020, so
                // Q2-2020.
                if (newPeriodNumber <= 0)
                {
                    newPeriodNumber += periodsInYear;
                    newFiscalYear -= 1;
                }
                else if (newPeriodNumber > periodsInYear)
                {
                    newPeriodNumber -= periodsInYear;
                    newFiscalYear += 1;
                }
            }

            var relativePeriod = new Period(newFiscalYear, basePeriod.PeriodType, newPeriodNumber, basePeriod.TransitionPeriodType);

            
            
            return relativePeriod;
        }

        /// <summary>
        /// Builds the plain, T, S and C variants of the same year, type and number, and yields
        /// those present in PeriodHeaders. The result is deferred, so it is evaluated when
        /// enumerated.
        /// </summary>
        public IEnumerable<Period> GetExistingPeriods(Period basePeriod)
        {
            var allPeriods = new List<Period>();
            // A transitional base period is rebuilt without a transition argument, so the first
            // candidate is the plain variant.
            var standardPeriodToCompare = basePeriod.IsTransition ? new Period(basePeriod.Year, basePeriod.PeriodType, basePeriod.PeriodNumber) : basePeriod;
            allPeriods.Add(standardPeriodToCompare);
            allPeriods.Add(new Period(basePeriod.Year, basePeriod.PeriodType, basePeriod.PeriodNumber, TransitionPeriod.Transition));
            allPeriods.Add(new Period(basePeriod.Year, basePeriod.PeriodType, basePeriod.PeriodNumber, TransitionPeriod.Stub));
            allPeriods.Add(new Period(basePeriod.Year, basePeriod.PeriodType, basePeriod.PeriodNumber, TransitionPeriod.Combination));

            return PeriodHeaders.Keys.Intersect(allPeriods);
        }

        /// <summary>
        /// An unknown identifier falls through to column 0. The header row is read from column 1,
        /// so column 0 has no entry and the result is null.
        /// </summary>
        public Period GetPeriodByIdentifierString(string identifierString)
        {
            var matchingIdentifier = GetHeaderCellByIdentifierString(identifierString);
            var matchingColumn = matchingIdentifier?.Column;
            return GetPeriodByColumnNumber(matchingColumn ?? 0);
        }

        public virtual Period GetPeriodByColumnNumber(int columnNumber)
        {
            var column = GetColumnByColumnNumber(columnNumber);
            // Titles and added columns sit in the same map, so a non-period column number also
            // yields null.
            return column != null && column is Period foundPeriod ? foundPeriod : null;
        }

        public virtual Column GetColumnByColumnNumber(int columnNumber)
        {
            return headersByColumnNumber.ContainsKey(columnNumber) ? headersByColumnNumber[columnNumber] : null;
        }
        
        public virtual IRange GetHeaderCellByPeriod(Period period)
        {
            return ColumnHeaders.ContainsKey(period) ? ColumnHeaders[period] : null;
        }

        public virtual IRange GetHeaderCellByColumn(Column column)
        {
            return ColumnHeaders.ContainsKey(column) ? ColumnHeaders[column] : null;
        }

        /// <summary>
        /// A linear scan over all headers. When nothing matches, FirstOrDefault gives a default
        /// pair whose Value is null.
        /// </summary>
        public virtual IRange GetHeaderCellByIdentifierString(string identifierString)
        {
            var result = ColumnHeaders.Where(h => h.Key.Identifier == identifierString).FirstOrDefault();
            return result.Value;
        }
        
        /// <summary>
        /// The order matters. Base data replaces all dictionaries, so scratch columns must be
        /// re-added afterwards. PeriodLayout must be set before sub-periods are linked, because
        /// linking switches on it. Mappings read the loaded period headers last.
        /// </summary>
        public virtual void Reload()
        {
            LoadBaseColumnData();
            LoadScratchworkColumns();
            LoadSubYearPeriodTypes();
            LoadSubAndTransitionPeriodInfo();
            LoadMappings();
        }

        private void LoadBaseColumnData()
        {
            // Discards previous results, so any references a caller holds to the old dictionaries
            // stop reflecting the sheet.
            ColumnHeaders = new Dictionary<Column, IRange>();
            PeriodHeaders = new Dictionary<Period, IRange>();
            addedColumns = new List<AddedColumn>();
            headersByColumnNumber = new Dictionary<int, Column>();

            var columnHeaderRow = this.StandardWorksheet.GetCommonColumnHeaderRange();

            if (columnHeaderRow != null)
            {
                // Widens the header range from column 1 to the column of the sheet's last data
                // cell, so that title columns and trailing cells are included.
                columnHeaderRow = columnHeaderRow.ChangeColumns(1, this.StandardWorksheet.Worksheet.GetLastDataCell().Column);
                IterateAllColumns(columnHeaderRow);
            }
            else
            {
                throw new ColumnManagerException($"Unable to properly read the period header row ({LanvoraNames.WorksheetStructure.WorkingRange.PeriodColumnIndexRow}) for worksheet {StandardWorksheet.Name}");
            }

            LoadReverseColumnHeaders();
            
        }

        /// <summary>
        /// Classifies each header cell and fills ColumnHeaders and PeriodHeaders. Duplicate periods
        /// are reported only after the whole row has been scanned.
        /// </summary>
        private void IterateAllColumns(IRange columnHeaderRow)
        {
            var periodColumnsWithErrors = new List<string>();
            foreach (var headerCell in columnHeaderRow.GetCells())
            {
                var column = headerCell.Column;
                var value = headerCell.Value?.ToString();
                // Title columns are those below the first working column, capped at column 3. For
                // example, with first working column 5, columns 1 and 2 are titles; with 2, only
                // column 1 is.
                if (column < (this.StandardWorksheet.FirstWorkingColumnNumber >= 3 ? 3 : this.StandardWorksheet.FirstWorkingColumnNumber))
                {
                    // title - at most two columns
                    var title = new Title(headerCell, this);
                    ColumnHeaders.Add(title, headerCell);

                }
                else if (!string.IsNullOrEmpty(value) && Period.IsValidPeriodString(value))
                {
                    // The end date is read from the MO_Common_QEndDate row in the same column
                    // before the Period is built.
                    var endDate = GetPeriodEndDate(column);
                    var period = new Period(headerCell, this, endDate);
                    // Duplicate detection uses Period equality. The worksheet name is recorded
                    // once, and the exception follows after the loop.
                    if(ColumnHeaders.ContainsKey(period))
                    {
                        //note: we can only throw the exception once all headerCells are enumerated.
                        if (!periodColumnsWithErrors.Contains(headerCell.Worksheet?.Name))
                            periodColumnsWithErrors.Add(headerCell.Worksheet?.Name);
                    }
                    else
                    {
                        ColumnHeaders.Add(period, headerCell);
                        PeriodHeaders.Add(period, headerCell);
                    }
                }
            }
            
            if (periodColumnsWithErrors.Any())
            {
                throw new ColumnManagerException("2.2.2", "Duplicate Periods",
                    $"Error: There are duplicates of the same period in row {columnHeaderRow.Row} of the {String.Join(",", periodColumnsWithErrors)} worksheet(s).",
                    $"Solution: You cannot have duplicate period headers. Please remove any duplicate periods in row {columnHeaderRow.Row} on all {String.Join(",", periodColumnsWithErrors)} worksheet(s).");
            }

            if (PeriodHeaders.Count > 0)
            {
                var headerRowNumber = columnHeaderRow.Row;
                // scratchwork column numbers start after the last period column
                var scratchworkStartColumnNumber = PeriodHeaders.Last().Value.Column + 1;
                // anything in the header that isn't a period needs to be marked as a column with no period
                var nonPeriodHeaderCells = columnHeaderRow.GetCells().ToList().Where(headerCell => {
                    // Only cells left of the scratch area that were not already classified become
                    // AddedColumns, including cells with empty or unrecognised headers between
                    // periods.
                    return headerCell.Column < scratchworkStartColumnNumber 
                    && !ColumnHeaders.Any(col => col.Value.Column == headerCell.Column);
                });
                foreach (var nonPeriodHeaderCell in nonPeriodHeaderCells)
                {
                    // The identifier is taken before the column is added to addedColumns, so
                    // numbering runs AddedColumn_1, AddedColumn_2, and so on in column order.
                    var identifier = GetUniqueAddedColumnIdentifier();
                    var newColumn = new AddedColumn(nonPeriodHeaderCell, identifier, this);
                    addedColumns.Add(newColumn);
                    ColumnHeaders.Add(newColumn, nonPeriodHeaderCell);
                }
            }
            
            // we allow stub periods and transition periods on the selected column of HFY, when loading a HFY model from FSCY
            if (!allowSCTransitionPeriodTypes)
            {
                // Stub and Combination periods are rejected unless the constructor flag allows
                // them; plain and Transition periods always pass.
                var unsupportedTransitionPeriods = PeriodHeaders.Keys.Where(period => period.TransitionPeriodType == TransitionPeriod.Stub || period.TransitionPeriodType == TransitionPeriod.Combination);
                if (unsupportedTransitionPeriods.Count() > 0)
                {
                    var outputTransitionPeriods = string.Join(", ", unsupportedTransitionPeriods.Select(period => period.PeriodString));

                    throw new InvalidTransitionPeriodTypeException($"\n\nThe following periods contain unsupported S or C transition types: " +
                        $"{outputTransitionPeriods}. \n\nCurrently, REAS only supports normal (e.g. Q1-2020 or FY2021) and T (e.g. Q1T-2020 or FYT2021) period types. Please consult the Model Specs Fiscal Year End Changes guidelines on Google Docs for more information");
                }
            }
        }

        /// <summary>
        /// Registers ScratchAreaColumnOffset header cells right of the last period column as
        /// AddedColumns in both ColumnHeaders and headersByColumnNumber. Each column number can be
        /// added to headersByColumnNumber only once per load, so this belongs after a fresh load.
        /// </summary>
        public void AddScratchworkColumns()
        {
            scratchworkColumns = new List<AddedColumn>();

            var headerRow = this.StandardWorksheet.GetCommonColumnHeaderRange();
            // With no periods, the list stays empty and a later Reload will not recreate scratch
            // columns.
            if (PeriodHeaders.Count <= 0)
                return;

            var headerRowNumber = headerRow.Row;
            var scratchworkStartColumnNumber = PeriodHeaders.Last().Value.Column + 1;

            var scratchworkEndColumnNumber = scratchworkStartColumnNumber + ScratchAreaColumnOffset - 1; // the Excel column numbering starts at 1

            var scratchworkRange = this.StandardWorksheet.Worksheet.GetRange(headerRowNumber, scratchworkStartColumnNumber, headerRowNumber, scratchworkEndColumnNumber);
            if (scratchworkRange == null)
                return;
            foreach (var headerCell in scratchworkRange.GetCells())
            {
                // Called before the column is added to scratchworkColumns, so identifiers count up
                // from ScratchworkColumn_1.
                var identifier = GetUniqueScratchworkColumnIdentifier();
                var newColumn = new AddedColumn(headerCell, identifier, this);
                scratchworkColumns.Add(newColumn);
                ColumnHeaders.Add(newColumn, headerCell);
                headersByColumnNumber.Add(headerCell.Column, newColumn);
            }
        }

        private void LoadScratchworkColumns()
        {
            // Skipped on the first load from the constructor, because the list is still null. Only
            // a manager that had scratch columns gets them back after Reload.
            if (scratchworkColumns == null || scratchworkColumns.Count == 0)
                return;
            
            AddScratchworkColumns();
        }

        /// <summary>
        /// Each header cell comes from one row, so its column number is unique and Add does not
        /// collide.
        /// </summary>
        private void LoadReverseColumnHeaders()
        {
            foreach (var columnHeader in ColumnHeaders)
            {
                headersByColumnNumber.Add(columnHeader.Value.Column, columnHeader.Key);
            }
        }

        /// <summary>
        /// Gives the finest sub-year type of the layout: quarters for QFY and QHFY, halves for HFY.
        /// Any other layout throws.
        /// </summary>
        public string GetMostNestedPeriodType()
        {
            if (PeriodLayout == PeriodLayout.QFY || PeriodLayout == PeriodLayout.QHFY)
                return "Q";

            if (PeriodLayout == PeriodLayout.HFY)
                return "H";

            throw new ColumnManagerException($"ColumnManager does not know how to handle sub-year type {this.PeriodLayout}");
        }

        /// <summary>
        /// Sets SubYearType, SubYearsToYear and PeriodLayout from the distinct types of all
        /// non-annual periods. A sheet with only annual periods throws.
        /// </summary>
        private void LoadSubYearPeriodTypes()
        {
            var subYearHeaders = PeriodHeaders
                .Where(p => !p.Key.IsAnnual)
                .Select(p => p.Key);

            if(subYearHeaders.Any() == false)
            {
                throw new ColumnManagerException("Cannot load ColumnManager with no sub-year types");
            }

            var subYearSymbols = subYearHeaders.Select(p => p.PeriodType);
            var distinctSubYearTypes = subYearSymbols.Distinct();

            // A single sub-year type must be Q or H; any other single type throws.
            if (distinctSubYearTypes.Count() == 1)
            {
                var singleSubyearPeriodType = subYearSymbols.First();

                if (singleSubyearPeriodType == "Q")
                {
                    this.SubYearType = "Q";
                    this.SubYearsToYear = LanvoraWorkbookExtensions.SubyearTypes.Quarters.NumberOfPeriods;
                    this.PeriodLayout = PeriodLayout.QFY;
                }
                else if (singleSubyearPeriodType == "H")
                {
                    this.SubYearType = singleSubyearPeriodType;
                    this.SubYearsToYear = LanvoraWorkbookExtensions.SubyearTypes.HalfYears.NumberOfPeriods;
                    this.PeriodLayout = PeriodLayout.HFY;
                }
                else
                    throw new ColumnManagerException($"ColumnManager does not know how to handle sub-year type of " + singleSubyearPeriodType);
            }
            else if (distinctSubYearTypes.Count() == 2 && distinctSubYearTypes.Contains("Q") && distinctSubYearTypes.Contains("H"))
            {
                this.SubYearType = null;
                this.SubYearsToYear = -1;
                this.PeriodLayout = PeriodLayout.QHFY;
            }
            else
            {
                throw new ColumnManagerException($"ColumnManager does not know how to handle sub-year types of " + string.Join(", ", distinctSubYearTypes));
            }

        }

        /// <summary>
        /// Links sub-year periods to their parents and annual periods. It works on sorted period
        /// keys and relies on the sort placing each sub-period before the period that contains it.
        /// Periods left in a buffer after the last containing period stay unlinked.
        /// </summary>
        private void LoadSubAndTransitionPeriodInfo()
        {
            var subYearBuffer = new List<Period>();
            var quarterBuffer = new List<Period>();
            var headerPeriods = PeriodHeaders.Keys.ToList();
            headerPeriods.Sort();
            foreach (var period in headerPeriods)
            {
                switch (PeriodLayout)
                {
                    case PeriodLayout.QFY:
                    case PeriodLayout.HFY:
                        // In a single-type layout, sub-year periods accumulate until the next
                        // annual period, which takes them as SubPeriods. Both the buffered periods
                        // and the annual period itself get AnnualPeriod set to that annual period.
                        if (period.IsAnnual == false)
                        {
                            subYearBuffer.Add(period);
                            continue;
                        }

                        period.SubPeriods.AddRange(subYearBuffer);
                        period.SubPeriods.ForEach(p => p.ParentPeriod = period);
                        period.SubPeriods.ForEach(p => p.AnnualPeriod = period);
                        period.AnnualPeriod = period;
                        subYearBuffer.Clear();
                        break;
                    case PeriodLayout.QHFY:
                        // In the QHFY layout, quarters wait for the next half, and halves wait for
                        // the next year. A year assigns AnnualPeriod through ContainedPeriods
                        // rather than only its direct SubPeriods.
                        if (period.PeriodType == "Q")
                        {
                            quarterBuffer.Add(period);
                        }
                        else if (period.PeriodType == "H")
                        {
                            subYearBuffer.Add(period);
                            period.SubPeriods.AddRange(quarterBuffer);
                            period.SubPeriods.ForEach(p => p.ParentPeriod = period);
                            quarterBuffer.Clear();
                        }
                        else
                        {
                            period.SubPeriods.AddRange(subYearBuffer);
                            period.SubPeriods.ForEach(p => p.ParentPeriod = period);
                            period.ContainedPeriods.ForEach(p => p.AnnualPeriod = period);
                            period.AnnualPeriod = period;
                            subYearBuffer.Clear();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds both date maps. Periods whose end date cannot be found get no entry in either
        /// map.
        /// </summary>
        private void LoadMappings()
        {
            PeriodToStartAndEndDate = new Dictionary<Period, Tuple<DateTime, DateTime>>();
            PeriodEndDateToPeriod = new Dictionary<DateTime, List<Period>>();
            foreach (var header in PeriodHeaders)
            {
                // Prefers the period's own end date, then the MO_Common_QEndDate cell;
                // DateTime.MinValue marks that neither exists.
                var currentPeriodEndDate = header.Key.EndDate ?? GetPeriodEndDate(header.Value.Column) ?? DateTime.MinValue;

                if (currentPeriodEndDate > DateTime.MinValue)
                {
                    var fiscalPeriodDaysRange = lanvoraWorkbook.Workbook.GetRangeByName(LanvoraNames.ModelStructure.NamedRange.MO_Common_FPDays)
                        .ChangeColumns(header.Value.Column);

                    // An error value in the fiscal-period-days cell stops loading with the cell's
                    // address in the message.
                    if (fiscalPeriodDaysRange.HasError)
                    {
                        throw new InvalidFiscalPeriodDayException($"Please fix the error in " + fiscalPeriodDaysRange.GetAddress(false, false, false, true));
                    }
                    
                    if (double.TryParse(fiscalPeriodDaysRange?.Value?.ToString(), out double currentPeriodDays))
                    {
                        // The start date counts the end date as a day of the period. For example,
                        // an end of 2021-03-31 with 90 days gives a start of 2021-01-01.
                        var currentPeriodStartDate = currentPeriodEndDate.AddDays(-currentPeriodDays + 1);

                        if (PeriodEndDateToPeriod.ContainsKey(currentPeriodEndDate))
                        {
                            PeriodEndDateToPeriod[currentPeriodEndDate].Add(header.Key);
                        }
                        else
                        {
                            PeriodEndDateToPeriod.Add(currentPeriodEndDate, new List<Period> { header.Key });
                        }

                        PeriodToStartAndEndDate.Add(header.Key, new Tuple<DateTime, DateTime>(currentPeriodStartDate, currentPeriodEndDate));
                    } else
                    {
                        //we need to add an empty value for invalid columns so that getter methods can work without checking if the key exists
                        PeriodToStartAndEndDate.Add(header.Key, new Tuple<DateTime, DateTime>(new DateTime(), new DateTime()));
                    }
                }
            }
        }

        private string GetUniqueAddedColumnIdentifier()
        {
            return $"AddedColumn_{this.addedColumns.Count + 1}";
        }
        private string GetUniqueScratchworkColumnIdentifier()
        {
            return $"ScratchworkColumn_{this.scratchworkColumns.Count + 1}";
        }

        /// <summary>
        /// Converts a period to a representative period of another type. It returns null when no
        /// header has the target type, or when the pair of types has no rule. Results other than
        /// the period itself and its AnnualPeriod are new Period objects, not header instances.
        /// </summary>
        private Period GetPeriodWithTargetPeriodType(Period period, string targetPeriodType)
        {
            if (PeriodHeaders.Keys.Any(p => p.PeriodType == targetPeriodType))
            {
                if (targetPeriodType == period.PeriodType)
                    return period;
                if (targetPeriodType == PeriodTypeRelations.FiscalYear.PeriodTypeString)
                    return period.AnnualPeriod;
                if (targetPeriodType == PeriodTypeRelations.Quarter.PeriodTypeString)
                {
                    // A half maps to its last quarter: H1 gives Q2, and H2 gives Q4.
                    if (period.PeriodType == PeriodTypeRelations.Half.PeriodTypeString)
                        return new Period(period.Year, LanvoraWorkbookExtensions.SubyearTypes.Quarters.SubyearPrefix, period.PeriodNumber == 1 ? 2 : 4);
                    // A fiscal year maps to the quarter numbered Quarters.NumberOfPeriods in the
                    // same year.
                    if (period.PeriodType == PeriodTypeRelations.FiscalYear.PeriodTypeString)
                        return new Period(period.Year, LanvoraWorkbookExtensions.SubyearTypes.Quarters.SubyearPrefix, LanvoraWorkbookExtensions.SubyearTypes.Quarters.NumberOfPeriods);
                }
                else if (targetPeriodType == PeriodTypeRelations.Half.PeriodTypeString)
                {
                    // Quarters 1 and 2 map to H1; every other quarter number maps to H2.
                    if (period.PeriodType == PeriodTypeRelations.Quarter.PeriodTypeString)
                        return new Period(period.Year, LanvoraWorkbookExtensions.SubyearTypes.HalfYears.SubyearPrefix, period.PeriodNumber < 3 ? 1 : 2);
                    // A fiscal year maps to the half numbered HalfYears.NumberOfPeriods in the
                    // same year.
                    if (period.PeriodType == PeriodTypeRelations.FiscalYear.PeriodTypeString)
                        return new Period(period.Year, LanvoraWorkbookExtensions.SubyearTypes.HalfYears.SubyearPrefix, LanvoraWorkbookExtensions.SubyearTypes.HalfYears.NumberOfPeriods);
                }
            }
            return null;
        }
    }
}
