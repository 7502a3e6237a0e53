/*
 * Holds what a Message carries: its text, communication id, encryption key, log flag and support
 * information. All of these are settable properties with no checks.
 */
namespace ToolkitUtilities.AddinCommunication
{
    public class MessageContent
    {
        public string MessageString { get; set; }

        public string CommunicationId { get; set; }

        public string EncryptionKey { get; set; }

        public bool AttachLogs { get; set; }

        public ToolkitSupportInfo ToolkitSupportInfo { get; set; }

        public FunctionsAddinSupportInfo FunctionsSupportInfo { get; set; }
    }
}
