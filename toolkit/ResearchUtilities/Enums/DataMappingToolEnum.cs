namespace ResearchUtilities.Enums
{
    /// <summary>The data mapping tool whose messages an error handler tags.</summary>
    public enum DataMappingToolEnum
    {
        SourceFileAttribution
    }
}
