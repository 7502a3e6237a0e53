/*
 * Bundles a row's format with its working-range definitions so that a row can be captured from one
 * sheet and reproduced on another. The constructor builds a PeriodCollectionOrganizer, captures
 * the RowFormatDefinition, and can also capture one RowWorkingRangeDefinition stored under a
 * working-range type key. Apply builds a fresh organizer for the target sheet, replays the format,
 * then picks one stored working-range definition to apply. It returns an alert when no definition
 * exists for the chosen type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.Construct;
using ResearchUtilities.ModelModifications.UserMessages;
using ResearchUtilities.Operations.Constructs;
using ModelModification.WorkingRangeFormulas;
using ModelModification.ModelDefinitions;

namespace ModelModification.RowDefinitions
{
	public class RowPropertiesDefinition
	{
		public RowFormatDefinition RowFormatDefinition { get; set; }
		public Dictionary<string, RowWorkingRangeDefinition> RowWorkingRangeDefinitions { get; set; }

		public RowPropertiesDefinition(StandardWorksheet standardWorksheet, int row,
			bool loadWorkingRangeDefinition = true, string workingRangeType = null)
		{
			var periodCollectionOrganizer = new PeriodCollectionOrganizer(standardWorksheet);

			RowFormatDefinition = new RowFormatDefinition(periodCollectionOrganizer, row);

			// When this is false, RowWorkingRangeDefinitions stays null, and Apply then applies
			// only the format and reports success.
			if (loadWorkingRangeDefinition)
			{
				RowWorkingRangeDefinitions = new Dictionary<string, RowWorkingRangeDefinition>();
				var rowWorkingRangeDefinition = new RowWorkingRangeDefinition(periodCollectionOrganizer, row);

				// Key choice: an explicit workingRangeType wins; otherwise a quarterly or
				// half-yearly row is stored under the sheet's layout-specific default type, and
				// any other row is stored under "Default".
				RowWorkingRangeDefinitions.Add(workingRangeType ??
											   (IsRowWorkingRangeSpecific(rowWorkingRangeDefinition) ?
												DefaultWorkingRangeTypes.GetDefaultLayoutSpecificWorkingRangeType(standardWorksheet) : 
												   "Default"), 
										rowWorkingRangeDefinition);
			}
		}

		/// <summary>
		/// Returns true if any standard-formula key's text contains one of the listed quarter or
		/// half layout names, or if a formula's text contains "|Q" or "|H", or if any
		/// forecast-assumption key's text contains a layout name. For example, a key whose ToString
		/// includes "Q2Periods" makes the row layout-specific.
		/// </summary>
		public bool IsRowWorkingRangeSpecific(RowWorkingRangeDefinition periodCollectionToRowDefinitionMapping)
		{
			var periodLayouts = new List<string>()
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

			var periodLayoutFormulaLetters = new List<string>()
			{
				"|Q",
				"|H",
			};

			var periodCollectionToLastActual = periodCollectionToRowDefinitionMapping.PeriodCollectionToStandardFormula;
			var lastActualQuarterly = periodCollectionToLastActual.ToList().Where(kv => 
											periodLayouts.Any(layout => kv.Key.ToString().Contains(layout))
											|| periodLayoutFormulaLetters.Any(formulaLetters => 
												kv.Value.ToString().Contains(formulaLetters)))
										.Any();


			var periodCollectionToForecastAssumption = periodCollectionToRowDefinitionMapping.PeriodCollectionToForecastAssumption;
			var forecastAssumptionQuarterly = periodCollectionToForecastAssumption.ToList().Where(kv => 
				periodLayouts.Any(layout => kv.Key.ToString().Contains(layout))).Any();

			return lastActualQuarterly || forecastAssumptionQuarterly;
		}

		public RowPropertiesDefinition()
		{
		}

		public OpResult Apply(StandardWorksheet standardWorksheet, int row, string workingRangeType = null, bool absoluteColumnB = false,
			bool absoluteCommonRows = false)
		{
			var periodCollectionOrganizer = new PeriodCollectionOrganizer(standardWorksheet);

			// The format is applied before any working-range check, so it is written even when the
			// method goes on to return an alert.
			RowFormatDefinition?.Apply(periodCollectionOrganizer, row);

			if (RowWorkingRangeDefinitions == null)
			{
				return new OpResult(true);
			}

			// With no explicit type, DefaultWorkingRangeTypes chooses one using both the sheet and
			// the keys available in the dictionary.
			var workingRangeTypeToLoadFrom = workingRangeType ??
											 DefaultWorkingRangeTypes.GetDefaultWorkingRangeType(standardWorksheet,
												 RowWorkingRangeDefinitions);

			// we want to throw an alert. the function that sends the definition in MergeRows
			// to check if its defined or not, we'll just track the ones that arent and fire
			// alerts after
			if (!RowWorkingRangeDefinitions.ContainsKey(workingRangeTypeToLoadFrom))
			{
				// Returns the alert instead of throwing, so the caller can gather these alerts and
				// raise them after processing.
				return new OpResult(new WorkingRangeDefinitionHasNoMatchingPeriodLayoutTypeAlert(standardWorksheet, row), true);
			}

			return RowWorkingRangeDefinitions[workingRangeTypeToLoadFrom]?.Apply(periodCollectionOrganizer, row,
				absoluteColumnB, absoluteCommonRows);
		}
	}
}
