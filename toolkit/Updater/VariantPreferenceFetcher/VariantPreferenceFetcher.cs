/*
 * Fetches the signed-in user's variant preference from a GraphQL service and converts it to a
 * VariantPreference. The constructor uses an injected client or builds one that sends the JWT as a
 * bearer token. GetVariantPreferenceAsync then calls GetUserRequestAsync, which sends a fixed
 * query and turns transport failures and GraphQL error extensions into toolkit exceptions before
 * the result is mapped to strings and flags.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;
using GraphQLTypes = Updater.VariantPreferenceFetcher.GraphQLTypes;

namespace Updater.VariantPreferenceFetcher
{
    /// <summary>
    /// See <see cref="IVariantPreferenceFetcher"/>.
    /// </summary>
    public class VariantPreferenceFetcher : IVariantPreferenceFetcher
    {
        /// <summary>
        /// Read once from the app settings key, with a built-in default when the key is absent.
        /// </summary>
        private static readonly string BaseGraphQLUrl = System.Configuration.ConfigurationManager.AppSettings["web_portal_graphql_url"] ?? "https://app.modeling-service.example/graphql";

        private readonly GraphQL.Client.Abstractions.IGraphQLClient graphQLClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="VariantPreferenceFetcher"/> class.
        /// </summary>
        /// <param name="jwt">JWT</param>
        /// <param name="graphQLClient">An instance of IGraphQLClient which can be injected to allow for dependency injection</param>
        public VariantPreferenceFetcher(string jwt, GraphQL.Client.Abstractions.IGraphQLClient graphQLClient = null)
        {
            // When a client is injected it is used as given, and this class does not apply the JWT
            // to it.
            this.graphQLClient = graphQLClient ?? this.CreateDefaultGraphQLClient(jwt);
        }

        /// <inheritdoc />
        public async Task<VariantPreference> GetVariantPreferenceAsync()
        {
            var user = await this.GetUserRequestAsync();
            var variantPreference = user.VariantPreference;

            // Theme LANVORA maps to 'Lanvora' and any other value to 'Classic', the same strings
            // IsClassicTranslationRequired compares. The drivers worksheet counts as included only
            // for STANDARD_FCF.
            return new VariantPreference()
            {
                PeriodOrderType = variantPreference.PeriodOrder.ToString(),
                IncludesDriversWorksheet = (variantPreference.DriversWorksheets == GraphQLTypes.DriversWorksheetsKind.STANDARD_FCF),
                ModelColorScheme = variantPreference.Theme == GraphQLTypes.ThemeKind.LANVORA ? "Lanvora" : "Classic"
            };
        }

        private async Task<GraphQLTypes.User> GetUserRequestAsync()
        {
            var request = new GraphQLRequest
            {
                Query = @"
                query {
                    me {
                        variantPreference {
                            driversWorksheets
                            periodOrder
                            theme
                        }
                    }
                }"
            };

            GraphQLResponse<GraphQLTypes.Query> res;
            try
            {
                res = await this.graphQLClient.SendQueryAsync<GraphQLTypes.Query>(request);
            }
            catch (GraphQLHttpRequestException ex)
            {
                // Only HTTP request failures are wrapped here; other exceptions from the client
                // propagate unchanged.
                throw new BaseWpErrorException("Error:" + ToolkitErrorCodeExceptionHelper.CommonSupportMessage, ex);
            }

            var hasErrors = res.Errors?.Length > 0;
            if (hasErrors)
            {
                // The checks run in order: an error whose extension values include UNAUTHENTICATED
                // wins, then FORBIDDEN, and anything else becomes a generic update error.
                if (res.Errors.FirstOrDefault(err => err.Extensions?.Count > 0 && err.Extensions.ContainsValue("UNAUTHENTICATED")) != null)
                {
                    throw new AuthenticationErrorException(res.Errors, "User is not authenticated or user is expired.");
                }

                if (res.Errors.FirstOrDefault(err => err.Extensions?.Count > 0 && err.Extensions.ContainsValue("FORBIDDEN")) != null)
                {
                    throw new ForbiddenException(res.Errors, "User does not have required permissions.");
                }

                throw new BaseWpErrorException(res.Errors, "Error: The Update could not be completed");
            }

            // Null when the response carries no data.
            return res.Data?.Me;
        }

        private GraphQL.Client.Abstractions.IGraphQLClient CreateDefaultGraphQLClient(string jwt)
        {
            // The Authorization header sits in the default request headers, so it goes with every
            // query this client sends.
            return new GraphQLHttpClient(BaseGraphQLUrl, new NewtonsoftJsonSerializer())
            {
                HttpClient = { DefaultRequestHeaders = { { "Authorization", "Bearer " + jwt } } },
            };
        }
    }
}
