/*
 * Queries the equity-model-series API. Each public query builds a URL whose query string holds its
 * filters, then passes it with a JWT to MdsPageIterator.IterateAllPages and returns the Results
 * list from that response. The JWT is resolved once in the constructor and reused by every
 * request. Series queries build their URL through GetUrl, period queries through GetPeriodListUrl,
 * and equity-model queries build theirs inline. Every date filter goes through
 * ConvertDateTimeToMdsUrlDate, and the ticker helpers add client-side filtering or a fixed
 * is_primary flag on top of the general series query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MdsRequests.Auth;
using MdsRequests.Auth.App;
using MdsRequests.Helpers;
using MdsRequests.MdsEquityModelSeries.Constructs;


namespace MdsRequests.MdsEquityModelSeries
{
	public class MdsEquityModelSeries : IMdsEquityModelSeries
	{
		private readonly string jwt;
		/// <summary>
		/// The base URL ends with a slash, so callers can append "?..." or a csin path segment
		/// directly.
		/// </summary>
		private readonly string equityModelSeriesUrl = $"{MdsBaseProps.BaseApiUrl}equity-model-series/";

		public MdsEquityModelSeries(string jwt = null)
		{
            // A null argument falls back to Jwt.Get(), called once here; later calls never refresh
            // the token.
            this.jwt = jwt ?? Jwt.Get();
		}

        public List<EquityModelSeries> GetEquityModelSeries()
		{
            // Sends the bare base URL with no query string, so no filters, ordering or page-size
            // parameter go to the server, and no timeout is given to the iterator.
            return MdsPageIterator.IterateAllPages<EquityModelSeries>(jwt, equityModelSeriesUrl).Result.Results;
		}

		public List<EquityModelSeries> GetEquityModelSeries(
            string csin = null, 
            string companyId = null, 
            string companyNameContains = null, 
            string sector = null, 
            string sectorPathContains = null, 
            string bloombergTicker = null, 
            DateTime? publishedAtMinDate = null, 
            DateTime? publishedAtMaxDate = null, 
            EquityModelSereisOrdering? ordering = null, 
            int? timeout = null, 
            string lanvoraTicker = null,
            bool? isPrimary = null)
		{
			// The timeout is not part of the URL; it goes to the iterator separately below.
			var uriBase = GetUrl(csin,
                                 companyId,
                                 companyNameContains,
                                 sector,
                                 sectorPathContains,
                                 bloombergTicker,
                                 publishedAtMinDate,
                                 publishedAtMaxDate,
                                 ordering,
                                 lanvoraTicker,
                                 isPrimary);

			return MdsPageIterator.IterateAllPages<EquityModelSeries>(jwt, uriBase, timeout).Result.Results;
		}

        /// <summary>
        /// Returns the iterator's whole response rather than its Results, and passes no timeout.
        /// </summary>
        public MdsResponse<MdsRootListResultObject<EquityModelSeries>> GetEquityModelSeriesResponse(string lanvoraTicker)
		{
			var url = GetUrl(lanvoraTicker: lanvoraTicker);
			return MdsPageIterator.IterateAllPages<EquityModelSeries>(jwt, url);
		}

		public List<EquityModelSeries> GetEquityModelSeriesByTicker(string bloombergTicker)
		{
			// The server filters by ticker, then this keeps only series whose Bloomberg ticker
			// equals the argument exactly. GetUrl sends "AAPL US Equity" as "AAPL+US+Equity", but
			// this comparison still uses the original string with spaces.
			return GetEquityModelSeries(bloombergTicker: bloombergTicker).Where(s => s.Company.TickersSelf.Bloomberg == bloombergTicker).ToList();
		}

		public List<EquityModelSeries> GetPrimaryEquityModelSeriesByLanvoraTicker(string lanvoraTicker)
		{
			// isPrimary true is written by bool.ToString, so the query carries "&is_primary=True".
			return GetEquityModelSeries(lanvoraTicker: lanvoraTicker, isPrimary: true);
		}

		public List<HistoricalPeriod> GetEquityModelPeriods(
			string csin,
			string version,
			string nameIs = null,
			string nameContains = null,
			string periodType = null,
			bool? isForecast = null,
			int? timeout = null)
		{
			// The period list is scoped by csin and the model version in the path, with the name,
			// type and forecast filters in the query.
			var url = GetPeriodListUrl(csin, version, nameIs, nameContains, periodType, isForecast);
			return MdsPageIterator.IterateAllPages<HistoricalPeriod>(jwt, url, timeout).Result.Results;
		}

		public List<EquityModel> GetLatestEquityModel(
            string csin = null, 
            string companyId = null, 
            string companyNameContains = null, 
            string sector = null, 
            string sectorPathContains = null, 
            string bloombergTicker = null, 
            DateTime? publishedAtMinDate = null, 
            DateTime? publishedAtMaxDate = null, 
            EquityModelSereisOrdering? ordering = null, 
            int? timeout = null)
		{
            // When a Bloomberg ticker is given, every other filter and the timeout are ignored,
            // and the exact-match path is used instead.
            if (bloombergTicker != null)
            {
                return GetEquityModelSeriesByTicker(bloombergTicker).Select(s => s.LatestEquityModel).ToList();
            }

            // bloombergTicker is always null here, and lanvoraTicker and isPrimary stay at their
            // null defaults.
            var equityModelSeriesSet = GetEquityModelSeries(csin, companyId, companyNameContains, sector, sectorPathContains, bloombergTicker, publishedAtMinDate, publishedAtMaxDate, ordering, timeout);

            // Produces one entry per series, so a series whose LatestEquityModel is null puts a
            // null into the list.
            var latestEquityModelSet = from equityModelSeries in equityModelSeriesSet
									   select equityModelSeries.LatestEquityModel;

            return latestEquityModelSet.ToList();
		}

		public List<EquityModel> GetEquityModels(
            string csin, 
            string modelVersionName = null, 
            string mostRecentPeriodName = null, 
            string earningsUpdateType = null,
            DateTime? mostRecentPeriodMinStartDate = null,
            DateTime? mostRecentPeriodMaxStartDate = null,
            DateTime? mostRecentPeriodMinEndDate = null,
            DateTime? mostRecentPeriodMaxEndDate = null,
            DateTime? publishedAtMinDate = null,
            DateTime? publishedAtMaxDate = null,
            int? timeout = null)
		{
            // Every parameter is appended even when null, which yields an empty value such as
            // "&earnings_update_type=". Only the dates are URL-escaped; the string values are
            // inserted as given.
            string fullUrl = equityModelSeriesUrl + csin + "/equity-models/";
            fullUrl += "?model_version_name=" + modelVersionName;
            fullUrl += "&most_recent_period_name=" + mostRecentPeriodName;
            fullUrl += "&earnings_update_type=" + earningsUpdateType;
            fullUrl += "&most_recent_period_min_start_date=" + ConvertDateTimeToMdsUrlDate(mostRecentPeriodMinStartDate);
            fullUrl += "&most_recent_period_max_start_date=" + ConvertDateTimeToMdsUrlDate(mostRecentPeriodMaxStartDate);
            fullUrl += "&most_recent_period_min_end_date=" + ConvertDateTimeToMdsUrlDate(mostRecentPeriodMinEndDate);
            fullUrl += "&most_recent_period_max_end_date=" + ConvertDateTimeToMdsUrlDate(mostRecentPeriodMaxEndDate);
            fullUrl += "&published_at_min_date=" + ConvertDateTimeToMdsUrlDate(publishedAtMinDate);
            fullUrl += "&published_at_max_date=" + ConvertDateTimeToMdsUrlDate(publishedAtMaxDate);

			return MdsPageIterator.IterateAllPages<EquityModel>(jwt, fullUrl, timeout).Result.Results;
		}

        /// <summary>
        /// Every filter key is always emitted, and a null filter becomes an empty value, so the
        /// query string has the same keys on every call.
        /// </summary>
        private string GetUrl(
            string csin = null, 
            string companyId = null,
            string companyNameContains = null, 
            string sector = null,
            string sectorPathContains = null,
            string bloombergTicker = null, 
            DateTime? publishedAtMinDate = null,
            DateTime? publishedAtMaxDate = null,
            EquityModelSereisOrdering? ordering = null,
            string lanvoraTicker = null,
            bool? isPrimary = null)
		{
			string orderingString = null;
			// An ordering value matched by neither case leaves orderingString null, which sends an
			// empty "&ordering=".
			if (ordering.HasValue)
			{
				switch (ordering)
				{
				case EquityModelSereisOrdering.PublishedAtDescending:
					orderingString = "-published_at";
					break;
				case EquityModelSereisOrdering.PublishedAtAscending:
					orderingString = "published_at";
					break;
				}
			}

			var publishedAtMinDateString = ConvertDateTimeToMdsUrlDate(publishedAtMinDate);
			var publishedAtMaxDateString = ConvertDateTimeToMdsUrlDate(publishedAtMaxDate);
            // Each page request asks the server for up to 1000 series.
            var pageSize = $"&page-size={1000}";
            // A null isPrimary sends an empty "&is_primary=" rather than leaving the key out.
            var isPrimaryString = $"&is_primary={(isPrimary.HasValue ? isPrimary.Value.ToString() : "")}";
            // Name and sector values are percent-escaped, tickers only have spaces turned into
            // '+', and csin and companyId are inserted raw. The capiq, factset and thomson ticker
            // keys are always sent empty.
            return (equityModelSeriesUrl ?? "") + $"?csin={csin}" + $"&company_id={companyId}" + $"&company_name_contains={(companyNameContains == null ? null : Uri.EscapeDataString(companyNameContains))}" + $"&company_sector={(sector == null ? null : Uri.EscapeDataString(sector))}" + $"&company_sector_path_contains={(sectorPathContains == null ? null : Uri.EscapeDataString(sectorPathContains))}" +
				$"&company_ticker_capiq=" + $"&company_ticker_factset=" + $"&company_ticker_thomson=" + $"&company_ticker_bloomberg={bloombergTicker?.Replace(" ", "+")}" + $"&company_ticker_lanvora={lanvoraTicker?.Replace(" ", "+")}" +
				$"&published_at_min_date={publishedAtMinDateString}" + $"&published_at_max_date={publishedAtMaxDateString}" +
				$"&ordering={orderingString}" + pageSize + isPrimaryString;
		}

        private string GetPeriodListUrl(string csin, string version, string nameIs = null, string nameContains = null, string periodType = null, bool? isForecast = null)
		{
			// isForecast true becomes "True" through ToString. The restated and date-range keys
			// after it are always sent empty.
			return $"{equityModelSeriesUrl}{csin}/equity-models/{version}/periods/?name={nameIs}&name__icontains={nameContains}&period_type={periodType}&is_forecast={(isForecast.HasValue ? isForecast.GetValueOrDefault().ToString() : null)}&restated=&includes_date=&start_date=&min_start_date=&max_start_date=&end_date=&min_end_date=&max_end_date=";
		}

		private string ConvertDateTimeToMdsUrlDate(DateTime? dateTime)
		{
			// Drops the time of day. A date with month 3, day 5 and year yyyy becomes "3/5/yyyy"
			// with no zero padding, and is escaped to "3%2F5%2Fyyyy"; a null date returns null,
			// which leaves the parameter value empty.
			dateTime = dateTime?.Date;
			return dateTime.HasValue ? Uri.EscapeDataString($"{dateTime.Value.Month}/{dateTime.Value.Day}/{dateTime.Value.Year}") : null;
		}
	}

}
