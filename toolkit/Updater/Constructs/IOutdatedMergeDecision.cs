namespace Updater.Constructs
{
    /// <summary>
    /// The decision taken for a cell of an outdated period
    /// </summary>
    public interface IOutdatedMergeDecision
    {
    }
}
