/*
 * Authentication service that adds single sign-on to the base login flow: it asks a GraphQL
 * endpoint whether an email has a SAML entity id, shows a modal sign-in form, and exchanges an
 * email plus access token for an API token. The SAML lookup uses this class's own client, while
 * the authentication mutation goes through the base class's graphQLClient. An approved
 * authentication stores the token in Jwt and writes it to disk, and TryInteractiveLogin checks the
 * disk once the form closes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Authentication;
using Authentication.GraphQLTypes;
using GraphQL;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Newtonsoft.Json.Linq;
using Serilog;
using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;

namespace LandeZo
{
    public class SSOEnableAuthService : AuthenticationService
    {
        /// <summary>
        /// Sent as the token description in each authentication request.
        /// </summary>
        private static string apiTokenDescription = "Lanvora Toolkit Authentication";

        private readonly IGraphQLClient lannonixGraphQLClient;

        /// <summary>
        /// The endpoint comes from the lannonix_graphql_url app setting, with a built-in default
        /// when the key is absent.
        /// </summary>
        private string lannonixBaseGraphQLUrl = System.Configuration.ConfigurationManager.AppSettings["lannonix_graphql_url"] ?? "https://research.example/services/i/graphql-router";

        private string applicationVersion;


        public SSOEnableAuthService(ILogger logger, string applicationVersion) : base(logger)
        {
            this.applicationVersion = applicationVersion;
            lannonixGraphQLClient =
                new GraphQLHttpClient(lannonixBaseGraphQLUrl, new NewtonsoftJsonSerializer());
        }

        public override Task<bool> TryInteractiveLogin()
        {
            logger.Information("SSOEnableAuthService starting interactive login");

            // The form needs a Windows Forms synchronization context so its awaits resume on this
            // thread; an existing context is left in place.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }

            var authForm = new SSOEnabledAuthenticationForm(this, logger, applicationVersion);
            authForm.ShowDialog();

            // ShowDialog blocks until the form closes; the return value comes from
            // TryLoadJwtFromDisk on the thread pool, not from how the dialog ended.
            return Task.Run(() => TryLoadJwtFromDisk());
        }
        
        public async Task<(bool SSOEnabled, string samlEntityId)> CheckSSOEnabledForUser(string userEmail)
        {
            string queryString = @"
                    query getSamlEntityId($username: String!) {
                        samlEntityId(username: $username)
                    }";


            // A null email is sent as an empty string, since the query declares username as
            // non-null.
            string variables = new JObject
            {
                ["username"] = userEmail ?? ""
            }.ToString();
          
            try
            {
                var response = await SendQueryAsync<SamlResponse>(queryString, variables, "getSamlEntityId");
           
                // Any GraphQL error, missing data or thrown exception falls through to the default
                // (false, "") result, so failures look the same as SSO being off.
                if (response != null && response.Data != null && response.Errors == null)
                {
                    logger.Information($"Fetching SAML Entity Id for user {userEmail}, SSO enabled is {!string.IsNullOrEmpty(response.Data.SamlEntityId)}");
                   
                    //This method returns true when SSO is enabled for user
                    if (!string.IsNullOrEmpty(response.Data.SamlEntityId))
                    {
                        return (true, response.Data.SamlEntityId);
                    }

                    //When SSO is not enabled we return SSO enabled false and empty string SAML entity id
                    return (false, "");
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Error while trying to fetch SAML Entity ID for user " + userEmail);
            }

            //Return SSO enabled false by default
            return (false, "");
        }

       
        private async Task<GraphQLResponse<T>> SendQueryAsync<T>(string queryString, string variables, string operationName)
        {
            // variables must be JSON object text, because JObject.Parse throws on anything else;
            // CheckSSOEnabledForUser catches and logs that exception.
            var queryRequest = new GraphQLRequest
            {
                Query = queryString,
                Variables = JObject.Parse(variables),
                OperationName = operationName
            };

            return await lannonixGraphQLClient.SendQueryAsync<T>(queryRequest);
        }

        /// <summary>
        /// Because this hides the base method with new rather than overriding it, it runs only when
        /// called through a reference typed as this class.
        /// </summary>
        public new async Task<Authenticate> SendAuthenticationRequestAsync(string email, string token)
        {
            var request = new GraphQLRequest
            {
                Query = @"
                  mutation authenticate($apiTokenDescription:String!, $token:String!, $password: String!, $email: String!)
                   {
                    authenticate(
                        apiTokenDescription: $apiTokenDescription, 
                        email: $email, 
                        password: $password,
                        lannonixAccessToken: $token,
                        tokenType: API)
                        {
                            state
                            stateExplanation
                            token
                        }
                    }
                ",
                // API token type, a token description, and blank password
                //  call will return the API Token
                Variables = new
                {
                    apiTokenDescription = apiTokenDescription,
                    email = email,
                    password = "",
                    token = token
                }
            };

            GraphQLResponse<Data> response;
            try
            {
                response = await graphQLClient.SendQueryAsync<Data>(request);
            }
            catch (GraphQLHttpRequestException e)
            {
                // Only HTTP-level failures are wrapped in a support-message exception; other
                // exceptions from the send propagate unchanged.
                throw new BaseWpErrorException("Error:" + ToolkitErrorCodeExceptionHelper.CommonSupportMessage, e);
            }

            // Every GraphQL error is logged, but only the first message is returned, with state
            // Denied.
            if (response.Errors != null && response.Errors.Length > 0)
            {
                for (int i = 0; i < response.Errors.Length; i++)
                {
                    logger.Warning($"GraphQL returned with error: {response.Errors[i].Message}");
                }

                return new Authenticate()
                {
                    StateExplanation = response.Errors[0].Message,
                    State = AuthenticationState.Denied
                };
            }

            var authenticate = response.Data.Authenticate;
            if (response.Data.Authenticate.State == AuthenticationState.Approved)
            {
                // A failure to store the token is logged and swallowed, so the caller still
                // receives the Approved result.
                try
                {
                    Jwt = response.Data.Authenticate.Token;
                    WriteJwtToDisk(Jwt);
                    logger.Information("Wrote ApiTokenValue to local filesystem.");
                }
                catch (Exception e)
                {
                    logger.Error(e, "Exception while saving JWT to disk.");
                }
            }

            return authenticate;
        }
    }
}
