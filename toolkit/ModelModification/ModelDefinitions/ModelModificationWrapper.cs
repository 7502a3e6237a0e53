/*
 * Groups a name-to-properties map with an ordered list of row modifications, plus an untyped
 * Conditions slot that the two-argument constructor leaves null.
 */
using System.Collections.Generic;
using ModelModification.RowDefinitions;

namespace ModelModification.ModelDefinitions
{
    public class ModelModificationWrapper
    {
        /// <summary>
        /// Typed as object, so it can hold any shape; nothing shown reads it.
        /// </summary>
        public object Conditions { get; set; }
        public Dictionary<string, RowNameProperties> ZNames { get; set; }
        public List<ModelModificationRow> RowModifications { get; set; }

        public ModelModificationWrapper() {}
        public ModelModificationWrapper(Dictionary<string, RowNameProperties> zNames, List<ModelModificationRow> rowModifications)
        {
            this.ZNames = zNames;
            this.RowModifications = rowModifications;
        }
    }
}
