/*
 * Abstract base for user-facing messages: a title and text set only by subclasses, plus a public
 * flag.
 */
namespace ResearchUtilities.Operations.Constructs
{
    public abstract class UserMessage
    {
        protected UserMessage()
        {
            
        }

        public bool DisplayableToEra { get; set; }

        public abstract string MessageTitle { get; protected set; }

        public abstract string Message { get; protected set; }
    }
}
