namespace ToolkitUtilities
{
    /// <summary>
    /// The result a toolkit job hands back to the ribbon.
    /// </summary>
    public interface IToolkitResult
    {
        bool Success { get; }
    }
}
