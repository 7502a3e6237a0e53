/*
 * Builds a GraphQL authenticate mutation from an email, a password and an optional MFA code, and
 * sends it to a fixed endpoint. It returns the Authenticate result, which the caller checks for
 * state and token. The constructor builds one GraphQL HTTP client with Newtonsoft serialization,
 * and every call reuses it.
 */
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Newtonsoft.Json;
using Serilog;

namespace ResearchUtilities.Authentication
{
    public class AuthenticationService : IAuthenticationService
    {
        private const string ApiTokenDescription = "Lanvora Toolkit";
        private const string BaseGraphQLUrl = "https://app.research-platform.example/graphql";

        private ILogger logger;
        private IGraphQLClient graphQLClient;

        public AuthenticationService(ILogger logger)
        {
            this.logger = logger;
            this.graphQLClient = new GraphQLHttpClient(BaseGraphQLUrl, new NewtonsoftJsonSerializer());
        }

        public async Task<AuthenticationDTO.Authenticate> SendAuthenticationRequestAsync(
            string email,
            string password,
            string mfaCode = null)
        {
            // The values are spliced into the query text rather than sent as GraphQL variables, so
            // each one must go through ToGraphQLString to become a quoted, escaped literal.
            // tokenType API is an enum value and stays unquoted.
            var request = new GraphQLRequest
            {
                Query = @"
                mutation {
                    authenticate(
                        apiTokenDescription: """ + ApiTokenDescription + @""", 
                        email: " + ToGraphQLString(email) + @", 
                        password: " + ToGraphQLString(password) + @",
                        mfaCode: " + ToGraphQLString(mfaCode) + @",
                        tokenType: API)
                        {
                            state
                            stateExplanation
                            token
                        }
                    }
                "
        };

            GraphQLResponse<AuthenticationDTO.Data> response;

            try
            {
                response = await graphQLClient.SendQueryAsync<AuthenticationDTO.Data>(request);
            }
            catch (GraphQL.Client.Http.GraphQLHttpRequestException e)
            {
                logger.Error(e, "Login GraphQL API failed");
                // Only GraphQLHttpRequestException is logged here. The bare throw keeps its stack
                // trace, and any other exception passes up unlogged.
                throw;
            }

            return response.Data.Authenticate;
        }

        private static string ToGraphQLString(string value)
        {
            // JsonConvert.ToString wraps the text in double quotes and escapes quotes and
            // backslashes, which fits GraphQL string syntax. A null value, such as an absent MFA
            // code, is sent as an empty quoted string.
            return JsonConvert.ToString(value ?? string.Empty);
        }
    }
}
