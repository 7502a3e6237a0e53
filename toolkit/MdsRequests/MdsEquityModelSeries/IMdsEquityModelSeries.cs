/*
 * Contract for querying equity model series, the models within them and their historical periods.
 * The search methods take optional nullable filters plus a nullable timeout and return plain
 * lists. GetEquityModelSeriesResponse instead returns the wrapped response, so callers can also
 * see the outcome of the request.
 */
using System;
using System.Collections.Generic;
using MdsRequests.MdsEquityModelSeries.Constructs;

namespace MdsRequests.MdsEquityModelSeries
{
    public interface IMdsEquityModelSeries
    {
        /// <summary>
        /// Requires csin and version; the name, period type and forecast filters are optional.
        /// </summary>
        List<HistoricalPeriod> GetEquityModelPeriods(
            string csin,
            string version,
            string? nameIs = null,
            string? nameContains = null,
            string? periodType = null,
            bool? isForecast = null,
            int? timeout = null);

        List<EquityModel> GetEquityModels(
            string csin,
            string? modelVersionName = null,
            string? mostRecentPeriodName = null,
            string? earningsUpdateType = null,
            DateTime? mostRecentPeriodMinStartDate = null,
            DateTime? mostRecentPeriodMaxStartDate = null,
            DateTime? mostRecentPeriodMinEndDate = null,
            DateTime? mostRecentPeriodMaxEndDate = null,
            DateTime? publishedAtMinDate = null,
            DateTime? publishedAtMaxDate = null,
            int? timeout = null);
        
        /// <summary>
        /// A call with no arguments binds to this overload rather than the all-optional one below,
        /// because C# prefers the candidate that needs no default arguments filled in.
        /// </summary>
        List<EquityModelSeries> GetEquityModelSeries();

        List<EquityModelSeries> GetEquityModelSeries(
            string? csin = null,
            string? companyId = null,
            string? companyNameContains = null,
            string? sector = null,
            string? sectorPathContains = null,
            string? bloombergTicker = null,
            DateTime? publishedAtMinDate = null,
            DateTime? publishedAtMaxDate = null,
            EquityModelSereisOrdering? ordering = null,
            int? timeout = null,
            string? lanvoraTicker = null,
            bool? isPrimary = null);

        List<EquityModelSeries> GetEquityModelSeriesByTicker(string bloombergTicker);

        MdsResponse<MdsRootListResultObject<EquityModelSeries>> GetEquityModelSeriesResponse(string lanvoraTicker);

        /// <summary>
        /// Takes the same filters as the series search, except lanvoraTicker and isPrimary.
        /// </summary>
        List<EquityModel> GetLatestEquityModel(
            string? csin = null,
            string? companyId = null,
            string? companyNameContains = null,
            string? sector = null,
            string? sectorPathContains = null,
            string? bloombergTicker = null,
            DateTime? publishedAtMinDate = null,
            DateTime? publishedAtMaxDate = null,
            EquityModelSereisOrdering? ordering = null,
            int? timeout = null);

        List<EquityModelSeries> GetPrimaryEquityModelSeriesByLanvoraTicker(string lanvoraTicker);
    }
}
