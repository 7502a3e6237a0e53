namespace ToolkitUtilities.Constructs
{
    /// <summary>
    /// An item the merge produces for a cell: a cell resolution or a conflict
    /// </summary>
    public interface IMergeItem
    {
    }
}
