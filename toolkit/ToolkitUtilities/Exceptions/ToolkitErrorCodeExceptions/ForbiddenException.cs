/*
 * A BaseWpErrorException built from GraphQL errors and a message, with error code 4.1.2 and that
 * code's title.
 */
using GraphQL;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class ForbiddenException : BaseWpErrorException
    {
        public ForbiddenException(IList<GraphQLError> graphQLErrors, string message) : base(graphQLErrors, message)
        {
            // The code must be a key of ErrorTitles, or the next line throws KeyNotFoundException.
            ErrorCode = "4.1.2";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
        }
    }
}
