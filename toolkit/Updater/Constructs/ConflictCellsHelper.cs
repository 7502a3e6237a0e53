/*
 * Pairs a merge conflict client with a conflict cell factory so both travel as one object; each is
 * set once and read-only afterwards.
 */
namespace Updater.Constructs
{
    public class ConflictCellsHelper
    {
        public MergeConflictClient MergeConflictClient { get; }
        public ConflictCellFactory ConflictCellFactory { get; }

        public ConflictCellsHelper(MergeConflictClient conflictClient, ConflictCellFactory conflictFactory)
        {
            MergeConflictClient = conflictClient;
            ConflictCellFactory = conflictFactory;
        }
    }
}
