/*
 * Signs a user in with a GraphQL authenticate mutation and keeps the returned token in Jwt and in
 * a file under the app-data folder. A later session can restore the token from that file with
 * TryLoadJwtFromDisk. TryInteractiveLogin opens the sign-in window, whose page calls
 * SendAuthenticationRequestAsync; once the window closes, the outcome is whatever can be read back
 * from the file. LogOut clears both the property and the file, then raises LoggedOut.
 * UserIsLoggedIn and UserProfile are both derived from Jwt on each read.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading.Tasks;
using Authentication.GraphQLTypes;
using CommonWpfControls;
using GraphQL;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using MdsRequests.Auth.App;
using Newtonsoft.Json;
using Serilog;
using ToolkitUtilities;

namespace Authentication
{
    /// <summary>
    /// The add-in's sign-in client: signs the user in with the sign-in service's authenticate mutation (at the setting
    /// signin_graphql_url), keeps the user's token on disk (LanvoraAppDataPath) and signs a returning user in from it.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Sent as the token's description in every authenticate mutation.
        /// </summary>
        private const string ApiTokenDescription = "Lanvora Toolkit";
        private const string JwtFileName = "toolkit.jwt";
        private const string DefaultGraphQLUrl = "https://app.research-platform.example/graphql";

        protected readonly ILogger logger;
        protected readonly IGraphQLClient graphQLClient;

        public AuthenticationService(ILogger logger)
        {
            this.logger = logger;
            // The endpoint comes from the signin_graphql_url app setting when it is present,
            // otherwise the default; one client is reused for every request.
            graphQLClient = new GraphQLHttpClient(ConfigurationManager.AppSettings["signin_graphql_url"] ?? DefaultGraphQLUrl, new NewtonsoftJsonSerializer());
        }

        public string Jwt { get; protected set; }

        /// <summary>
        /// This only checks that a token is present; the token is not parsed or checked for expiry
        /// here.
        /// </summary>
        public bool UserIsLoggedIn => !string.IsNullOrEmpty(Jwt);

        /// <summary>
        /// A new UserProfile is built from the token on every read; it is null when signed out.
        /// </summary>
        public UserProfile UserProfile => UserIsLoggedIn ? new UserProfile(Jwt) : null;

        public event EventHandler LoggedOut;

        private static string JwtFilePath => Path.Combine(WellKnownPaths.LanvoraAppDataPath, JwtFileName);

        public bool TryLoadJwtFromDisk()
        {
            if (!File.Exists(JwtFilePath))
            {
                return false;
            }
            // Trim drops surrounding whitespace such as a trailing newline, so a file that holds
            // only whitespace leaves Jwt empty and the method returns false even though the file
            // exists.
            Jwt = File.ReadAllText(JwtFilePath).Trim();
            logger.Information("Loaded the user's token from disk.");
            return UserIsLoggedIn;
        }

        /// <summary>Shows the sign-in window; true once the user has signed in there.</summary>
        public virtual Task<bool> TryInteractiveLogin()
        {
            // The TaskCompletionSource lets the caller await the window's closing; TrySetResult
            // keeps only the first result.
            var signedIn = new TaskCompletionSource<bool>();
            var window = new AuthenticationWindow(this, logger, typeof(AuthenticationService).Assembly.GetName().Version.ToString());
            // Closing the window on AuthCompleted raises Closed, and Closed is what completes the
            // task.
            window.AuthCompleted += (sender, e) => window.Close();
            // The result comes from the file, not from the window, so closing without signing in
            // still gives true if a token file from an earlier sign-in remains.
            window.Closed += (sender, e) => signedIn.TrySetResult(TryLoadJwtFromDisk());
            window.Show();
            return signedIn.Task;
        }

        /// <summary>Signs the user in with e-mail and password (the authenticate mutation); keeps an approved token on disk.</summary>
        public async Task<Authenticate> SendAuthenticationRequestAsync(string email, string password)
        {
            var request = new GraphQLRequest
            {
                Query = @"
                mutation {
                    authenticate(
                        apiTokenDescription: """ + ApiTokenDescription + @""",
                        email: " + JsonConvert.ToString(email ?? string.Empty) + @",
                        password: " + JsonConvert.ToString(password ?? string.Empty) + @",
                        tokenType: API)
                        {
                            state
                            stateExplanation
                            token
                        }
                    }
                "
            };

            GraphQLResponse<Data> response;
            try
            {
                response = await graphQLClient.SendQueryAsync<Data>(request);
            }
            catch (GraphQLHttpRequestException e)
            {
                logger.Error(e, "Login GraphQL API failed");
                // The exception is rethrown after logging, so the caller decides what the user
                // sees.
                throw;
            }

            var authenticate = response.Data.Authenticate;
            // On a denial, Jwt and the file are left as they were; the caller reads
            // StateExplanation from the returned object.
            if (authenticate.State == AuthenticationState.Approved)
            {
                Jwt = authenticate.Token;
                WriteJwtToDisk(Jwt);
                logger.Information("Signed in; wrote the user's token to disk.");
            }

            return authenticate;
        }

        public void TrySilentLogin(string jwt)
        {
            // Takes a token obtained elsewhere and stores it as given, without contacting the
            // sign-in service.
            Jwt = jwt;
            WriteJwtToDisk(jwt);
        }

        public void LogOut()
        {
            // Jwt is cleared before the event is raised, so LoggedOut handlers already see
            // UserIsLoggedIn as false.
            Jwt = null;
            if (File.Exists(JwtFilePath))
            {
                File.Delete(JwtFilePath);
            }
            LoggedOut?.Invoke(this, EventArgs.Empty);
        }

        protected void WriteJwtToDisk(string jwt)
        {
            // Needed on a first sign-in, when the folder may not exist yet; if it already exists,
            // this does nothing.
            Directory.CreateDirectory(WellKnownPaths.LanvoraAppDataPath);
            File.WriteAllText(JwtFilePath, jwt);
        }
    }
}
