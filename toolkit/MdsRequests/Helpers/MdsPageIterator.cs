/*
 * Gathers every page of a paged MDS list into one result. It fetches the first URL, then follows
 * each page's Next link until it is null, appending each page's items to the first page's Results
 * list. If a later page fails, it stops and returns that failing response with everything gathered
 * so far. The overload without a request object creates a new MdsRequestsBase for the calls.
 */
using MdsRequests.Auth;
using RestSharp;
using System.Collections.Generic;

namespace MdsRequests.Helpers
{
    public static class MdsPageIterator
    {
        public static MdsResponse<MdsRootListResultObject<T>> IterateAllPages<T>(
            string jwt,
            string initialRootUrl,
            int? timeout = null)
        {
            return IterateAllPages<T>(new MdsRequestsBase(), jwt, initialRootUrl, timeout);
        }

        public static MdsResponse<MdsRootListResultObject<T>> IterateAllPages<T>(
            MdsRequestsBase request,
            string jwt,
            string initialRootUrl,
            int? timeout = null)
        {
            var rootObjectResponse = request.ReturnMdsResponse<MdsRootListResultObject<T>>(
                initialRootUrl: initialRootUrl,
                jwt: jwt,
                method: Method.GET,
                useRequestBaseUrl: true,
                timeout: timeout);
            List<T>? results = null;
            if (ContinueToNextRoot(rootObjectResponse))
            {
                results = rootObjectResponse.Result.Results;
                var rootObject = rootObjectResponse.Result;
                // Example: pages of 200, 200 and 50 items, with Next set on the first two, give
                // one list of 450 items; the third page's null Next ends the loop.
                while (rootObject.Next != null)
                {
                    var currentRootObjectResponse = request.ReturnMdsResponse<MdsRootListResultObject<T>>(
                        initialRootUrl: rootObject.Next,
                        jwt: jwt,
                        method: Method.GET,
                        useRequestBaseUrl: true,
                        timeout: timeout);
                    if (ContinueToNextRoot(currentRootObjectResponse))
                    {
                        rootObject = currentRootObjectResponse.Result;
                        results.AddRange(rootObject.Results);
                    }
                    else
                    {
                        // Partial result: if the third page fails, the caller gets that page's
                        // unsuccessful response with the second page's root object holding 400
                        // items.
                        rootObject.Results = results;
                        return new MdsResponse<MdsRootListResultObject<T>>(
                            currentRootObjectResponse.Response,
                            rootObject);
                    }
                }
            }
            // Reached after the loop, or when the first page failed or had no result; in the
            // second case the first response is returned unchanged.
            if (!ContinueToNextRoot(rootObjectResponse))
            {
                return rootObjectResponse;
            }
            rootObjectResponse.Result.Results = results;
            // The returned root object is the first page's, so its Next, Previous and other paging
            // fields are those of page one.
            return new MdsResponse<MdsRootListResultObject<T>>(
                response: rootObjectResponse.Response,
                result: rootObjectResponse.Result);
        }

        /// <summary>
        /// A page counts as usable only when the request succeeded and a result object was
        /// deserialized.
        /// </summary>
        private static bool ContinueToNextRoot<T>(MdsResponse<T> rootObjectResponse)
        {
            return rootObjectResponse.IsSuccessful && rootObjectResponse.Result != null;
        }
    }
}
