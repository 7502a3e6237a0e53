/*
 * Paints the interior colour of each column in a worksheet's working range according to the kind
 * of column it holds. SetFormat finds a starting cell and expands it across the working range. The
 * starting cell is a workbook name looked up by worksheet name or, for a supplemental worksheet,
 * its period-days name. SetFormat then passes each cell, with the last working row, to
 * SetInteriorColorColumns. That method resolves the column through the worksheet's ColumnManager
 * and picks the hybrid or default colour map from the Model's period layout. It fills period
 * columns in one write and title columns cell by cell, sparing cells that already have the header
 * fill.
 */
using GardaNia;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using XlInterface;
using System.Drawing;
using Serilog;
using System.Collections.Generic;
using System;
using System.Linq;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Constants;

namespace ResearchUtilities.Format
{
    public class Columns
    {
        public Columns(StandardWorksheet standardWorksheet)
        {
            StandardWorksheet = standardWorksheet;
        }

        public virtual StandardWorksheet StandardWorksheet { get; }

        /// <summary>
        /// Maps a period type string to its fill when the Model's layout is not HYBRID: fiscal-year
        /// columns get their own colour, quarter and half columns the plain background.
        /// </summary>
        public virtual Dictionary<string, Color> FPTypeInteriorColorDefault { get; } = new Dictionary<string, Color>
        {
            { PeriodTypeRelations.FiscalYear.PeriodTypeString, ColorLibrary.LanvoraDefaultInterior.FiscalYear},
            { PeriodTypeRelations.Quarter.PeriodTypeString, ColorLibrary.LanvoraDefaultInterior.Background},
            { PeriodTypeRelations.Half.PeriodTypeString, ColorLibrary.LanvoraDefaultInterior.Background},
        };

        /// <summary>
        /// Used under the HYBRID layout; it differs from the default map only in giving half
        /// columns the light grey fill.
        /// </summary>
        public virtual Dictionary<string, Color> FPTypeInteriorColorHybrid { get; } = new Dictionary<string, Color>
        {
            { PeriodTypeRelations.FiscalYear.PeriodTypeString, ColorLibrary.LanvoraDefaultInterior.FiscalYear},
            { PeriodTypeRelations.Quarter.PeriodTypeString, ColorLibrary.LanvoraDefaultInterior.Background},
            { PeriodTypeRelations.Half.PeriodTypeString, ColorLibrary.LanvoraDefaultInterior.LightGrey},
        };

        /// <summary>
        /// Maps a worksheet name to the workbook name of the cell where colouring starts; an
        /// unlisted worksheet must be supplemental or SetFormat throws.
        /// </summary>
        public Dictionary<string, string> PeriodColumnColorStartRange { get; } = new Dictionary<string, string>
        {
            { "Model", "MO_Common_FPDays" },
            { "Drivers", "DW_Common_FPDays" },
            { "Summary Page", "SP_Common_QEndDate" },
            { "Historical Pricing", "HP_Common_ColumnHeader" }
        };
    

        public virtual void SetFormat()
        {
            IRange startingCell;
            // The null check keeps TryGetValue from throwing on a null key; a listed name wins
            // even when the worksheet is also supplemental.
            if (StandardWorksheet.Name is not null && PeriodColumnColorStartRange.TryGetValue(StandardWorksheet.Name, out string? startingRange))
            {
                startingCell = StandardWorksheet.Worksheet.Workbook.GetRangeByName(startingRange);
            }
            else if (StandardWorksheet is StandardSupplementalWorksheet)
            {
                // Supplemental worksheets find their start through their own names manager, keyed
                // by the worksheet's name.
                startingCell = StandardWorksheet.WorksheetNamesManager.GetName(LanvoraNames.WorksheetStructure.WorkingRange.PeriodMetadata.PeriodDays, StandardWorksheet.Name).RefersToRange;
            }
            else
            {
                throw new KeyNotFoundException($"The PeriodColumnColorStartRange does not contain a key for the standard worksheet {StandardWorksheet.Name}.");
            }
            // A null starting cell leaves the sheet unchanged and raises no error.
            if (startingCell is not null)
            {
                // The same last working row bounds every column, so all columns are filled to the
                // same depth.
                int lastRow = StandardWorksheet.GetLastWorkingRow().Row;
                // Each cell of the expanded range becomes the top cell of one column to colour.
                IRange columnsRange = RangeTools.GetEntireWorkingRange(startingCell, StandardWorksheet, false);
                foreach (IRange column in columnsRange.GetCells())
                {
                    SetInteriorColorColumns(column, lastRow);
                }
            }
        }

        public virtual void SetInteriorColorColumns(IRange startingCell, int endRow)
        {
            // The column kind comes from the cell's column number; a column the manager does not
            // resolve matches neither branch below and stays unpainted.
            Column? startingColumn = StandardWorksheet.ColumnManager.GetColumnByColumnNumber(startingCell.Column);

            IRange columnRange = startingCell.Worksheet.GetRange(startingCell.Row, startingCell.Column, endRow, startingCell.Column);

            // The layout is read from the Model for every worksheet, not from this one; a null
            // Model column manager makes the comparison false and selects the default map.
            Dictionary<string, Color> fpPeriodColorMap = StandardWorksheet.LanvoraWorkbook.Model.ColumnManager?.PeriodLayout == PeriodLayout.HYBRID
                ? FPTypeInteriorColorHybrid
                : FPTypeInteriorColorDefault;

            // Example: under HYBRID a Half period column is filled LightGrey from the start row to
            // endRow in one write; a period type missing from the map skips this branch.
            if (startingColumn is Period period && fpPeriodColorMap.TryGetValue(period.PeriodType, out Color periodColor))
            {
                SetInteriorColorColumn(columnRange, periodColor);
            }
            else if (startingColumn is Title)
            {
                // Title columns go cell by cell so that cells already carrying the header fill
                // keep it.
                columnRange.GetCells().ToList().ForEach(r => SetInteriorColorIfNotHeaderColor(r, ColorLibrary.LanvoraDefaultInterior.Background));
            }
        }

        public virtual void SetInteriorColorColumn(IRange range, Color color)
        {
            range.InteriorColor = color;
        }

        public virtual void SetInteriorColorIfNotHeaderColor(IRange range, Color color)
        {
            // ARGB values are compared because System.Drawing.Color equality also compares the
            // colour's name, so a named and an unnamed colour of the same shade would not match.
            if (range.InteriorColor.ToArgb() != ColorLibrary.LanvoraDefaultInterior.Header.ToArgb())
            {
                range.InteriorColor = color;
            }
        }
    }
}
