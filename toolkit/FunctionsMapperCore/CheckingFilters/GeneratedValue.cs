using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.Construct;
using FunctionsMapperCore.CheckingAlgorithms;
using SourceFileManagement;
using SourceFileManagement.ModelContextConstructs;
using SourceFileManagement.SourceFiles;

namespace FunctionsMapperCore.CheckingFilters
{
	/// <summary>
	/// Runs the generation rules for one model cell. It sorts the filtered matches into pass,
	/// indeterminate and fail lists and tries to resolve a single value to put into the model.
	/// </summary>
	public class GeneratedValue
    {
        #region Constructor
        protected readonly IModelContext context;
        protected readonly SourceFileManager sourceFileManager;

        public GeneratedValue(IModelContext modelContext, SourceFileManager sourceFileManager, List<GeneratorRule> generationRules, IndexedCell cellToGenerateFor)
        {
            this.context = modelContext;
            this.sourceFileManager = sourceFileManager;
            this.GenerationRules = generationRules;
            this.Cell = cellToGenerateFor;
            this.GenerationStepsDetail = new List<string>();
            this.GeneratedValuesThatPassFilters = new List<SourceFileValueMatch>();
            this.GeneratedValuesThatAreIndeterminate = new List<SourceFileValueMatch>();
            this.GeneratedValuesThatFailFilters = new List<SourceFileValueMatch>();
        }
        #endregion

        public IndexedCell Cell { get; init; }
        public List<string> GenerationStepsDetail { get; set; }
        public List<SourceFileValueMatch> GeneratedValuesThatPassFilters { get; private set; }
        public List<SourceFileValueMatch> GeneratedValuesThatAreIndeterminate { get; private set; }
        public List<SourceFileValueMatch> GeneratedValuesThatFailFilters { get; private set; }
        /// <summary>
        /// Holds only the latest rule's values that came from the wrong number of generators. It
        /// stays null when no rule generated any value.
        /// </summary>
        public List<SourceFileValueMatch> GeneratedValuesThatFailGenerationStep { get; private set; }
        /// <summary>
        /// true if a valid, correct potential generated decimal was created by any of the generators, even if it didn't pass all of the filters.
        /// </summary>
        public bool CorrectValueWasGeneratedAsOption { get; private set; }
		public List<GeneratorRule> GenerationRules { get; set; }
		public decimal? ResolvedValueToPutIntoModel { get; private set; }
		public bool? GeneratedByInText { get; private set; }

        /// <summary>
		/// For this cell, pull out potential generated values from text that we have.
		/// Based on fundamental filters also check whether there are any values that we
		/// should never accept independent of what our value tables say.
		/// </summary>
		public void Generate()
		{
			// Rules run in list order, and the first one that resolves a value stops the loop. The
			// result lists accumulate across all rules tried.
			foreach(var rule in GenerationRules)
			{
				// With no generated values this is empty, and TryGetResult then logs zero counts
				// and returns null.
				var matches = GetSourceFileValueMatches(rule);

				//Try and get a value that is potentially the right value.
				var valueToInsert = TryGetResult(matches);

				//If result found, add it to the model, otherwise, try other rule.
				if (valueToInsert != null)
				{
					ResolvedValueToPutIntoModel = valueToInsert;
					break;
				}

				GenerationStepsDetail.Add("----------------------------------------------------------------------");
			}
		}

        /// <summary>
        /// Re-sorts every recorded match by its current TypeOfMatch, so changes made to matches
        /// after Generate take effect. The resolved value is overwritten even when the result is
        /// null.
        /// </summary>
        public void ResetResults()
        {
            // a kind of hacky way to reset...
            var allValues = new List<SourceFileValueMatch>();
            allValues.AddRange(GeneratedValuesThatPassFilters);
			allValues.AddRange(GeneratedValuesThatAreIndeterminate);
			allValues.AddRange(GeneratedValuesThatFailFilters);
			GenerationStepsDetail.Add("Generated value results were modified and are being reset.");
            GeneratedValuesThatPassFilters.Clear();
            GeneratedValuesThatAreIndeterminate.Clear();
            GeneratedValuesThatFailFilters.Clear();
            var valueToInsert = TryGetResult(allValues);
			ResolvedValueToPutIntoModel = valueToInsert;
        }

