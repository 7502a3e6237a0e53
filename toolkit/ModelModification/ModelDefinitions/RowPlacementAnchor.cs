namespace ModelModification.ModelDefinitions
{
    /// <summary>
    /// The named row a row is placed against, and on which side of it. Rows with equal anchors share it.
    /// </summary>
    public struct RowPlacementAnchor
    {
        /// <summary>
        /// As a struct, anchors compare by value: equal when AnchorName and AnchorType both match.
        /// </summary>
        public RowPlacementAnchor(string anchorName, AnchorType anchorType)
        {
            AnchorName = anchorName;
            AnchorType = anchorType;
        }

        public string AnchorName { get; }

        public AnchorType AnchorType { get; }
    }
}
