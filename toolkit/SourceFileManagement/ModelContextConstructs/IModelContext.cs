using static GardaNia.LanvoraNames;
using QuavaNix;
using QuavaNix.Construct;

namespace SourceFileManagement.ModelContextConstructs
{
	/// <summary>
	/// The model workbook the values are mapped for, with the section header of each of its rows.
	/// </summary>
	public interface IModelContext
	{
		LanvoraWorkbook LanvoraWorkbook { get; }

		SectionHeader GetSectionHeader(string worksheetName, int rowNumber);

		/// <summary>
		/// Looks the header up by the worksheet and row of the indexed cell's own cell.
		/// </summary>
		SectionHeader GetSectionHeader(IndexedCell indexedCell);
	}
}
