/*
 * Holds the pair of model modification definitions for one named row on a worksheet, with static
 * checks that compare two definitions part by part. A missing first definition marks the row as
 * deleted, and a missing second one marks it as inserted. Dictionary-valued parts count as equal
 * when they have the same number of entries and every key of the first maps to an equal value in
 * the second.
 */
using System;
using System.Linq;
using ModelModification.ModelDefinitions;
using RowPropertiesDefinition = ModelModification.RowDefinitions.RowPropertiesDefinition;
using RowFormatDefinition = ModelModification.RowDefinitions.RowFormatDefinition;
using WorkingRangeDefinition = ModelModification.RowDefinitions.RowWorkingRangeDefinition;

namespace Updater.Constructs
{
	public class WorksheetRowModifications
	{
		public string WorksheetName { get; set; }
		public string RowName { get; set; }
		public bool IsDeleted { get; set; }
		public bool IsInserted { get; set; }
		public ModelModificationRow RowModification1 { get; set; }
		public ModelModificationRow RowModification2 { get; set; }

		/// <summary>
		/// Leaves every reference null and both flags false until the properties are set.
		/// </summary>
		public WorksheetRowModifications()
		{
			WorksheetName = null;
			RowName = null;
			RowModification1 = null;
			RowModification2 = null;
			IsDeleted = false;
			IsInserted = false;
		}

		public WorksheetRowModifications(string worksheetName, string rowName, ModelModificationRow rowModification1, ModelModificationRow rowModification2)
		{
			WorksheetName = worksheetName;
			RowName = rowName;
			RowModification1 = rowModification1;
			RowModification2 = rowModification2;
			// If both definitions are null, the row is flagged as both deleted and inserted.
			IsDeleted = rowModification1 == null;
			IsInserted = rowModification2 == null;
		}

		/// <summary>
		/// These static checks read members of both rows without null checks, so both definitions
		/// must be present, which rules out pairs flagged as deleted or inserted.
		/// </summary>
		public static bool IsSkippedSame(ModelModificationRow row1, ModelModificationRow row2)
		{
			return row1.IsSkipped == row2.IsSkipped;
		}

		public static bool IsIdentifierSame(ModelModificationRow row1, ModelModificationRow row2)
		{
			// Only the RowNameIsTemporary flags are compared, not the identifiers' names.
			return row1.Identifier.RowNameIsTemporary == row2.Identifier.RowNameIsTemporary;
		}

		public static bool IsRowPlacementPositionSame(ModelModificationRow row1, ModelModificationRow row2)
		{
			var a = row1.RowPlacementPosition;
			var b = row2.RowPlacementPosition;
			// All five placement settings must match, including insertion order and whether an
			// existing row keeps its place.
			return a.AnchorRowName == b.AnchorRowName && a.AnchorLocation == b.AnchorLocation && a.BlankRowBetweenAnchor == b.BlankRowBetweenAnchor && a.InsertionOrder == b.InsertionOrder && a.KeepPlaceIfAlreadyExists == b.KeepPlaceIfAlreadyExists;
		}

		public static bool IsRowPropertiesDefinitionSame(ModelModificationRow row1, ModelModificationRow row2)
		{
			var a = row1.RowPropertiesDefinition;
			var b = row2.RowPropertiesDefinition;
			// Working range definitions match when their counts agree and each entry of the first
			// finds an entry of the second with the same key, standard formulas and forecast
			// assumptions.
			return IsRowFormatDefinitionSame(a.RowFormatDefinition, b.RowFormatDefinition)
				&& a.RowWorkingRangeDefinitions.Count() == b.RowWorkingRangeDefinitions.Count()
				&& a.RowWorkingRangeDefinitions.All(kv1 => b.RowWorkingRangeDefinitions.Any(kv2 => IsRowWorkingRangeDefinitionsSame(kv1, kv2)));
		}

