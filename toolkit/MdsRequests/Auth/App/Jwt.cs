using Newtonsoft.Json;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;

namespace MdsRequests.Auth.App
{
    /// <summary>
    /// Responsible for managing the (secure) retrieval and storage of the user's
    /// authentication token (a long-ass string) needed to access the MDS API.
    /// </summary>
    public static class Jwt
    {
        /// <summary>
        /// EX: C:/Users/{Username}/Documents
        /// Is the official token location as of 8/24/22.
        /// </summary>
        private static readonly string MyDocumentsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        /// <summary>
        /// EX: C:/Users/{Username}/AppData/Local/Lanvora
        /// This is where we are migrating our API Token files to.
        /// Windows recommends this location as the most "secure" for saving user tokens.
        /// https://docs.microsoft.com/en-us/visualstudio/ide/managing-application-settings-dotnet?view=vs-2022#where-application-settings-are-written-on-a-local-machine
        /// </summary>
        private static readonly string AppDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// Get and DeleteLocalToken create this folder before touching any file inside it, so the
        /// paths below can be used without checking for it.
        /// </summary>
        private static readonly string LanvoraAppDataFolderPath = Path.Combine(AppDataFolderPath, "Lanvora");

        // File Names
        private static readonly string ApiTokenValueFileName = "ApiTokenValue.json";
        
        // File Paths
        public static string TuxMdsTestJwtFilePath { get; } = Path.Combine(LanvoraAppDataFolderPath, "TuxMdsTestJwt.json");
        public static string ApiTokenValueMyDocumentsFilePath { get; } = Path.Combine(MyDocumentsFolderPath, ApiTokenValueFileName);
        /// <summary>
        /// Unlike the other paths this one is settable, and Get, DeleteLocalToken and
        /// TryMoveApiToken read it at each call, so a new value takes effect at once.
        /// </summary>
        public static string ApiTokenValueAppDataFilePath { get; set; } = Path.Combine(LanvoraAppDataFolderPath, ApiTokenValueFileName);

        // Used for retrieving tokens straight from other JWT strings.
        // Mainly used for testing purposes.
        public static string? OverridenJWT { get; set; } = null;

        // Method that will be passed around like a hot potato to handle sudden JWT expiration errors
        public static string? Get()
        {
            // If we haven't overrode our API token value, get it from disk
            if (string.IsNullOrEmpty(OverridenJWT))
            {
                // Create the App Data folder if it isn't already there
                Directory.CreateDirectory(LanvoraAppDataFolderPath);

                // Check if Api Token Value file exists in AppData already. If it does, great. Move on.
                if (!File.Exists(ApiTokenValueAppDataFilePath))
                {
                    // If it isn't there, attempt to move Api Token Value file from "documents" to "AppData"
                    TryMoveApiToken();
                }

                // Check again if it's there after attempting the move.
                if (File.Exists(ApiTokenValueAppDataFilePath))
                {
                    // The file must hold a single JSON string value; a JSON object or any read
                    // error lands in the catch and falls through to the return below.
                    try
                    {
                        using (StreamReader reader = new StreamReader(ApiTokenValueAppDataFilePath))
                        {
                            string json = reader.ReadToEnd();
                            return JsonConvert.DeserializeObject<string>(json);
                        }
                    }
                    catch (Exception)
                    {
                        // For now, DON'T log if a file wasn't found.
                        // This will pollute logs and really isn't a valid exception to register.
                    }
                }
            }

            // Reached when an override is set or no file could be read. An empty-string override
            // counts as unset, so disk is tried first and "" is returned if that fails.
            return OverridenJWT;
        }

        public static string? GetUserEmailFromJwt(string jwt)
        {
            // The constructor only decodes the token and throws on a malformed string, so callers
            // get an exception rather than null for bad input.
            var tokenHandler = new JwtSecurityToken(jwt);
            var payload = tokenHandler.Payload;
            var fieldExists = payload.TryGetValue("email", out var value);
            if (fieldExists)
            {
                return value.ToString();
            }
            else
            {
                return null;
            }
        }

        // There may be some certain circumastances exist where we revoke a token, for example
        // when a token retrieval call returns 401's. In that case, we need to delete past instances
        // and rely on the user to enter in a new token.
        public static void DeleteLocalToken()
        {
            // First make sure App data path exists before creating
            Directory.CreateDirectory(LanvoraAppDataFolderPath);

            if (File.Exists(ApiTokenValueAppDataFilePath))
            {
                // Only the AppData copy is removed; if a file still sits in MyDocuments, the next
                // Get moves it back into place.
                File.Delete(ApiTokenValueAppDataFilePath);
            }
        }

        /// <summary>
        /// Get calls this only after finding the AppData file missing, because File.Move throws if
        /// the destination already exists.
        /// </summary>
        private static void TryMoveApiToken()
        {
            // Check if the original is in the old directory
            if (File.Exists(ApiTokenValueMyDocumentsFilePath))
            {
                // Move instead of copying to reduce junk leftover
                File.Move(ApiTokenValueMyDocumentsFilePath, ApiTokenValueAppDataFilePath);
            }
        }
    }
}
