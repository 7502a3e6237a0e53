using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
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

        private static WpModelMetadataRepository Repository(LocalServer server) =>
            new WpModelMetadataRepository("jwt-1", Logger, new GraphQLHttpClient(server.BaseUrl + "model-workbooks", new NewtonsoftJsonSerializer()));

        [Fact]
        public async Task FetchesTheLatestModelFromTheWebPortalAndSavesIt()
        {
            string downloadUrl = null;
            using (var server = new LocalServer(r => r.Method == "POST"
                ? Tuple.Create(200, "{\"data\":{\"modelSeries\":{\"model\":{\"name\":\"Apple Model\",\"version\":\"3.1\",\"variants\":[{\"downloadUrl\":\"" + downloadUrl + "\"}]}}}}")
                : Tuple.Create(200, "workbook-bytes")))
            {
                downloadUrl = server.BaseUrl + "files/apple.xlsx";
                var fetcher = new WorkbookFetcher("jwt-1", Logger, Repository(server));
                var saveDir = Path.Combine(Path.GetTempPath(), "lanvora-fetch-" + Guid.NewGuid());
                Directory.CreateDirectory(saveDir);

                var downloaded = await fetcher.GetNewExcelFileBytes("AAPL01", "CHRONOLOGICAL", true, "Lanvora");
                var path = fetcher.SaveResponseToFile(downloaded, saveDir, " - New");

                Assert.Equal("Apple Model - New.xlsx", Path.GetFileName(path));
                Assert.Equal("workbook-bytes", File.ReadAllText(path));
                var query = server.Requests.First().Body;
                Assert.Contains("modelSeries(id: \\\"AAPL01\\\")", query);
                Assert.Contains("driversWorksheets: STANDARD_FCF", query);
                Assert.Contains("theme: LANVORA", query);
                Assert.Equal("Bearer jwt-1", server.Requests.Last().Authorization);
                Directory.Delete(saveDir, true);
            }
        }

        [Theory]
        [InlineData(401, typeof(AuthenticationErrorException))]
        [InlineData(403, typeof(UnauthorizedException))]
        [InlineData(404, typeof(ResourceNotFoundException))]
        [InlineData(429, typeof(DownloadLimitExceededException))]
        public async Task AnErrorStatusOfTheDownloadBecomesTheToolkitException(int status, Type exceptionType)
        {
            using (var server = new LocalServer(r => Tuple.Create(status, "{}")))
            {
                var fetcher = new WorkbookFetcher("jwt-1", Logger, Repository(server));
                var model = new WpModelMetadata { ModelName = "Apple Model", DownloadUrl = new Uri(server.BaseUrl + "files/apple.xlsx") };

                var ex = await Assert.ThrowsAnyAsync<BaseWpErrorException>(() => fetcher.DownloadFileBytes(model, "New"));

                Assert.IsType(exceptionType, ex);
                Assert.Equal((HttpStatusCode)status, ex.StatusCode);
            }
        }

        [Fact]
        public async Task AnUnauthenticatedWebPortalAnswerBecomesTheAuthenticationError()
        {
            using (var server = new LocalServer(r => Tuple.Create(200,
                "{\"data\":null,\"errors\":[{\"message\":\"expired\",\"extensions\":{\"code\":\"UNAUTHENTICATED\"}}]}")))
            {
                var ex = await Assert.ThrowsAsync<AuthenticationErrorException>(() =>
                    Repository(server).GetModelMetadataAsync("AAPL01", "2.0", "CHRONOLOGICAL", false, "Classic"));

                Assert.Equal("expired", ex.GraphQLErrors.Single().Message);
                Assert.Contains("modelByVersion(version: \\\"2.0\\\")", server.Requests.Single().Body);
            }
        }
    }
}