		static bool IsRowFormatDefinitionSame(RowFormatDefinition rowFormatDefinition1, RowFormatDefinition rowFormatDefinition2)
		{
			// Every scalar format flag must match before any of the column maps are compared; a
			// single differing flag returns false at the end.
			if (rowFormatDefinition1.IsBold == rowFormatDefinition2.IsBold
				&& rowFormatDefinition1.IsItalics == rowFormatDefinition2.IsItalics
				&& rowFormatDefinition1.IsUnderlined == rowFormatDefinition2.IsUnderlined
				&& rowFormatDefinition1.IsSectionHeader == rowFormatDefinition2.IsSectionHeader
				&& rowFormatDefinition1.HasTopBorder == rowFormatDefinition2.HasTopBorder
				&& rowFormatDefinition1.HasBottomBorder == rowFormatDefinition2.HasBottomBorder
				&& rowFormatDefinition1.RowOutlineLevel == rowFormatDefinition2.RowOutlineLevel
				&& rowFormatDefinition1.HalveRowHeightOfRowAbove == rowFormatDefinition2.HalveRowHeightOfRowAbove
				&& rowFormatDefinition1.KeepOriginalFormat == rowFormatDefinition2.KeepOriginalFormat)
			{
				// For example, {A: "x"} fails against {A: "y"} on the value, against {B: "x"} on
				// the missing key, and against any two-entry map on the count.
				if (rowFormatDefinition1.PreWorkingRangeColumnToText.Count == rowFormatDefinition2.PreWorkingRangeColumnToText.Count)
				{
					foreach (var kv in rowFormatDefinition1.PreWorkingRangeColumnToText)
					{
						if (rowFormatDefinition2.PreWorkingRangeColumnToText.TryGetValue(kv.Key, out string kv2))
						{
							if (kv2 == kv.Value) continue;
							return false;
						}
						return false;
					}
				}
				else return false;

				if (rowFormatDefinition1.PreWorkingRangeColumnToNumberFormat.Count == rowFormatDefinition2.PreWorkingRangeColumnToNumberFormat.Count)
				{
					foreach (var kv in rowFormatDefinition1.PreWorkingRangeColumnToNumberFormat)
					{
						if (rowFormatDefinition2.PreWorkingRangeColumnToNumberFormat.TryGetValue(kv.Key, out string kv2))
						{
							if (kv2 == kv.Value) continue;
							return false;
						}
						return false;
					}
				}
				else return false;

				if (rowFormatDefinition1.PreWorkingRangeColumnToComment.Count == rowFormatDefinition2.PreWorkingRangeColumnToComment.Count)
				{
					foreach (var kv in rowFormatDefinition1.PreWorkingRangeColumnToComment)
					{
						if (rowFormatDefinition2.PreWorkingRangeColumnToComment.TryGetValue(kv.Key, out string kv2))
						{
							if (kv2 == kv.Value) continue;
							return false;
						}
						return false;
					}
				}
				else return false;

				if (rowFormatDefinition1.PreWorkingRangeColumnToIndent.Count == rowFormatDefinition2.PreWorkingRangeColumnToIndent.Count)
				{
					foreach (var kv in rowFormatDefinition1.PreWorkingRangeColumnToIndent)
					{
						if (rowFormatDefinition2.PreWorkingRangeColumnToIndent.TryGetValue(kv.Key, out int kv2))
						{
							if (kv2 == kv.Value) continue;
							return false;
						}
						return false;
					}
				}
				else return false;

				// The empty block lets the check go on to the next map when the number format and
				// the alignment both match.
				if (rowFormatDefinition1.WorkingRangeNumberFormat == rowFormatDefinition2.WorkingRangeNumberFormat
					&& rowFormatDefinition1.WorkingRangeAlignment == rowFormatDefinition2.WorkingRangeAlignment) { }
				else return false;

				if (rowFormatDefinition1.PeriodCollectionToComment.Count == rowFormatDefinition2.PeriodCollectionToComment.Count)
				{
					foreach (var kv in rowFormatDefinition1.PeriodCollectionToComment)
					{
						if (rowFormatDefinition2.PeriodCollectionToComment.TryGetValue(kv.Key, out string kv2))
						{
							if (kv2 == kv.Value) continue;
							return false;
						}
						return false;
					}
				}
				else return false;

				// PostWorkingRangeColumnToText is compared with the == operator, unlike the
				// pre-working-range maps, which are compared entry by entry.
				return rowFormatDefinition1.PostWorkingRangeColumnToText == rowFormatDefinition2.PostWorkingRangeColumnToText;
			}
			return false;
		}

		/// <summary>
		/// Two working range entries match when their keys are equal and their standard formula and
		/// forecast assumption maps hold the same keys and values.
		/// </summary>
		static bool IsRowWorkingRangeDefinitionsSame(
			System.Collections.Generic.KeyValuePair<string, WorkingRangeDefinition> rowWorkingRangeDefinition1,
			System.Collections.Generic.KeyValuePair<string, WorkingRangeDefinition> rowWorkingRangeDefinition2)
		{
			if (rowWorkingRangeDefinition1.Key == rowWorkingRangeDefinition2.Key)
			{
				if (rowWorkingRangeDefinition1.Value.PeriodCollectionToStandardFormula.Count == rowWorkingRangeDefinition2.Value.PeriodCollectionToStandardFormula.Count)
				{
					foreach (var kv in rowWorkingRangeDefinition1.Value.PeriodCollectionToStandardFormula)
					{
						if (rowWorkingRangeDefinition2.Value.PeriodCollectionToStandardFormula.TryGetValue(kv.Key, out string kv2))
						{
							if (kv2 == kv.Value) continue;
							return false;
						}
						return false;
					}
				}
				else return false;

				if (rowWorkingRangeDefinition1.Value.PeriodCollectionToForecastAssumption.Count == rowWorkingRangeDefinition2.Value.PeriodCollectionToForecastAssumption.Count)
				{
					foreach (var kv in rowWorkingRangeDefinition1.Value.PeriodCollectionToForecastAssumption)
					{
						if (rowWorkingRangeDefinition2.Value.PeriodCollectionToForecastAssumption.TryGetValue(kv.Key, out string kv2))
						{
							if (kv2 == kv.Value) continue;
							return false;
						}
						return false;
					}
				}
				else return false;

				// Reaching here means the keys matched and both period maps matched entry by
				// entry.
				return true;
			}
			return false;
		}
	}
}
