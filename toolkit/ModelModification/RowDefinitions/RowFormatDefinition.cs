/*
 * Captures a row's formatting from a worksheet and writes it back onto a row, possibly a different
 * one. The capturing constructor reads one row through a PeriodCollectionOrganizer: font flags,
 * header colour, borders, outline level, the text, number format, indent and comments of the
 * columns left of the working range, the text just past the last column, and the format of the Mrq
 * column. Apply then replays these through TemplateModificationTools and direct cell writes. Apply
 * changes only what was captured: columns with no dictionary entry and null properties are left as
 * they are.
 */
using System.Collections.Generic;
using System.Linq;
using GardaNia;
using QuavaNix.Construct;
using ModelModification.Utilities;
using ModelModification.WorkingRangeFormulas;
using XlInterface;
using BorderLineWeightStyle = XlInterface.LineWeightStyle;

namespace ModelModification.RowDefinitions
{
	public class RowFormatDefinition
	{
		public bool? IsBold { get; set; }
		public bool? IsItalics { get; set; }
		/// <summary>
		/// Defaults to false rather than null, so an instance made with the parameterless
		/// constructor still passes an explicit false for underline to ModifyRow.
		/// </summary>
		public bool? IsUnderlined { get; set; } = false;
		public bool? IsSectionHeader { get; set; }
		public bool? HasTopBorder { get; set; }
		public bool? HasBottomBorder { get; set; }

		public int? RowOutlineLevel { get; set; }
		public bool? HalveRowHeightOfRowAbove { get; set; }
		public bool? KeepOriginalFormat { get; set; }

		public string WorkingRangeNumberFormat { get; set; }
		public XlHorizontalAlignment? WorkingRangeAlignment { get; set; }
		/// <summary>
		/// Keyed by 1-based column number, for columns before FirstWorkingColumnNumber; text and
		/// number format are recorded only for cells whose value is non-null.
		/// </summary>
		public Dictionary<int, string> PreWorkingRangeColumnToText { get; set; } = new Dictionary<int, string>();
		public Dictionary<int, string> PreWorkingRangeColumnToNumberFormat { get; set; } = new Dictionary<int, string>();
		/// <summary>
		/// Only non-zero indents are stored, so Apply leaves the indent of other columns unchanged.
		/// </summary>
		public Dictionary<int, int> PreWorkingRangeColumnToIndent { get; set; } = new Dictionary<int, int>();

		public Dictionary<int, string> PreWorkingRangeColumnToComment { get; set; } = new Dictionary<int, string>();
		// we need to know what author commented on the cell so we can 
		// add it back in the same way. rather than creating a mapper
		// for each comment mapping we just make the assumption that this
		// is the only variable that changes so we just apply it to the
		// full dictionary every time
		private string Author = "Lanvora:";
		/// <summary>
		/// Filled from the working-range cells of the captured row and replayed per period
		/// collection at the end of Apply.
		/// </summary>
		public Dictionary<PeriodCollection, string> PeriodCollectionToComment { get; set; } =
			new Dictionary<PeriodCollection, string>();

		/// <summary>
		/// Text of the single cell one column past GetLastColumnNumber; null when that cell was
		/// empty.
		/// </summary>
		public string PostWorkingRangeColumnToText { get; set; }

		/// <summary>
		/// Collapses the number-format map to one entry when it has more than one entry and every
		/// value is equal. For example, {1:"0.0", 2:"0.0", 3:"0.0"} becomes {1:"0.0"}, so Apply
		/// then sets the format only on column 1. Maps with mixed values, or with zero or one
		/// entry, are kept as they are.
		/// </summary>
		private void ReduceDuplicateEntriesForNumberFormat()
		{
			var firstNumFormat = PreWorkingRangeColumnToNumberFormat.OrderBy(x => x.Key).FirstOrDefault();

			if (PreWorkingRangeColumnToNumberFormat.Count > 1
				&& PreWorkingRangeColumnToNumberFormat.All(x => x.Value.Equals(firstNumFormat.Value)))
			{
				PreWorkingRangeColumnToNumberFormat.Clear();
				PreWorkingRangeColumnToNumberFormat.Add(firstNumFormat.Key, firstNumFormat.Value);
			}
		}

