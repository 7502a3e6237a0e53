using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.NamesManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using ResearchUtilities.TimeSeriesUnitsTool;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using XlInterface;
using System.ComponentModel;
using ResearchUtilities.TimeSeriesUnitsTool.Constructs;
using MdsRequests.Auth;
using App = MdsRequests.Auth.App;
using MdsRequests.MdsPricing;
using MdsRequests.MdsTimeSeriesDefaultUnitStrings;

namespace ResearchUtilities.RowCategorization
{
    /*
  |-----------------------------------------------------------------|
  | Property name | Type |             Description                  |
  |-----------------------------------------------------------------|
  | IsPercentage             |  bool  |                            |
  | IsRatio             |  bool  |                                 |
  | IsTime             |  bool  |                                  |
  | IsDate             |  bool  |                                  |
  | IsCumulative   |  bool  | If the row contains cumulative keywords      |
  | IsAvg          |  bool  |                                          |
  | IsPointInTimeBoP | bool | If the row contains beginning of the period keywords |
  | IsShareCount  | bool |  If the row contains `MM shares` keyword        |
  | IsSameStore  | bool | If the row contains keywords like same store or same-store |
  | IsPointInTimeEoP | bool | if the points between all years are almost equal, |
  |  |  |   Or there are pseudo points in between years where the sum of subperiods is not equal to the annual period |
  | IsIntervalOverTimePeriod | bool | The sum of subperiods is equal to the annual period and is not a pseudopoint in time |
  | IsPseudoSum10%Delta | bool | The sum of subperiods is within 10% of the annual period and is not a pseudopoint in time |
  | IsPseudoSum25%Delta | bool | The sum of subperiods is within 25% of the annual period and is not a pseudopoint in time |
  | IsParentZeroOrNull | bool | if all the periods have value zero or null |
  | IsParentHasNoSubPeriodWithValue | bool | if all the periods with value have zero subperiods  |
  | IsParentHasOneSubPeriodWithValue| bool |   if all the periods with value have one subperiod |
  | IsEmptyRow | bool |   if all the periods are empty or no value |
  | IsLtm | bool |   if row has a LTM keyword |
  | IsMixOfEoPAndInterval | bool |   if row has sums nearly equal and other years are either interval or Eop |
  | Uncategorized | bool |   if row doesnt match up with any criteria listed above |
  |-----------------------------------------------------------------|
    */

    /// <summary>
    /// Discovers the category of rows in the workbook
    /// and passes each row with its category to the given action
    /// </summary>
    public class RowCategorizationTool
    {
        ITimeSeriesUnitsFinder unitDiscoverer;
        private readonly Action<IRange, string> doAction;
        private LanvoraWorkbook lanvoraWorkbook;
        private Dictionary<string, StandardWorksheet> worksheets;
        readonly int minYearsCount;
        /// <summary>
        /// This is the column read by MrpIsDollarFormat. It is fixed at construction.
        /// </summary>
        readonly int mrpColumn;
        /// <summary>
        /// The keyword lists are matched by substring against lowercased text, so entries must stay
        /// lowercase.
        /// </summary>
        readonly List<string> avgKeywords = new List<string> { "average", "avg" };
        /// <summary>
        /// The leading spaces require a word break before the abbreviation, so the letters inside a
        /// longer word don't match.
        /// </summary>
        readonly List<string> beginningOfPeriodKeywords = new List<string> { " bop", "(bop)", " beg of period", " beg. of period", "beginning of period" };
        readonly List<string> percentageKeywords = new List<string> { "%", "bps" };
        readonly List<string> cumulativeKeywords = new List<string> { "cumulative", "ytd", "year to date", "year-to-date" };
        /// <summary>
        /// These categories are looked up first in DiscoverTypeOfRow, by the row's first name
        /// starting with "MO". They override every format and value check, but only for rows that
        /// reach CategorizeRow.
        /// </summary>
        readonly Dictionary<string, string> PredeterminedRowCategories = new Dictionary<string, string>
        {
            {"MO_KPI_DIO", "IsRatio"},
            {"MO_KPI_DPO", "IsRatio"},
            {"MO_KPI_CCC", "IsRatio"},
            {"MO_KPI_DSO", "IsRatio"},
            {"MO_VA_StockPrice", "IsRatio"},
            {"MO_VA_MarketCap", "IsRatio"},
            {"MO_VA_EV", "IsRatio"},
            {"MO_VA_StockPrice_Avg", "IsRatio"},
            {"MO_VA_StockPrice_TradingCurrency", "IsRatio"},
            {"MO_VA_StockPrice_High", "IsRatio"},
            {"MO_VA_StockPrice_Low", "IsRatio"},
            {"MO_VA_StockPrice_EoP", "IsRatio"},

            {"MO_RIS_ShareCount_WAB", "IsAvg"},
            {"MO_RIS_ShareCount_WAD_Adj", "IsAvg"},
            {"MO_RIS_ShareCount_WAD", "IsAvg"},

            {"MO_RIS_ShareCount_EoPB", "IsPointInTimeEoP"},
            {"MO_SCA_ShareCount_CoverPage", "IsPointInTimeEoP"},

            {"MO_CFS_Balance_Begin", "IsPointInTimeBoP"},
            {"MO_CCFS_Balance_Begin", "IsPointInTimeBoP"},

            {"MO_CCFS_NetChange", "IsCumulative"},
            {"MO_CCFS_Sup_CashInterest", "IsCumulative"},
            {"MO_CCFS_Sup_CashTax", "IsCumulative"},
        };

        /// <summary>
        /// These are rows already reported with a section category, so the per-sheet pass skips
        /// them on the Model sheet. The list is never cleared, so it grows across calls on the same
        /// instance.
        /// </summary>
        private List<int> categorizedBySectionRows = new List<int>();

        // The section headers with the category type of their rows, and the names of the rows that end the section
        // Order matters here.
        private (string sectionHeaderName, string type, string[] possibleLastRowsName)[] sectionCategory = new (string, string, string[])[]
        {
            ("MO_Section_BalanceSheet", "IsPointInTimeEoP", null), 
            ("MO_Section_CashFlowStatement", "IsIntervalOverTimePeriod",new string[]{ "MO_CFS_NetChange"}), 
            ("MO_Section_RevisedIncomeStatement", "IsIntervalOverTimePeriod",new string[]{"MO_RIS_NI_NONGAAP_Diluted", "MO_RIS_NI_GAAP_Diluted", "MO_RIS_NI_GAAP_Basic", "MO_RIS_NI_ContinOp", "MO_RIS_DilutedNetIncreaseNetAssets" }),
            ("MO_Section_CumulativeCashFlowStatement", "IsCumulative", new string[]{ "MO_CCFS_NetChange" }),
            ("MO_Section_IncomeStatement", "IsIntervalOverTimePeriod", null),
        };

