namespace ToolkitUtilities.AddinCommunication
{
    /// <summary>
    /// A message between the toolkit and the Dravovo formulas add-in.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// One MessageContent shape carries every message type, so only some of its fields are set
        /// for a given Type.
        /// </summary>
        public Message(MessageType type, MessageContent messageContent)
        {
            Type = type;
            MessageContent = messageContent;
        }

        public MessageType Type { get; set; }

        public MessageContent MessageContent { get; set; }
    }
}
