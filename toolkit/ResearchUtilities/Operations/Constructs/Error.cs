/*
 * Error is a UserMessage for failures, built either from a title and text or from a caught
 * exception whose message is wrapped in a fixed prefix.
 */
using System;

namespace ResearchUtilities.Operations.Constructs
{
    public class Error : UserMessage
    {
        public Error()
        {
        }

        public Error(string messageTitle, string message, bool displayableToEra = false)
        {
            MessageTitle = messageTitle;
            Message = message;
            DisplayableToEra = displayableToEra;
        }

        /// <summary>
        /// DisplayableToEra is not set by this constructor, so it keeps the default UserMessage
        /// gives it.
        /// </summary>
        public Error(string messageTitle, Exception exception)
        {
            MessageTitle = messageTitle;
            Message = $"An unexpected error has occurred: {exception.Message}";
            Exception = exception;
        }

        public override string MessageTitle { get; protected set; }
        public override string Message { get; protected set; }
        public Exception Exception { get; set; }
    }
}