        public RowCategorizationTool(LanvoraWorkbook lanvoraWorkbook, Action<IRange, string> actionMethod,
            ITimeSeriesUnitsFinder unitsFinder = null, int minYearsCount = 1)
        {
            this.lanvoraWorkbook = lanvoraWorkbook;
            worksheets = new Dictionary<string, StandardWorksheet>();
            // When no finder is passed, a default one is built, and it reads App.Jwt at
            // construction time.
            unitDiscoverer = unitsFinder ??
                new TimeSeriesUnitsFinder(App.Jwt.Get(), new MdsUnits(), new MdsTimeSeriesDefaultUnitStrings());
            doAction = actionMethod;
            // This is the number of years that must match before the value checks (EoP, interval,
            // pseudo sum) return true.
            this.minYearsCount = minYearsCount;
            mrpColumn = lanvoraWorkbook.Meta.MrqColumnNumber;
            // Dictionary.Add throws if a supplemental worksheet's key equals the model's name.
            FillWorksheetList();
        }

        private string GetUnitType(IRange row)
        {
            // Returns null when the finder has no unit data. The type is lowercased, so callers
            // compare with "percentage", "ratio" and "time".
            var unitMetadata = unitDiscoverer.GetUnitDataForRow(row, lanvoraWorkbook.NamesManager.GetModelRowNamesByRow(row.Row))?.unitMetadata;
            return unitMetadata?.Unit?.UnitType.ToLower();
        }

        /// <summary>
        /// The tolerance loosens as the expected value grows. For |expected| &lt; 10, 4.996 vs
        /// 5.004 both round to 5.00 and match. Below 100, 42.26 vs 42.34 both give 42.3. At 100 or
        /// more, 250.4 matches 250 but 250.6 does not.
        /// </summary>
        private bool IsNumberSimilarEnough(decimal value, decimal expectedValue)
        {
            // Compare with fewer decimal points the larger the number is
            const MidpointRounding roundingOption = MidpointRounding.AwayFromZero;
            bool passRoundTest;
            var expectedValueAbs = Math.Abs(expectedValue);
            if (expectedValueAbs < 10)
            {
                passRoundTest = Math.Round(value, 2, roundingOption) == Math.Round(expectedValue, 2, roundingOption);
            }
            else if (expectedValueAbs < 100)
            {
                passRoundTest = Math.Round(value, 1, roundingOption) == Math.Round(expectedValue, 1, roundingOption);
            }
            else
            {
                passRoundTest = Math.Round(value, roundingOption) == Math.Round(expectedValue, roundingOption);
            }
            return passRoundTest;
        }

        /// <summary>
        /// With isMrp, the start period itself is used if it is annual, and a sub period starts
        /// from its annual period. Without isMrp, the search always steps back at least one year.
        /// Empty years (including formula zeros) are skipped, and the result is null when no
        /// earlier year has a value.
        /// </summary>
        private static Period GetNonEmptyPreviousAnnualPeriod(Period period, IRange row, bool isMrp)
        {
            var previousPeriod = isMrp ? (period.IsAnnual ? period : period.GetPreviousAnnualPeriod()) : period.GetPreviousAnnualPeriod();
            while (previousPeriod != null && IsCellEmpty(previousPeriod.GetRowCell(row.Row)))
            {
                previousPeriod = previousPeriod.GetPreviousAnnualPeriod();
            }
            return previousPeriod;
        }

        /// <summary>
        /// This steps back until a year has a non-empty last sub period and at least two sub
        /// periods with value. Returns null when no year qualifies.
        /// </summary>
        private static Period GetNonEmptyPreviousAnnualPeriodWithNonEmptyLastSubPeriodWithMoreThanOneSubPeriod(Period period, IRange row, bool isMrp)
        {
            var previousNonEmptyPeriod = GetNonEmptyPreviousAnnualPeriod(period, row, isMrp);
            if (previousNonEmptyPeriod == null)
            {
                return null;
            }

            var previousSubPeriods = previousNonEmptyPeriod.SubPeriods;
            // The null and count tests must come first: HasMoreThanOneSubPeriodWithValue
            // enumerates SubPeriods without checking them.
            while (!(previousSubPeriods != null && previousSubPeriods.Count != 0 &&
                     !IsCellEmpty(previousSubPeriods[previousSubPeriods.Count - 1].GetRowCell(row.Row)) &&
                     HasMoreThanOneSubPeriodWithValue(previousNonEmptyPeriod, row)))
            {
                // isMrp is false here so the search moves to an earlier year instead of returning
                // the same one.
                previousNonEmptyPeriod = GetNonEmptyPreviousAnnualPeriod(previousNonEmptyPeriod, row, false);
                if (previousNonEmptyPeriod == null)
                {
                    return null;
                }

                previousSubPeriods = previousNonEmptyPeriod.SubPeriods;
            }

            return previousNonEmptyPeriod;
        }

        /// <summary>
        /// Same as above but without the last-sub-period condition. The year needs at least two sub
        /// periods with value.
        /// </summary>
        private static Period GetNonEmptyPreviousAnnualPeriodWithMoreThanTwoSubPeriod(Period period, IRange row, bool isMrp)
        {
            var previousNonEmptyPeriod = GetNonEmptyPreviousAnnualPeriod(period, row, isMrp);
            if (previousNonEmptyPeriod == null)
            {
                return null;
            }

            var previousSubPeriods = previousNonEmptyPeriod.SubPeriods;
            while (!(previousSubPeriods != null && previousSubPeriods.Count != 0 &&
                     HasMoreThanOneSubPeriodWithValue(previousNonEmptyPeriod, row)))
            {
                previousNonEmptyPeriod = GetNonEmptyPreviousAnnualPeriod(previousNonEmptyPeriod, row, false);
                if (previousNonEmptyPeriod == null)
                {
                    return null;
                }

                previousSubPeriods = previousNonEmptyPeriod.SubPeriods;
            }

            return previousNonEmptyPeriod;
        }

        private static bool HasMoreThanOneSubPeriodWithValue(Period period, IRange row)
        {
            int numSubPeriodsWithValue = 0;
            foreach (var ssp in period.SubPeriods)
            {
                if (!IsCellEmpty(ssp.GetRowCell(row.Row)))
                {
                    numSubPeriodsWithValue++;
                }
            }
            return numSubPeriodsWithValue > 1;
        }

        /// <summary>
        /// A formula that evaluates to 0 counts as empty, but a typed 0 counts as a value.
        /// </summary>
        private static bool IsCellEmpty(IRange cell)
        {
            if (cell.Value == null) { return true; }
            var val = cell.Value.ToString();
            return val == "" || (cell.HasFormula && val == "0");
        }

