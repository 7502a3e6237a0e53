/*
 * Talks to the MDS labels endpoints through the MdsRequestsBase helpers. It lists labels with path
 * filters across every result page, reads time-series labelings for a csin or for one named
 * series, and replaces a series' labelings with a PUT. Each public method builds a URL and passes
 * it with the jwt to the base request helpers. It then wraps the raw response in an MdsResponse.
 * The private URL builders decide which endpoint form each call uses.
 */
namespace ResearchUtilities.MdsRequests.MdsLabels
{
    using System;
    using System.Collections.Generic;
    using global::MdsRequests;
    using global::MdsRequests.Auth;
    using global::MdsRequests.MdsEquityModelSeries.Constructs;
    using Newtonsoft.Json;
    using RestSharp;

    public class MdsLabels : MdsRequestsBase
    {
        #region Private Fields

        private const string AppName = "Labels";

        private static readonly string LabelsListUrl = $"{MdsBaseProps.BaseApiUrl}labels/";

        private static readonly string TimeSeriesLabelingsUrl = $"{MdsBaseProps.BaseInternalApiUrl}time-series-name-labelings/";

        #endregion Private Fields

        #region Public Methods

        public MdsResponse<MdsRootListResultObject<Label>> GetAllLabels(string jwt, string labelPathBeginsWith = null, string labelPathIs = null)
        {
            var url = this.AddPathFilters(LabelsListUrl, labelPathBeginsWith, labelPathIs);

            var response = this.ReturnMdsResponse<MdsRootListResultObject<Label>>(url, jwt);
            List<Label> results = null;
            if (response.IsSuccessful && response.Result != null)
            {
                // results is the first page's own list, so the AddRange calls below grow that list
                // in place.
                results = response.Result.Results;
                var r = response.Result;

                // Pages are followed through the Next link until the service returns none.
                while (r.Next != null)
                {
                    var response2 = this.ReturnMdsResponse<MdsRootListResultObject<Label>>(r.Next, jwt);
                    if (response2.IsSuccessful && response2.Result != null)
                    {
                        r = response2.Result;
                        results.AddRange(r.Results);
                    }
                    else
                    {
                        // If a later page fails, the method returns that page's response paired
                        // with the last page object that did load, not with the accumulated list.
                        return new MdsResponse<MdsRootListResultObject<Label>>(response2.Response, r);
                    }
                }
            }

            // When the first request failed but still produced a body, results is still null here,
            // so the returned Results is cleared.
            if (response.Result != null)
            {
                response.Result.Results = results;
            }

            return new MdsResponse<MdsRootListResultObject<Label>>(response.Response, response.Result);
        }

        public MdsResponse<TimeSeriesLabelingInstance> GetTimeSeriesLabelings(string jwt, string csin, string companySpecificName)
        {
            var response = this.GetLabelingInstance(jwt, csin, companySpecificName);
            var mdsResponse = this.ParseMdsResponse<TimeSeriesLabelingInstance>(response);
            return mdsResponse;
        }

        public MdsResponse<TimeSeriesLabelingRootObject> GetTimeSeriesLabelings(string jwt, string csin)
        {
            var response = this.GetLabelingInstance(jwt, csin);
            var mdsResponse = this.ParseMdsResponse<TimeSeriesLabelingRootObject>(response);
            return mdsResponse;
        }

        public MdsResponse OverrideTimeSeriesLabelings(string jwt, TimeSeriesLabelingInstance labellingInstance)
        {
            // The URL segment comes from the instance's TimeSeriesName. An empty name falls back
            // to the ?csin= query form of the URL.
            var response = this.PutLabelingInstance(jwt, labellingInstance.Csin, labellingInstance.TimeSeriesName, labellingInstance);
            return new MdsResponse(response);
        }

        #endregion Public Methods

        #region Private Methods

        private IRestResponse GetLabelingInstance(string jwt, string csin, string companySpecificName = null)
        {
            var response = this.GetMdsResponse(this.GetTimeSeriesLabelingsUrl(csin, companySpecificName), jwt);
            return response;
        }

        private IRestResponse PutLabelingInstance(string jwt, string csin, string companySpecificName, TimeSeriesLabelingInstance timeSeriesLabelingInstance)
        {
            var request = this.GetMdsRequest(jwt, Method.PUT);
            // The body is the instance serialized under its JsonProperty names and sent as
            // application/json.
            request.AddParameter("application/json", JsonConvert.SerializeObject(timeSeriesLabelingInstance), ParameterType.RequestBody);

            var response = this.GetMdsResponse(this.GetTimeSeriesLabelingsUrl(csin, companySpecificName), request);
            return response;
        }

        private string AddPathFilters(string url, string pathBeginsWith = null, string pathIs = null)
        {
            // Both filters are always present, left empty when not given. For example,
            // pathBeginsWith "a/b" alone yields labels/?name=&path=&path_starts_with=a%2Fb.
            return $"{url}{"?name=&path="}{(pathIs == null ? string.Empty : Uri.EscapeDataString(pathIs))}" +
                   $"{"&path_starts_with="}{(pathBeginsWith == null ? string.Empty : Uri.EscapeDataString(pathBeginsWith))}";
        }

        private string GetTimeSeriesLabelingsUrl(string csin, string companySpecificName = null)
        {
            // Without a series name, the list form ending in ?csin= plus the unescaped csin is
            // used. With a name, the csin is dropped and the URL ends in the name and a slash;
            // "Rev" gives time-series-name-labelings/Rev/.
            var url = $"{TimeSeriesLabelingsUrl}{(string.IsNullOrEmpty(companySpecificName) ? $"?csin=" + csin : $"{companySpecificName}/")}";

            return url;
        }

        #endregion Private Methods
    }
}