		/// <summary>
		/// Reads every captured setting from column 1 of the given row and its neighbours on the
		/// organizer's worksheet.
		/// </summary>
		public RowFormatDefinition(PeriodCollectionOrganizer periodCollectionOrganizer, int row)
		{
			var standardWorksheet = periodCollectionOrganizer.StandardWorksheet;

			var range = standardWorksheet.Worksheet.GetCell(row, 1);

			IsBold = range.FontBold;
			IsItalics = range.FontItalic;
			IsUnderlined = range.FontUnderline;
			// A row counts as a section header only when its column-1 fill matches the default
			// header interior colour, compared by ARGB value.
			IsSectionHeader = range.InteriorColor.ToArgb() == ColorLibrary.LanvoraDefaultInterior.Header.ToArgb();
			HasTopBorder = range.Borders.IndexedBorders[BorderIndex.Top].LineWeightStyle !=
						   BorderLineWeightStyle.None;
			HasBottomBorder = range.Borders.IndexedBorders[BorderIndex.Bottom].LineWeightStyle !=
							  BorderLineWeightStyle.None;
			RowOutlineLevel = range.RowOutlineLevel;
			// True when the row directly above has a height of exactly 7.5.
			HalveRowHeightOfRowAbove = range.ChangeRows(range.Row - 1).RowHeight == 7.5;
			// Rows with conditional formats are flagged so that callers can tell their formatting
			// should be kept.
			KeepOriginalFormat = range.HasFormatConditions;

			// Scans the columns to the left of the working range; a cell can carry a comment
			// without a value, so comments are recorded separately from text.
			for (int column = 1; column < standardWorksheet.FirstWorkingColumnNumber; column++)
			{
				var iteratedRange = range.ChangeColumns(column);
				if (iteratedRange.HasComment())
				{
					PreWorkingRangeColumnToComment.Add(column, iteratedRange.Comment.Text);
				}
				if (iteratedRange.Value != null)
				{
					PreWorkingRangeColumnToText.Add(column, iteratedRange.Value?.ToString());
					PreWorkingRangeColumnToNumberFormat.Add(column, iteratedRange.NumberFormat?.ToString());
					if (iteratedRange.IndentLevel != 0)
					{
						PreWorkingRangeColumnToIndent.Add(column, iteratedRange.IndentLevel);
					}
				}
			}
			// Must run after the scan, once every column's number format has been gathered.
			ReduceDuplicateEntriesForNumberFormat();

			var postRange = standardWorksheet.Worksheet.GetCell(row, (standardWorksheet.GetLastColumnNumber() + 1));
			if (postRange.Value != null)
			{
				PostWorkingRangeColumnToText = postRange.Value.ToString();
			}

			// The working-range number format and alignment are taken from one representative cell
			// in the Mrq column of the same row.
			var zeroYear = range.ChangeColumns(standardWorksheet.LanvoraWorkbook.Meta.MrqColumnNumber);
			WorkingRangeNumberFormat = zeroYear.NumberFormat?.ToString();
			WorkingRangeAlignment = zeroYear.HorizontalAlignment;

			// comments
			PeriodCollectionToComment =
				PeriodCollectionUtilities.CollectSameCommentsByWidestPeriodCollection(periodCollectionOrganizer, 
					row);
		}

		public RowFormatDefinition()
		{
		}