        /// <summary>
        /// Compares magnitudes, so a sign flip still passes. For value 200 at 0.1, the range is 180
        /// to 220. A value of 0 accepts only 0.
        /// </summary>
        private bool IsInRange(decimal valueToCheck, decimal value, decimal intervalPercentage)
        {
            value = Math.Abs(value);
            valueToCheck = Math.Abs(valueToCheck);
            // true if value to check is within the given percentage of the value
            decimal boundaryRange = value * intervalPercentage;
            return valueToCheck >= value - boundaryRange && valueToCheck <= value + boundaryRange;
        }

        /// <summary>
        /// Null or unparsable sub period cells add 0, because TryParse leaves 0 on failure. The
        /// annual cell must be non-null. Callers only pass annual periods found non-empty.
        /// </summary>
        private (decimal, decimal) CalculateSubPeiordSum(IRange row, Period annualPeriod)
        {
            decimal subPeriodSum = default;
            foreach (var ssp in annualPeriod.SubPeriods)
            {
                var subPeriodCell = ssp.GetRowCell(row.Row);
                if (subPeriodCell.Value != null)
                {
                    decimal.TryParse(subPeriodCell.Value.ToString(), out var subPeriodValue);
                    subPeriodSum += subPeriodValue;
                }
            }

            decimal.TryParse(annualPeriod.GetRowCell(row.Row).Value.ToString(), out var annualPeriodValue);
            return (subPeriodSum, annualPeriodValue);
        }

