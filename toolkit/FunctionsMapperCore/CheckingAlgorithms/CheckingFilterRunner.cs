using System.Collections.Generic;
using System.Linq;
using FunctionsMapperCore.CheckingFilters;
using QuavaNix.Construct;
using SourceFileManagement.SourceFiles;

namespace FunctionsMapperCore.CheckingAlgorithms
{
	/// <summary>
	/// Runs the checking filters on generated values.
	/// </summary>
	public static class CheckingFilterRunner
	{
		/// <summary>
		/// A value fails when any filter finds it non-matching, passes when no filter fails it and one matches it, and is indeterminate
		/// otherwise (so is a value that is not a table value). Returns the matches with their outcome and the filters' notes.
		/// </summary>
		public static List<SourceFileValueMatch> FiltersMustNotFail(List<SourceFileValueMatch> matches, List<IValuesFilter> filters, IndexedCell cellToTest)
		{
			// Distinct so that each filter sees a table value once, even when several matches
			// share it. Matches whose value is not a table value never reach the filters.
			var tableValues = matches.Select(m => m.SourceFileValue).OfType<SourceFileTableValue>().Distinct().ToList();
			var results = filters.Select(f => f.Filter(tableValues, cellToTest)).ToList();

			foreach (var match in matches)
			{
				if (!(match.SourceFileValue is SourceFileTableValue value))
				{
					match.TypeOfMatch = MatchType.Indeterminate;
					continue;
				}

				var details = new List<string> { match.Detail.ResultDetail };
				var similarityInfo = match.Detail.SimilarityInfo;
				var anyFailed = false;
				var anyMatched = false;
				foreach (var result in results)
				{
					// A filter's three sets are disjoint, so at most one branch applies per
					// filter. A value a filter did not classify adds no note.
					if (result.NonMatchingValues.TryGetValue(value, out var nonMatching))
					{
						anyFailed = true;
						details.Add($"{result.FilterName} failed: {nonMatching}");
					}
					else if (result.MatchingValues.TryGetValue(value, out var matching))
					{
						anyMatched = true;
						details.Add($"{result.FilterName} passed: {matching}");
						if (matching.SimilarityInfo.HasValue)
						{
							var (relative, previousRelative, similar) = matching.SimilarityInfo.Value;
							// Later matching filters replace earlier similarity info. For example,
							// relative 0.8 and previousRelative 0.4 give (0.6, 2.0, similar). A
							// previousRelative of 0 gives a ratio of 0 instead of infinity or NaN.
							similarityInfo = new SimilarityInfo((relative + previousRelative) / 2, previousRelative == 0 ? 0 : relative / previousRelative, similar);
						}
					}
					else if (result.IndeterminateValues.TryGetValue(value, out var indeterminate))
					{
						details.Add($"{result.FilterName} indeterminate: {indeterminate}");
					}
				}

				// A single failing filter outweighs any number of passes.
				match.TypeOfMatch = anyFailed ? MatchType.FailedAlgorithm : anyMatched ? MatchType.PassedAlgorithm : MatchType.Indeterminate;
				match.Detail = new SourceFileValueMatchDetail(string.Join("\n", details), similarityInfo);
			}

			// The matches are updated in place, and the same list is returned.
			return matches;
		}
	}
}
