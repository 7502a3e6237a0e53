/*
 * Identifies a worksheet cell by a row name and a Column, which are either passed in or derived
 * from a LanvoraWorkbook. The row name comes from the company-specific identifier of the cell's
 * row, read from the names manager of the standard worksheet holding the cell. The Column is then
 * requested from that row name's column manager by the cell's column number. Equality and hashing
 * both go through ToString, so two instances match when their row name, column text and
 * coordinates format the same.
 */
using System;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Exceptions;
using XlInterface;

namespace QuavaNix.Construct
{
    public class IndexedCell
    {
        public IRange Cell { get; }
        public string RowName { get; }
        public Column Column { get; }
        /// <summary>
        /// Null unless the Column is a Period.
        /// </summary>
        public Period Period
        {
            get
            {
                if (Column is Period)
                {
                    return Column as Period;
                }
                return null;
            }
        }

        public IndexedCell(IRange cell, string rowName, Column column)
        {
            Cell = cell;
            RowName = rowName;
            Column = column;
        }

        public IndexedCell(IRange cell, LanvoraWorkbook workbook)
        {
            Cell = cell;
            RowName = GetRowName(workbook);
            // RowName must be set first because the column lookup is keyed by it.
            Column = GetColumn(workbook, RowName);
        }

        public IndexedCell (IRange cell, LanvoraWorkbook workbook, string rowName)
        {
            Cell = cell;
            RowName = rowName;
            Column = GetColumn(workbook, rowName);
        }

        public IndexedCell (IRange cell, LanvoraWorkbook workbook, Column column)
        {
            Cell = cell;
            RowName = GetRowName(workbook);
            Column = column;
        }

        /// <summary>
        /// Also accepts a string, which matches when it equals this cell's ToString text.
        /// </summary>
        public override bool Equals (object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj is IndexedCell indexedCell)
            {
                return ToString().Equals(indexedCell.ToString());
            }
            if (obj is string indexedCellString)
            {
                return ToString().Equals(indexedCellString);
            }
            return false;
        }

        public override int GetHashCode () => ToString().GetHashCode();

        /// <summary>
        /// Example: row name R, a column whose text is C, and a cell at row 5, column 3 give "R C
        /// (Row: 5 Column: 3)".
        /// </summary>
        public override string ToString() => $"{RowName} {Column} (Row: {Cell.Row} Column: {Cell.Column})";

        private string GetRowName(LanvoraWorkbook workbook)
        {
            // Both derivations refuse a cell from a different workbook, since its row and column
            // names would come from the wrong file.
            if (!Cell.Workbook.Equals(workbook.Workbook))
            {
                throw new IndexedCellException("The IndexedCell.Cell workbook's name (" + Cell.Workbook.FullName + ") does not match the workbook name of the provided workbook (" + workbook.Workbook.FullName + ")");
            }
            // A missing link anywhere in the chain (worksheet, names manager, row names or
            // company-specific entry) yields null and the exception below.
            string text = workbook.GetStandardWorksheetByRange(Cell)?.WorksheetNamesManager?.GetRowNamesByRow(Cell.Row)?.CompanySpecific?.Identifier;
            if (text == null)
            {
                throw new IndexedCellException($"There is no company specific name on row {Cell.Row} on the \"{Cell.Worksheet.Name}\" " + "worksheet of the \"" + workbook.Workbook.FullName + "\"");
            }
            return text;
        }

        private Column GetColumn(LanvoraWorkbook workbook, string rowName)
        {
            if (!Cell.Workbook.Equals(workbook.Workbook))
            {
                throw new IndexedCellException("The IndexedCell.Cell workbook's name (" + Cell.Workbook.FullName + ") does not match the workbook name of the provided workbook (" + workbook.Workbook.FullName + ")");
            }
            // A missing column manager for the row name and a missing column both end in the same
            // exception.
            Column columnByColumnNumber = workbook.GetColumnMangerByRowName(rowName)?.GetColumnByColumnNumber(Cell.Column);
            if (columnByColumnNumber == null)
            {
                throw new IndexedCellException($"There is no {typeof(Column).Name} in column {Cell.Column} on the \"{Cell.Worksheet.Name}\" " + "worksheet of the \"" + workbook.Workbook.FullName + "\"");
            }
            return columnByColumnNumber;
        }
    }
}
