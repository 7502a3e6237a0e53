/*
 * Tests the workbook fetcher and its metadata repository against local HTTP servers. The update
 * and expired-user tests run the back-end server over a temporary data folder. That folder is
 * seeded with model files whose last-write day acts as the publish day, and a GraphQL client
 * carrying the user's unsigned JWT reaches it. The status test uses a local server that answers
 * every request with one status. Each server lives in a using block, so its port and folder go
 * when the test ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Lanvora.Tests.Fixtures;
using Newtonsoft.Json.Linq;
using QuavaNix.Construct;
using Serilog;
using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;
using ToolkitUtilities.WorkbookFetcher;
using Xunit;

namespace Lanvora.Tests.Services
{
    public class WorkbookFetcherTests
    {
        private static readonly ILogger Logger = new LoggerConfiguration().CreateLogger();

        /// <summary>
        /// The token is a fixed string and the client sends no Authorization header, so this
        /// repository suits servers that ignore who asks.
        /// </summary>
        private static WpModelMetadataRepository Repository(LocalServer server) =>
            new WpModelMetadataRepository("jwt-1", Logger, new GraphQLHttpClient(server.BaseUrl + "model-workbooks", new NewtonsoftJsonSerializer()));

        /// <summary>
        /// The same JWT goes to the repository and into the client's default Bearer header, so
        /// every GraphQL request names the user of that e-mail.
        /// </summary>
        private static WpModelMetadataRepository Repository(ServicesData services, string email)
        {
            var client = new GraphQLHttpClient(services.BaseUrl + "model-workbooks", new NewtonsoftJsonSerializer());
            client.HttpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + ServicesData.Jwt(email));
            return new WpModelMetadataRepository(ServicesData.Jwt(email), Logger, client);
        }

        [Fact]
        public void UpdateFetchesTheNewestModelAndTheWorkbooksOriginalInItsVariant()
        {
            using (var services = new ServicesData())
            {
                // Day 1 at version Q2-2021.1, the version the fetcher is asked for, so this file
                // is expected as OriginalWorkbookPath.
                var original = services.AddModel(new ModelWorkbookBuilder { ModelVersion = "Q2-2021.1" }.AddWorksheet("Drivers"), 1);
                // The assertions expect these bytes as the newest. The other candidates must lose:
                // the day-2 file tagged CLASSIC, the day-2 file with no Drivers sheet, and the
                // day-3 file of another Csin.
                var newest = services.AddModel(new ModelWorkbookBuilder().AddWorksheet("Drivers"), 2);
                services.AddModel(new ModelWorkbookBuilder().AddWorksheet("Drivers"), 2, new JObject { ["theme"] = "CLASSIC" });
                services.AddModel(new ModelWorkbookBuilder(), 2);
                services.AddModel(new ModelWorkbookBuilder { Csin = "OTHER00001", ModelVersion = "Q4-2021.1" }.AddWorksheet("Drivers"), 3);
                var fetcher = new WorkbookFetcher(ServicesData.Jwt("a@b.example"), Logger, Repository(services, "a@b.example"));

                var paths = fetcher.FetchNewAndOriginalFiles(services.Root, "ABCDEF1234", new ModelVersion("Q2-2021.1"), "CHRONOLOGICAL", true, "Lanvora");

                // The new file is named after the company with a " - New" suffix.
                Assert.Equal("Test Company - New.xlsx", Path.GetFileName(paths.NewWorkbookPath));
                Assert.Equal(File.ReadAllBytes(newest), File.ReadAllBytes(paths.NewWorkbookPath));
                Assert.Equal(File.ReadAllBytes(original), File.ReadAllBytes(paths.OriginalWorkbookPath));
            }
        }

        [Theory]
        [InlineData(401, typeof(AuthenticationErrorException))]
        [InlineData(403, typeof(UnauthorizedException))]
        [InlineData(404, typeof(ResourceNotFoundException))]
        [InlineData(429, typeof(DownloadLimitExceededException))]
        public async Task AnErrorStatusOfTheDownloadBecomesTheToolkitException(int status, Type exceptionType)
        {
            // Every request, the download included, gets the status under test and an empty JSON
            // body.
            using (var server = new LocalServer(r => Tuple.Create(status, "{}")))
            {
                var fetcher = new WorkbookFetcher("jwt-1", Logger, Repository(server));
                var model = new WpModelMetadata { ModelName = "Apple Model", DownloadUrl = new Uri(server.BaseUrl + "files/apple.xlsx") };

                // ThrowsAnyAsync accepts any subclass, so the next two lines pin the exact type
                // and the carried status code.
                var ex = await Assert.ThrowsAnyAsync<BaseWpErrorException>(() => fetcher.DownloadFileBytes(model, "New"));

                Assert.IsType(exceptionType, ex);
                Assert.Equal((HttpStatusCode)status, ex.StatusCode);
            }
        }

        [Fact]
        public async Task AnExpiredUserGetsTheAuthenticationError()
        {
            using (var services = new ServicesData())
            {
                services.AddModel(new ModelWorkbookBuilder(), 1);
                services.Write("users.json", "{\"old@b.example\": {\"expired\": true}}");

                var ex = await Assert.ThrowsAsync<AuthenticationErrorException>(() =>
                    Repository(services, "old@b.example").GetLatestModelMetadataAsync("ABCDEF1234", "CHRONOLOGICAL", false, "Lanvora"));

                Assert.Equal("User Expired", ex.GraphQLErrors.Single().Message);
                Assert.NotNull((await Repository(services, "new@b.example").GetLatestModelMetadataAsync("ABCDEF1234", "CHRONOLOGICAL", false, "Lanvora")).DownloadUrl);
            }
        }
    }
}
