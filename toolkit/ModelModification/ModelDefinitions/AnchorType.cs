namespace ModelModification.ModelDefinitions
{
    /// <summary>
    /// Whether a row is placed above or below its anchor row.
    /// </summary>
    public enum AnchorType
    {
        /// <summary>
        /// Above is the underlying value 0, so an unset AnchorType is Above.
        /// </summary>
        Above,
        Below
    }
}
