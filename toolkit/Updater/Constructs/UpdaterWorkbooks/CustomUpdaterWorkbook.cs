/*
 * Builds indexed views of cells in a custom workbook and rebuilds the row outline groups of its
 * "Model" and "Drivers" sheets. ExtractRowGroupings scans column 1 from top to bottom and keeps a
 * stack of open groups. Each rise in outline level pushes one group per new level, and each drop
 * pops and finishes the innermost group. Groups still open at the end are closed at the last used
 * row. Start and end names come from the sheet's names manager, or else from rows listed as added
 * in the detected changes, matched on their old row number. Results are keyed by sheet name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using Serilog;
using UpdaterCommon.Constructs;
using Updater.CustomWorkbookDiffer.Constructs;
using WorkbookDiffer.Constructs;
using WorkbookDiffer.Constructs.Mods;
using Updater.Constructs.UpdaterIndexedCells;

namespace Updater.Constructs.UpdaterWorkbooks
{
	public class CustomUpdaterWorkbook : UpdaterWorkbook
	{
		protected override bool MightChange => false;

		public CustomUpdaterWorkbook(LanvoraWorkbook lanvoraWorkbook)
			: base(lanvoraWorkbook)
		{
			WorkbookType = WorkbookType.Custom;
		}

		public CustomUpdaterWorkbook(string path) : base(path)
		{
			WorkbookType = WorkbookType.Custom;
		}

		/// <summary>
		/// Returns null when the row name and column locate no cell; otherwise it wraps the cell
		/// with its coordinates and this workbook.
		/// </summary>
		public CustomIndexedCell GetIndexedCell(string rowName, Column column)
		{
			var cell = GetCell(rowName, column);
			if (cell != null)
			{
				return new CustomIndexedCell(cell, rowName, column, this);
			}
			else return null;
		}

		public CustomIndexedCell GetIndexedCell(CellIndex cellIndex)
		{
			var cell = GetCell(cellIndex);
			if (cell != null)
			{
				return new CustomIndexedCell(cell, cellIndex, this);
			}
			else return null;
		}

		/// <summary>
		/// Only the row name and column of a cell that may come from another workbook are used, so
		/// the same position is looked up here; the new CellIndex ties the result to this workbook.
		/// </summary>
		public CustomIndexedCell GetIndexedCell(IndexedCell indexedCell)
		{
			var cell = GetCell(indexedCell.RowName, indexedCell.Column);
			if (cell != null)
			{
				var cellIndex = new CellIndex(indexedCell.RowName, indexedCell.Column);
				return new CustomIndexedCell(cell, cellIndex, this);
			}
			else return null;
		}

		public Dictionary<string, IList<RowGroup>> ExtractRowGroupings(CustomWorkbookDetectedChanges customchanges, ILogger logger)
		{
			// Each scanned sheet's list holds groups in the order they were closed, so inner
			// groups come before the groups that contain them.
			Dictionary<string, IList<RowGroup>> ModelDriversRowGroups = new Dictionary<string, IList<RowGroup>>();

			List<StandardWorksheet> worksheets = new List<StandardWorksheet>();
			// A sheet missing from the workbook is skipped; if neither sheet exists, the result is
			// an empty dictionary.
			if (StandardWorksheets.TryGetValue("Model", out StandardWorksheet worksheet)) worksheets.Add(worksheet);
			if (StandardWorksheets.TryGetValue("Drivers", out worksheet)) worksheets.Add(worksheet);

			foreach (var item in worksheets)
			{
				int currentLevel = 0;
				IList<RowGroup> rowGroups = new List<RowGroup>();
				Stack<RowGroup> currentRowGroups = new Stack<RowGroup>();

				// Visits rows 1 through the row returned by GetLastRow(1), taking the entire row
				// so its outline level and hidden state can be read.
				foreach (var row in item.Worksheet.GetRange(1, 1, item.Worksheet.GetLastRow(1).Row, 1).EnumerableRows.Select(r => r.EntireRow))
				{
					int newLevel = row.GroupLevel;
					// A row at the same level as the one before it only extends the open groups,
					// so it needs no work here.
					if (newLevel != currentLevel)
					{
						string newRowName = string.Empty;
						if (newLevel > currentLevel)
						{
							newRowName = string.Empty;
							try
							{
								// A row without a company-specific name falls back to an added row
								// in this sheet's detected changes whose old row number equals
								// this row.
								newRowName = item.WorksheetNamesManager.GetRowNamesByRow(row.Row)?.CompanySpecific?.Identifier;
								if (newRowName == null)
								{
									if (customchanges.WorksheetDetectedChanges.FirstOrDefault(w => w.Key == item.Name).Value?.AddedRows?.Values.FirstOrDefault(r => r.RowObject.OldRow.Row == row.Row) is AddedRowMod addedRowMod)
										newRowName = addedRowMod.RowName;
								}
							}
							catch (Exception e)
							{
								logger.Warning(e, $"Failed to parse the group while trying to fetch start row name info! Row: {row.Row}");
								// Skips the row without changing currentLevel, so no group opens
								// here and the next row is still compared against the old level.
								continue;
							}
							// One group is pushed per level crossed: going from level 0 to 2 on
							// row 5 pushes groups of level 1 and level 2, both starting and
							// provisionally ending at row 5.
							for (int i = currentLevel + 1; i <= newLevel; i++)
							{
								RowGroup rowGroup = new RowGroup()
								{
									StartRowIndex = row.Row,
									StartRowName = newRowName,
									EndRowIndex = row.Row,
									EndRowName = newRowName,
									IsHidden = row.IsHidden,
									HasSubGroup = false,
									Level = i
								};
								currentRowGroups.Push(rowGroup);
							}
							currentLevel = newLevel;
						}
						// Each pass closes one group: a drop from level 3 to 1 on row 12 pops the
						// level 3 group and then the level 2 group, both ending at row 11.
						while (newLevel < currentLevel)
						{
							var newRowGroup = currentRowGroups.Pop();
							newRowGroup.EndRowIndex = row.Row - 1;
							var endRowName = string.Empty;
							try
							{
								endRowName = item.WorksheetNamesManager.GetRowNamesByRow(row.Row - 1)?.CompanySpecific?.Identifier;
								if (endRowName == null)
								{
									if (customchanges.WorksheetDetectedChanges.FirstOrDefault(w => w.Key == item.Name).Value?.AddedRows?.Values.FirstOrDefault(r => r.RowObject.OldRow.Row == row.Row - 1) is AddedRowMod addedRowMod)
										endRowName = addedRowMod.RowName;
								}
								newRowGroup.EndRowName = endRowName;
								bool isHidden = newRowGroup.IsHidden;
								// A group counts as hidden only if its first row and every row
								// from start to end are hidden.
								foreach (var groupRow in item.Worksheet.GetRange(newRowGroup.StartRowIndex, 1, newRowGroup.EndRowIndex, 2).EnumerableRows)
									isHidden &= groupRow.IsHidden;
								newRowGroup.IsHidden = isHidden;
								var lastRowGroup = rowGroups.LastOrDefault();
								// Inner groups close first, so if the last closed group lies
								// within this one, this group is marked as having a subgroup; only
								// that one group is checked.
								if (lastRowGroup != null && lastRowGroup.StartRowIndex >= newRowGroup.StartRowIndex && lastRowGroup.EndRowIndex <= newRowGroup.EndRowIndex)
								{
									newRowGroup.HasSubGroup = true;
								}
								rowGroups.Add(newRowGroup);
							}
							catch (Exception e)
							{
								// The decrement in finally still runs after a failure, so the
								// level drops and the popped group is dropped from the results
								// instead of being pushed back.
								logger.Warning(e, $"Failed to parse the group while trying to fetch end row name info! Row: {row.Row}");
								continue;
							}
							finally
							{
								currentLevel--;
							}
						}
					}
				}

				int lastRow = item.Worksheet.GetLastRow(1).Row;
				// Groups still open after the scan end at the last used row, innermost first, with
				// the same naming, hidden and subgroup rules as above.
				while (currentRowGroups.Count > 0)
				{
					var openRowGroup = currentRowGroups.Pop();
					openRowGroup.EndRowIndex = lastRow;
					try
					{
						var openEndRowName = item.WorksheetNamesManager.GetRowNamesByRow(lastRow)?.CompanySpecific?.Identifier;
						if (openEndRowName == null)
						{
							if (customchanges.WorksheetDetectedChanges.FirstOrDefault(w => w.Key == item.Name).Value?.AddedRows?.Values.FirstOrDefault(r => r.RowObject.OldRow.Row == lastRow) is AddedRowMod openAddedRowMod)
								openEndRowName = openAddedRowMod.RowName;
						}
						openRowGroup.EndRowName = openEndRowName;
						bool openIsHidden = openRowGroup.IsHidden;
						foreach (var groupRow in item.Worksheet.GetRange(openRowGroup.StartRowIndex, 1, openRowGroup.EndRowIndex, 2).EnumerableRows)
							openIsHidden &= groupRow.IsHidden;
						openRowGroup.IsHidden = openIsHidden;
						var previousRowGroup = rowGroups.LastOrDefault();
						if (previousRowGroup != null && previousRowGroup.StartRowIndex >= openRowGroup.StartRowIndex && previousRowGroup.EndRowIndex <= openRowGroup.EndRowIndex)
						{
							openRowGroup.HasSubGroup = true;
						}
						rowGroups.Add(openRowGroup);
					}
					catch (Exception e)
					{
						logger.Warning(e, $"Failed to parse the group while trying to fetch end row name info! Row: {lastRow}");
					}
				}

				ModelDriversRowGroups.Add(item.Name, rowGroups);
			}

			return ModelDriversRowGroups;
		}
	}
}
