/*
 * Captures the formatting of one worksheet row into a reusable record and writes it back onto a
 * row with Apply. The capturing constructor reads font, fill, border, outline and row-height cues
 * from the row's column-1 cell. It also reads text, number formats, indents and comments from the
 * columns before the first working column, the text just past the last column, and the number
 * format and alignment of the cell at Meta.MrqColumnNumber. Per-period comments are grouped by
 * PeriodCollectionUtilities. The parameterless constructor leaves the properties to be set by hand
 * before Apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GardaNia;
using QuavaNix.Construct;
using Irony.Parsing;
using ResearchUtilities.WorkingRangeFormulas;
using XlInterface;

namespace ResearchUtilities.ModelModifications.RowDefinitions
{
    /// <summary>
    /// aggregates the row formats for the rows with much flexibility, i.e., not all formats are required to be specified
    /// </summary>
    public class RowFormatDefinition
    {
        public bool? IsBold { get; set; }

        public bool? IsItalics { get; set; }

        /// <summary>
        /// Unlike the other nullable flags, this one starts as false rather than null when the
        /// parameterless constructor is used.
        /// </summary>
        public bool? IsUnderlined { get; set; } = false;

        public bool? IsSectionHeader { get; set; }

        public bool? HasTopBorder { get; set; }

        public bool? HasBottomBorder { get; set; }

        public int? RowOutlineLevel { get; set; }

        public bool? HalveRowHeightOfRowAbove { get; set; }

        public bool? KeepOriginalFormat { get; set; }

        public string WorkingRangeNumberFormat { get; set; }

        public XlHorizontalAlignment? WorkingRangeAlignment {get; set;}

        public Dictionary<int, string> PreWorkingRangeColumnToText { get; set; } = new Dictionary<int, string>();

        public Dictionary<int, string> PreWorkingRangeColumnToNumberFormat { get; set; } = new Dictionary<int, string>();

        public Dictionary<int, int> PreWorkingRangeColumnToIndent {get; set; } = new Dictionary<int, int>();

        public Dictionary<int, string> PreWorkingRangeColumnToComment { get; set; } = new Dictionary<int, string>();

        public string PostWorkingRangeColumnToText { get; set; }

        /// <summary>
        /// This header token is passed to AddCommentWithHeader for every comment Apply writes, and
        /// it is stripped from stored comment text first.
        /// </summary>
        private string Author = "Lanvora:";

        public Dictionary<PeriodCollection, string> PeriodCollectionToComment { get; set; } = new Dictionary<PeriodCollection, string>();

        public RowFormatDefinition(PeriodCollectionOrganizer periodCollectionOrganizer, int row)
        {
            StandardWorksheet standardWorksheet = periodCollectionOrganizer.StandardWorksheet;
            IRange firstWorkingRangeCell = standardWorksheet.Worksheet.GetCell(row, 1);

            this.IsBold = firstWorkingRangeCell.FontBold;
            this.IsItalics = firstWorkingRangeCell.FontItalic;
            this.IsUnderlined = firstWorkingRangeCell.FontUnderline;
            // Header rows are recognised only by an exact ARGB match between the cell's fill color
            // and the library's header interior color.
            this.IsSectionHeader = firstWorkingRangeCell.InteriorColor.ToArgb() == ColorLibrary.LanvoraDefaultInterior.Header.ToArgb();
            this.HasTopBorder = firstWorkingRangeCell.Borders.IndexedBorders[BorderIndex.xlEdgeTop].LineWeightStyle != XlLineWeight.xlNoLine;
            this.HasBottomBorder = firstWorkingRangeCell.Borders.IndexedBorders[BorderIndex.xlEdgeBottom].LineWeightStyle != XlLineWeight.xlNoLine;
            this.RowOutlineLevel = firstWorkingRangeCell.RowOutlineLevel;
            // This is true only when the row above has a RowHeight of exactly 7.5.
            this.HalveRowHeightOfRowAbove = firstWorkingRangeCell.ChangeRows(firstWorkingRangeCell.Row - 1).RowHeight == 7.5;
            this.KeepOriginalFormat = firstWorkingRangeCell.HasFormatConditions;

            // set the prerange formats
            for (int col = 1; col < standardWorksheet.FirstWorkingColumnNumber; col++)
            {
                IRange cell = firstWorkingRangeCell.ChangeColumns(col);

                // Comments are stored even for cells without a value, while text, number format
                // and indent are stored only for cells holding a value, and the indent only when
                // it is non-zero.
                if (cell.HasComment())
                {
                    this.PreWorkingRangeColumnToComment.Add(col, cell.Comment.Text);
                }

                if (cell.Value != null)
                {
                    this.PreWorkingRangeColumnToText.Add(col, cell.Value?.ToString());
                    this.PreWorkingRangeColumnToNumberFormat.Add(col, cell.NumberFormat?.ToString());
                    if (cell.IndentLevel != 0)
                    {
                        this.PreWorkingRangeColumnToIndent.Add(col, cell.IndentLevel);
                    }
                }
            }
            ReduceDuplicateEntriesForNumberFormat();

            // set the postrange format
            IRange num = standardWorksheet.Worksheet.GetCell(row, standardWorksheet.GetLastColumnNumber(false) + 1);
            // An empty trailing cell leaves PostWorkingRangeColumnToText null, and Apply then
            // writes nothing there.
            if (num.Value != null)
            {
                this.PostWorkingRangeColumnToText = num.Value.ToString();
            }

            // set the workingrange format
            IRange mrqCell = firstWorkingRangeCell.ChangeColumns(standardWorksheet.LanvoraWorkbook.Meta.MrqColumnNumber);
            // The whole working range takes its number format and alignment from this single cell.
            this.WorkingRangeNumberFormat = mrqCell.NumberFormat?.ToString();
            this.WorkingRangeAlignment = mrqCell.HorizontalAlignment;

            // collect and store period comments
            this.PeriodCollectionToComment = PeriodCollectionUtilities.CollectSameCommentsByWidestPeriodCollection(periodCollectionOrganizer, row);
        }

        /// <summary>
        /// If more than one column stored a number format and all of them are equal, only the
        /// lowest column keeps it, so Apply sets the format on that column alone. Example:
        /// {1:"0.0", 3:"0.0"} becomes {1:"0.0"}, while {1:"0.0", 3:"@"} stays unchanged.
        /// </summary>
        private void ReduceDuplicateEntriesForNumberFormat()
        {
            KeyValuePair<int, string> firstNumFormat = PreWorkingRangeColumnToNumberFormat.OrderBy(x => x.Key).FirstOrDefault();
            if (PreWorkingRangeColumnToNumberFormat.Count > 1 && PreWorkingRangeColumnToNumberFormat.All(x => x.Value.Equals(firstNumFormat.Value)))
            {
                PreWorkingRangeColumnToNumberFormat.Clear();
                PreWorkingRangeColumnToNumberFormat.Add(firstNumFormat.Key, firstNumFormat.Value);
            }
        }

        public RowFormatDefinition()
        {
        }

        public void Apply(PeriodCollectionOrganizer periodCollectionOrganizer, int row)
        {
            StandardWorksheet standardWorksheet = periodCollectionOrganizer.StandardWorksheet;
            TemplateModificationTools templateModificationTool = new TemplateModificationTools(standardWorksheet.LanvoraWorkbook);
            // The captured flags are applied first, and the header or non-header coloring below
            // runs afterwards. For header rows, the second ModifyRow call's bold setting and
            // colors therefore come last.
            templateModificationTool.ModifyRow(standardWorksheet.Worksheet, row, numberFormat: this.WorkingRangeNumberFormat, isBold: this.IsBold, isItalics: this.IsItalics, isUnderlined: this.IsUnderlined, hasTopBorder: this.HasTopBorder, hasBottomBorder: this.HasBottomBorder, halveRowHeightOfRowAbove: this.HalveRowHeightOfRowAbove, columnAlignment: this.WorkingRangeAlignment);

            // set the header and font color
            if (this.IsSectionHeader.HasValue && this.IsSectionHeader.Value)
            {
                templateModificationTool.ModifyRow(standardWorksheet.Worksheet, row, isBold: true, fontColor: ColorLibrary.LanvoraDefaultFont.Header, interiorColor: ColorLibrary.LanvoraDefaultInterior.Header);
            }
            else
            {
                templateModificationTool.SetBackgroundColorForNonHeaderRow(standardWorksheet, row);
                // Every used cell in the row is reset to the default font color unless it already
                // has the assumption-value font color, which it keeps.
                standardWorksheet.Worksheet.GetCell(row, 1).EntireUsedRow.GetCells().ToList().ForEach(c =>
                {
                    if (c.FontColor.ToArgb() != ColorLibrary.LanvoraDefaultFont.AssumptionValue.ToArgb())
                    {
                        c.FontColor = ColorLibrary.LanvoraDefaultFont.DefaultValue;
                    }
                });
            }

            // set the group level
            if (this.RowOutlineLevel.HasValue)
            {
                // Despite its name, this variable holds the row's current outline level. Only one
                // of the two loops runs, grouping or ungrouping once per level of difference.
                // Example: current level 1 and target 3 give two GroupRow calls; current 3 and
                // target 1 give two UngroupRow calls.
                int groupLevelDiff = standardWorksheet.Worksheet.GetCell(row, 1).RowOutlineLevel;
                for (int i = 0; i < this.RowOutlineLevel.Value - groupLevelDiff; i++)
                {
                    standardWorksheet.Worksheet.GroupRow(row);
                }
                for (int i = 0; i < groupLevelDiff - this.RowOutlineLevel.Value; i++)
                {
                    standardWorksheet.Worksheet.UngroupRow(row);
                }
            }

            // set the formats that are not within the formula range
            for (int col = 1; col < standardWorksheet.FirstWorkingColumnNumber; col++)
            {
                IRange rangeCell = standardWorksheet.Worksheet.GetCell(row, col);
                if (this.PreWorkingRangeColumnToText != null && this.PreWorkingRangeColumnToText.TryGetValue(col, out string preTxt))
                {
                    rangeCell.Value = preTxt;
                }
                if (this.PreWorkingRangeColumnToNumberFormat.TryGetValue(col, out string numformat))
                {
                    rangeCell.NumberFormat = numformat;
                }
                if (this.PreWorkingRangeColumnToIndent.TryGetValue(col, out int indent))
                {
                    rangeCell.IndentLevel = indent;
                }
                if (this.PreWorkingRangeColumnToComment.TryGetValue(col, out string comment))
                {
                    // The author token is removed from the stored text because the same token is
                    // passed as the header, so text captured from a comment that already carried
                    // it does not contain it twice.
                    if (comment.Contains(Author))
                    {
                        comment = comment.Replace(Author, "");
                    }

                    rangeCell.AddCommentWithHeader(this.Author, comment);
                }
            }

            // set the formats that is after the formula range
            if (!string.IsNullOrEmpty(this.PostWorkingRangeColumnToText))
            {
                // This writes to the same cell the constructor read: the column just after
                // GetLastColumnNumber(false).
                standardWorksheet.Worksheet.GetCell(row, standardWorksheet.GetLastColumnNumber(false) + 1).Value = this.PostWorkingRangeColumnToText;
            }

            // Each period of each stored collection gets the collection's comment on its cell in
            // this row, under the same author header.
            PeriodCollectionUtilities.IteratePeriodCollection(PeriodCollectionToComment, periodCollectionOrganizer, (p, comment) => p.GetRowCell(row).AddCommentWithHeader(Author, comment));
        }
    }
}
