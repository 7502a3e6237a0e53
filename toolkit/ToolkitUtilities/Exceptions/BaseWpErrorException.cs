/*
 * Carries an HTTP status taken from a RestSharp response or a GraphQL HTTP exception, or a copy of
 * a GraphQL error list, next to the message. Every constructor ends in Initialize, so all
 * instances share one error code and its looked-up title.
 */
using GraphQL;
using GraphQL.Client.Http;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;

namespace ToolkitUtilities.Exceptions
{
    /// <summary>
    /// This exception represents unexpected behavior of WP Routes.
    /// </summary>
    public class BaseWpErrorException : BaseToolkitException
    {
        public HttpStatusCode StatusCode { get; }
        public IList<GraphQLError> GraphQLErrors { get; }
        public BaseWpErrorException(string message) : base(message)
        {
            Initialize();
        }

        public BaseWpErrorException(string message, IRestResponse response)
            : base(message)
        {
            this.StatusCode = response.StatusCode;
            Initialize();
        }

        public BaseWpErrorException(string message, Exception exception)
            : base(message, exception)
        {
            // Only a GraphQL HTTP request exception carries a status; for any other inner
            // exception StatusCode stays at its enum default of 0.
            if (exception is GraphQLHttpRequestException ghttpRqe)
            {
                this.StatusCode = ghttpRqe.StatusCode;
                Initialize();
            }
            else
            {
                Initialize();
            }
        }

        public BaseWpErrorException(IList<GraphQLError> graphQLErrors, string message) : base(message)
        {
            // The list is copied, so later changes to the caller's list don't show here; a null
            // list throws ArgumentNullException.
            this.GraphQLErrors = new List<GraphQLError>(graphQLErrors);
            Initialize();
        }

        private void Initialize()
        {
            ErrorCode = "4.1.0";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles["4.1.0"];
        }
    }
}
