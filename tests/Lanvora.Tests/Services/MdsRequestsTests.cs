/*
 * Tests the MDS request classes against a LocalServer that answers each request through a callback
 * and records its method, path with query, authorization header and body. Each test points the MDS
 * clients at that server with MdsBaseProps.OverrideBaseUrl, a shared setting, and then calls one
 * client. The cases are unit-string lookups spread over two pages, an FX query that fails with a
 * 404, and label publishing that first reads a labeling and then writes it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MdsRequests.Auth;
using MdsRequests.MdsFxRates;
using MdsRequests.MdsPricing;
using ResearchUtilities.Lanvora.LanvoraLabels;
using ResearchUtilities.MdsRequests.MdsLabels;
using Xunit;

namespace Lanvora.Tests.Services
{
    public class MdsRequestsTests
    {
        [Fact]
        public void UnitStringLookupsFollowTheNextPages()
        {
            // The first page's next link needs the server's port, which is known only after the
            // server starts; the callback reads page2 when a request arrives, by which time it has
            // been set.
            string page2 = null;
            using (var server = new LocalServer(r => r.PathAndQuery.Contains("page=2")
                ? Tuple.Create(200, "{\"count\":2,\"next\":null,\"results\":[{\"unit_string\":\"USD mn\",\"scale\":1000000,\"unit\":{\"unit_type\":\"currency\",\"symbol\":\"USD\"}}]}")
                : Tuple.Create(200, "{\"count\":2,\"next\":\"" + page2 + "\",\"results\":[{\"unit_string\":\"%\",\"scale\":0.01,\"primary\":true}]}")))
            {
                page2 = server.BaseUrl + "internal-api/unit-string-lookups/?page=2";
                MdsBaseProps.OverrideBaseUrl(server.BaseUrl);

                // page_size goes into the first request's query, and the client then follows next
                // until it is null, which takes two requests here.
                var response = new MdsUnits().GetAllUnitStringLookups("token-1", pageSize: 20);

                Assert.True(response.IsSuccessful);
                Assert.Equal(new[] { "%", "USD mn" }, response.Result.Select(u => u.UnitString));
                // Scale is parsed from the JSON number, 1000000 for "USD mn".
                Assert.Equal(1000000, response.Result[1].Scale);
                Assert.Equal("USD", response.Result[1].Unit.Symbol);
                var first = server.Requests.First();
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

                // The currency pair is sent as the single symbol $CADUSD, and the dates as
                // yyyy-MM-dd.
                var response = new MdsFxRates().GetFxData("t", "CAD", "USD", new DateTime(2020, 7, 1), new DateTime(2020, 7, 31));

                // A 404 is reported through IsSuccessful rather than an exception, and no result
                // is parsed from the error body.
                Assert.False(response.IsSuccessful);
                Assert.Null(response.Result);
                Assert.Equal("/api/foreign-exchange/?symbol=$CADUSD&start=2020-07-01&end=2020-07-31", server.Requests.Single().PathAndQuery);
            }
        }

        [Fact]
        public void PublishingLabelsLeavesOutTheFetchedLabelAskedToBeRemoved()
        {
            // A GET returns the current labeling with two labels; any other method, such as the
            // PUT, gets an empty object.
            using (var server = new LocalServer(r => Tuple.Create(200, r.Method == "GET"
                ? "{\"time_series_name\":\"IS_Revenue\",\"csin\":\"C1\",\"label_associations\":[" +
                  "{\"association_type\":\"positive\",\"label\":{\"path\":\"Income:Revenue\"}},{\"association_type\":\"positive\",\"label\":{\"path\":\"Income:Other\"}}]}"
                : "{}")))
            {
                MdsBaseProps.OverrideBaseUrl(server.BaseUrl);
                // The label to remove matches the fetched Income:Other association by both type
                // and path.
                var other = new AppliedRowLabel(new LabelAssociation { AssociationType = "positive", LabelAssociationSerializer = new LabelAssociationSerializer { LabelPath = "Income:Other" } }, "IS_Revenue");
                // in a lambda, so that the labels' service addresses are read after the override
                Func<bool> publish = () => LanvoraLabels.PublishLabelsToMds("t", "C1", "IS_Revenue", new List<AppliedRowLabel>(), new List<AppliedRowLabel> { other });

                // The empty list adds nothing and the second list removes Income:Other, so the PUT
                // should keep only Income:Revenue.
                Assert.True(publish());
                var put = server.Requests.Single(r => r.Method == "PUT");
                // The labeling is written back under its time-series name.
                Assert.Equal("/internal-api/time-series-name-labelings/IS_Revenue/", put.PathAndQuery);
                Assert.Contains("Income:Revenue", put.Body);
                Assert.DoesNotContain("Income:Other", put.Body);
            }
        }
    }
}
