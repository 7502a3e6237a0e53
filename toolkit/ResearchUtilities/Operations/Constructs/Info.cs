/*
 * Info is a UserMessage with only a title and text; unlike Alert and Error it takes no displayable
 * flag.
 */
namespace ResearchUtilities.Operations.Constructs
{
    public class Info : UserMessage
    {
        public Info()
        {
        }

        public Info(string messageTitle, string message)
        {
            MessageTitle = messageTitle;
            Message = message;
        }

        public override string MessageTitle { get; protected set; }
        public override string Message { get; protected set; }
    }
}
