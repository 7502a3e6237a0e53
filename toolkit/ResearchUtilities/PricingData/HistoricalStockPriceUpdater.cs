/*
 * Fills blank historical stock price cells in the workbook model from the pricing service. It
 * works leftward from the most recent quarter column until it meets a filled cell. High, low and
 * average rows are written first, then the alternate price source start name is moved. The
 * end-of-period row is filled from each last working day only if every earlier period succeeded. A
 * zero statistic means missing data, and failures are reported by returning a
 * CannotUpdateHistoricalPricesException, with null meaning success.
 */
using QuavaNix;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using ResearchUtilities.PricingData.Exceptions;
using XlInterface;

namespace ResearchUtilities.PricingData
{
    using MdsRequests = global::MdsRequests;
    public class HistoricalStockPriceUpdater
    {
        /// <summary>
        /// These fields and the two column numbers below are read once in the constructor; both
        /// scans run from mrqCol down to workingRangeStartCol inclusive.
        /// </summary>
        private LanvoraWorkbook lanvoraWorkbook;
        private IWorkbook workbook;
        private int workingRangeStartCol;
        private int mrqCol;
        /// <summary>
        /// Holds periods whose high, low or average came back zero; nothing clears this list, so
        /// entries accumulate across calls on the same instance.
        /// </summary>
        public List<Period> FailedUpdates { get; private set; } = new List<Period>();
        /// <summary>
        /// Holds both zero end-of-period prices and last-working-day cells that could not be read
        /// as dates.
        /// </summary>
        public List<(Period period, string errorMessage)> FailedUpdatesForLastWorkingDayInPeriod { get; private set; } = new List<(Period, string)>();

        public HistoricalStockPriceUpdater(LanvoraWorkbook lanvoraWorkbook)
        {
            this.lanvoraWorkbook = lanvoraWorkbook;
            workbook = lanvoraWorkbook.Workbook;
            workingRangeStartCol = lanvoraWorkbook.Model.FirstWorkingColumnNumber;
            mrqCol = lanvoraWorkbook.Meta.MrqColumnNumber;
        }

        /// <summary>
        /// Order matters: the metadata step reads FailedUpdates, and the end-of-period pass is
        /// skipped entirely when any high, low or average update failed.
        /// </summary>
        public CannotUpdateHistoricalPricesException UpdateHistoricalPrices()
        {
            List<PriceProfile> pricePofilesForMostRecentEmptyCells = GetPricePofileForMostRecentEmptyCells();

            // Each profile's values are written even when one is zero, so failed periods end up
            // with zeros in the sheet.
            pricePofilesForMostRecentEmptyCells
                .ForEach(priceProfile => UpdateHistoricalPrices(priceProfile));

            UpdateMetaDataForEarliestQuoteMediaPrice(pricePofilesForMostRecentEmptyCells);

            if (FailedUpdates.Count > 0)
            {
                CannotUpdateHistoricalPricesException exception = new CannotUpdateHistoricalPricesException(
                    $"Unable to update pricing for the following periods: {Environment.NewLine}{Environment.NewLine}" +
                    string.Join($"{Environment.NewLine}{Environment.NewLine}", FailedUpdates.Select(p => p.PeriodString)));

                return exception;
            }

            // Reached only when every period succeeded; this call's result, possibly null, becomes
            // the overall result.
            return UpdateHistoricalPricesForLastWorkingDayInPeriod();
        }

        public CannotUpdateHistoricalPricesException UpdateHistoricalPricesForLastWorkingDayInPeriod()
        {
            GetPriceProfileForLastWorkingDayInPeriod()
                .ForEach(priceProfileWithMeta =>
                {
                    (int column, PriceProfile priceProfile, Period period) = priceProfileWithMeta;
                    // Zero is what PriceProfile sets for an empty history, so it is logged as
                    // missing but still written to the cell below.
                    if (priceProfile.ClosestAvailablePriceToEndDate == 0)
                    {
                        FailedUpdatesForLastWorkingDayInPeriod.Add((period, $"Historical pricing is missing"));
                    }

                    lanvoraWorkbook
                        .Model
                        .Worksheet
                        .GetCell(row: workbook.GetRangeByName("MO_SPT_StockEoP").Row, column)
                        .Value = priceProfile.ClosestAvailablePriceToEndDate.ToString();
                });

            // Includes the unreadable-date entries added while the list was built, not only zero
            // prices.
            if (FailedUpdatesForLastWorkingDayInPeriod.Count > 0)
            {
                CannotUpdateHistoricalPricesException exception = new CannotUpdateHistoricalPricesException(
                    $"Unable to update pricing for the last working day specified for the following periods: {Environment.NewLine}{Environment.NewLine}" +
                        string.Join(
                            $"{Environment.NewLine}{Environment.NewLine}",
                            FailedUpdatesForLastWorkingDayInPeriod.Select(p => $"{p.period.PeriodString}: {p.errorMessage}"))
                    );

                return exception;
            }

            return null;
        }

