/*
 * Serves three models from the local test services, two in the series of the opened workbook's
 * Csin and one under another Csin. It checks that the web portal downloader returns the latest
 * model of the opened workbook's own series, not the other Csin's later one.
 */
using Lanvora.Tests.Fixtures;
using Lanvora.Tests.Services;
using Polly;
using QuavaNix;
using ResearchUtilities.ModelDownload;
using ResearchUtilities.StandardWorksheetRows;
using ResearchUtilities.WebPortal;
using RestSharp;
using Serilog;
using Xunit;

namespace Lanvora.Tests.ResearchUtilities
{
    [Collection("Aspose")]
    public class LatestWorkbookFromWebPortalTests
    {
        [Fact]
        public void TheLatestModelOfTheWorkbooksSeriesIsDownloadedAndOpened()
        {
            using (var services = new ServicesData())
            {
                var current = services.AddModel(new ModelWorkbookBuilder { ModelVersion = "Q2-2021.1" }, 1);
                services.AddModel(new ModelWorkbookBuilder { ModelVersion = "Q3-2021.1" }, 2);
                services.AddModel(new ModelWorkbookBuilder { Csin = "OTHER00001", ModelVersion = "Q4-2021.1" }, 3);
                var jwt = ServicesData.Jwt("analyst@b.example");
                var logger = new LoggerConfiguration().CreateLogger();
                var api = new WebPortalApi(jwt, services.BaseUrl, logger);
                // A no-op policy, so a failed request is not retried.
                var downloader = new WebPortalModelDownloader(jwt, api, Policy.NoOpAsync<IRestResponse>(), logger);

                // Blocks on the task with .Result, so any exception surfaces wrapped in an
                // AggregateException.
                var latest = UpdateCompanySpecificRowsWrapper.GetLatestWorkbookFromWebPortal(
                    new LanvoraWorkbook(new global::Aspose.Workbook(current)), downloader, api, logger).Result;

                Assert.Equal("ABCDEF1234", latest.Meta.Csin);
                Assert.Equal("Q3-2021.1", latest.Workbook.GetValueByName("AA.ModelVersion").ToString());
            }
        }
    }
}
