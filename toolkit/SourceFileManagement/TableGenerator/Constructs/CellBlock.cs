/*
 * Models table cells and the lookups that gather date and period text around a cell. Each lookup
 * reads the shape from ParentTable.GetTableShape(), indexed by this cell's ColumnIndex, its
 * RowIndex or the fixed column index 1, so ParentTable must be set before any lookup is called.
 * Non-header temporal text is stored per column as (row index, text) pairs. The above-cell lookups
 * pick the nearest such row above the cell, then extend upward through directly consecutive rows.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SourceFileManagement.PeriodIdentification;
using SourceFileManagement.SourceFiles;
using System.Collections.Immutable;

namespace SourceFileManagement.TableGenerator.Constructs
{
    /// <summary>
    /// Common fields for blocks detected on a page: an optional identifier, the page number and a
    /// confidence score.
    /// </summary>
    public abstract class BaseBlock
    {
        public string? Id { get; set; }
        public int Page { get; set; }
        public double Confidence { get; set; }
    }

    public class CellBlock : BaseBlock
    {
        public string? ClassName { get; set; }
        public bool IsHeader { get; set; }
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public string Text { get; set; } = null!;
        /// <summary>
        /// These three members are kept out of Newtonsoft.Json output, so a deserialized cell has
        /// no parent table, mapped values or numeric values until they are assigned again.
        /// </summary>
        [JsonIgnore]
        public TableBlock? ParentTable { get; set; } = null!;
        [JsonIgnore]
        public IList<SourceFileTableValue>? MappedSourceFileValues { get; set; }
        [JsonIgnore]
        public ImmutableList<double>? Values { get; set; }

        public List<TemporalText> GetTemporalTextsFromColumnHeaders()
        {
            var columnHeaders = ParentTable!.GetTableShape().TemporalColumnHeaders;
            return columnHeaders[ColumnIndex];
        }

        public List<string> GetDescriptiveHeaders()
        {
            var columnHeaders = ParentTable!.GetTableShape().DescriptiveColumnHeaders;
            return columnHeaders[ColumnIndex];
        }

        public List<int> GetYearsParsedInColumnHeaders()
        {
            var headerTemporalTexts = GetTemporalTextsFromColumnHeaders();
            return headerTemporalTexts.SelectMany(h => h.ParsedYears).ToList();
        }

        public List<IdentifiedPeriod> GetPeriodsParsedInColumnHeaders()
        {
            var headerTemporalTexts = GetTemporalTextsFromColumnHeaders();
            return headerTemporalTexts.SelectMany(h => h.ParsedPeriods).ToList();
        }

        public List<int> GetMonthsInColumnHeaders()
        {
            var headerTemporalTexts = GetTemporalTextsFromColumnHeaders();
            return headerTemporalTexts.SelectMany(h => h.ParsedMonths).ToList();
        }

        /// <summary>
        /// Walks the same column's temporal non-header rows from bottom to top. Example: with such
        /// rows at 7, 4, 3 and 1 and this cell in row 6, row 4 comes first. Row 3 is added because
        /// it sits directly above, and the walk stops at row 1 because row 2 is missing, returning
        /// texts for rows 4 and 3.
        /// </summary>
        public List<TemporalText> GetTemporalTextsFromClosestNonHeaderAboveSameColumn()
        {
            // get all rows with temporal nonheaders, order by row index descending
            var rowIndexedTemporalNonHeaders = ParentTable!.GetTableShape().TemporalNonHeaders[ColumnIndex]
                .OrderByDescending(t => t.Item1)
                .ToList();

            // find the closest non-header above current cell
            var cumulationIndexedNonHeaderAboveCell = rowIndexedTemporalNonHeaders
                .Where(t => t.Item1 < RowIndex)
                .OrderByDescending(t => t.Item1)
                .FirstOrDefault();
            var temporalTexts = new List<TemporalText>();
            // With no row above, FirstOrDefault yields a default tuple whose text is null, and
            // that gives an empty list.
            if (cumulationIndexedNonHeaderAboveCell.Item2 == null)
                return temporalTexts;

            temporalTexts.Add(cumulationIndexedNonHeaderAboveCell.Item2);

            // in case of consecutive multi-line headers without values, attempt to expand in upward direction
            var currentIndex = cumulationIndexedNonHeaderAboveCell.Item1;
            // The list is sorted descending, so rows at or below the starting row are skipped and
            // the first gap ends the walk.
            foreach (var (index, header) in rowIndexedTemporalNonHeaders)
                if (index < currentIndex)
                {
                    if (index == currentIndex - 1)
                    {
                        temporalTexts.Add(header);
                        currentIndex--;
                        continue;
                    }
                    break; // asserts they're consecutive
                }

            return temporalTexts;
        }

        /// <summary>
        /// Same upward walk as the same-column version, but over the non-header rows of column 1
        /// regardless of this cell's own column.
        /// </summary>
        private List<TemporalText> GetTemporalTextsFromClosestNonHeaderAboveColumnOne()
        {
            // get all rows with temporal nonheaders, order by row index descending
            var rowIndexedTemporalNonHeaders = ParentTable!.GetTableShape().TemporalNonHeaders[1] // column index is 1
                .OrderByDescending(t => t.Item1)
                .ToList();

            // find the closest non-header above current cell
            var columnOneIndexedNonHeaderAboveCell = rowIndexedTemporalNonHeaders
                .Where(t => t.Item1 < RowIndex)
                .OrderByDescending(t => t.Item1)
                .FirstOrDefault();
            var temporalTexts = new List<TemporalText>();
            if (columnOneIndexedNonHeaderAboveCell.Item2 == null)
                return temporalTexts;

            temporalTexts.Add(columnOneIndexedNonHeaderAboveCell.Item2);

            // in case of consecutive multi-line headers without values, attempt to expand in upward direction
            var currentIndex = columnOneIndexedNonHeaderAboveCell.Item1;
            foreach (var (index, header) in rowIndexedTemporalNonHeaders)
                if (index < currentIndex)
                {
                    if (index == currentIndex - 1)
                    {
                        temporalTexts.Add(header);
                        currentIndex--;
                        continue;
                    }
                    break; // asserts they're consecutive
                }

            return temporalTexts;
        }

        /// <summary>
        /// Takes only the first temporal title above the table, or nothing when there is none.
        /// </summary>
        private List<TemporalText> GetTemporalTextsFromOutsideTable()
        {
            var table = ParentTable!.GetTableShape();
            var temporalTexts = new List<TemporalText>();
            if (table != null && table.TemporalTitlesAboveTable.Count > 0)
                temporalTexts.Add(table.TemporalTitlesAboveTable.First());
            return temporalTexts;
        }

        /// <summary>
        /// Returns the months-ended values of the nearest column 1 non-header above this cell, or
        /// null when no such row exists; unlike the text lookups, it does not extend through
        /// consecutive rows.
        /// </summary>
        public List<int>? GetParsedPeriodMonthsEndedInClosestColumnOneNonHeaderAbove()
        {
            // get all rows with temporal nonheaders, order by row index descending
            var rowIndexedTemporalNonHeaders = ParentTable!.GetTableShape().TemporalNonHeaders[1] // column index is 1
                .OrderByDescending(t => t.Item1)
                .ToList();

            // find the closest non-header above current cell
            var columnOneIndexedNonHeaderAboveCell = rowIndexedTemporalNonHeaders
                .Where(t => t.Item1 < RowIndex)
                .OrderByDescending(t => t.Item1)
                .FirstOrDefault();
            return columnOneIndexedNonHeaderAboveCell.Item2 != null ? columnOneIndexedNonHeaderAboveCell.Item2.ParsedPeriodMonthsEnded : null;
        }

        /// <summary>
        /// Prefers the cleaned row description; otherwise falls back to the raw text of the column
        /// 1 cell in this row, or null when that cell is absent.
        /// </summary>
        public string? GetColumnOneDescription()
        {
            if (ParentTable!.GetTableShape().CleanRowDescriptions.TryGetValue(RowIndex, out var description))
                return description;

            // else do some inefficient ad hoc search
            var columnOneCellInRow = ParentTable.CellsInRow(RowIndex).SingleOrDefault(c => c.ColumnIndex == 1);
            return columnOneCellInRow?.Text;
        }

        /// <summary>
        /// Returns the column 1 non-header text sharing this cell's row, so the list has at most
        /// one entry.
        /// </summary>
        public List<TemporalText> GetTemporalTextsFromColumnOneDescription()
        {
            var temporalTexts = new List<TemporalText>();
            var cumulationIndexedColumnOneText = ParentTable!.GetTableShape().TemporalNonHeaders[1] // column index is 1
                .Where(i => i.Item1 == RowIndex)
                .OrderByDescending(t => t.Item1)
                .Select(t => t.Item2)
                .FirstOrDefault();
            if (cumulationIndexedColumnOneText == null)
                return temporalTexts;

            temporalTexts.Add(cumulationIndexedColumnOneText);
            return temporalTexts;
        }

        public List<TemporalText> GetTemporalTextsFromSubHeaders()
        {
            var subHeaderRows = ParentTable!.GetNearestTemporalSubHeaderAssociatedWithRow(RowIndex);
            return subHeaderRows;
        }

        /// <summary>
        /// Keeps the nearest adjacent sub-header rows that carry no column 1 temporal text and
        /// returns their cleaned descriptions; each kept row needs an entry in CleanRowDescriptions
        /// or the lookup fails.
        /// </summary>
        public List<string> GetSubHeaderDescrptiveText()
        {
            var subHeaderRows = ParentTable!.GetNearestAdjacentSubHeaderRowsAssociatedWithRow(RowIndex).Where(s => ParentTable!.GetTableShape().TemporalNonHeaders[1].All(t => t.Item1 != s)).ToList();
            return subHeaderRows.Select(s => ParentTable!.GetTableShape().CleanRowDescriptions[s]).ToList();
        }

        /// <summary>
        /// Positions in the returned list identify the source: same column above, column headers,
        /// column 1 in this row, column 1 above, sub-headers, the table's column 1 headers, then
        /// titles outside the table. Reordering changes what each index means to callers.
        /// </summary>
        public List<List<TemporalText>> GetTemporalTextsByLocationInSequence()
        {
            return new List<List<TemporalText>>
            {
                GetTemporalTextsFromClosestNonHeaderAboveSameColumn(),
                GetTemporalTextsFromColumnHeaders(),
                GetTemporalTextsFromColumnOneDescription(),
                GetTemporalTextsFromClosestNonHeaderAboveColumnOne(),
                GetTemporalTextsFromSubHeaders(),
                ParentTable!.GetTemporalTextsFromColumnOneHeaders(),
                GetTemporalTextsFromOutsideTable(),
            };
        }
    }
}
