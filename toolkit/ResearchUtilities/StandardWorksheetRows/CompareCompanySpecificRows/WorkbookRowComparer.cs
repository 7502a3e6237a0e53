/*
 * Matches rows of an original workbook with rows of a new workbook in two passes over maps of
 * classified rows built once in the constructor. The first pass follows each original row's
 * company-specific name into the new workbook; a name that lands on a classified row forms a pair,
 * which the type-specific comparers either accept or rule out, and every other original row is set
 * aside. The second pass compares leftover rows of both workbooks by content and returns each pair
 * that passes.
 */
using QuavaNix;
using ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows.Constructs;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using System;
using System.Collections.Generic;
using System.Linq;
using XlInterface;

namespace ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows
{
	public class WorkbookRowComparer
	{
		private readonly LanvoraWorkbook newWorkbook;
		private readonly LanvoraWorkbook originalWorkbook;
		private readonly DataRowComparer dataRowComparer;
		private readonly NonDataRowComparer nonDataRowComparer;
		private readonly BlankRowComparer blankRowComparer;

		/// <summary>
		/// Keys identify rows by sheet name and number; values hold the classified type and the
		/// row's range.
		/// </summary>
		private readonly Dictionary<Row, (StandardWorksheetRowType, IRange)> newRowTypes;
		private readonly Dictionary<Row, (StandardWorksheetRowType, IRange)> originalRowTypes;

		public const double EquivalentDataPointsThresholdForSameRowId = 0.7;
		public const double EquivalentDataPointsThresholdForDifferentRowId = 0.9;

		public WorkbookRowComparer(LanvoraWorkbook newWorkbook, LanvoraWorkbook originalWorkbook)
		{
			this.newWorkbook = newWorkbook;
			this.originalWorkbook = originalWorkbook;
			this.dataRowComparer = new DataRowComparer(newWorkbook, originalWorkbook, newWorkbook.Model, originalWorkbook.Model);
			this.nonDataRowComparer = new NonDataRowComparer(newWorkbook, originalWorkbook);
			this.blankRowComparer = new BlankRowComparer(newWorkbook, originalWorkbook);
			this.newRowTypes = RowIdentifier.GetAllRowTypes(newWorkbook);
			this.originalRowTypes = RowIdentifier.GetAllRowTypes(originalWorkbook);
		}

		public WorkbookRowComparerResult CompareAllWorkbookRows()
		{
			var rowNamePairs = new List<RowPair>();
			// Name-matched pairs the comparers rule out, e.g. a Data row whose name now lands on a
			// Blank row.
			var unparseableSyntaxRowNamePairs = new List<RowPair>();
			// Original rows without a company-specific name or whose name finds no classified row
			// in the new workbook.
			var rowsToSkip = new List<Row>();

			foreach (var originalRowType in this.originalRowTypes)
			{
				var worksheetRowNames = this.originalWorkbook.GetLanvoraWorksheetByWorksheetName(originalRowType.Key.WorksheetName)
					.WorksheetNamesManager.GetRowNamesByRow(originalRowType.Key.RowNumber);
				var originalRowCompanySpecificRowIdName = worksheetRowNames?.CompanySpecific;

				// Accepting a name needs all three: the identifier exists in the new workbook, it
				// refers to a range, and that range's row is a key of newRowTypes.
				if (originalRowCompanySpecificRowIdName == null)
					rowsToSkip.Add(originalRowType.Key);
				else if (this.newWorkbook.Workbook.GetNamedItem(originalRowCompanySpecificRowIdName.Identifier) is {} originalRowIdNameInNewWorkbook &&
				    originalRowIdNameInNewWorkbook.RefersToRange != null &&
				    this.newRowTypes.TryGetValue(new Row(originalRowIdNameInNewWorkbook.RefersToRange), out var newRowInNewWorkbook))
				{
					var newRowRange = originalRowIdNameInNewWorkbook.RefersToRange;
					if (RowsAreCertainlyNotEquivalent(newRowRange, originalRowType.Value.Item2, newRowInNewWorkbook.Item1, originalRowType.Value.Item1))
						unparseableSyntaxRowNamePairs.Add(new RowPair(originalRowType.Key, new Row(newRowRange)));
					else rowNamePairs.Add(new RowPair(originalRowType.Key, new Row(newRowRange)));
				}
				else rowsToSkip.Add(originalRowType.Key);
			}

			// New-workbook rows not claimed by an accepted pair; new rows of ruled-out pairs stay,
			// so they can be matched again by content.
			var originalRowCandidates = this.newRowTypes.Keys.Except(rowNamePairs.Select(t => t.NewRow)).ToList();
			// Original-workbook rows for content matching: the set-aside rows plus the original
			// side of each ruled-out pair.
			var newRowCandidates = new List<Row>(rowsToSkip);
			newRowCandidates.AddRange(unparseableSyntaxRowNamePairs.Select(i => i.OriginalRow));
			// The first argument holds new-workbook rows and the second original-workbook rows,
			// matching FindEquivalentRows' parameters.
			var rowEquivalentPairs = FindEquivalentRows(originalRowCandidates, newRowCandidates);

			// By position, the unclaimed new rows become NewRowsNotFoundInOriginal and the content
			// matches PossibleRowEquivalentPairs.
			return new WorkbookRowComparerResult(this.newRowTypes, this.originalRowTypes, rowNamePairs, unparseableSyntaxRowNamePairs, rowsToSkip, originalRowCandidates, rowEquivalentPairs);
		}

