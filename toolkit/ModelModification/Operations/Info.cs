/*
 * Informational message kept in OpResult.Info, outside AllUserMessages and the success check.
 */
namespace ModelModification.Operations
{
    public class Info : UserMessage
    {
        public Info() {}

        public Info(string messageTitle, string message)
        {
            this.MessageTitle = messageTitle;
            this.Message = message;
        }
        public override string MessageTitle { get; protected set; }
        public override string Message { get; protected set; }
    }
}
