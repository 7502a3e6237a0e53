using QuavaNix;
using QuavaNix.Construct;
using ResearchUtilities.ModelModifications.RowDefinitions;
using ResearchUtilities.Operations.Constructs;
using XlInterface;

namespace ResearchUtilities.ModelModifications.RowInsertionAndModification
{
    /// <summary>
    /// One row to add to or modify in a workbook: its name, when it counts as existing, where it
    /// goes, and which properties to set.
    /// </summary>
    public class ModelModificationRow
    {
        public ModelModificationRow(ModelModificationRowIdentifier identifier, RowExistenceCriteria rowExistenceCriteria,
            RowPlacementPosition rowPlacementPosition, RowPropertiesDefinition rowPropertiesDefinition)
        {
            Identifier = identifier;
            RowExistenceCriteria = rowExistenceCriteria;
            RowPlacementPosition = rowPlacementPosition;
            RowPropertiesDefinition = rowPropertiesDefinition;
        }

        public ModelModificationRow()
        {
        }

        /// <summary>
        /// When rows are being added to a workbook, we may skip adding some rows for various reasons. (For instance, if the row already exists). This property gets true when the row has
        /// been skipped.
        /// </summary>
        public bool IsSkipped { get; set; }

        public ModelModificationRowIdentifier Identifier { get; set; }
        public RowExistenceCriteria RowExistenceCriteria { get; set; }
        public RowPlacementPosition RowPlacementPosition { get; set; }
        public RowPropertiesDefinition RowPropertiesDefinition { get; set; }

        /// <summary>
        /// True when the workbook resolves a name equal to Identifier.RowName.
        /// </summary>
        public bool RowExistsInWorkbook(LanvoraWorkbook lanvoraWorkbook)
        {
            return lanvoraWorkbook.Workbook.GetRangeByName(Identifier.RowName) != null;
        }

        /// <param name="absoluteColumnB">Use absolute references for column b in the row name and section name references.</param>
        /// <param name="absoluteCommonRows">When refering to common rows, use absolute references</param>
        public OpResult ApplyProperties(StandardWorksheet standardWorksheet, string workingRangeType = null,
            bool absoluteColumnB = false, bool absoluteCommonRows = false)
        {
            // The null-conditional call skips the name lookup as well, so a row with no properties
            // definition yields a completed, empty result. Otherwise the named row must already
            // exist.
            return RowPropertiesDefinition?.Apply(standardWorksheet,
                       standardWorksheet.LanvoraWorkbook.Workbook.GetRangeByName(Identifier.RowName).Row,
                       workingRangeType, absoluteColumnB, absoluteCommonRows)
                   ?? new OpResult(true);
        }
    }
}