        /// <summary>
        /// Writes one cell in each of three named rows, in the column whose header matches the
        /// profile's period.
        /// </summary>
        public void UpdateHistoricalPrices(PriceProfile priceProfile)
        {
            // Check if price profile has missing values.
            if (priceProfile.HighPrice == 0 || priceProfile.LowPrice == 0 || priceProfile.AveragePrice == 0)
            {
                // The period is recorded, but the three writes below still run.
                FailedUpdates.Add(priceProfile.Period);
            }

            lanvoraWorkbook
                    .Model
                    .Worksheet
                    .GetCell(
                        row: workbook.GetRangeByName("MO_SPT_StockHigh_Sources").Row,
                        column: lanvoraWorkbook.Model.ColumnManager.GetHeaderCellByPeriod(priceProfile.Period).Column)
                    .Value
                    = priceProfile.HighPrice.ToString();

            lanvoraWorkbook
                    .Model
                    .Worksheet
                    .GetCell(
                        row: workbook.GetRangeByName("MO_SPT_StockLow_Sources").Row,
                        column: lanvoraWorkbook.Model.ColumnManager.GetHeaderCellByPeriod(priceProfile.Period).Column)
                    .Value
                    = priceProfile.LowPrice.ToString();

            lanvoraWorkbook
                    .Model
                    .Worksheet
                    .GetCell(
                        row: workbook.GetRangeByName("MO_SPT_StockAverage_Sources").Row,
                        column: lanvoraWorkbook.Model.ColumnManager.GetHeaderCellByPeriod(priceProfile.Period).Column)
                    .Value
                    = priceProfile.AveragePrice.ToString();
        }