		/// <summary>
		/// Applies the captured settings in a fixed order: the main row format, then the header or
		/// non-header colouring, grouping, the pre-working-range columns, the post column, and
		/// finally the per-period comments.
		/// </summary>
		public void Apply(PeriodCollectionOrganizer periodCollectionOrganizer, int row)
		{
			var standardWorksheet = periodCollectionOrganizer.StandardWorksheet;

			var templateModifier = new TemplateModificationTools(standardWorksheet.LanvoraWorkbook);

			// main formatting
			templateModifier.ModifyRow(standardWorksheet.Worksheet, row,
				numberFormat: WorkingRangeNumberFormat, workingRangeAlignment: WorkingRangeAlignment,
				italic: IsItalics, bold: IsBold, underlined: IsUnderlined,
				topBorder: HasTopBorder, bottomBorder: HasBottomBorder,
				halveRowHeightOfRowAbove: HalveRowHeightOfRowAbove);

			// header format
			if (IsSectionHeader != null && IsSectionHeader.Value)
			{
				// Runs after the main ModifyRow, so the header font colour, header fill and forced
				// bold override what that first call set.
				templateModifier.ModifyRow(standardWorksheet.Worksheet, row,
					rowFontColor: ColorLibrary.LanvoraDefaultFont.Header,
					rowInteriorColor: ColorLibrary.LanvoraDefaultInterior.Header,
					bold: true );
			}
			else
			{
				templateModifier.SetBackgroundColorForNonHeaderRow(standardWorksheet, row);
				// On non-header rows, every used cell's font colour is reset to the default value
				// unless it already matches the assumption colour by ARGB.
				standardWorksheet.Worksheet.GetCell(row, 1).EntireUsedRow.GetCells().ToList().ForEach(
					c =>
					{
						if (c.FontColor.ToArgb() != ColorLibrary.LanvoraDefaultFont.AssumptionValue.ToArgb())
						{
							c.FontColor = ColorLibrary.LanvoraDefaultFont.DefaultValue;
						}
					});
			}

			// grouping
			if (RowOutlineLevel != null)
			{
				var currentOutlineLevel = standardWorksheet.Worksheet.GetCell(row, 1).RowOutlineLevel;
				// Only one of the two loops runs, moving the outline level by the difference. For
				// example, a stored level of 3 against a current level of 1 calls GroupRow twice;
				// a stored level of 0 against a current level of 2 calls UngroupRow twice.
				for (int i = 0; i < RowOutlineLevel.Value - currentOutlineLevel; i++)
				{
					standardWorksheet.Worksheet.GroupRow(row);
				}

				for (int i = 0; i < currentOutlineLevel - RowOutlineLevel.Value; i++)
				{
					standardWorksheet.Worksheet.UngroupRow(row);
				}
			}
			
			// prer working range format columns
			for (int column = 1; column < standardWorksheet.FirstWorkingColumnNumber; column++)
			{
				var iteratedRange = standardWorksheet.Worksheet.GetCell(row, column);
				if (PreWorkingRangeColumnToText != null && PreWorkingRangeColumnToText.TryGetValue(column, out var text))
				{
					iteratedRange.Value = text;
				}
				// After ReduceDuplicateEntriesForNumberFormat, a shared format is held under the
				// lowest column only, so the remaining columns keep their existing format.
				if (PreWorkingRangeColumnToNumberFormat.TryGetValue(column, out var preWorkingRangeSingleNumberFormat))
				{
					iteratedRange.NumberFormat = preWorkingRangeSingleNumberFormat;
				}
				if (PreWorkingRangeColumnToIndent.TryGetValue(column, out var numberIndent))
				{
					iteratedRange.IndentLevel = numberIndent;
				}
				if (PreWorkingRangeColumnToComment.TryGetValue(column, out var comment))
				{
					// must cut off "Lanvora:" so we can reapply it in the same way below
					if (comment.Contains(Author))
					{
						// Removing the author prefix before re-adding the comment keeps it from
						// appearing twice in the text.
						comment = comment.Replace(Author, "");
					}
					iteratedRange.AddCommentWithHeader(Author, comment);
				}
			}

			// post working range format column
			if (!string.IsNullOrEmpty(PostWorkingRangeColumnToText))
			{
				// An empty or null captured value leaves the post column untouched rather than
				// clearing it.
				standardWorksheet.Worksheet.GetCell(row,
					standardWorksheet.GetLastColumnNumber() + 1).Value = PostWorkingRangeColumnToText;
			}

			// column-specific comments
			PeriodCollectionUtilities.IteratePeriodCollection(PeriodCollectionToComment, periodCollectionOrganizer,
				(p, comment) => p.GetRowCell(row).AddCommentWithHeader("Lanvora:", comment));
		}
	}
}
