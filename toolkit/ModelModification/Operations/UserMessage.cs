/*
 * Base for Error, Alert and Info; only the subclasses can set title and text.
 */
namespace ModelModification.Operations
{
    public abstract class UserMessage
    {
        public abstract string MessageTitle { get; protected set; }
        public abstract string Message { get; protected set; }
        public bool DisplayableToEra { get; set; }
    }
}
