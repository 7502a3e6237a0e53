/*
 * Pairs a StandardRowDefinition with the name of the row it is inserted directly below;
 * StandardRowHandler.AddRow reads both and inserts the new row one row lower.
 */
using ModelModification.RowDefinitions;

namespace ResearchUtilities.WorkingRangeFormulas.Constructs {
    public class RowToAdd {
        public string RowDirectlyAbove { get; set; }
        public StandardRowDefinition StandardRowDefinition { get; set; }


        public RowToAdd() {}

        public RowToAdd(string rowDirectlyAbove, StandardRowDefinition standardRowDefinition) {
            RowDirectlyAbove = rowDirectlyAbove;
            StandardRowDefinition = standardRowDefinition;
        }
    }
}
