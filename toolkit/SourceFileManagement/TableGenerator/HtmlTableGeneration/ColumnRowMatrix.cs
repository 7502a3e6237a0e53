/*
 * Holds a table as columns of row-keyed cells (column index first, then row index) and offers one-
 * and zero-based cell lookups, row extraction and conversion to a row-major string array. Lookup
 * failures are rethrown as MatrixIndexException carrying this matrix. The row and array helpers
 * treat column keys as contiguous from 0, which ResetColumnIndices restores after columns are
 * removed or keyed with gaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using JetBrains.Annotations;

namespace SourceFileManagement.TableGenerator.HtmlTableGeneration
{
    public class ColumnRowMatrix
    {
        /// <summary>
        /// <para>Dictionary of columns, mapping each column index to another dictionary, which maps row indices 
        /// to cells in that column.</para>
        /// <para>Uses zero-based indices.</para>
        /// </summary>
        // ReSharper disable once InconsistentNaming
        internal Dictionary<int, Dictionary<int, IntermediateMatrixCell>> Matrix { get; private set; }
        public int FirstNonHeaderRow { get; set; }
        public List<HtmlNode> TableNodes { get; set; }
        public List<string> TitlesAboveTable { get; set; }
        /// <summary>
        /// Starts at -1, below any zero-based row index.
        /// </summary>
        public int LastTitleRow { get; set; } = -1;

        public ColumnRowMatrix([NotNull]Dictionary<int, Dictionary<int, IntermediateMatrixCell>> matrix,
                               [NotNull]HtmlNode tableNode,
                               [NotNull]List<string> titlesAboveTable)
        {
            Matrix = matrix;
            TableNodes = new List<HtmlNode> {tableNode};
            TitlesAboveTable = titlesAboveTable;
        }


        /// <summary>
        /// The number of rows in the matrix.
        /// </summary>
        public int RowsCount
        {
            get
            {
                // Takes the row count of whichever column enumerates first, so every column is
                // expected to hold the same rows; an empty matrix yields a default pair with a
                // null Value, giving 0.
                var firstValuedPair = Matrix.FirstOrDefault();
                if (firstValuedPair.Equals(null) || firstValuedPair.Value == null) return 0;
                return firstValuedPair.Value.Count;
            }
        }

        /// <summary>
        /// The number of columns in the matrix.
        /// </summary>
        public int ColumnsCount => Matrix.Count();

        /// <summary>
        /// Arguments are row then column, while storage is column then row; GetCell(1, 1) reads
        /// Matrix[0][0].
        /// </summary>
        public IntermediateMatrixCell GetCell(int oneIndexedRow, int oneIndexedColumn) =>
            GetCellZeroIndexed(oneIndexedRow - 1, oneIndexedColumn - 1);

        public IntermediateMatrixCell GetCellZeroIndexed(int zeroIndexedRow, int zeroIndexedColumn)
        {
            try
            {
                return Matrix[zeroIndexedColumn][zeroIndexedRow];
            }
            catch (Exception e)
            {
                // Any lookup failure, such as a missing column or row key, is wrapped with both
                // indices in the message.
                throw new MatrixIndexException(
                    $"Could not access zero-indexed cell: row {zeroIndexedRow} col {zeroIndexedColumn}", this, e);
            }
        }

        public Dictionary<int, IntermediateMatrixCell> GetColumnZeroIndexed(int zeroIndexedColumn)
        {
            try
            {
                return Matrix[zeroIndexedColumn];
            }
            catch (Exception e)
            {
                throw new MatrixIndexException(
                    $"Could not access zero-indexed column: {zeroIndexedColumn}", this, e);
            }
        }

        public List<IntermediateMatrixCell> GetRowCellsZeroIndexed(int zeroIndexedRow)
        {
            var row = new List<IntermediateMatrixCell>();

            // Loops over 0..ColumnsCount-1 rather than the actual keys, so a gap in column keys
            // makes GetCellZeroIndexed throw.
            for (var colIdx = 0; colIdx < ColumnsCount; colIdx++)
            {
                row.Add(GetCellZeroIndexed(zeroIndexedRow, colIdx));
            }

            return row;
        }

        public List<string> GetRowValues(int zeroIndexedRow) => GetRowCellsZeroIndexed(zeroIndexedRow)
            .Select(c => c.UpdatedCleanText)
            .ToList();

        public string[,] ConvertTableDictToTransposedArrayAndCleanWhiteSpace()
        {
            // Rows are sized from the first column's key count and columns from the column count;
            // the column-major dictionary is flipped so that column 2, row 0 lands in
            // tableArray[0, 2]. Keys are used directly as array indices, and cells with no entry
            // stay null.
            var tableArray = new string[
                Matrix.First().Value.Keys.Count, 
                Matrix.Keys.Count
            ];

            foreach (var columnPair in Matrix)
            {
                foreach (var rowPair in columnPair.Value)
                {
                    tableArray[rowPair.Key, columnPair.Key] = rowPair.Value.UpdatedCleanText;
                }
            }

            return tableArray;
        }

        internal void ResetColumnIndices()
        {
            // Renumbers columns in key order while keeping their contents, e.g. keys {0, 2, 5}
            // become {0, 1, 2}.
            Matrix = Matrix
                .OrderBy(kvp => kvp.Key)
                .Select((kvp, i) => (kvp, i))
                .ToDictionary(t => t.i, t => t.kvp.Value);
        }
    }
}
