/*
 * Warning-level message; OpResult files these under Alerts, and they do not affect WasSuccessful.
 */
namespace ModelModification.Operations
{
    public class Alert : UserMessage
    {
        public Alert() {}
        /// <summary>
        /// Title and text can only be set here; the parameterless constructor leaves them null.
        /// </summary>
        public Alert(string messageTitle, string message, bool displayableToEra = false)
        {
            this.MessageTitle = messageTitle;
            this.Message = message;
            this.DisplayableToEra = displayableToEra;
        }
        public override string MessageTitle { get; protected set; }
        public override string Message { get; protected set; }
    }
}
