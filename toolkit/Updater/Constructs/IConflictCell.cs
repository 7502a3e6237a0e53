namespace Updater.Constructs
{
    /// <summary>
    /// A cell both the user and the new model changed, as shown to the user
    /// </summary>
    public interface IConflictCell
    {
        /// <summary>
        /// Several conflicts of one row share this name.
        /// </summary>
        string RowName { get; }

        bool IsHistoric { get; }

        /// <summary>
        /// Display text only; a choice maps back to its conflict by list position, not by these
        /// strings.
        /// </summary>
        string CustomCellPrettyPrint { get; }

        string NewCellPrettyPrint { get; }
    }
}
