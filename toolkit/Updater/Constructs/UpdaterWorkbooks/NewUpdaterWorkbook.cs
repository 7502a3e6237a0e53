/*
 * Wraps cells of the new workbook as NewIndexedCell objects tied to this workbook. A cell can be
 * found by row name and period, by cell index, or by another indexed cell's row name and column,
 * and each lookup returns null when no cell is found. Both constructors mark the workbook type as
 * New.
 */
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using Updater.Constructs.UpdaterIndexedCells;
using WorkbookDiffer.Constructs;

namespace Updater.Constructs.UpdaterWorkbooks
{
	public class NewUpdaterWorkbook : UpdaterWorkbook
	{
		public NewUpdaterWorkbook(LanvoraWorkbook lanvoraWorkbook)
			: base(lanvoraWorkbook)
		{
			WorkbookType = Updater.Constructs.UpdaterWorkbooks.WorkbookType.New;
		}

		public NewUpdaterWorkbook(string path) : base(path)
		{
			WorkbookType = Updater.Constructs.UpdaterWorkbooks.WorkbookType.New;
		}

		protected override bool MightChange => false;

		public NewIndexedCell GetIndexedCell(string rowName, Period period)
		{
			var cell = GetCell(rowName, period);
			if (cell != null)
			{
				return new NewIndexedCell(cell, rowName, period, this);
			}
			else return null;
		}

		public NewIndexedCell GetIndexedCell(CellIndex cellIndex)
		{
			var cell = GetCell(cellIndex);
			if (cell != null)
			{
				return new NewIndexedCell(cell, cellIndex, this);
			}
			else return null;
		}

		/// <summary>
		/// Rebuilds the index from the given cell's row name and column, so a position taken from
		/// another workbook is found in this one.
		/// </summary>
		public NewIndexedCell GetIndexedCell(IndexedCell indexedCell)
		{
			var cell = GetCell(indexedCell.RowName, indexedCell.Column);
			if (cell != null)
			{
				var cellIndex = new CellIndex(indexedCell.RowName, indexedCell.Column);
				return new NewIndexedCell(cell, cellIndex, this);
			}
			else return null;
		}
	}
}
