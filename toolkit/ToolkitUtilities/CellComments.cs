/*
 * Catalogue of the cell comments the updater attaches when a value or formula needs manual
 * attention. Most entries are static properties built once when the class's static initializers
 * run, so their text reflects the CellCommentSetting switch at that moment. The methods build a
 * fresh comment on each call and read the switch then. Every entry goes through the non-user
 * constructor, so each text gets the header prefix unless the switch blanks it. The number after
 * the text is the comment height.
 */
using QuavaNix.ColumnManagement.Construct;
using System.Collections.Generic;
using Period = QuavaNix.ColumnManagement.Construct.Period;

namespace ToolkitUtilities
{
    public class CellComments
    {
        // Constants
        public static CellComment CellValueMustBeUpdatedManually { get; }
            = new CellComment("Cell value must be updated manually.", 1.7);

        public static CellComment ConstantsMustBeUpdatedManually { get; }
            = new CellComment("Constants must be updated manually.", 1.7);

        public static CellComment UnableToUpdateCellContents { get; }
            = new CellComment("Unable to update this cells contents. Please update manually.", 2.75);

        public static CellComment ValueBasedOnOriginalAnnualValue { get; }
            = new CellComment("Value is estimated based on original annual value. Annual value is now calculated.", 3.25);

        /// <summary>
        /// Builds a new comment on each call with the given period text spliced in; passing "Q1"
        /// gives "...the value of Q1 in the new workbook."
        /// </summary>
        public CellComment ValueDerivedFromAnnualPeriodInNewWorkbook(string annualPeriodString)
             => new CellComment("This cell's value was derived from the value of "
                                + annualPeriodString
                                + " in the new workbook.",
                                3.5);

        public static CellComment CellValueUsedToFillSubyearValues { get; }
            = new CellComment("Cell value has been used to fill this year's subyear values.", 2.75);

        public static CellComment NoComparablePeriodsFound { get; }
            = new CellComment("Cell value must be updated manually (No comparable periods found).", 2.75);

        public static CellComment NoValueForLanvoraCell { get; }
            = new CellComment("No value for this Dravovo cell exists. Please fill in manually.", 2.75);

        /// <summary>
        /// The column is embedded through string concatenation, which uses its ToString; a null
        /// column leaves empty parentheses.
        /// </summary>
        public static CellComment ConstantsTakenFromNew(Column column)
            => new CellComment("The contents of this cell were taken from the new workbook, instead of rolling-forward "
                               + "the modified value from the comparable column (" + column + ") in the custom "
                               + "workbook.",
                               6.0);

        /// <summary>
        /// Height is the only size given per entry; every comment keeps the fixed 3.5 width.
        /// </summary>
        public static CellComment ReviewPartialUpdateCells { get; }
            = new CellComment("The contents in this cell were used in a partial update and"
                              + " may no longer be accurate. Please review.", 3.8);

        // Formulas
        public static CellComment TableFormulasCannotBeUpdated() =>
             new CellComment("This formula may not have been updated properly because it is part of a table. Please confirm the formula still functions as desired.", 4.1);

        public static CellComment UnableToSetFormulaDueToPrecedentsInTransition { get; }
            = new CellComment("Unable to set the formula as the source formula has precedents in transition periods.", 3.3);

        public static CellComment UnableToUpdateFormula { get; }
            = new CellComment("Unable to update formula. Please update manually.", 2.25);

        /// <summary>
        /// Like TableFormulasCannotBeUpdated, this is a method rather than a property, so each call
        /// returns a new instance whose text follows the current setting.
        /// </summary>
        public static CellComment UnhandledFormulaSettingError() =>
             new CellComment("This formula may not have been updated properly. Please confirm the formula still functions as desired.", 4.8);

        public static CellComment BrokenFormulaReferences { get; }
          = new CellComment($@"This formula could not be processed by the Updater because one or more cell " +
                            $@"references have changed or no longer exist. Please update this formula manually.",
                             6);

        public static CellComment LanvoraHardcodeUnavailable { get; }
            = new CellComment("This cell was merged in from the new Dravovo version of the workbook,"
                              + $@" but no hardcoded value exists for this period. Please update manually.", 5.5);

        public static CellComment CellHasNoValueOrAnnualValueInNewWorkbook { get; }
            = new CellComment("This cell has no value and/or no annual value in the new"
                              + $@" workbook. Please update manually.", 3.8);

        public static CellComment ConstantsInCustomFormula { get; } =
            new CellComment($@"This formula was rolled-forward from a previous period in the custom workbook " +
                            $@"and contains constants that may " +
                             "not be relevant for the current period. Please review.",
                            6.0);

        public static CellComment ReferencedRowDeleted { get; }
            = new CellComment("This formula could not be processed by the Updater because one or more cell " +
                              "references have changed or no longer exist. Please update this formula manually.", 6);

        /// <summary>
        /// Quotes each sheet name and separates the names with ", " but adds nothing after the last
        /// one, so a list holding Income and Balance gives 'Income', 'Balance'. An empty list puts
        /// nothing between "than" and "must".
        /// </summary>
        public static CellComment FormulasReferenceOtherWorksheets(List<string> standardWorksheets)
        {
            var referenced = new System.Text.StringBuilder();
            for (int i = 0; i < standardWorksheets.Count; i++)
            {
                referenced.Append("'" + standardWorksheets[i] + "'");
                if (i + 1 != standardWorksheets.Count)
                {
                    referenced.Append(", ");
                }
            }

            // The height stays at 5 whatever the list length.
            return new CellComment("Formulas which reference worksheets other than " + referenced + " must be updated manually.", 5);
        }
    }
}
