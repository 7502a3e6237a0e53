using Newtonsoft.Json;
using RestSharp;

namespace MdsRequests
{
    public class MdsResponse
    {
        public MdsResponse(IRestResponse response)
        {
            // In RestSharp, IsSuccessful needs both a completed transport and a 2xx status. A null
            // response throws here.
            IsSuccessful = response.IsSuccessful;
            ErrorMessage = response.ErrorMessage;

            Response = response;
        }
        public bool IsSuccessful { get; }
        public IRestResponse Response { get; }
        public string ErrorMessage { get; }
    }

    public class MdsResponse<returnType> : MdsResponse
    {
        public MdsResponse(IRestResponse response,
            returnType result) : base(response)
        {
            ResponseStatus = response.ResponseStatus;
            // Result is held separately from IsSuccessful, so it can be null even when the call
            // succeeded.
            Result = result;
        }

        public MdsResponse(IRestResponse response) : base(response) { ResponseStatus = response.ResponseStatus; }

        public returnType Result { get; }
        /// <summary>
        /// Settable, unlike the other members, so callers can overwrite it after construction.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// MDS has a consistent return structure for all calls to the root://MdsRequests list response.
    /// </summary>
    public class MdsRootListResultObject<T>
    {
        [JsonProperty("count")]
        public int Count { get; set; }
        /// <summary>
        /// Null on the last page. GetFileResults pages until this is null.
        /// </summary>
        [JsonProperty("next")]
        public string Next { get; set; }
        [JsonProperty("previous")]
        public string Previous { get; set; }

        /// <summary>
        /// The Results list object which can have a type of any class defined within a *Constructs.cs file.
        /// </summary>
        public System.Collections.Generic.List<T> Results { get; set; }
    }

    internal static class MdsRootListResultObjectExtensions
    {
        /// <summary>
        /// Retrieves result of type List of provided T (Defined in MdsRootListResultObject of T)
        /// </summary>
        public static MdsResponse<System.Collections.Generic.List<T>> ExtractResults<T>(this MdsResponse<MdsRootListResultObject<T>> rootResponse)
        {
            // A missing root object gives an empty list rather than null, while the original
            // response is kept.
            return new MdsResponse<System.Collections.Generic.List<T>>(rootResponse.Response, rootResponse.Result?.Results ?? new System.Collections.Generic.List<T>());
        }
    }
}