        /// <summary>
        /// Sorts the matches by their filtering outcome and tries to resolve the passing ones to a single generated value.
        /// </summary>
        /// <returns>The result</returns>
        private decimal? TryGetResult(List<SourceFileValueMatch> matches)
		{
			// A match that is neither indeterminate nor failed passes only when its factor has a
			// value. A passed match without one is listed as indeterminate instead.
			var valuesThatPassFilter = matches.Where(m => m.TypeOfMatch != MatchType.Indeterminate && m.TypeOfMatch != MatchType.FailedAlgorithm &&
			                                              m.NumberRepresentationFactor.GetFactorValue() != null).ToList();
			GeneratedValuesThatPassFilters.AddRange(valuesThatPassFilter);
            GenerationStepsDetail.Add($"{valuesThatPassFilter.Count} values passed the filtering stage and have valid NRFs.");

			var valuesIndeterminate = matches.Where(m => m.TypeOfMatch == MatchType.Indeterminate ||
			                                             (m.TypeOfMatch == MatchType.PassedAlgorithm && m.NumberRepresentationFactor.GetFactorValue() == null)).ToList();
			GeneratedValuesThatAreIndeterminate.AddRange(valuesIndeterminate);
			GenerationStepsDetail.Add($"{valuesIndeterminate.Count} values gave indeterminate results in the filtering stage or had invalid NRFs.");

			var valuesFailingFilter = matches.Where(m => m.TypeOfMatch == MatchType.FailedAlgorithm).ToList();
			GeneratedValuesThatFailFilters.AddRange(valuesFailingFilter);
			GenerationStepsDetail.Add($"{valuesFailingFilter.Count} values failed the filtering stage.");

			return ValuesResolveToSinglePotentialValue(valuesThatPassFilter);
		}

		/// <summary>
		/// Outputs an empty list if no generator produced any values.
		/// Otherwise, generates values based on the rule for this value and then
		/// filters out those which we should not be.
		/// </summary>
		private List<SourceFileValueMatch> GetSourceFileValueMatches(GeneratorRule rule)
		{
			var allPotentialGeneratedValues = new List<PotentialGeneratedValue>();
            foreach (IValuesGenerator generator in rule.Generators)
			{
				var (potentialGeneratedValues, detail) = generator.GetPotentialMatchingValues(Cell, true);

				if (!potentialGeneratedValues.Any())
				{
					GenerationStepsDetail.Add("Tried to generate values using " + generator.Name + " but could not generate any: " + detail);
					continue;
				}
				allPotentialGeneratedValues.AddRange(potentialGeneratedValues);
				GenerationStepsDetail.Add($"Generated {potentialGeneratedValues.Count} potential values using {generator.Name}.");
			}

			//If no generators found results.
			if (!allPotentialGeneratedValues.Any())
			{
				GenerationStepsDetail.Add("No potential values were generated by any generators. Did not execute any further filters.");
				return new List<SourceFileValueMatch>();
			}

            var (distinctGeneratedValues, unfilteredGeneratedValues) = IdentifyValidDistinctGeneratedValues(allPotentialGeneratedValues, rule.GetMinNumGenerators(allPotentialGeneratedValues));
            GeneratedValuesThatFailGenerationStep = unfilteredGeneratedValues;

			return ExecuteFilters(distinctGeneratedValues, rule.Filters);
		}

		/// <summary>
		/// Returns a list of values without duplicates. A generator can generate multiple of the same number, so we tag
		/// how many generators had this value to get our algorithms right. We also tag the same source file value with the
		/// different types of factors and ignore cases where the person had 2 different NRFs from the different generators.
		/// That should NOT happen, but someone might generate $ from VT but * from FF.
		/// </summary>
		private (List<SourceFileValueMatch>, List<SourceFileValueMatch>) IdentifyValidDistinctGeneratedValues(List<PotentialGeneratedValue> potentialGeneratedValues, int minNumGenerators)
		{
			var numGenerators = minNumGenerators;
			var distinctGeneratedValues = new List<SourceFileValueMatch>();
			var failedGenerationStep = new List<SourceFileValueMatch>();

			// Matches are grouped by SourceFileValue equality, so one filing value found by
			// several generators becomes one match.
			foreach (var group in potentialGeneratedValues.GroupBy(p => p.SourceFileValue))
			{
                // The factor is kept only when every generator agrees on it. Any disagreement
                // yields a factor of (null, null, 1).
                var reprFactor = group.Select(p => p.NumberRepresentationFactor).Distinct().Count() == 1 ? group.Select(p => p.NumberRepresentationFactor).First() : new NumberRepresentationFactor(null, null, 1);
				var match = new SourceFileValueMatch(group.Key, MatchType.PassedAlgorithm, reprFactor,
					string.Join("\n", group.Select(p => p.Detail)), null, group.Select(p => p.ValueWeight).First());

				//This is how many generators that successfully found this value.
				match.GeneratorsUsedToGenerateValue.AddRange(group.Select(grp => grp.ValuesGenerator.Name));

				//We should filter out values which do not come from enough generators.
				if (group.Select(p => p.ValuesGenerator).Distinct().Count() == numGenerators)
					distinctGeneratedValues.Add(match);
				else
				{
					failedGenerationStep.Add(match);
				}
			}
            GenerationStepsDetail.Add($"{numGenerators} filters generated the same {distinctGeneratedValues.Count}"
                                      + $" distinct values. {failedGenerationStep.Count} values were filtered out.");

			return (distinctGeneratedValues, failedGenerationStep);
		}

