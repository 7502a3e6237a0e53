using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using XlInterface;

using static GardaNia.LanvoraNames;

using QuavaNix.LanvoraWorksheets;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;

using GardaNia;
using ResearchUtilities;

namespace ModelModification.Format
{
    /// <summary>
    /// Colours the period and title columns of one standard worksheet, from a named start row down
    /// to the last working row, based on each column's type.
    /// </summary>
    public class Columns
    {
        // Dictionary FPType should have "Interior color default " set to GardaNia.ColorLibrary.LanvoraDefaultInterior.FiscalYear
        public virtual Dictionary<string, Color> FPTypeInteriorColorDefault { get; } = new Dictionary<string, Color>()
        {
            { PeriodTypeRelations.FiscalYear.PeriodTypeString, ColorLibrary.LanvoraDefaultInterior.FiscalYear },
            { PeriodTypeRelations.Quarter.PeriodTypeString, ColorLibrary.LanvoraDefaultInterior.Background },
            { PeriodTypeRelations.Half.PeriodTypeString, ColorLibrary.LanvoraDefaultInterior.Background },
        };

        // Dictionary FPType should have "Interior color hybrid" set to GardaNia.ColorLibrary.LanvoraDefaultInterior.FiscalYear
        public virtual Dictionary<string, Color> FPTypeInteriorColorHybrid { get; } = new Dictionary<string, Color>()
        {
            { PeriodTypeRelations.FiscalYear.PeriodTypeString, ColorLibrary.LanvoraDefaultInterior.FiscalYear },
            { PeriodTypeRelations.Quarter.PeriodTypeString, ColorLibrary.LanvoraDefaultInterior.Background },
            { PeriodTypeRelations.Half.PeriodTypeString, ColorLibrary.LanvoraDefaultInterior.LightGrey },
        };

        // Dictionary period col color range should have "Model" set to MO_Common_FPDays
        // Dictionary period col color range should have "Drivers" set to DW_Common_FPDays
        // Dictionary period col color range should have "Summary Page" set to SP_Common_QEndDate
        // Dictionary period col color range should have "Historical Pricing" set to HP_Common_ColumnHeader
        public Dictionary<string, string> PeriodColumnColorStartRange { get; } = new Dictionary<string, string>()
        {
            { "Model", "MO_Common_FPDays" },
            { "Drivers", "DW_Common_FPDays" },
            { "Summary Page", "SP_Common_QEndDate" },
            { "Historical Pricing", "HP_Common_ColumnHeader" },
        };

        public Columns(StandardWorksheet standardWorksheet)
        {
            StandardWorksheet = standardWorksheet;
        }

        public virtual StandardWorksheet StandardWorksheet { get; }

        // If startRange name provided exists, get all the cells in that column between startRange and last populated row
        // For each cell in the column, apply the method for color based on period type and whether the row-column intersection cell has data
        public virtual void SetFormat()
        {
            // Find the starting IRange for the cell for which we want to get the name
            IRange startRange;
            // The null check is needed because Dictionary.TryGetValue throws on a null key.
            if (StandardWorksheet.Name != null && PeriodColumnColorStartRange.TryGetValue(StandardWorksheet.Name, out var rangeName))
            {
                // The name may not resolve. A null start range makes SetFormat do nothing.
                startRange = StandardWorksheet.Worksheet.Workbook.GetRangeByName(rangeName);
            }
            else if (StandardWorksheet is StandardSupplementalWorksheet)
            {
                // Supplemental worksheets are not keyed in the dictionary. They use their
                // period-days name, scoped to the sheet.
                startRange = StandardWorksheet.WorksheetNamesManager.GetName(LanvoraNames.WorksheetStructure.WorkingRange.PeriodMetadata.PeriodDays, StandardWorksheet.Name).RefersToRange;
            }
            else
            {
                // Any other sheet without a key fails loudly instead of being left uncoloured.
                throw new KeyNotFoundException($"The {nameof(PeriodColumnColorStartRange)} does not contain a key for the standard worksheet {StandardWorksheet.Name}.");
            }

            if (startRange != null)
            {
                // The last working row is read once and is shared by every column, so all columns
                // end on the same row.
                var endPeriodRow = StandardWorksheet.GetLastWorkingRow().Row;
                foreach (var cell in RangeTools.GetEntireWorkingRange(startRange, StandardWorksheet).GetCells())
                {
                    SetInteriorColorColumns(cell, endPeriodRow);
                }
            }
        }

        /// <summary>
        /// Columns that are neither Period nor Title are left unchanged. So are periods whose type
        /// has no entry in the chosen dictionary.
        /// </summary>
        public virtual void SetInteriorColorColumns(IRange startingCell, int endRow)
        {
            // Get the Column object based on the starting column number
            var columnObject = StandardWorksheet.ColumnManager.GetColumnByColumnNumber(startingCell.Column);
            // range in vertical direction, belonging to a single period column
            var columnRange = startingCell.Worksheet.GetRange(startingCell.Row, startingCell.Column, endRow, startingCell.Column);
            // setting the FP Colors
            // Check if the StandardWorksheet has a ColumnManager and the PeriodLayout is Hybrid
            var periodColors = StandardWorksheet.LanvoraWorkbook.Model?.ColumnManager?.PeriodLayout == QuavaNix.ColumnManagement.Constants.PeriodLayout.Hybrid
                ? FPTypeInteriorColorHybrid
                : FPTypeInteriorColorDefault;
            // Set the color based on the type of the column
            if (columnObject is Period period && periodColors.TryGetValue(period.PeriodType, out var color))
            {
                // A period column is coloured in one call across its whole range, header rows
                // included.
                SetInteriorColorColumn(columnRange, color);
            }
            // Set the color for Title columns
            else if (columnObject is Title)
            {
                // Title cells are coloured one by one, because each cell is tested separately for
                // the header colour.
                columnRange.GetCells().ToList().ForEach(r => 
                {
                    SetInteriorColorIfNotHeaderColor(r, ColorLibrary.LanvoraDefaultInterior.Background);
                });
            }
        }

        // setting interior colors for FY, Q1, and H1 columns
        public virtual void SetInteriorColorColumn(IRange range, Color color)
        {
            range.InteriorColor = color;
        }

        /// <summary>
        /// Colours are compared by ARGB value, so a named colour and an unnamed colour with the
        /// same value count as equal.
        /// </summary>
        public virtual void SetInteriorColorIfNotHeaderColor(IRange range, Color color)
        {
            if(range.InteriorColor.ToArgb() != ColorLibrary.LanvoraDefaultInterior.Header.ToArgb())
            {
                range.InteriorColor = color;
            }
        }
    }
}
