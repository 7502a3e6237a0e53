/*
 * Captures a row's formatting and its per-period formulas and assumptions so they can be written
 * back to a row later. The constructor reads both from a worksheet row and stores the
 * working-range part in a dictionary keyed by working-range type. Apply writes the format back,
 * picks a type and hands off to the matching RowWorkingRangeDefinition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.Construct;
using ResearchUtilities.Operations.Constructs;
using ResearchUtilities.WorkingRangeFormulas;
using static ResearchUtilities.ModelModifications.RowInsertionAndModification.WorkingRangeTypes;

namespace ResearchUtilities.ModelModifications.RowDefinitions
{
    public class RowPropertiesDefinition
    {
        public RowPropertiesDefinition(StandardWorksheet standardWorksheet, int row, bool loadWorkingRangeDefinition = true, string workingRangeType = null)
        {
            var periodCollectionOrganizer = new PeriodCollectionOrganizer(standardWorksheet);
            RowFormatDefinition = new RowFormatDefinition(periodCollectionOrganizer, row);

            // With loadWorkingRangeDefinition false the dictionary stays null, and Apply later
            // writes only the format.
            if (loadWorkingRangeDefinition)
            {
                RowWorkingRangeDefinitions = new Dictionary<string, RowWorkingRangeDefinition>();
                var rowWorkingRangeDefinition = new RowWorkingRangeDefinition(periodCollectionOrganizer, row);
                // The key is the caller's type if one is given. Otherwise it is the worksheet's
                // layout-specific default when the row uses quarter or half layouts, and "Default"
                // when it does not.
                RowWorkingRangeDefinitions.Add(workingRangeType ?? (IsRowWorkingRangeSpecific(rowWorkingRangeDefinition) ? 
                    GetDefaultLayoutSpecificWorkingRangeType(standardWorksheet) : "Default"), rowWorkingRangeDefinition);
            }
        }

        /// <summary>
        /// True when any standard-formula period collection's text contains one of the quarter or
        /// half layout names, when any formula contains |Q or |H, or when any forecast-assumption
        /// collection contains a layout name. Matching is by substring, so a key whose text
        /// includes Q3Periods counts.
        /// </summary>
        public bool IsRowWorkingRangeSpecific(RowWorkingRangeDefinition periodCollectionToRowDefinitionMapping)
        {
            var periodLayouts = new List<string>
            {
                "QPeriods",
                "Q1Periods",
                "Q2Periods",
                "Q3Periods",
                "Q4Periods",
                "HPeriods",
                "H1Periods",
                "H2Periods"
            };
            var periodLayoutFormulaLetters = new List<string>
            {
                "|Q",
                "|H"
            };

            var containsLayoutSpecificStandardFormula = periodCollectionToRowDefinitionMapping.PeriodCollectionToStandardFormula.ToList().
                Where(kv => periodLayouts.Any(layout => kv.Key.ToString().Contains(layout)) || periodLayoutFormulaLetters.Any(formulaLetters => kv.Value.ToString().Contains(formulaLetters))).Any();

            var containsLayoutSpecificForecastAssumption = periodCollectionToRowDefinitionMapping.PeriodCollectionToForecastAssumption.ToList().
                Where(kv => periodLayouts.Any(layout => kv.Key.ToString().Contains(layout))).Any();

            return containsLayoutSpecificStandardFormula || containsLayoutSpecificForecastAssumption;
        }

        /// <summary>
        /// Leaves both properties null, in which case Apply only builds the organizer and returns
        /// success.
        /// </summary>
        public RowPropertiesDefinition()
        {
        }

        public RowFormatDefinition RowFormatDefinition { get; set; }

        public Dictionary<string, RowWorkingRangeDefinition> RowWorkingRangeDefinitions { get; set; }

        public OpResult Apply(StandardWorksheet standardWorksheet, int row, string workingRangeType = null,
            bool absoluteColumnB = false, bool absoluteCommonRows = false)
        {
            var periodCollectionOrganizer = new PeriodCollectionOrganizer(standardWorksheet);
            RowFormatDefinition?.Apply(periodCollectionOrganizer, row);

            // Without working-range definitions only the format is applied, and the result is
            // success.
            if (RowWorkingRangeDefinitions == null)
            {
                return new OpResult(true);
            }

            // Uses the caller's type, or otherwise a default derived from the worksheet and the
            // stored keys.
            var rowWorkingRangeDefinitionType = workingRangeType ?? GetDefaultWorkingRangeType(standardWorksheet, RowWorkingRangeDefinitions);

            // A type with no stored definition returns a result carrying a
            // WorkingRangeDefinitionHasNoMatchingPeriodLayoutTypeAlert, and no working range is
            // written.
            if (!RowWorkingRangeDefinitions.ContainsKey(rowWorkingRangeDefinitionType))
            {
                return new OpResult(new ModelModifications.UserMessages.WorkingRangeDefinitionHasNoMatchingPeriodLayoutTypeAlert(                
                    standardWorksheet, row), true);
            }

            return RowWorkingRangeDefinitions[rowWorkingRangeDefinitionType]?.Apply(periodCollectionOrganizer, row, absoluteColumnB, absoluteCommonRows);
        }
    }
}
