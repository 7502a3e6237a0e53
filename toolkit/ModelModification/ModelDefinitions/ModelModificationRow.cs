/*
 * Describes one row to add or change in a workbook: an identifier whose RowName is a workbook
 * name, criteria for whether it should exist, where to place it, and which properties to apply.
 * Both instance methods find the row by resolving that name, so ApplyProperties only works after
 * the row has been created or placed and named. IsSkipped is only stored here.
 */
using ResearchUtilities.Operations.Constructs;
using ModelModification.RowDefinitions;
using YamlDotNet.Serialization;
using QuavaNix;
using XlInterface;
using QuavaNix.Construct;

namespace ModelModification.ModelDefinitions
{
    public class ModelModificationRow
    {
        public ModelModificationRow(ModelModificationRowIdentifier identifier, RowExistenceCriteria rowExistenceCriteria,
            RowPlacementPosition rowPlacementPosition, RowPropertiesDefinition rowPropertiesDefinition)
        {
            this.Identifier = identifier;
            this.RowExistenceCriteria = rowExistenceCriteria;
            this.RowPlacementPosition = rowPlacementPosition;
            this.RowPropertiesDefinition = rowPropertiesDefinition;
        }

        public ModelModificationRow() {}

        public bool IsSkipped { get; set; }

        public ModelModificationRowIdentifier Identifier { get; set; }

        public RowExistenceCriteria RowExistenceCriteria { get; set; }

        public RowPlacementPosition RowPlacementPosition { get; set; }

        public RowPropertiesDefinition RowPropertiesDefinition { get; set; }

        public bool RowExistsInWorkbook(LanvoraWorkbook lanvoraWorkbook)
        {
            // A row counts as present exactly when its name resolves to a range.
            return lanvoraWorkbook.Workbook.GetRangeByName(Identifier.RowName) != null;
        }

        public OpResult ApplyProperties(StandardWorksheet standardWorksheet, string workingRangeType = null,
            bool absoluteColumnB = false, bool absoluteCommonRows = false)
        {
            // The ?. skips the whole call, including the name lookup, when no properties
            // definition is set, and new OpResult(true) is returned instead of null. With a
            // definition set but an unresolved name, reading .Row on the null range throws.
            return RowPropertiesDefinition?.Apply(standardWorksheet,
                standardWorksheet.LanvoraWorkbook.Workbook.GetRangeByName(Identifier.RowName).Row,
                workingRangeType, absoluteColumnB, absoluteCommonRows) ?? new OpResult(true);
        }
    }
}
