/*
 * Drives the add-in's back-end clients against a local HTTP service that ServicesData builds over
 * a temporary data folder. The tests cover model listing, drop-in templates, variant preferences,
 * source attributions, the Data Bridge page, the MDS client and add-in updates. Each test seeds
 * files or models into the service and points a client at its base URL, in some cases by setting a
 * private static or instance field through reflection, then checks the parsed results. Requests
 * carry a bearer JWT that ServicesData issues for one fixed email. The update tests change shared
 * add-in settings and restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DataBridge;
using DropInTemplateTool.DropInTemplateFetcher;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Lanvora.Tests.Fixtures;
using Newtonsoft.Json.Linq;
using Serilog;
using ToolkitStorage;
using ToolkitStorage.GraphQL;
using ToolkitUtilities.MDS;
using ToolkitUtilities.SourceFileAttributionDao;
using ToolkitUtilities.WebHost;
using Updater.VariantPreferenceFetcher;
using Xunit;

namespace Lanvora.Tests.Services
{
    /// <summary>The add-in's back-end clients against the stand-in back-end (stubs/Services) over a data folder.</summary>
    public class BackEndJobTests
    {
        /// <summary>
        /// Every JWT is issued for this user, and the users.json entry in the preference test is
        /// keyed by the same value.
        /// </summary>
        private const string Email = "a@b.example";
        /// <summary>
        /// A logger configured with no sinks, so the clients' log output goes nowhere.
        /// </summary>
        private static readonly ILogger Logger = new LoggerConfiguration().CreateLogger();

        /// <summary>
        /// Builds a GraphQL client for one path of the service with the bearer header already set.
        /// </summary>
        private static GraphQLHttpClient Client(ServicesData services, string path)
        {
            var client = new GraphQLHttpClient(services.BaseUrl + path, new NewtonsoftJsonSerializer());
            client.HttpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + ServicesData.Jwt(Email));
            return client;
        }

        [Fact]
        public async Task FindAModelListsTheLatestModelOfEverySeries()
        {
            using (var services = new ServicesData())
            {
                // Three models over two series. The first two share the builder's default CSIN, so
                // only the later one of that series should be listed, carrying the extra metadata.
                services.AddModel(new ModelWorkbookBuilder { ModelVersion = "Q2-2021.1" }, 1);
                services.AddModel(new ModelWorkbookBuilder(), 2, new JObject { ["ticker"] = "TEST_US", ["earningsUpdateType"] = "PRESS_RELEASE", ["primarySectorDisplayName"] = "Technology" });
                services.AddModel(new ModelWorkbookBuilder { Csin = "OTHER00001", CompanyName = "Other Inc", ModelVersion = "Q4-2021.1" }, 3);

                var models = new List<Model>();
                await foreach (var model in new ModelWorkbookGetter(Logger, Client(services, "model-workbooks")).GetLatestModelsAsync(ServicesData.Jwt(Email)))
                {
                    models.Add(model);
                }

                // One model per CSIN is expected, with the other series listed first.
                Assert.Equal(new[] { "OTHER00001", "ABCDEF1234" }, models.Select(m => m.CSIN));
                var test = models[1];
                // Name, ticker, sector and update type come from the metadata passed with the
                // second model. The version comes from its builder, and the fiscal period is that
                // version up to its dot.
                Assert.Equal(("Test Company", "TEST_US", "Technology", "Q3-2021.2", "Q3-2021", "PRESS_RELEASE"),
                    (test.Name, test.Ticker, test.PrimarySectorDisplayName, test.MostRecentVersion, test.MostRecentFiscalPeriod, test.MostRecentUpdateType));
                Assert.Equal(new DateTimeOffset(2024, 1, 2, 0, 0, 0, TimeSpan.Zero), test.MostRecentUpdateTime);
            }
        }

        [Fact]
        public async Task DropInTemplatesAreListedWithTheirWorksheetsAndDownloaded()
        {
            using (var services = new ServicesData())
            {
                var template = new ModelWorkbookBuilder().Build(services.Root);
                Directory.CreateDirectory(Path.Combine(services.Root, "templates"));
                File.Move(template, Path.Combine(services.Root, "templates", "Segments.xlsx"));
                services.Write("templates/Segments.xlsx.json", "{\"name\": \"Segment build\", \"reportingFrequency\": \"QFY,HFY\"}");
                // The fetcher reads its endpoint from a private static field, so the field is
                // overwritten before the fetcher is built; the change lasts for the rest of the
                // process.
                typeof(WpDropInTemplateFetcher).GetField("DropInTemplatesUrl", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, services.BaseUrl + "drop-in-templates");
                var fetcher = new WpDropInTemplateFetcher(ServicesData.Jwt(Email));

                var metadata = (await fetcher.GetDropInTemplateMetadatasAsync()).Single();
                var download = await fetcher.GetDropInTemplateResponseAsync(metadata.DownloadUrl);

                // SeriesId is the file name without its extension, and FileType is the extension.
                Assert.Equal(("Segment build", "Segments", false, "xlsx"), (metadata.Name, metadata.SeriesId, metadata.IsCustom, metadata.FileType));
                // The worksheet list comes from the template workbook itself: the builder's two
                // sheets.
                Assert.Equal(new[] { "Front Page", "Model" }, metadata.WorksheetMetadata.Select(w => w.SheetName));
                Assert.Equal(("QFY,HFY", "CHRONOLOGICAL", 2), (metadata.WorksheetMetadata[1].ReportingFrequency, metadata.WorksheetMetadata[1].PeriodOrder, metadata.WorksheetMetadata[1].SheetId));
                // The download must be byte-for-byte the moved file.
                Assert.Equal(File.ReadAllBytes(Path.Combine(services.Root, "templates", "Segments.xlsx")), download.RawBytes);
            }
        }

        [Fact]
        public async Task TheVariantPreferenceIsTheUsersOwn()
        {
            using (var services = new ServicesData())
            {
                // The preference is keyed by the email the JWT names, so the fetcher must send
                // that token to get it.
                services.Write("users.json", "{\"" + Email + "\": {\"variantPreference\": {\"periodOrder\": \"ANNUAL_GROUPED\", \"theme\": \"CLASSIC\"}}}");

                var preference = await new VariantPreferenceFetcher(ServicesData.Jwt(Email), Client(services, "graphql")).GetVariantPreferenceAsync();

                // The stored theme CLASSIC comes back as Classic, and the drivers worksheet is
                // reported as included even though users.json doesn't mention it.
                Assert.Equal(("ANNUAL_GROUPED", true, "Classic"), (preference.PeriodOrderType, preference.IncludesDriversWorksheet, preference.ModelColorScheme));
            }
        }

        [Fact]
        public async Task AuditSourcesGetsTheAttributionsOfAPeriodLinkedToTheirSourceDocuments()
        {
            using (var services = new ServicesData())
            {
                // Two attributions for the company, one for each period; only the first names a
                // filing source and a document that is stored below.
                services.Write("sources/ABCDEF1234.json", "[{\"zName\": \"z_rev\", \"period\": \"Q1-2021\", \"modelValue\": 12.5, \"filingSource\": \"10-Q\", \"document\": \"q1 2021.html\"}," +
                    "{\"zName\": \"z_rev\", \"period\": \"Q2-2021\", \"modelValue\": 13, \"document\": \"q2.html\"}]");
                services.Write("sources/q1 2021.html", "<p>Revenue 12.5</p>");
                var dao = new WorkbookQaSourceFileAttributionDao(Logger, services.BaseUrl, "", null, ServicesData.Jwt(Email));

                // Filtering by period leaves only the first of the two written attributions.
                var item = (await dao.GetAllByCsinAndPeriod("ABCDEF1234", "Q1-2021")).Single();

                Assert.Equal(("z_rev", 12.5, "10-Q"), (item.ZName, item.ModelValue, item.FilingSource));
                // ValueURL points at the stored document, so fetching it returns its HTML
                // unchanged.
                Assert.Equal("<p>Revenue 12.5</p>", await new System.Net.Http.HttpClient().GetStringAsync(item.ValueURL));
                // A CSIN with no sources file yields an empty list, not an error.
                Assert.Empty(await dao.GetAllByCsinAndPeriod("OTHER00001", "Q1-2021"));
            }
        }

        // The Data Bridge page's request (operationName=...) as the add-in's web host receives it, answered by the client
        private static async Task<WebHostResponse> DataBridgePage(DataBridgeWebHostClient client, string operation)
        {
            // A one-off HttpListener on a free loopback port delivers the request to the client as
            // a real HttpListenerRequest.
            var url = $"http://127.0.0.1:{ServicesData.FreePort()}/";
            using (var listener = new System.Net.HttpListener())
            using (var http = new System.Net.Http.HttpClient())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // The GET is started but not awaited, because its response only completes once the
                // listener has accepted the request and closed the reply.
                var get = http.GetAsync(url + "?operationName=" + operation);
                var context = await listener.GetContextAsync();
                // The test checks the WebHostResponse that Execute returns; the HTTP reply itself
                // is only closed.
                var response = await client.Execute(context.Request);
                // Closing the reply completes the pending GET, which is awaited before the
                // listener and HttpClient are disposed.
                context.Response.Close();
                await get;
                return response;
            }
        }

        [Fact]
        public async Task TheDataBridgeAndAuditSourcesGetCompaniesSeriesAndRowNamesFromTheModels()
        {
            using (var services = new ServicesData())
            {
                // The tickers metadata maps the first model to TEST_US, the ticker that
                // fetchCompanyData and GetEquityModelSeries use below.
                services.AddModel(new ModelWorkbookBuilder().AddRow("z_rev", "Revenue", 1, 2).AddRow("z_cogs", "Cost of goods", 1, 2), 1, new JObject { ["tickers"] = new JObject { ["Lanvora"] = "TEST_US" } });
                services.AddModel(new ModelWorkbookBuilder { Csin = "OTHER00001", CompanyName = "Other, Inc" }, 2);
                var client = new MDSClient(ServicesData.Jwt(Email));
                // MDSClient keeps its base URL in a private instance field, so the field is
                // replaced after construction.
                typeof(MDSClient).GetField("baseUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, services.BaseUrl + "api/");
                // The other dependencies are null; the operations called here get by with the MDS
                // client and logger.
                var dataBridge = new DataBridgeWebHostClient(null, null, client, null, Logger, null);

                var companies = (string)(await DataBridgePage(dataBridge, "fetchCompanies")).Content;
                var companyData = JObject.Parse((string)(await DataBridgePage(dataBridge, "fetchCompanyData&companyTicker=TEST_US")).Content);
                var series = client.GetEquityModelSeries("TEST_US").Result.Results.Single();
                var mappings = await client.GetNameMappings("ABCDEF1234");

                // The company list is JSON text, with the comma in "Other, Inc" kept inside its
                // string.
                Assert.Contains("\"OTHER00001\",\"Other, Inc\"", companies);
                Assert.Equal("ABCDEF1234", (string)companyData["results"].Single()["csin"]);
                Assert.Equal(("ABCDEF1234", "Test Company", "Q3-2021.2", "Q3-2021"), (series.Csin, series.Company.Name, series.LatestEquityModel.ModelVersion.Name, series.LatestEquityModel.MostRecentPeriod.PeriodName));
                Assert.Equal("Cost of goods", mappings.Single(m => m.Names.Contains("z_cogs")).Description);
                Assert.Equal(2, (await client.GetAllCompaniesEquityModelSeries()).Count);
                // The time-series name is passed as Z_REV while the row is z_rev, so the lookup is
                // expected to ignore case.
                var points = client.GetHistoricalDataPoints(series.Csin, series.LatestEquityModel.ModelVersion.Name, "Z_REV").Result.Results;
                Assert.Equal(new[] { "Q1-2020", "Q2-2020", "Q3-2020", "Q4-2020", "FY2020", "Q1-2021", "Q2-2021", "Q3-2021" }, points.Select(p => p.Period.PeriodName));
                // The row was given only 1 and 2, so the first two periods carry those values as
                // strings, and the third has a null value.
                Assert.Equal(("1", "2", null, "number"), (points[0].Value, points[1].Value, points[2].Value, points[0].TimeSeries.Unit.UnitType));
            }
        }

        [Fact]
        public async Task TheAddinUpdateDownloadsTheNewestInstallerWhenNewerThanTheAddin()
        {
            using (var services = new ServicesData())
            {
                // Two installers are on the feed, and the newer one, 99.1.0, is expected to be
                // chosen and downloaded.
                services.Write("addin/LanvoraToolkit-98.0.0.exe", "old");
                services.Write("addin/LanvoraToolkit-99.1.0.exe", "installer");
                // The update manager reads the feed URL from shared add-in settings, so the URL is
                // set here and cleared in finally.
                RalmeVel.Properties.ToolkitAddin.Default.AddinUpdateFeedUrl = services.BaseUrl + "addin/feed";
                var manager = new RalmeVel.VstoUpdateManager(Logger);
                // The installer lands under the add-in's app-data folder, which outlives the test,
                // so it is deleted in finally.
                var downloaded = Path.Combine(ToolkitUtilities.WellKnownPaths.LanvoraAppDataPath, "AddinUpdates", "LanvoraToolkit-99.1.0.exe");
                try
                {
                    await manager.CheckAndDownloadAddinUpdates();

                    Assert.Equal(RalmeVel.Utilities.State.NewVersionAvailable, manager.CurrentState);
                    Assert.Equal("installer", File.ReadAllText(downloaded));
                }
                finally
                {
                    RalmeVel.Properties.ToolkitAddin.Default.AddinUpdateFeedUrl = "";
                    File.Delete(downloaded);
                }
            }
        }

        [Fact]
        public async Task AnInstallerOnAnotherHostThanTheFeedIsNotDownloaded()
        {
            // A separate LocalServer serves the feed JSON, and its installer link points at the
            // ServicesData server, a different origin from the feed.
            using (var services = new ServicesData())
            using (var feed = new LocalServer(r => Tuple.Create(200, "{\"version\":\"99.1.0\",\"installer\":\"" + services.BaseUrl + "files/addin/LanvoraToolkit-99.1.0.exe\"}")))
            {
                services.Write("addin/LanvoraToolkit-99.1.0.exe", "installer");
                RalmeVel.Properties.ToolkitAddin.Default.AddinUpdateFeedUrl = feed.BaseUrl + "addin/feed";
                var manager = new RalmeVel.VstoUpdateManager(Logger);
                try
                {
                    await manager.CheckAndDownloadAddinUpdates();

                    // The installer from the other origin is neither reported as a new version nor
                    // written to AddinUpdates.
                    Assert.Equal(RalmeVel.Utilities.State.NoUpdate, manager.CurrentState);
                    Assert.False(File.Exists(Path.Combine(ToolkitUtilities.WellKnownPaths.LanvoraAppDataPath, "AddinUpdates", "LanvoraToolkit-99.1.0.exe")));
                }
                finally
                {
                    RalmeVel.Properties.ToolkitAddin.Default.AddinUpdateFeedUrl = "";
                }
            }
        }
    }
}