		/// <summary>
		/// Tests every new row against every original row, so 3 and 4 candidates mean 12
		/// comparisons, and keeps each passing pair, so one row can join several. A candidate
		/// missing from its map makes the indexer throw.
		/// </summary>
		public List<RowPair> FindEquivalentRows(List<Row> newRowCandidates, List<Row> originalRowCandidates)
		{
			var result = new List<RowPair>();

			foreach (var n in newRowCandidates)
			{
				var newRow = this.newRowTypes[n];
				foreach (var o in originalRowCandidates)
				{
					var originalRow = this.originalRowTypes[o];
					if (RowsArePossiblyEquivalent(newRow.Item2, originalRow.Item2, newRow.Item1, originalRow.Item1, EquivalentDataPointsThresholdForDifferentRowId))
						result.Add(new RowPair(o, n));
				}
			}

			return result;
		}

		/// <summary>
		/// Any type difference rules the pair out; otherwise the comparer for the type decides,
		/// with Check, Unstructured and both header types sharing the non-data comparer.
		/// </summary>
		private bool RowsAreCertainlyNotEquivalent(IRange newRow, IRange originalRow, StandardWorksheetRowType newRowType, StandardWorksheetRowType originalRowType)
		{
			if (newRowType != originalRowType)
				return true;

			switch (originalRowType)
			{
				case StandardWorksheetRowType.Blank:
					return this.blankRowComparer.RowsAreCertainlyNotEquivalent(newRow, originalRow);

				case StandardWorksheetRowType.Check:
					return this.nonDataRowComparer.RowsAreCertainlyNotEquivalent(newRow, originalRow);

				case StandardWorksheetRowType.Unstructured:
					return this.nonDataRowComparer.RowsAreCertainlyNotEquivalent(newRow, originalRow);

				case StandardWorksheetRowType.SectionHeader:
					return this.nonDataRowComparer.RowsAreCertainlyNotEquivalent(newRow, originalRow);

				case StandardWorksheetRowType.SubsectionHeader:
					return this.nonDataRowComparer.RowsAreCertainlyNotEquivalent(newRow, originalRow);

				case StandardWorksheetRowType.Data:
					return this.dataRowComparer.RowsAreCertainlyNotEquivalent(newRow, originalRow);

				default:
					throw new ArgumentException($"{nameof(originalRow)} {originalRow} has unknown row type {originalRowType}");
			}
		}

		/// <summary>
		/// Same dispatch as RowsAreCertainlyNotEquivalent, but a type difference gives false, and
		/// only Data rows use the threshold.
		/// </summary>
		private bool RowsArePossiblyEquivalent(IRange newRow, IRange originalRow, StandardWorksheetRowType newRowType, StandardWorksheetRowType originalRowType, double equivalentDataPointsThreshold)
		{
			if (newRowType != originalRowType)
				return false;

			switch (originalRowType)
			{
				case StandardWorksheetRowType.Blank:
					return this.blankRowComparer.RowsAreEquivalent(newRow, originalRow);

				case StandardWorksheetRowType.Check:
					return this.nonDataRowComparer.RowsAreEquivalent(newRow, originalRow);

				case StandardWorksheetRowType.Unstructured:
					return this.nonDataRowComparer.RowsAreEquivalent(newRow, originalRow);

				case StandardWorksheetRowType.SectionHeader:
					return this.nonDataRowComparer.RowsAreEquivalent(newRow, originalRow);

				case StandardWorksheetRowType.SubsectionHeader:
					return this.nonDataRowComparer.RowsAreEquivalent(newRow, originalRow);

				case StandardWorksheetRowType.Data:
					return this.dataRowComparer.RowsAreEquivalent(newRow, originalRow, equivalentDataPointsThreshold);

				default:
					throw new ArgumentException($"{nameof(originalRow)} {originalRow} has unknown row type {originalRowType}");
			}
		}
	}
}
