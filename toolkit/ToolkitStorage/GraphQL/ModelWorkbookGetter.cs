/*
 * Streams the latest version of every model workbook from a GraphQL service, with up to 500 per
 * request, following the returned cursor until no page remains. Each node is turned into a Model
 * and yielded as soon as its page arrives. Callers can therefore stop early, and they receive
 * earlier pages before a later page fails.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Serilog;
using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;

namespace ToolkitStorage.GraphQL
{
   /// <summary>
   /// Reads the latest model workbook of every model series from the web portal's model-workbooks GraphQL API, page by page.
   /// </summary>
   public class ModelWorkbookGetter
   {
      private const int PageSize = 500;

      /// <summary>
      /// The model_workbooks_url config setting overrides the built-in address.
      /// </summary>
      private static readonly string ModelWorkbooksUrl =
         ConfigurationManager.AppSettings["model_workbooks_url"] ?? "https://app.modelvendor.example/model-workbooks";

      private const string LatestModelsQuery = @"
         query toolkitGetLatestModels($cursor: String, $limit: Int) {
            modelWorkbooks(first: $limit, after: $cursor, latestVersion: true) {
               pageInfo { hasNextPage endCursor }
               edges {
                  node { id csin name ticker primarySectorDisplayName version mostRecentFiscalPeriod earningsUpdateType modelUpdatedDatetime }
               }
            }
         }";

      private readonly ILogger logger;
      private readonly IGraphQLClient client;

      public ModelWorkbookGetter(ILogger logger, IGraphQLClient client)
      {
         this.logger = logger;
         this.client = client;
      }

      public async IAsyncEnumerable<Model> GetLatestModelsAsync(string jwt)
      {
         // An injected client is used as is, and the jwt is then ignored; otherwise each
         // enumeration builds a client that sends the jwt as a bearer token.
         var graphQLClient = client ?? new GraphQLHttpClient(ModelWorkbooksUrl, new NewtonsoftJsonSerializer())
         {
            HttpClient = { DefaultRequestHeaders = { { "Authorization", "Bearer " + jwt } } }
         };

         // A null cursor asks for the first page.
         string cursor = null;
         ModelWorkbookTypes.PageInfo pageInfo;
         do
         {
            var request = new GraphQLRequest { Query = LatestModelsQuery, Variables = new { cursor, limit = PageSize } };
            var response = await graphQLClient.SendQueryAsync<ModelWorkbookTypes.Query>(request);
            if (response.Errors?.Length > 0)
            {
               var message = string.Join("; ", response.Errors.Select(err => err.Message));
               // Any error flagged UNAUTHENTICATED in its extensions turns the whole response into
               // an authentication exception; all the error messages are joined with semicolons.
               throw response.Errors.Any(err => err.Extensions?.ContainsValue("UNAUTHENTICATED") == true)
                  ? new AuthenticationErrorException(response.Errors, message)
                  : new BaseWpErrorException(response.Errors, message);
            }

            var connection = response.Data.modelWorkbooks;
            logger.Debug("Received {Count} model workbooks", connection.edges.Count);
            foreach (var edge in connection.edges)
            {
               yield return edge.node.ToDomainObject();
            }

            pageInfo = connection.pageInfo;
            // The page's end cursor becomes the after argument of the next request.
            cursor = pageInfo.endCursor;
         } while (pageInfo.hasNextPage);
      }
   }
}
