using System.Collections.Generic;

namespace Updater.Constructs
{
    /// <summary>
    /// A window that asks the user how to resolve the merge conflicts of a row
    /// </summary>
    public interface IConflictResolutionGui
    {
        /// <summary>
        /// Returns one choice for each conflict, in the same order
        /// </summary>
        IList<MergeConflictChoice> ResolveConflicts(IList<IConflictCell> conflictCells);
    }
}