        /// <summary>
        /// Returns profiles most recent first, and each construction triggers a pricing request.
        /// Example: with mrqCol 10 and start column 5, if columns 10 and 9 are blank or zero and
        /// column 8 holds 12.5, profiles for 10 and 9 are returned and the scan stops at 8.
        /// </summary>
        public List<PriceProfile> GetPricePofileForMostRecentEmptyCells()
        {
            var result = new List<PriceProfile>();

            var priceRaxnge = workbook.GetRangeByName("MO_SPT_StockHigh_Sources").Row;

            // Start from most recent quarter cell and go to the left.
            for (int i = mrqCol; i >= workingRangeStartCol; i--)
            {
                var currentValue = lanvoraWorkbook.Model.Worksheet.GetCell(priceRaxnge, i).Value;
                // A non-numeric cell value makes double.Parse throw, so this row is expected to
                // hold only blanks or numbers.
                if (currentValue == null || double.Parse(currentValue.ToString()) == 0)
                {
                    var currentPeriodString = lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(i);
                    result.Add(new PriceProfile(lanvoraWorkbook, currentPeriodString));
                }
                else
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the same leftward scan over the end-of-period price row and returns an empty list
        /// if either named range is missing. Each tuple pairs the sheet column with a profile for
        /// the window ending on that column's last working day.
        /// </summary>
        public List<(int, PriceProfile, Period)> GetPriceProfileForLastWorkingDayInPeriod()
        {
            var result = new List<(int, PriceProfile, Period)>();
            var thomsonTicker = lanvoraWorkbook.Meta.Tickers.Thomson;
            var lastWorkingDayNameRow = workbook.GetRangeByName("MO_Common_QEndDate_LWD")?.Row;
            var lastWorkingDayNameRowPriceRow = workbook.GetRangeByName("MO_SPT_StockEoP")?.Row;

            if (lastWorkingDayNameRowPriceRow != null && lastWorkingDayNameRow != null)
            {
                // Start from most recent quarter cell and go to the left.
                for (int i = mrqCol; i >= workingRangeStartCol; i--)
                {
                    var currentValue = lanvoraWorkbook.Model.Worksheet.GetCell(lastWorkingDayNameRowPriceRow.Value, i).Value;
                    if (currentValue == null || double.Parse(currentValue.ToString()) == 0)
                    {
                        var currentPeriod = lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(i);
                        var lwdValue = lanvoraWorkbook.Model.Worksheet.GetCell(lastWorkingDayNameRow.Value, i).Value?.ToString();
                        DateTime? lwdDateTime = null;

                        // The cell may hold date text or an Excel serial number, so text parsing
                        // is tried first and a number is converted through ColumnManager.
                        if (DateTime.TryParse(lwdValue, out DateTime lastDate))
                        {
                            lwdDateTime = lastDate;
                        }
                        else if (double.TryParse(lwdValue, out double lastDateDouble))
                        {
                            lwdDateTime = ColumnManager.ExcelDateToDateTime(lastDateDouble);
                        }

                        if (lwdDateTime != null)
                        {
                            DateTime lwd = lwdDateTime.Value;
                            // The window covers the last working day and the ten days before it,
                            // so the latest close inside it is used when that day itself has no
                            // price.
                            var firstDateToPullLwdPrices = lwd.AddDays(-10);
                            var priceProfile = new PriceProfile(thomsonTicker, firstDateToPullLwdPrices, lwd);
                            result.Add((i, priceProfile, currentPeriod));
                        }
                        else
                        {
                            // Periods with unreadable dates are recorded here and never reach the
                            // price-writing pass.
                            FailedUpdatesForLastWorkingDayInPeriod.Add((currentPeriod, "\"MO_Common_QEndDate_LWD\" is formatted/entered incorrectly"));
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Moves the AA.AlternatePriceSourceStartPeriod name leftward to the earliest successfully
        /// updated column. With no current value or no matching header, the threshold is mrqCol +
        /// 1, so any updated column qualifies.
        /// </summary>
        public void UpdateMetaDataForEarliestQuoteMediaPrice(List<PriceProfile> priceProfilesToUpdate)
        {
            var alternatePriceSourceStartName = workbook.GetValueByName("AA.AlternatePriceSourceStartPeriod")?.ToString();
            var alternatePriceSourceStartNameRange = string.IsNullOrEmpty(alternatePriceSourceStartName)
                ? null
                : lanvoraWorkbook.Model.ColumnManager.GetHeaderCellByIdentifierString(alternatePriceSourceStartName);
            var currentPriceSourceStartPeriodColumn = alternatePriceSourceStartNameRange == null
                ? mrqCol + 1
                : alternatePriceSourceStartNameRange.Column;

            // Columns are sorted ascending so the leftmost candidate is tried first. Example:
            // threshold column 9, updated columns 7 and 8, with 7 failed: 7 is skipped, 8 is below
            // 9, so the name takes column 8's period and the loop ends.
            foreach (var columnToUpdate in priceProfilesToUpdate
                .Select(p => lanvoraWorkbook.Model.ColumnManager.GetHeaderCellByPeriod(p.Period).Column)
                .OrderBy(i => i)
                .ToList())
            {
                var period = lanvoraWorkbook.Model.ColumnManager.GetPeriodByColumnNumber(columnToUpdate);
                if (!FailedUpdates.Contains(period) && columnToUpdate < currentPriceSourceStartPeriodColumn)
                {
                    workbook.AddNameByRefersToValue("AA.AlternatePriceSourceStartPeriod", period.PeriodString, true);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Fetches or filters end-of-day prices for a date window and reduces them to high, low and
    /// average close plus the first and last close in the window; a null or empty history sets all
    /// five to zero.
    /// </summary>
    public class PriceProfile
    {
        public virtual MdsRequests.MdsPricing.MdsPricing MdsPricing { get; set; } = new MdsRequests.MdsPricing.MdsPricing();
        /// <summary>
        /// Property initializers run before every constructor body, so even the parameterless
        /// constructor requests a JWT.
        /// </summary>
        public virtual string JwtToken { get; set; } = MdsRequests.Auth.App.Jwt.Get();

        public PriceProfile()
        {
        }

        /// <summary>
        /// The window comes from the model's dates for the period, and the history is requested and
        /// summarized immediately.
        /// </summary>
        public PriceProfile(LanvoraWorkbook lanvoraWorkbook, Period period)
        {
            ThomsonTicker = lanvoraWorkbook.Meta.Tickers.Thomson;
            Period = period;
            GetPeriodDates(lanvoraWorkbook);
            var priceHistoryResponse = MdsPricing.GetPricingDataHistory(JwtToken, ThomsonTicker, StartDate, EndDate);
            PriceHistory = priceHistoryResponse.Result;

            CalculatePricingStatsOrSetToZero();
        }

        /// <summary>
        /// Uses history already fetched by the caller, keeping only rows dated within the period
        /// window, inclusive at both ends; this constructor sends no pricing request, though the
        /// JwtToken initializer still runs.
        /// </summary>
        public PriceProfile(LanvoraWorkbook lanvoraWorkbook, Period period, List<MdsRequests.MdsPricing.Constructs.EndOfDayData> pricingDataResults)
        {
            ThomsonTicker = lanvoraWorkbook.Meta.Tickers.Thomson;
            Period = period;
            GetPeriodDates(lanvoraWorkbook);
            PriceHistory = pricingDataResults
                .Where(r => DateFallsBetweenDates(r.Date, StartDate, EndDate))
                .ToList();

            CalculatePricingStatsOrSetToZero();
        }

        /// <summary>
        /// Takes an explicit window with no Period, so Period stays null; the last-working-day
        /// lookups build profiles this way.
        /// </summary>
        public PriceProfile(string thomsonTicker, DateTime startDate, DateTime endDate)
        {
            ThomsonTicker = thomsonTicker;
            StartDate = startDate;
            EndDate = endDate;
            var priceHistoryResponse = MdsPricing.GetPricingDataHistory(JwtToken, ThomsonTicker, StartDate, EndDate);
            PriceHistory = priceHistoryResponse.Result;

            CalculatePricingStatsOrSetToZero();
        }

        public string ThomsonTicker { get; private set; }
        public Period Period { get; set; }
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public double HighPrice { get; set; }
        public double LowPrice { get; set; }
        public double AveragePrice { get; set; }
        public double ClosestAvailablePriceToStartDate { get; set; }
        public double ClosestAvailablePriceToEndDate { get; set; }
        public List<MdsRequests.MdsPricing.Constructs.EndOfDayData> PriceHistory { get; set; }
        public object Metadata { get; set; }

        private bool DateFallsBetweenDates(DateTime dateToTest, DateTime greaterThanEqualDate, DateTime lessThanEqualDate)
        {
            return dateToTest >= greaterThanEqualDate && dateToTest <= lessThanEqualDate;
        }

        private void GetPeriodDates(LanvoraWorkbook lanvoraWorkbook)
        {
            // With a null Period the dates keep their DateTime default; a Period missing from
            // PeriodToStartAndEndDate makes the dictionary indexer throw KeyNotFoundException.
            if (Period == null)
            {
                return;
            }

            StartDate = lanvoraWorkbook.Model.ColumnManager.PeriodToStartAndEndDate[Period].Item1;
            EndDate = lanvoraWorkbook.Model.ColumnManager.PeriodToStartAndEndDate[Period].Item2;
        }

        private void CalculatePricingStatsOrSetToZero()
        {
            if (PriceHistory == null || PriceHistory.Count == 0)
            {
                SetPriceStatsToZero();
                return;
            }

            CalculatePricingStats();
        }

        /// <summary>
        /// Example: closes 10, 12 and 11 on successive days give high 12, low 10, average 11, start
        /// price 10 and end price 11.
        /// </summary>
        private void CalculatePricingStats()
        {
            HighPrice = System.Convert.ToDouble(FindHigh(PriceHistory).Close);
            LowPrice = System.Convert.ToDouble(FindLow(PriceHistory).Close);
            AveragePrice = FindAverage(PriceHistory);
            ClosestAvailablePriceToStartDate = FindPriceAvailableClosestToStartDate(PriceHistory);
            ClosestAvailablePriceToEndDate = FindPriceAvailableClosestToEndDate(PriceHistory);
        }

        /// <summary>
        /// The strict comparison keeps the earlier element when two closes tie.
        /// </summary>
        private MdsRequests.MdsPricing.Constructs.EndOfDayData FindHigh(List<MdsRequests.MdsPricing.Constructs.EndOfDayData> pricingDataResults)
            => pricingDataResults
                .Aggregate((agg, next) => System.Convert.ToDouble(next.Close) > System.Convert.ToDouble(agg.Close) ? next : agg);

        private MdsRequests.MdsPricing.Constructs.EndOfDayData FindLow(List<MdsRequests.MdsPricing.Constructs.EndOfDayData> pricingDataResults)
            => pricingDataResults
                .Aggregate((agg, next) => System.Convert.ToDouble(next.Close) < System.Convert.ToDouble(agg.Close) ? next : agg);

        private double FindAverage(List<MdsRequests.MdsPricing.Constructs.EndOfDayData> pricingDataResults)
            => pricingDataResults.Average(r => System.Convert.ToDouble(r.Close));

        /// <summary>
        /// Start and end prices are the closes on the earliest and latest dates present, which need
        /// not be StartDate or EndDate themselves.
        /// </summary>
        private double FindPriceAvailableClosestToStartDate(List<MdsRequests.MdsPricing.Constructs.EndOfDayData> pricingDataResults)
            => pricingDataResults.OrderBy(x => x.Date).Select(x => x.Close).FirstOrDefault();

        private double FindPriceAvailableClosestToEndDate(List<MdsRequests.MdsPricing.Constructs.EndOfDayData> pricingDataResults)
            => pricingDataResults.OrderByDescending(x => x.Date).Select(x => x.Close).FirstOrDefault();

        private void SetPriceStatsToZero()
        {
            HighPrice = 0;
            LowPrice = 0;
            AveragePrice = 0;
            ClosestAvailablePriceToStartDate = 0;
            ClosestAvailablePriceToEndDate = 0;
        }
    }
}
