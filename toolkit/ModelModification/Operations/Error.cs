/*
 * Error-level message; any instance added to an OpResult makes WasSuccessful false.
 */
using System;

namespace ModelModification.Operations
{
    public class Error : UserMessage
    {
        public Error() {}

        public Error(string messageTitle, string message, bool displayableToEra = false)
        {
            this.MessageTitle = messageTitle;
            this.Message = message;
            this.DisplayableToEra = displayableToEra;
        }

        /// <summary>
        /// The text is prefixed with a fixed phrase and the exception is kept; DisplayableToEra
        /// stays false.
        /// </summary>
        public Error(string messageTitle, Exception exception)
        {
            this.MessageTitle = messageTitle;
            this.Message = "An unexpected error has occurred: " + exception.Message;
            this.Exception = exception;
        }

        public override string MessageTitle { get; protected set; }
        public override string Message { get; protected set; }

        public Exception Exception { get; set; }
    }
}
