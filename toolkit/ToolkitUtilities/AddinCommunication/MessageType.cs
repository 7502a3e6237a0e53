namespace ToolkitUtilities.AddinCommunication
{
    /// <summary>
    /// The kinds of message the toolkit and the Dravovo formulas add-in exchange over their web socket.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Members are numbered by position, so reordering or inserting members changes the numeric
        /// values of those after them.
        /// </summary>
        AddinDetectionConnectionRequest,
        AddinDetectionConnectionResponse,
        LoginRequest,
        LogoutRequest,
        SupportInfo,
        RetrieveToolkitData,
        NewDataAvailable,
        NewDataNotAvailable,
        Heartbeat,
        OpenCompanyData,
        OpenDashboardBuilder,
        RecalculateCells,
    }
}
