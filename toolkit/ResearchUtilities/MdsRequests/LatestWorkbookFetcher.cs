/*
 * Fetches the latest file for a csin and folder through MdsFiles, using a token fixed at
 * construction. Any unsuccessful response is turned into an exception with a user-facing message.
 */
namespace ResearchUtilities.MdsRequests
{
    using System;
    using System.Net;
    using global::MdsRequests.MdsFiles;
    using RestSharp;

    public class LatestWorkbookFetcher
    {
        #region Public Constructors

        public LatestWorkbookFetcher(string token)
        {
            this.Token = token;
        }

        #endregion Public Constructors

        #region Private Properties

        private string Token { get; }
        private MdsFiles MdsFiles { get; } = new MdsFiles();

        #endregion Private Properties

        #region Public Methods

        public string GetLatestFile(string csin, string folderPath)
        {
            var response = MdsFiles.GetLatestFile(this.Token, csin: csin, folderPath: folderPath);

            if (!response.IsSuccessful)
            {
                // A transport-level error is checked before the HTTP status. A failed connection
                // is therefore reported as a network problem whatever status code the response
                // carries.
                if (response.Response.ResponseStatus == ResponseStatus.Error)
                {
                    throw new Exception("Unable to establish a network connection:" + Environment.NewLine + Environment.NewLine + "Access to the internet is required to use this application.");
                }

                if (response.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new Exception("Unable to authenticate user.");
                }

                // Any other failure uses the server's status description as the exception message.
                throw new Exception(response.Response.StatusDescription);
            }

            // On success the string result is passed back unchanged.
            return response.Result;
        }

        #endregion Public Methods
    }
}
