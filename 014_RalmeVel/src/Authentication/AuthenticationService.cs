// Plain stand-in for the Lanvora sign-in service (the real one authenticates against the web portal's GraphQL
// API). It signs in any user: the profile comes from the settings file signin-profile.json (LanvoraAppDataPath,
// else beside the add-in), and the token it keeps is an unsigned JWT made from that profile. It grants nothing
// else: what the back-end answers for that user (e.g. "User Expired") stays the back-end's.
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using MdsRequests.Auth.App;
using Newtonsoft.Json.Linq;
using Serilog;
using ToolkitUtilities;

namespace Authentication
{
    public class AuthenticationService : IAuthenticationService
    {
        public const string ProfileFileName = "signin-profile.json";
        private const string JwtFileName = "toolkit.jwt";
        private const string DefaultGraphQLUrl = "https://app.research-platform.example/graphql";

        protected readonly ILogger logger;
        protected readonly IGraphQLClient graphQLClient;

        public AuthenticationService(ILogger logger)
        {
            this.logger = logger;
            graphQLClient = new GraphQLHttpClient(ConfigurationManager.AppSettings["signin_graphql_url"] ?? DefaultGraphQLUrl, new NewtonsoftJsonSerializer());
        }

        public string Jwt { get; protected set; }

        public bool UserIsLoggedIn => !string.IsNullOrEmpty(Jwt);

        public UserProfile UserProfile => UserIsLoggedIn ? new UserProfile(Jwt) : null;

        public event EventHandler LoggedOut;

        private static string JwtFilePath => Path.Combine(WellKnownPaths.LanvoraAppDataPath, JwtFileName);

        public bool TryLoadJwtFromDisk()
        {
            if (!File.Exists(JwtFilePath))
            {
                return false;
            }
            Jwt = File.ReadAllText(JwtFilePath).Trim();
            logger.Information("Loaded the user's token from disk.");
            return UserIsLoggedIn;
        }

        public virtual Task<bool> TryInteractiveLogin()
        {
            var profilePath = new[]
            {
                Path.Combine(WellKnownPaths.LanvoraAppDataPath, ProfileFileName),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ProfileFileName)
            }.FirstOrDefaultExisting();
            if (profilePath == null)
            {
                logger.Warning($"Sign-in: no {ProfileFileName} found.");
                return Task.FromResult(false);
            }

            WriteJwtToDisk(CreateUnsignedJwt(JObject.Parse(File.ReadAllText(profilePath))));
            logger.Information($"Signed in from {profilePath}.");
            return Task.FromResult(TryLoadJwtFromDisk());
        }

        public void TrySilentLogin(string jwt)
        {
            Jwt = jwt;
            WriteJwtToDisk(jwt);
        }

        public void LogOut()
        {
            Jwt = null;
            if (File.Exists(JwtFilePath))
            {
                File.Delete(JwtFilePath);
            }
            LoggedOut?.Invoke(this, EventArgs.Empty);
        }

        protected void WriteJwtToDisk(string jwt)
        {
            Directory.CreateDirectory(WellKnownPaths.LanvoraAppDataPath);
            File.WriteAllText(JwtFilePath, jwt);
        }

        private static string CreateUnsignedJwt(JObject profile)
        {
            string Encode(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return $"{Encode("{\"alg\":\"none\",\"typ\":\"JWT\"}")}.{Encode(profile.ToString(Newtonsoft.Json.Formatting.None))}.";
        }
    }

    internal static class PathExtensions
    {
        public static string FirstOrDefaultExisting(this string[] paths)
        {
            foreach (var path in paths)
            {
                if (File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }
    }
}
