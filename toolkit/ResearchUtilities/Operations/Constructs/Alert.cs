/*
 * Alert is a UserMessage whose title and text are set only through the constructor, with the
 * displayable flag false unless passed.
 */
namespace ResearchUtilities.Operations.Constructs
{
    public class Alert : UserMessage
    {
        public Alert()
        {
        }

        public Alert(string messageTitle, string message, bool displayableToEra = false)
        {
            MessageTitle = messageTitle;
            Message = message;
            DisplayableToEra = displayableToEra;
        }

        public override string MessageTitle { get; protected set; }
        public override string Message { get; protected set; }
    }
}