		private List<SourceFileValueMatch> ExecuteFilters(List<SourceFileValueMatch> distinctGeneratedValues, List<IValuesFilter> filters)
		{
			GenerationStepsDetail.Add("Ran the following filters: " + string.Join(", ", filters.Select(f => f.Name)));
			var filterResults = CheckingFilterRunner.FiltersMustNotFail(distinctGeneratedValues, filters, Cell);
			return filterResults;
		}

		/// <summary>
		/// Given a list of values that pass a specific algorithm and specific rule, tries multiple strategies to resolve them to a value.
		/// </summary>
		private decimal? ValuesResolveToSinglePotentialValue(List<SourceFileValueMatch> passingValues)
		{
			if (!passingValues.Any())
				return null;

			var hasValue = passingValues.Where(v => v.GetNumberToPutInModel() != null).ToList();
			var valuesToCheckList = hasValue.Select(v => v.GetNumberToPutInModel()!.Value).ToList();
			var groupedValues = hasValue.GroupBy(v => v.GetNumberToPutInModel()!.Value).ToList();
			var numGroups = groupedValues.Count();

			// Updated only when some value passes. Each distinct candidate is checked against the
			// value already in the model cell.
			CorrectValueWasGeneratedAsOption = valuesToCheckList.Distinct().Any(x => PotentialValueIsCorrect(Cell, x));

			if (numGroups == 1)
			{
				var orderedValues = groupedValues.First();
				GenerationStepsDetail.Add($"{groupedValues.Count()} distinct values passed.");
                GenerationStepsDetail.Add($"Original value in filing: {orderedValues.First().SourceFileValue.ParsedValue}");
                GenerationStepsDetail.Add($"Number scale used to fit in model: {orderedValues.First().NumberRepresentationFactor.Scale}");

				return orderedValues.First().GetNumberToPutInModel();
			}

			if (numGroups == 2)
			{
				var orderedValues1 = groupedValues.First();
				var orderedValues2 = groupedValues.Last();

				// Two groups that are negatives of each other are settled by the sign seen in more
				// matches. For example, 5 from three matches against -5 from one gives 5.
				if (orderedValues1.Key == orderedValues2.Key * -1)
				{
					var maxValues = orderedValues1.Count() > orderedValues2.Count() ? orderedValues1 : orderedValues1.Count() < orderedValues2.Count() ? orderedValues2 : null;
					// An equal count gives no majority, so nothing is resolved and no detail is
					// logged.
					if (maxValues == null)
						return null;

                    GenerationStepsDetail.Add($"Same value with different signs: {orderedValues1.Key}, {orderedValues2.Key}");
                    GenerationStepsDetail.Add($"Original value in filing: {maxValues.First().SourceFileValue.ParsedValue}");
                    GenerationStepsDetail.Add($"Number scale used to fit in model: {maxValues.First().NumberRepresentationFactor.Scale}");
                    GenerationStepsDetail.Add($"Value sign with most occurrences: {maxValues.First().GetNumberToPutInModel()}");
                    return maxValues.First().GetNumberToPutInModel();
                }
			}

			// Three or more distinct numbers, or two unrelated ones, leave the cell unresolved.
			GenerationStepsDetail.Add("Multiple values: " + string.Join(", ", groupedValues.ToList().Select(v => v.Key.ToString())));
			return null;
		}

		/// <summary>
		/// True only when a value was resolved and equals the number already in the model cell. A
		/// missing or unparseable cell gives false.
		/// </summary>
		public static bool PotentialValueIsCorrect(GeneratedValue generatedValue)
		{
			var valueToInsert = generatedValue.ResolvedValueToPutIntoModel;

			if (valueToInsert == null)
			{
				return false;
			}

			// The cell value is parsed from its string form using the current culture.
			if (generatedValue.Cell.Cell.Value == null || !decimal.TryParse(generatedValue.Cell.Cell.Value.ToString(), out decimal value))
			{
				return false;
			}

            // For example, 0.30000000000000004 rounds to 0.3 and then equals a resolved 0.3.
            value = Math.Round(value, 6); // rounding floating point imprecision
			return value == valueToInsert;
        }


        /// <summary>
        /// The same check as above, but for any candidate value rather than the resolved one.
        /// </summary>
        public bool PotentialValueIsCorrect(IndexedCell cell, decimal? valueToInsert)
        {

            if (valueToInsert == null)
            {
                return false;
            }

            if (cell.Cell.Value == null  || !decimal.TryParse(cell.Cell.Value.ToString(), out decimal value))
            {
                return false;
            }

            value = Math.Round(value, 6); // rounding floating point imprecision
            return value == valueToInsert;

        }
	}
}