        private bool ColumnAContainsKeywords(IRange row, params string[] keywords)
        {
            // Matching is by lowercase substring, so the keywords must be lowercase.
            var rowDescription = row.ChangeColumns(1).Value;
            if (rowDescription != null)
            {
                var s = rowDescription.ToString().ToLower();
                foreach (var k in keywords)
                {
                    if (s.Contains(k))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool UnitStringContainsKewords(IRange row, params string[] keywords)
        {
            var unitString = TimeSeriesUnitsFinder.GetUnitStringFromColumnA(row);
            if (unitString != null)
            {
                foreach (var k in keywords)
                {
                    if (unitString.ToLower().Contains(k))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void FillWorksheetList()
        {
            foreach (var sws in lanvoraWorkbook.StandardSupplementalWorksheets)
            {
                worksheets.Add(sws.Key, sws.Value);
            }

            worksheets.Add(lanvoraWorkbook.Model.Name, lanvoraWorkbook.Model);
        }

        /// <summary>
        /// Zero or unparsable sub periods are ignored. Returns true when every filled sub period
        /// repeats the annual value, and such a year is not counted as EoP evidence.
        /// </summary>
        bool AreAllSubPeriodsEqualToAnnualPeriod(IRange row, List<Period> subPeriods, decimal annualPeriodDecimal)
        {
            foreach (var subPeriod in subPeriods)
            {
                decimal.TryParse(subPeriod.GetRowCell(row.Row).Value?.ToString(), out var subPeriodDecimal);
                if (subPeriodDecimal != 0 && subPeriodDecimal != annualPeriodDecimal)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A method that organizes a policy for BuildType and sub function calls,
        /// Given the type of build policy and proper givenRows if applicable,
        /// Call a function that discovers and categorizes a range of cells For a sheet or a workbook
        /// </summary>
        /// <param name="policy">BuildPolicy object instance, type and a list of given rows</param>
        public void Categorize(BuildPolicy policy)
        {
            switch (policy.Type)
            {
                case BuildType.BuildForEntireWorkbook:
                    CategorizeEntireWorkbook();
                    break;
                case BuildType.BuildForEntireWorkbookExceptGivenRows:
                    CategorizeEntireWorkbookExceptGivenRows(policy.GivenRows);
                    break;
                case BuildType.BuildForGivenRows:
                    CategorizeForGivenRows(policy.GivenRows);
                    break;
                default:
                    throw new NotSupportedException("Please provide a valid Build Policy for RowCategorizationTool.");
            }
        }

        /// <summary>
        /// Categorize entire selected workbook,
        /// Go through each worksheet in the self.worksheet and perform the categorizeRow function 
        /// on each row in the sheet's entire working range
        /// </summary>
        private void CategorizeEntireWorkbook()
        {
            // Go through the special sections
            foreach (var s in sectionCategory)
                CategorizeSection(s.sectionHeaderName, s.type, s.possibleLastRowsName);

            // Go through the rest of the rows
            foreach (var sheet in worksheets.Values)
            {
                // categorizedBySectionRows is filled by the section pass above, so that pass must
                // run first.
                var rows = sheet.GetEntireWorkingRange().EnumerableRows.ToList();
                var rowsToCheck = rows;
                // The skip matches by row number alone, so it is applied only to the sheet named
                // "Model".
                if (sheet.Name == "Model")
                    rowsToCheck = rows.Where(r => categorizedBySectionRows.All(x => x != r.Row)).ToList();
                foreach (var row in rowsToCheck)
                {
                    CategorizeRow(row, sheet);
                }
            }
        }

        /// <summary>
        /// Performs the categorizeRow function on each row in each sheet of self.worksheets
        /// except for the rows in the specified list of given rows.
        /// </summary>
        /// <param name="givenRows">All rows to not Categorize and print category to output column</param>
        private void CategorizeEntireWorkbookExceptGivenRows(List<string> givenRows)
        {
            // Go through the special sections
            foreach (var s in sectionCategory)
                CategorizeSection(s.sectionHeaderName, s.type, s.possibleLastRowsName);

            // Go through the rest of the rows
            foreach (var sheet in worksheets.Values)
            {
                var rows = sheet.GetEntireWorkingRange().EnumerableRows.ToList();
                var rowsToCheck = rows;
                if (sheet.Name == "Model")
                    rowsToCheck = rows.Where(r => categorizedBySectionRows.All(x => x != r.Row)).ToList();
                // Keeps only rows that carry none of the given names, and only those are
                // categorized. Given rows inside a predetermined section are still reported by the
                // section pass above.
                var rowsToNotCategorize = rowsToCheck.Where(r => !r.GetAllRowNames().Intersect(givenRows).Any()).ToList();
                foreach (var row in rowsToNotCategorize)
                {
                    CategorizeRow(row, sheet);
                }
            }
        }

        /// <summary>
        /// A function that takes each string name in list of names and marshals it to the row in the workbook
        /// and categorizes the rows that are in the allowed worksheets
        /// </summary>
        /// <param name="rowNames">List of String names for given MO rows</param>
        private void CategorizeForGivenRows(List<string> rowNames)
        {
            // Names whose row is outside the allowed sheets are dropped here, so this path never
            // reaches the throw in Categorize(List<IRange>).
            var ranges = rowNames.Select(n => lanvoraWorkbook.Workbook.GetRangeByName(n)).Where(row => worksheets.ContainsKey(row.Worksheet.Name));
            Categorize(ranges.ToList());
        }

        /// <summary>
        /// Takes a list of ranges and categorizes each of these rows that start at 1st column
        /// Rows in a predetermined section get the section's category, the rest are passed to CategorizeRow
        /// </summary>
        /// <param name="ranges">List of the ranges of the IRange object</param>
        public void Categorize(List<IRange> ranges)
        {
            // check if all the allowed sheets are selected
            if (ranges.Any(r => !worksheets.ContainsKey(r.Worksheet.Name)))
            {
                throw new NotSupportedException($"Range selected is not in allowed worksheets. We support this function in {string.Join(",", worksheets.Keys)}");
            }

            // Moving to column 1 makes each range one row. Single throws if a given range spans
            // more than one row.
            var rows = ranges.Select(r => r.ChangeColumns(1));
            // This caches each section's end row for this call, so each section's end is resolved
            // only once.
            var rowWithCategoryTypeAndLastRow = new Dictionary<string, (int firstRow, int lastRow, string workSheetName)>();
            foreach (var rowRange in rows)
            {
                var row = rowRange.EnumerableRows.Single();
                var sheet = worksheets[rowRange.Worksheet.Name];
                if (!CategorizeRowInPredeterminedSection(row, sheet, rowWithCategoryTypeAndLastRow))
                {
                    CategorizeRow(row, sheet);
                }
            }
        }

        private bool CategorizeRowInPredeterminedSection(IRange row, StandardWorksheet standardWorksheet, Dictionary<string, (int firstRow, int lastRow, string worksheetName)> sectionLastRowWithSameRowType)
        {
            // When no header is found, row 1's names are checked, and they normally match no
            // section.
            var sectionHeaderRowNumber = RangeTools.FindPreviousSectionHeader(row.Row, standardWorksheet);
            // Find the section name. Note the row name might be library wide or local to this worksheet
            var sectionHeaderNames = standardWorksheet.Worksheet.GetCell(sectionHeaderRowNumber, 1).GetLibraryWideRowNames();
            // SingleOrDefault throws if the header row carries two section names from
            // sectionCategory. No match gives a null name.
            var (sectionHeaderName, typeOfSection, possibleLastRows) = sectionCategory.SingleOrDefault(x => {return sectionHeaderNames.Contains(x.sectionHeaderName); });
            if (sectionHeaderName == null)
            {
                return false;
            }

            var lastRowInSection = FindLastRowInSectionWithSameRowType(sectionHeaderName, possibleLastRows, sectionLastRowWithSameRowType);
            // The end row itself is included. Rows below it fall back to value-based
            // categorization.
            if (row.Row > lastRowInSection)
            {
                return false;
            }

            doAction(row, typeOfSection);
            categorizedBySectionRows.Add(row.Row);
            return true;
        }

        private int FindLastRowInSectionWithSameRowType(string sectionHeaderName, string[] possibleLastRows, Dictionary<string, (int firstRow, int lastRow, string workSheetName)> sectionLastRowWithSameRowType)
        {
            // Use the last row already found for this section
            if (sectionLastRowWithSameRowType.TryGetValue(sectionHeaderName, out var lastRowName))
            {
                return lastRowName.lastRow;
            }

            var sectionRange = lanvoraWorkbook.Workbook.GetRangeByName(sectionHeaderName);
            var sectionStartRow = sectionRange.Row;
            var sectionWorksheetName = sectionRange.Worksheet.Name;

            int lastRowInSection;
            if (possibleLastRows == null)
            {
                // Use default last row in section
                var sectionSheet = worksheets[sectionWorksheetName];
                lastRowInSection = RangeTools.FindLastRowOfSectionOrEndOfWorksheet(sectionStartRow, sectionSheet);
            }
            else
            {
                // The earliest end row among the names that exist wins. For example, end names on
                // rows 80 and 78 give 78. Names not defined in the workbook are ignored, and if
                // none exist the section runs to the next header.
                var existingLastRows = possibleLastRows.Where(name => lanvoraWorkbook.Workbook.CheckNameExists(name)).Select(name => lanvoraWorkbook.Workbook.GetRangeByName(name).Row).ToList();
                lastRowInSection = existingLastRows.Any()
                    ? existingLastRows.Min()
                    : RangeTools.FindLastRowOfSectionOrEndOfWorksheet(sectionStartRow, worksheets[sectionWorksheetName]);
            }

            // Save them so we don't have to continue look for teh same values
            sectionLastRowWithSameRowType.Add(sectionHeaderName, (sectionStartRow, lastRowInSection, sectionWorksheetName));
            return lastRowInSection;
        }

        private void CategorizeSection(string sectionHeader, string categoryType, string[] lastRowName = null)
        {
            var sectionRowRange = RangeTools.GetRowsInSection(sectionHeader, lanvoraWorkbook);
            if (sectionRowRange == null)
            {
                return;
            }

            // Print Category Type
            foreach (var row in sectionRowRange.EnumerableRows)
            {
                // Only data rows get the section category, and each is identified against the
                // Model sheet.
                if (StandardWorksheetRows.RowIdentifier.IdentifyAndCreateStandardWorksheetRow(row, lanvoraWorkbook.Model) is StandardWorksheetRows.DataRow)
                {
                    if (lastRowName != null)
                    {
                        var rowMoNames = row.GetLibraryWideRowNames();
                        // The first data row carrying an end name stops the loop. That row and
                        // everything below are left to the per-row pass.
                        if (lastRowName.Any(n => rowMoNames.Contains(n))) { break; }
                    }
                    doAction(row, categoryType);
                    categorizedBySectionRows.Add(row.Row);
                }
            }
        }

        /// <summary>
        /// If the row is a data row, discovers its type
        /// and passes the row and its type to the action.
        /// </summary>
        /// <param name="row">A row from the current row range selector</param>
        /// <param name="sheet">Standard Worksheet</param>
        private void CategorizeRow(IRange row, StandardWorksheet sheet)
        {
            // Rows that are not data rows get no action at all.
            if (StandardWorksheetRows.RowIdentifier.IdentifyAndCreateStandardWorksheetRow(row, sheet) is StandardWorksheetRows.DataRow)
            {
                var dataType = DiscoverTypeOfRow(row, sheet);
                doAction(row, dataType);
            }
        }

        /// <summary>
        /// Returns a string suggesting the type of the row
        /// Uses custom heuristic by passing the row argument into a subfunction
        /// to discover the data type of the given row
        /// </summary>
        /// <param name="row">Row is the selected range with a specific mo values in column 1 and a range in row</param>
        public string DiscoverTypeOfRow(IRange row, StandardWorksheet sheet)
        {
            // The first non-null result wins, so the order of these checks decides the category:
            // predetermined names, then format and keywords, then rows with too few values, then
            // value patterns.
            string rowCategory = null;
            rowCategory = GetEdgeCasesRowCategory(row, sheet);
            if (rowCategory != null)
            {
                return rowCategory;
            }

            rowCategory = DiscoverTypeOfFormatBasedRow(row, sheet);
            if (rowCategory != null)
            {
                return rowCategory;
            }

            rowCategory = DiscoverTypeOfInsufficientValueRow(row, sheet);
            if (rowCategory != null)
            {
                return rowCategory;
            }

            rowCategory = DiscoverTypeOfValueBasedRow(row, sheet);
            if (rowCategory != null)
            {
                return rowCategory;
            }

            return "Uncategorized";
        }

        /// <summary>
        /// Returns a string suggesting the type of the row
        /// Function that checks if there is a match for the given row in
        /// the list of formatBasedCheck is true it returns that corresponding datatype.
        /// It returns it in order
        /// </summary>
        /// <param name="row">Row is the selected range with a specific mo values in column 1 and a range in row</param>
        /// <returns>String value that checks for the type of the row </returns>

        public string DiscoverTypeOfFormatBasedRow(IRange row, StandardWorksheet sheet)
        {
            // Percentage is tested before ratio, so a unit string with both "%" and "/" is
            // reported as a percentage.
            if (IsPercentage(row))
            {
                return "IsPercentage";
            }

            if (IsRatio(row))
            {
                return "IsRatio";
            }

            if (IsTime(row))
            {
                return "IsTime";
            }

            if (IsDate(row))
            {
                return "IsDate";
            }

            // The keyword checks run before any value check, so a keyword in column A decides the
            // category even when the values suggest another.
            if (IsCumulative(row))
            {
                return "IsCumulative";
            }

            if (IsAvg(row, sheet))
            {
                return "IsAvg";
            }

            if (IsPointInTimeBoP(row))
            {
                return "IsPointInTimeBoP";
            }

            if (IsShareCount(row))
            {
                return "IsShareCount";
            }

            if (IsSameStore(row))
            {
                return "IsSameStore";
            }

            return null;
        }

        /// <summary>
        /// Passes row through a series of checks on the values of the annual periods and their sub periods
        /// Checks whether the row is a LTM row, a mix of point in time and interval, an interval,
        /// a point in time EoP, a forecast interval, a pseudo point in time EoP, a pseudo sum or a newly added row
        /// If none of those are found it returns null
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        public string DiscoverTypeOfValueBasedRow(IRange row, StandardWorksheet sheet)
        {
            // All four results are computed up front, even when only the LTM result will be used.
            var isPointInTimeEop = IsPointInTimeEoP(row, sheet);
            var isIntervalOverTimePeriod = IsIntervalOverTimePeriod(row, sheet);
            var isLtmRow = IsLtm(row);
            var isMrpFormatedInDollar = MrpIsDollarFormat(row);

            // && binds tighter than ||, so an LTM row is reported as LTM whenever either value
            // pattern holds.
            if (isPointInTimeEop && isLtmRow || isIntervalOverTimePeriod && isLtmRow)
            {
                return "IsLtm";
            }

            if (isPointInTimeEop && isIntervalOverTimePeriod)
            {
                return "IsMixOfEoPAndInterval";
            }

            // A dollar format on the MRP cell blocks the plain interval and EoP results, leaving
            // the row to the checks below.
            if (isIntervalOverTimePeriod && !isMrpFormatedInDollar)
            {
                return "IsIntervalOverTimePeriod";
            }

            if (isPointInTimeEop && !isMrpFormatedInDollar)
            {
                return "IsPointInTimeEoP";
            }

            if (IsForecastPeriodAnInterval(row, sheet))
            {
                return "IsIntervalOverTimePeriod";
            }

            if (IsPseudoPointInTimeEoP(row, sheet))
            {
                return "IsPsuedoPointInTimeEoP";
            }

            // The 10% band is tested before 25%, so a row within both gets the tighter label.
            if (IsPseudoSum(row, sheet, 0.1m))
            {
                return "IsPseudoSum10%Delta";
            }

            if (IsPseudoSum(row, sheet, 0.25m))
            {
                return "IsPseudoSum25%Delta";
            }

            if (IsNewAddedRow(row, sheet))
            {
                return "IsNewAddedRow";
            }

            return null;
        }

        private bool MrpIsDollarFormat(IRange row)
        {
            return row.ChangeColumns(mrpColumn).NumberFormat.ToString().Contains("$");
        }

        /// <summary>
        /// Checks in order for the cases where the row does not have enough values to be categorized by its values,
        /// such as parents that are zero or null, parents with no or one sub period with value, and empty rows.
        /// Returns the string that matches the first case found, else null.
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        public string DiscoverTypeOfInsufficientValueRow(IRange row, StandardWorksheet sheet)
        {
            if (IsParentZeroOrNull(row, sheet))
            {
                return "IsParentZeroOrNull";
            }

            // n = 0 is tested before n = 1. A row with no annual values never gets here, because
            // IsParentZeroOrNull already returns true for it.
            if (IsParentHasNSubPeriodWithValues(row, sheet, 0))
            {
                return "IsParentHasNoSubPeriodWithValue";
            }

            if (IsParentHasNSubPeriodWithValues(row, sheet, 1))
            {
                return "IsParentHasOneSubPeriodWithValue";
            }

            if (IsEmptyRow(row, sheet))
            {
                return "IsEmptyRow";
            }

            return null;
        }


        /// <summary>
        /// Function that checks if the row is a percentage
        /// It checks the unit string for percentage keywords, else the unit type,
        /// else loops through the given row and checks each cell for a % number format
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        /// <returns>Returns a boolean value depending if the row has a percent value</returns>
        private bool IsPercentage(IRange row)
        {
            // A unit string in column A decides alone. If it is present without "%" or "bps", the
            // row is not a percentage even when the unit type or a cell format says otherwise.
            var unitString = TimeSeriesUnitsFinder.GetUnitStringFromColumnA(row);
            if (unitString != null)
            {
                unitString = unitString.ToLower();
                return percentageKeywords.Any(unitString.Contains);
            }
            else if (GetUnitType(row) == "percentage")
            {
                return true;
            }
            else
            {
                // A single cell formatted with "%" is enough.
                foreach (var cell in row.GetCells())
                {
                    if (cell.NumberFormat != null && cell.NumberFormat.ToString().Contains('%'))
                    {
                        return true;
                    }
                }
            }
            return false;            
        }

        /// <summary>
        /// Function that checks is the row contains the let or word per
        /// function converts the row into lower string case and checks 
        /// if it has the keyword per, or if the unit string or unit type is a ratio
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        ///  <returns>Returns a boolean value depending if the row has per</returns>
        private bool IsRatio(IRange row)
        {
            var rowDescription = row.ChangeColumns(1).Value;
            // The spaces around "per" stop matches inside longer words.
            if (rowDescription != null && rowDescription.ToString().ToLower().Contains(" per "))
            {
                return true;
            }

            var unitString = TimeSeriesUnitsFinder.GetUnitStringFromColumnA(row);
            // Any "/" in the unit string marks a ratio, except strings containing "a/d".
            if (unitString != null && unitString.ToLower().Contains("/") && !unitString.ToLower().Contains("a/d"))
            {
                return true;
            }

            return GetUnitType(row) == "ratio";
        }

        /// <summary>
        /// Function that check if the unit type of the row is time
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        ///  <returns>Returns a boolean value depending if the row has time</returns>
        private bool IsTime(IRange row)
        {
            return GetUnitType(row) == "time";
        }

        /// <summary>
        /// Function that checks if the unit string of the row contains date keyword
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        ///  <returns>Returns a boolean value depending if the row has date</returns>

        private bool IsDate(IRange row)
        {
            var unitString = TimeSeriesUnitsFinder.GetUnitStringFromColumnA(row);
            if (unitString != null && unitString.ToLower().Contains("date"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Function checks if the particular row is an average component
        /// Function takes the rows and converts the value into the lower string 
        /// and checks if the string contains the average keyword.
        /// Function also checks on all the annual periods if the formula is an average function or not
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        ///  <returns>Returns a boolean value depending if the row has avg</returns>
        private bool IsAvg(IRange row, StandardWorksheet sheet)
        {
            // check if there is keyword
            var rowDescription = row.ChangeColumns(1).Value;
            if (rowDescription != null)
            {
                var rowDescriptionLowerCase = rowDescription.ToString().ToLower();
                if (avgKeywords.Any(rowDescriptionLowerCase.Contains))
                {
                    return true;
                }
            }

            // check past formula
            var annualPeriod = sheet.ColumnManager.MostRecentPeriod.AnnualPeriod;
            while (annualPeriod != null)
            {
                if (annualPeriod.GetRowCell(row.Row).HasFormula && annualPeriod.GetRowCell(row.Row).Formula.ToString().ToLower().StartsWith("=average"))
                {
                    return true;
                }

                annualPeriod = annualPeriod.GetPreviousAnnualPeriod();
            }

            return false;
        }

        /// <summary>
        /// Checks if the row is a share count.
        /// If the row has the eop keyword it is not a share count.
        /// Otherwise the row is a share count if it has the shares outstanding keyword
        /// or its unit string has the keyword mm shares
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        ///  <returns>Returns a boolean value depending if the row is a share count</returns>

        private bool IsShareCount(IRange row)
        {

            // "eop" is checked first, so EoP share counts fall through to the later checks.
            if (ColumnAContainsKeywords(row, "eop"))
            {
                return false;
            }

            if (ColumnAContainsKeywords(row, "shares outstanding"))
            {
                return true;
            }

            if (UnitStringContainsKewords(row, "mm shares"))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Checks if the row has same store or same-store keywords.
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>  
        /// <returns>Returns a boolean value depending if the row has a same store or same-store keyword</returns>   
        private bool IsSameStore(IRange row)
        {
            return ColumnAContainsKeywords(row, "same store", "same-store");
        }

        /// <summary>
        /// Checks if the row has cumulative or ytd or year to date or year-to-date.
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>  
        /// <returns>Returns a boolean value depending if the row has cumulative or ytd or year to date or year-to-date</returns>  
        private bool IsCumulative(IRange row)
        {
            // "non-cumulative" must be checked first because it contains "cumulative".
            if (ColumnAContainsKeywords(row, "non-cumulative"))
            {
                return false;
            }

            if (ColumnAContainsKeywords(row, cumulativeKeywords.ToArray()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the particular row is an point in time beginning of the period component
        /// Function takes the rows and converts the value into the lower string 
        /// and checks if the string containes keywords of beginning of period
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        ///  <returns>Returns a boolean value depending if the row has keywords of beginning of period</returns>
        private bool IsPointInTimeBoP(IRange row)
        {
            var rowDescription = row.ChangeColumns(1).Value;
            if (rowDescription != null)
            {
                var rowDescriptionLowerCase = rowDescription.ToString().ToLower();
                return beginningOfPeriodKeywords.Any(rowDescriptionLowerCase.Contains);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if the row has psuedo point in time EOP(End of period)
        /// Counts the years where the last sub period is similar to the fy value
        /// and the years where it is not within 10% of the fy value.
        /// This occurs where there is cumulative (ytd) values in some years
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        /// <returns>Returns a boolean value depending if the row has same values in one year then different values in another year</returns> 
        private bool IsPseudoPointInTimeEoP(IRange row, StandardWorksheet sheet)
        {
            // Unlike IsPointInTimeEoP, a year whose last sub period is more than 10% off does not
            // end the scan; it is counted. For example, 3 matching years and 2 far-off years give
            // true.
            var numberOfYearCheck = 0;
            var numberOfPseudoPointsInYear = 0;
            var annualPeriod = GetNonEmptyPreviousAnnualPeriodWithNonEmptyLastSubPeriodWithMoreThanOneSubPeriod(sheet.ColumnManager.MostRecentPeriod, row, true);
            while (annualPeriod != null)
            {
                List<Period> subPeriods = annualPeriod.SubPeriods;
                Column lastSubPeriodColumn = subPeriods[subPeriods.Count - 1];
                // Both cells are non-empty here, because the period search only returns such
                // years.
                decimal.TryParse(lastSubPeriodColumn.GetRowCell(row.Row).Value.ToString(), out var lastSubPeriodDecimal);
                decimal.TryParse(annualPeriod.GetRowCell(row.Row).Value.ToString(), out var annualPeriodDecimal);

                if (IsNumberSimilarEnough(lastSubPeriodDecimal, annualPeriodDecimal))
                {
                    if (!AreAllSubPeriodsEqualToAnnualPeriod(row, subPeriods, annualPeriodDecimal))
                    {
                        numberOfYearCheck++;
                    }
                }
                else if (!IsInRange(lastSubPeriodDecimal, annualPeriodDecimal, 0.1m))
                {
                    numberOfPseudoPointsInYear++;
                }
                // isMrp must be false so each call moves to an earlier year. With true, an annual
                // period would be returned again and the loop would never end.
                annualPeriod = GetNonEmptyPreviousAnnualPeriodWithNonEmptyLastSubPeriodWithMoreThanOneSubPeriod(annualPeriod, row, false);
            }

            return numberOfYearCheck >= minYearsCount && numberOfPseudoPointsInYear < numberOfYearCheck;
        }

        /// <summary>
        /// Checks if the row contains a point in time end of period value (eop)
        /// It checks the description for end of period keywords, else
        /// it compares the latest sub period value to the year end period value
        /// if the are both similar then it counts the year
        /// The check is done for all year end periods and if no year is outside 10% it returns true else false
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        ///  <returns>Returns a boolean value depending if the row has same point in time values in one year then different values in another year</returns>
        private bool IsPointInTimeEoP(IRange row, StandardWorksheet sheet)
        {
            var rowDescription = row.ChangeColumns(1).Value;
            if (rowDescription != null)
            {
                // A keyword match returns true without looking at values. The text is matched as a
                // substring, so "eop" inside any word counts.
                if (rowDescription.ToString().ToLower().Contains("eop") || rowDescription.ToString().ToLower().Contains("end of period"))
                {
                    return true;
                }
            }

            var numberOfPointInTimeEofPeriodCheck = 0;
            var numberOfYearCheck = 0;
            var annualPeriod = GetNonEmptyPreviousAnnualPeriodWithNonEmptyLastSubPeriodWithMoreThanOneSubPeriod(sheet.ColumnManager.MostRecentPeriod, row, true);
            while (annualPeriod != null)
            {
                var subPeriods = annualPeriod.SubPeriods;
                Column lastSubPeriodColumn = subPeriods[subPeriods.Count - 1];
                decimal.TryParse(lastSubPeriodColumn.GetRowCell(row.Row).Value.ToString(), out var lastSubPeriodDecimal);
                decimal.TryParse(annualPeriod.GetRowCell(row.Row).Value.ToString(), out var annualPeriodDecimal);
                if (IsNumberSimilarEnough(lastSubPeriodDecimal, annualPeriodDecimal))
                {
                    if (!AreAllSubPeriodsEqualToAnnualPeriod(row, subPeriods, annualPeriodDecimal))
                    {
                        numberOfYearCheck++;
                    }
                }
                else if (!IsInRange(lastSubPeriodDecimal, annualPeriodDecimal, 0.1m))
                {
                    numberOfPointInTimeEofPeriodCheck++;
                    // One year whose last sub period is more than 10% from the annual value rules
                    // out EoP.
                    break;
                }
                annualPeriod = GetNonEmptyPreviousAnnualPeriodWithNonEmptyLastSubPeriodWithMoreThanOneSubPeriod(annualPeriod, row, false);
            }
            return numberOfYearCheck >= minYearsCount && numberOfPointInTimeEofPeriodCheck == 0;
        }

        /// <summary>
        /// Checks if the row has a LTM keyword.
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        /// <returns>Returns a boolean value depending if the row has LTM in it</returns>
        private bool IsLtm(IRange row)
        {            
            // The match is case-insensitive and by substring.
            return row.GetColADescription().ToUpperInvariant().Contains("LTM");
        }

        /// <summary>
        /// Checks if the row is an interval row
        /// For each annual period from the MRP it sums the sub periods and compares the sum to the annual value
        /// If the sum is similar the year is counted, if it is not within 25% the row is not an interval
        /// The function then returns a true or false.
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        /// <returns>Returns a boolean value depending on if the row contains intervals</returns>
        private bool IsIntervalOverTimePeriod(IRange row, StandardWorksheet sheet)
        {
            var numberOfYearCheck = 0;
            var numberOfSumCheck = 0;
            // Only years with at least two filled sub periods are compared.
            var annualPeriod = GetNonEmptyPreviousAnnualPeriodWithMoreThanTwoSubPeriod(sheet.ColumnManager.MostRecentPeriod, row, true);
            while (annualPeriod != null)
            {
                decimal yearValueSum, annualValueDecimal;
                (yearValueSum, annualValueDecimal) = CalculateSubPeiordSum(row, annualPeriod);

                if (IsNumberSimilarEnough(yearValueSum, annualValueDecimal))
                {
                    numberOfYearCheck++;
                }
                else if (!IsInRange(yearValueSum, annualValueDecimal, 0.25m))
                {
                    numberOfSumCheck++;
                    break;
                }
                annualPeriod = GetNonEmptyPreviousAnnualPeriodWithMoreThanTwoSubPeriod(annualPeriod, row, false);
            }
            return numberOfYearCheck >= minYearsCount && numberOfSumCheck == 0;
        }

        /// <summary>
        /// Checks if the last forecast fiscal year with sub periods has a value in row
        /// and at least one sub period with a non zero value.
        /// It then sums the sub periods and returns true if the sum is similar to the annual value.
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        /// <returns>Returns a boolean value depending on if the MRP is an interval or not</returns>
        private bool IsForecastPeriodAnInterval(IRange row, StandardWorksheet sheet)
        {
            // Only the last forecast fiscal year with sub periods is examined. An unparsable FY
            // cell gives false.
            var periodCollectionOrganizer = new ModelModification.WorkingRangeFormulas.PeriodCollectionOrganizer(sheet);
            var lastForecastFyWithSubPeriods = periodCollectionOrganizer.ForecastFyWithSubPeriods.LastOrDefault();
            if (lastForecastFyWithSubPeriods == null || !decimal.TryParse(lastForecastFyWithSubPeriods.GetRowCell(row.Row).Value?.ToString(), out var fyDecimal))
            {
                return false;
            }

            decimal subPeriodSum = default;
            int subPeriodCount = 0;
            foreach (var subPeriod in lastForecastFyWithSubPeriods.SubPeriods)
            {
                decimal.TryParse(subPeriod.GetRowCell(row.Row).Value?.ToString(), out var subPeriodDecimal);
                // This counts zero or unparsable sub periods. When all are zero, the row is not
                // called an interval even if the FY value is also 0.
                if (subPeriodDecimal == 0)
                {
                    subPeriodCount++;
                }
                subPeriodSum += subPeriodDecimal;
            }

            if (subPeriodCount == lastForecastFyWithSubPeriods.SubPeriods.Count)
            {
                return false;
            }

            return IsNumberSimilarEnough(subPeriodSum, fyDecimal);
        }

        /// <summary>
        /// Checks if a row has a psuedo sum pattern
        /// It counts the years where the sub period sum is within the given percentage of the fy value
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        ///  <returns>Returns a boolean value depending if the row has enough years with psuedo sums</returns>
        private bool IsPseudoSum(IRange row, StandardWorksheet sheet, decimal intervalPercentage)
        {
            var numberOfYearCheck = 0;
            var annualPeriod = GetNonEmptyPreviousAnnualPeriodWithMoreThanTwoSubPeriod(sheet.ColumnManager.MostRecentPeriod, row, true);
            // The scan stops once minYearsCount years fall within range. Years outside the range
            // do not disqualify the row.
            while (annualPeriod != null && numberOfYearCheck < minYearsCount)
            {
                decimal yearValueSum, annualValueDecimal;
                (yearValueSum, annualValueDecimal) = CalculateSubPeiordSum(row, annualPeriod);
                if (IsInRange(yearValueSum, annualValueDecimal, intervalPercentage))
                {
                    numberOfYearCheck++;
                }
                annualPeriod = GetNonEmptyPreviousAnnualPeriodWithMoreThanTwoSubPeriod(annualPeriod, row, false);
            }
            return numberOfYearCheck >= minYearsCount;
        }

        /// <summary>
        /// Checks if all the cells in the row is empty along with MRP
        /// if true it returns true else false
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        /// <returns>Returns a boolean value depending if its an empty row.</returns>
        private bool IsEmptyRow(IRange row, StandardWorksheet sheet)
        {
            // This walks every period back from the MRP, not only annual ones. Unlike IsCellEmpty,
            // a formula showing 0 counts as a value here.
            var annualPeriod = sheet.ColumnManager.MostRecentPeriod;
            while (annualPeriod != null)
            {
                var rowCell = annualPeriod.GetRowCell(row.Row);
                if (rowCell != null && rowCell.Value != null && rowCell.Value.ToString() != "")
                {
                    return false;
                }
                annualPeriod = annualPeriod.GetPreviousConsecutivePeriod(true);
            }

            return true;
        }

        /// <summary>
        /// Checks if the parent have n sub period values
        /// It goes through the non empty annual periods from the MRP and finds the highest number
        /// of sub periods with value, and returns true if it is exactly n
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        /// <param name="maxSubPeriodWithValues">An integer value that determines if the parent have no values or n values in any subperiods</param>
        /// <returns>Returns a boolean value depending if the intial condition for parentHasNoSubPeriodWithValue is matched of parentHasOneSubPeriodWithValue</returns>
        private bool IsParentHasNSubPeriodWithValues(IRange row, StandardWorksheet sheet, int maxSubPeriodWithValues)
        {
            // A row with no annual value is not a parent with n sub periods.
            var annualPeriod = GetNonEmptyPreviousAnnualPeriod(sheet.ColumnManager.MostRecentPeriod, row, true);
            if (annualPeriod == null)
            {
                return false;
            }

            int maxSubPeriodWithValuesFound = 0; // Initialize to 0 signifying that it is looking at the first previous with a value
            // The walk stops at the first annual period without sub periods.
            while (annualPeriod != null && annualPeriod.HasSubPeriods)
            {
                if (IsCellEmpty(annualPeriod.GetRowCell(row.Row)))
                {
                    annualPeriod = GetNonEmptyPreviousAnnualPeriod(annualPeriod, row, false);
                    continue;
                }

                int numberOfSubPeriodWithValues = 0;
                var subPeriods = annualPeriod.SubPeriods;
                foreach (var subPeriod in subPeriods)
                {
                    numberOfSubPeriodWithValues += IsCellEmpty(subPeriod.GetRowCell(row.Row)) ? 0 : 1;
                }
                maxSubPeriodWithValuesFound = Math.Max(maxSubPeriodWithValuesFound, numberOfSubPeriodWithValues);
                // For example, with n = 1, years with 1, 1 and 0 filled sub periods give true,
                // while any year with 2 gives false at once.
                if (maxSubPeriodWithValuesFound > maxSubPeriodWithValues)
                {
                    return false;
                }
                annualPeriod = GetNonEmptyPreviousAnnualPeriod(annualPeriod, row, false);
            }

            return maxSubPeriodWithValuesFound == maxSubPeriodWithValues;
        }

        /// <summary>
        /// Checks for a type of phase when a new row is added for a forecast
        /// It checks is the all the positions in the row smaller than the SMRP is empty.
        /// if they all smaller positions are empty and the MRP have a values we returns a true else we return false.
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        ///  <returns>Returns a boolean value then a row is found with a phase of value adition from the past to present</returns>
        private bool IsNewAddedRow(IRange row, StandardWorksheet sheet)
        {
            var annualPeriod = sheet.ColumnManager.MostRecentPeriod;
            bool isMostRecentPeriodNotEmpty = false;
            // First, the sub periods after the latest annual period are checked: the row must have
            // a value in at least one of them.
            while (annualPeriod != null && !annualPeriod.IsAnnual)
            {
                if (!IsCellEmpty(annualPeriod.GetRowCell(row.Row)))
                {
                    isMostRecentPeriodNotEmpty = true;
                }
                annualPeriod = annualPeriod.GetPreviousConsecutivePeriod(true);
            }
            // Then no earlier period may hold any text at all; here a formula showing 0 counts as
            // a value.
            while (annualPeriod != null && isMostRecentPeriodNotEmpty)
            {
                var rowCell = annualPeriod.GetRowCell(row.Row);
                if (rowCell.Value != null && rowCell.Value.ToString() != "")
                {
                    return false;
                }
                annualPeriod = annualPeriod.GetPreviousConsecutivePeriod(true);
            }

            return isMostRecentPeriodNotEmpty;
        }

        /// <summary>
        /// Checks if the parent value is zero or null.
        /// This check is made by checking all the non empty parent values from the MRP and verifying if the value
        /// is zero, if it finds any other value it returns false 
        /// else it returns true
        /// </summary>
        /// <param name="row">A specific row excel cell range</param>
        /// <returns>Returns a boolean value based on the conditions above.</returns>
        private bool IsParentZeroOrNull(IRange row, StandardWorksheet sheet)
        {
            var annualPeriod = GetNonEmptyPreviousAnnualPeriod(sheet.ColumnManager.MostRecentPeriod, row, true);
            while (annualPeriod != null)
            {
                var rowCell = annualPeriod.GetRowCell(row.Row);
                // Formula zeros were already skipped as empty; a typed "0" is accepted. A row with
                // no annual values also returns true.
                if (!IsCellEmpty(rowCell) && rowCell.Value.ToString() != "0")
                {
                    return false;
                }
                annualPeriod = GetNonEmptyPreviousAnnualPeriod(annualPeriod, row, false);
            }
            return true;
        }

        private string GetEdgeCasesRowCategory(IRange row, StandardWorksheet sheet)
        {
            // Only the first name starting with "MO" is looked up. Other names on the row are
            // ignored.
            var rowCoreName = sheet.WorksheetNamesManager.GetRowNamesByRow(row.Row)?.OtherNames?.Where(x => x.Identifier.StartsWith("MO"))?.FirstOrDefault()?.Identifier;
            if (rowCoreName == null) return null;
            PredeterminedRowCategories.TryGetValue(rowCoreName, out var category);

            return category;
        }
    }
}
