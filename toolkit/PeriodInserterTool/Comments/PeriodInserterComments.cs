/*
 * The fixed comments the Period Inserter attaches to formulas that need a manual check.
 */
namespace PeriodInserterTool.Comments
{
    public static class PeriodInserterComments
    {
        public static readonly PeriodInserterComment UnableToTranslateFormula =
            new PeriodInserterComment("Period Inserter: Could not translate this formula to the new period. Please check it.");

        /// <summary>
        /// This comment sets its height to 3.5, while its width keeps the default of 4.
        /// </summary>
        public static readonly PeriodInserterComment FormulaReferencesUnsupportedWorksheet =
            new PeriodInserterComment("Period Inserter: This formula references a worksheet the Period Inserter does not support, so it was not extended. Please check it.", 3.5);
    }
}
