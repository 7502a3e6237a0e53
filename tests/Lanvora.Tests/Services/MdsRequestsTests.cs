/*
 * Tests MDS request classes against LocalServer, with MdsBaseProps.OverrideBaseUrl pointing them
 * at it. Unit-string lookups follow each page's next link until it is null. A 404 leaves the FX
 * response unsuccessful, with no result.
 */
using System;
using System.Linq;
using MdsRequests.Auth;
using MdsRequests.MdsFxRates;
using MdsRequests.MdsPricing;
using Xunit;

namespace Lanvora.Tests.Services
{
    public class MdsRequestsTests
    {
        [Fact]
        public void UnitStringLookupsFollowTheNextPages()
        {
            // This is assigned after the server exists, since the URL needs the server's port. The
            // handler lambda reads the variable only when a request arrives, so the first page's
            // next link carries the URL.
            string page2 = null;
            using (var server = new LocalServer(r => r.PathAndQuery.Contains("page=2")
                ? Tuple.Create(200, "{\"count\":2,\"next\":null,\"results\":[{\"unit_string\":\"USD mn\",\"scale\":1000000,\"unit\":{\"unit_type\":\"currency\",\"symbol\":\"USD\"}}]}")
                : Tuple.Create(200, "{\"count\":2,\"next\":\"" + page2 + "\",\"results\":[{\"unit_string\":\"%\",\"scale\":0.01,\"primary\":true}]}")))
            {
                page2 = server.BaseUrl + "internal-api/unit-string-lookups/?page=2";
                MdsBaseProps.OverrideBaseUrl(server.BaseUrl);

                var response = new MdsUnits().GetAllUnitStringLookups("token-1", pageSize: 20);

                Assert.True(response.IsSuccessful);
                // Results are joined in page order. The count of two requests shows that paging
                // stops at the null next link.
                Assert.Equal(new[] { "%", "USD mn" }, response.Result.Select(u => u.UnitString));
                Assert.Equal(1000000, response.Result[1].Scale);
                Assert.Equal("USD", response.Result[1].Unit.Symbol);
                var first = server.Requests.First();
                // The first request adds format=json and takes page_size from the pageSize
                // argument.
                Assert.Equal("/internal-api/unit-string-lookups/?format=json&page_size=20", first.PathAndQuery);
                Assert.Equal("Bearer token-1", first.Authorization);
                Assert.Equal(2, server.Requests.Count);
            }
        }

        [Fact]
        public void AnErrorStatusLeavesTheFxResponseUnsuccessfulWithoutResult()
        {
            using (var server = new LocalServer(r => Tuple.Create(404, "{\"detail\":\"Not found.\"}")))
            {
                MdsBaseProps.OverrideBaseUrl(server.BaseUrl);

                var response = new MdsFxRates().GetFxData("t", "CAD", "USD", new DateTime(2020, 7, 1), new DateTime(2020, 7, 31));

                Assert.False(response.IsSuccessful);
                Assert.Null(response.Result);
                // The currency pair becomes the symbol $CADUSD, and the dates are sent as
                // year-month-day.
                Assert.Equal("/api/foreign-exchange/?symbol=$CADUSD&start=2020-07-01&end=2020-07-31", server.Requests.Single().PathAndQuery);
            }
        }
    }
}
