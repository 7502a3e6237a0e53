using System.Collections.Generic;
using QuavaNix.Construct;
using SourceFileManagement.SourceFiles;

namespace FunctionsMapperCore.CheckingFilters
{
	/// <summary>
	/// Sorts the source file values generated for a model cell into matching, non-matching and indeterminate.
	/// </summary>
	public interface IValuesFilter
	{
		string Name { get; }

		/// <summary>
		/// Sorts valuesToFilter against cellToTest; the returned result carries the sorted groups.
		/// </summary>
		CheckingFilterResult Filter(List<SourceFileTableValue> valuesToFilter, IndexedCell cellToTest);
	}
}
