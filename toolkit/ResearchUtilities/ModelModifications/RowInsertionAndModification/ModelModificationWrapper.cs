using System.Collections.Generic;

namespace ResearchUtilities.ModelModifications.RowInsertionAndModification
{
    public class ModelModificationWrapper
    {
        /// <summary>
        /// This controls whether a particular part of the ModelModification definition file should be included in the current operation.
        /// Different modification files can have a 'Conditions' attribute, which allows rows to be included or excluded from nested ModelModification definition files.
        /// Use an object here because i'm not sure what we'll have in these, they could have invariable values so it's nice to be free to assume a particular datatype.
        /// (For example, lists of lists, strings, boolean, etc. all could conceivably be important structures here).
        /// </summary>
        public object Conditions { get; set; }

        /// <summary>
        /// Keyed by string. ZNames and RowModifications stay null when the parameterless
        /// constructor is used.
        /// </summary>
        public Dictionary<string, RowNameProperties> ZNames { get; set; }
        public List<ModelModificationRow> RowModifications { get; set; }

        public ModelModificationWrapper()
        {
        }

        public ModelModificationWrapper(Dictionary<string, RowNameProperties> zNames,
            List<ModelModificationRow> rowModifications)
        {
            // The caller's dictionary and list are stored by reference, not copied, so later
            // changes to them show here.
            ZNames = zNames;
            RowModifications = rowModifications;
        }
    }
}
