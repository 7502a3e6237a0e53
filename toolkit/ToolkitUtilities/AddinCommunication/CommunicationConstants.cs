namespace ToolkitUtilities.AddinCommunication
{
    /// <summary>
    /// The value has to match on both sides for detection to work.
    /// </summary>
    public static class CommunicationConstants
    {
        /// <summary>
        /// The code the formulas add-in sends, unencrypted, to be recognised, and gets back with the encryption key.
        /// </summary>
        public const string AddinDetectionCode = "LanvoraToolkitAddinDetection";
    }
}
