/*
 * An exception for authentication failures, built from GraphQL errors or from a REST response.
 * Both constructors set error code 4.1.1 and take the title from the helper's table, keyed by that
 * code.
 */
using GraphQL;
using RestSharp;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class AuthenticationErrorException : BaseWpErrorException
    {
        public AuthenticationErrorException(IList<GraphQLError> graphQLErrors, string message) : base(graphQLErrors, message)
        {
            ErrorCode = "4.1.1";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
        }

        public AuthenticationErrorException(IRestResponse response, string message) : base(message, response)
        {
            ErrorCode = "4.1.1";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
        }
    }
}
