/*
 * A BaseToolkitException that wraps the inner exception from a failed save, with error code 3.2.0
 * and its title; it sets no solution.
 */
using System.Diagnostics.CodeAnalysis;
using System;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class SaveDownloadToFileException : BaseToolkitException
    {
        public SaveDownloadToFileException(string message, Exception inner) : base(message, inner)
        {
            ErrorCode = "3.2.0";
            ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[ErrorCode];
        }
    }
}
