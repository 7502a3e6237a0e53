/*
 * Extension methods on worksheet ranges. They copy cell contents and formatting, move to
 * neighbouring rows and cells, and find the defined names attached to a row. Name lookups either
 * go through a NamesManager, keyed by row number or by worksheet then row, or scan all workbook
 * names for those whose reference is exactly the whole row. The row-based lookups and the
 * navigation helpers return null for a null row, and the navigation helpers reject non-positive
 * offsets.
 */
namespace ResearchUtilities.MiscUtilities.ExtensionMethods
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using QuavaNix.ColumnManagement.Construct;
    using QuavaNix.Construct;
    using QuavaNix.MiscUtilities.Extension;
    using QuavaNix.NamesManagement;
    using Enums;
    using XlInterface;

    public static class RangeExtensions
    {
        #region Public Methods

        public static void DuplicateProperties(this IRange source, IRange target, bool isCopyByValue = false)
        {
            // Formatting is copied first, then content. The formula is copied when there is one
            // and copy-by-value is off; otherwise the value is copied. Copy-by-value therefore
            // turns a formula into its current result.
            source.DuplicateFormat(target);

            if (!isCopyByValue && source.HasFormula)
            {
                target.Formula = source.Formula;
            }
            else
            {
                target.Value = source.Value;
            }

            // A comment is copied only when the source has one and the target has none, so an
            // existing target comment is never replaced.
            if (!source.HasComment() || target.HasComment())
            {
                return;
            }

            (string authorName, string comment) = source.Comment.Text.GetAuthorComment();
            // The author and body split from the source comment text are passed to
            // AddCommentWithHeader to rebuild the comment on the target.
            target.AddCommentWithHeader(authorName, comment);
        }

        public static int SetRelativeIndentLevel(this IRange range, string referenceName, int indentLevelOffset)
        {
            // A missing reference name throws rather than falling back to a default level.
            IRange referenceRange = range.Workbook.GetRangeByName(referenceName) ?? throw new ArgumentNullException($"{referenceName} does not exist in the workbook");
            // The indent is read from column 1 of the reference row; ChangeColumns is given
            // absolute column numbers elsewhere in this class.
            var referenceIndentLevel = referenceRange.ChangeColumns(1).IndentLevel;
            var newIndentLevel = referenceIndentLevel + indentLevelOffset;
            // Negative results clamp to zero. A reference indent of 2 with offset -3 gives 0, and
            // with offset 1 gives 3. Every cell of the range gets this level, and the level is
            // returned.
            newIndentLevel = newIndentLevel < 0 ? 0 : newIndentLevel;

            range.GetCells().ToList().ForEach(c => c.IndentLevel = newIndentLevel);
            return newIndentLevel;
        }

        public static void DuplicateFormat(this IRange source, IRange target)
        {
            // Only the attributes listed here are copied, including row outline level and borders.
            // Anything else on the target is left as it was.
            target.FontBold = source.FontBold;
            target.FontColor = source.FontColor;
            target.FontSize = source.FontSize;
            target.FontStyle = source.FontStyle;
            target.InteriorColor = source.InteriorColor;
            target.IndentLevel = source.IndentLevel;
            target.HorizontalAlignment = source.HorizontalAlignment;
            target.NumberFormat = source.NumberFormat;
            target.RowOutlineLevel = source.RowOutlineLevel;
            target.ApplyBorders(source);
        }

        public static IName GetCompanySpecificName(this IRange row, NamesManager namesManager)
        {
            // Looks up by row number alone, without the worksheet, unlike GetFirstOtherName.
            return row == null ? null : namesManager.GetModelRowNamesByRow(row.Row).CompanySpecific;
        }

        /// <summary>
        ///     If row is null, return null
        /// </summary>
        /// <param name="row"></param>
        /// <param name="namesManager"></param>
        /// <returns></returns>
        public static IName GetFirstOtherName(this IRange row, NamesManager namesManager)
        {
            if (row == null)
            {
                return null;
            }

            // Returns null when the row's worksheet has no names manager or the row has no entry.
            // Otherwise it returns the first other name with a non-empty identifier, or null if
            // there is none.
            if (!namesManager.WorksheetNamesManagers.TryGetValue(row.Worksheet.Name, out WorksheetNamesManager woek))
            {
                return null;
            }

            var dict = woek.RowNames;

            return dict.ContainsKey(row.Row) ? dict[row.Row].OtherNames.FirstOrDefault(n => !string.IsNullOrEmpty(n.Identifier)) : null;
        }

        /// <summary>
        ///     If row is null, return null
        /// </summary>
        /// <param name="row"></param>
        /// <param name="namesManager"></param>
        /// <returns></returns>
        public static IName GetFirstMoName(this IRange row, NamesManager namesManager)
        {
            if (row == null)
            {
                return null;
            }

            var rowNames = namesManager.GetModelRowNamesByRow(row.Row);

            var others = rowNames?.OtherNames;

            // The prefix test is case-sensitive, so mo_Sales would not match. Null identifiers are
            // skipped, and a missing row entry also ends in null.
            var moName = others?.Where(o => o.Identifier != null && o.Identifier.StartsWith("MO_"))
                .FirstOrDefault();

            return moName;
        }

        /// <summary>
        ///     If row is null, return null
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public static string GetColADescription(this IRange row)
        {
            // Reads column 1 of the row as text. Returns null when the row or that cell's value is
            // null.
            return row == null ? null : row.ChangeColumns(1).Value?.ToString();
        }

        /// <summary>
        ///     If row is null, return null
        ///     If offset is equal or less than 0, throw exception
        /// </summary>
        /// <param name="row"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static IRange GetRowAbove(this IRange row, int offset = 1)
        {
            // The offset is checked before the null check, so a zero or negative offset throws
            // even for a null row.
            if (offset <= 0)
            {
                throw new NotSupportedException("Please uset GetRowBelow method instead");
            }

            // For example, row 10 with offset 2 moves to row 8. GetRowBelow with the same numbers
            // moves to row 12.
            return row?.ChangeRows(row.Row - offset);
        }

        /// <summary>
        ///     If row is null, return null
        ///     If offset is equal or less than 0, throw exception
        /// </summary>
        /// <param name="row"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static IRange GetRowBelow(this IRange row, int offset = 1)
        {
            if (offset <= 0)
            {
                throw new NotSupportedException("Please uset GetRowAbove method instead");
            }

            return row?.ChangeRows(row.Row + offset);
        }

        /// <summary>
        ///     If row is null, return null
        ///     If shift is equal or less than 0, throw exception
        /// </summary>
        /// <param name="row"></param>
        /// <param name="shift"></param>
        /// <returns></returns>
        public static IRange GetNextCell(this IRange row, int shift = 1)
        {
            // For example, column 5 with shift 1 gives column 6, and GetPreviousCell gives column
            // 4. Non-positive shifts throw before the null check.
            if (shift <= 0)
            {
                throw new NotSupportedException("Please uset GetPreviousCell method instead");
            }

            return row?.ChangeColumns(row.Column + shift);
        }

        /// <summary>
        ///     If row is null, return null
        ///     If shift is equal or less than 0, throw exception
        /// </summary>
        /// <param name="row"></param>
        /// <param name="shift"></param>
        /// <returns></returns>
        public static IRange GetPreviousCell(this IRange row, int shift = 1)
        {
            if (shift <= 0)
            {
                throw new NotSupportedException("Please uset GetNextCell method instead");
            }

            return row?.ChangeColumns(row.Column - shift);
        }

        public static bool HasSameValueAsFyCell(this IRange currentCell, StandardWorksheet standardWorksheet)
        {
            // The column's period must have an annual period that is a Column; otherwise the cast
            // throws InvalidCastException.
            var thisColumn = standardWorksheet.ColumnManager.GetPeriodByColumnNumber(currentCell.Column);
            var fyCell = ((Column)thisColumn.AnnualPeriod).GetRowCell(currentCell.Row);
            var fyValue = fyCell.Value?.ToString() ?? string.Empty;

            var cellValue = currentCell.Value?.ToString() ?? string.Empty;

            // Both sides are compared as strings, with null treated as empty. An empty cell
            // therefore equals an empty-string cell, and a number equals text with the same
            // printed form.
            return fyValue == cellValue;
        }

        public static IEnumerable<string> GetLibraryWideRowNames(this IRange range)
        {
            // Names starting with temp_ also appear here, because only the z_ prefix is excluded.
            // All three prefix filters are case-sensitive.
            return range.GetAllRowNames()
                .Where(n => !n.StartsWith("z_"));
        }
        public static IEnumerable<string> GetZRowNames(this IRange range)
        {
            return range.GetAllRowNames()
                .Where(n => n.StartsWith("z_"));
        }
        public static IEnumerable<string> GetTempRowNames(this IRange range)
        {
            return range.GetAllRowNames()
                .Where(n => n.StartsWith("temp_"));
        }
        public static IEnumerable<string> GetAllRowNames(this IRange range)
        {
            // Ranges spanning several rows are rejected, so that a single row address can be
            // built.
            if (range.RowsCount > 1)
            {
                throw new ArgumentException("Range can only span over one row");
            }

            // The address is the entire row of the range, with sheet name and absolute row. Only
            // names whose reference is exactly that whole row match; names pointing at single
            // cells or multi-row blocks do not.
            var rowAddress = range.Worksheet.GetCell(row: range.Row, column: 1).EntireRow.GetAddress(addWorksheetName: true, isRowAbsolute: true);

            // The query is deferred, so workbook names are read each time the result is
            // enumerated. The three prefix filters above inherit this.
            var names = range.Workbook.GetNames()
                .Where(n => n.RefersTo == "=" + rowAddress)
                .Select(n => n.Identifier);

            return names;
        }
        #endregion Public Methods
    }
}
