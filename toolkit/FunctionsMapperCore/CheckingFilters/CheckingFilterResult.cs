/*
 * Records one checking filter's verdict on each value it was given, in three dictionaries keyed by
 * the value. Every add goes through one helper, so a later verdict for the same value replaces an
 * earlier one instead of coexisting with it. CheckingFilterRunner looks a value up in the
 * non-matching set first, then the matching set, then the indeterminate set.
 */
using System.Collections.Generic;
using QuavaNix.Construct;
using SourceFileManagement.SourceFiles;

namespace FunctionsMapperCore.CheckingFilters
{
	/// <summary>
	/// What one filter decided for each source file value generated for a model cell; a value is in one of the three sets.
	/// </summary>
	public class CheckingFilterResult
	{
		public CheckingFilterResult(string filterName, List<SourceFileTableValue> valuesToFilter, IndexedCell cellToTest)
		{
			FilterName = filterName;
			ValuesToFilter = valuesToFilter;
			CellToTest = cellToTest;
		}

		public string FilterName { get; }
		public List<SourceFileTableValue> ValuesToFilter { get; }
		public IndexedCell CellToTest { get; }
		public Dictionary<SourceFileTableValue, FilterResultDetail> MatchingValues { get; } = new Dictionary<SourceFileTableValue, FilterResultDetail>();
		public Dictionary<SourceFileTableValue, FilterResultDetail> NonMatchingValues { get; } = new Dictionary<SourceFileTableValue, FilterResultDetail>();
		public Dictionary<SourceFileTableValue, FilterResultDetail> IndeterminateValues { get; } = new Dictionary<SourceFileTableValue, FilterResultDetail>();

		/// <summary>
		/// Only a matching verdict can carry similarity info; the runner folds it into the match's
		/// similarity.
		/// </summary>
		public void AddOrOverwriteMatchingValue(SourceFileTableValue value, string detail, (double relative, double previousRelative, bool isLowSimilarity)? similarityInfo = null)
		{
			AddOrOverwrite(MatchingValues, value, new FilterResultDetail(detail, similarityInfo));
		}

		public void AddOrOverwriteNonMatchingValue(SourceFileTableValue value, string detail)
		{
			AddOrOverwrite(NonMatchingValues, value, new FilterResultDetail(detail, null));
		}

		public void AddOrOverwriteIndeterminateValue(SourceFileTableValue value, string detail)
		{
			AddOrOverwrite(IndeterminateValues, value, new FilterResultDetail(detail, null));
		}

		private void AddOrOverwrite(Dictionary<SourceFileTableValue, FilterResultDetail> values, SourceFileTableValue value, FilterResultDetail detail)
		{
			// Clearing all three sets first keeps each value in at most one set. For example, a
			// value marked matching and then non-matching ends up in NonMatchingValues only.
			MatchingValues.Remove(value);
			NonMatchingValues.Remove(value);
			IndeterminateValues.Remove(value);
			values[value] = detail;
		}
	}
}
