/*
 * Declares the outcomes a data-source check can report, and the members a window must offer to
 * show and manage a selected cell.
 */
using XlInterface;
namespace SourceFileAttribution
{
	/// <summary>
	/// Success is declared first, so it is 0 and is the enum's default value.
	/// </summary>
	public enum DataSourceCheckResult
	{
		Success,
		Loading,
		Failed_NoDataSource,
		Failed_NotLanvoraWorkbook,
		Failed_NotStandardWorksheet,
		Failed_MultipleCellsSelected,
		Failed_NotNumericValue,
		Failed_InvalidRowName,
		Failed_InvalidPeriod
	}

	public interface ISourceFileAttributionWinodow
	{
		bool IsActivatedBefore { get; }
		void SetAndShowSelectedCell(IRange cell);
		bool IsDisposed { get; }
		void ShowDialog();
		void Activate();
		void Close();
	}
}
