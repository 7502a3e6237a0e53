/*
 * Clears the orange highlight from cells and saves the result as a time-stamped copy, which is
 * then opened. RemoveHighlight walks every used cell of every worksheet. Highlighted cells get the
 * colour their row and period would have under the model's colour scheme, or plain background on
 * sheets without a column manager. IsHighlightRemoved records whether any highlighted cell was
 * found and is reported by GetIsHighlightRemovedMessage, so the flag means something only after
 * RemoveHighlight has run. SaveAndOpen writes a renamed copy beside the original.
 */
using QuavaNix;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Constants;
using FileManagement;
using System;
using System.IO;
using XlInterface;
using ColorLibrary = GardaNia.ColorLibrary;
using ILogger = Serilog.ILogger;

namespace ToolkitUtilities
{
    public class HighlightRemover
    {
        private readonly IWorkbook workbook;
        private readonly LanvoraWorkbook lanvoraWorkbook;
        /// <summary>
        /// Formats as year-month-day, then hours and minutes with "h" and "m" markers, so 3:07 PM
        /// gives "03h07m"; hh is the 12-hour clock, with no AM/PM marker.
        /// </summary>
        protected const string DateTimeFormat = "{0:yyyy}-{0:MM}-{0:dd} {0:hh}h{0:mm}m";

        private readonly ILogger logger;

        public bool IsHighlightRemoved { get; private set; }

        public HighlightRemover(IWorkbook workbook, ILogger logger)
        {
            this.workbook = workbook;
            // This wrapper over the same workbook supplies the column managers, the worksheet
            // names managers and the colour-scheme name.
            lanvoraWorkbook = new LanvoraWorkbook(this.workbook);
            this.logger = logger;
        }

        public void RemoveHighlight()
        {
            // ModelColorScheme returns only "Lanvora" or "Classic", or throws, so the else branch
            // is the Classic case.
            if (lanvoraWorkbook.ModelColorScheme() == "Lanvora")
            {
                RemoveHighlightBasedOnColorSheme("Lanvora");
            }
            else
            {
                RemoveHighlightBasedOnColorSheme("Classic");
            }
        }

        public void SaveAndOpen()
        {
            string filePath = GetResultFilePath();
            // The ID is cleared on the open workbook itself before the copy is written, so the
            // copy is saved without it.
            AddinCommunication.AddinCommunicationUtils.ClearCommunicationID(workbook);
            // SaveCopyAs leaves the open workbook's own path and saved state as they are.
            workbook.SaveCopyAs(filePath);
            ExcelFileOpener.OpenFile(filePath, logger);
        }

        public string GetIsHighlightRemovedMessage()
        {
            if (IsHighlightRemoved)
            {
                return "Highlights Removed";
            }

            return "No Highlights to Remove";
        }

        private void RemoveHighlightBasedOnColorSheme(string modelColorSchemeName)
        {
            foreach (var worksheet in workbook.GetWorksheets())
            {
                var cellGroups = worksheet.UsedRange.GetCells();
                var columnManager = lanvoraWorkbook.GetColumnManagerByWorksheet(worksheet.Name);
                if (columnManager is null)
                {
                    // If Column Manager is null, can't align by Column name, thus we just switch the cell to default background
                    foreach (var cell in cellGroups)
                    {
                        if (cell.InteriorColor == ColorLibrary.LanvoraDefaultInterior.HighlightOrange)
                        {
                            cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
                            IsHighlightRemoved = true;
                        }
                    }
                }
                else
                {
                    var worksheetNamesManager = lanvoraWorkbook.GetLanvoraWorksheetByWorksheetName(worksheet.Name).WorksheetNamesManager;
                    foreach (var cell in cellGroups)
                    {
                        if (cell.InteriorColor == ColorLibrary.LanvoraDefaultInterior.HighlightOrange)
                        {
                            IsHighlightRemoved = true;
                            // A column with no period yields null, and each ChangeColor method
                            // paints that as plain background.
                            var period = columnManager.GetPeriodByColumnNumber(cell.Column);

                            // Layouts other than QQFY, QQHFY and HFY have no branch here, so their
                            // highlighted cells keep the orange colour.
                            if (columnManager.PeriodLayout == PeriodLayout.QQFY)
                            {
                                ChangeColorForQFY(cell, period, modelColorSchemeName, worksheetNamesManager);
                            }
                            else if (columnManager.PeriodLayout == PeriodLayout.QQHFY)
                            {
                                ChangeColorForQHFY(cell, period, modelColorSchemeName, worksheetNamesManager);
                            }
                            else if (columnManager.PeriodLayout == PeriodLayout.HFY)
                            {
                                ChangeColorForHFY(cell, period, modelColorSchemeName, worksheetNamesManager);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The order of the checks matters. A section header row wins over any period rule, and a
        /// missing period gives background. Annual columns take the fiscal-year colour under
        /// Lanvora or light grey under Classic, and every other column gets plain background.
        /// </summary>
        private void ChangeColorForQFY(IRange cell, QuavaNix.ColumnManagement.Construct.Period period, string modelColorSchemeName, QuavaNix.NamesManagement.WorksheetNamesManager worksheetNamesManager)
        {
            if (IsSectionHeaderRow(worksheetNamesManager, cell))
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Header;
            }
            else if (period == null)
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
            }
            else if (period.IsAnnual && modelColorSchemeName == "Lanvora")
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.FiscalYear;
            }
            else if (period.IsAnnual && modelColorSchemeName == "Classic")
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.LightGrey;
            }
            else
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
            }
        }

        /// <summary>
        /// Same order as ChangeColorForQFY, with half-year columns added: light grey under Lanvora
        /// and plain background under Classic. Quarters always get plain background. A period that
        /// is none of annual, quarter or half-year stays orange.
        /// </summary>
        private void ChangeColorForQHFY(IRange cell, QuavaNix.ColumnManagement.Construct.Period period, string modelColorSchemeName, QuavaNix.NamesManagement.WorksheetNamesManager worksheetNamesManager)
        {
            if (IsSectionHeaderRow(worksheetNamesManager, cell))
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Header;
            }
            else if (period == null)
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
            }
            else if (period.IsAnnual && modelColorSchemeName == "Lanvora")
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.FiscalYear;
            }
            else if (period.IsAnnual && modelColorSchemeName == "Classic")
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.LightGrey;
            }
            else if (period.IsQuarter)
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
            }
            else if (period.IsHalfYear && modelColorSchemeName == "Lanvora")
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.LightGrey;
            }
            else if (period.IsHalfYear && modelColorSchemeName == "Classic")
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
            }
        }

        /// <summary>
        /// Same rules as ChangeColorForQFY; half-year columns fall through to the final branch and
        /// get plain background.
        /// </summary>
        private void ChangeColorForHFY(IRange cell, QuavaNix.ColumnManagement.Construct.Period period, string modelColorSchemeName, QuavaNix.NamesManagement.WorksheetNamesManager worksheetNamesManager)
        {
            if (IsSectionHeaderRow(worksheetNamesManager, cell))
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Header;
            }
            else if (period == null)
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
            }
            else if (period.IsAnnual && modelColorSchemeName == "Lanvora")
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.FiscalYear;
            }
            else if (period.IsAnnual && modelColorSchemeName == "Classic")
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.LightGrey;
            }
            else
            {
                cell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
            }
        }

        private bool IsSectionHeaderRow(QuavaNix.NamesManagement.WorksheetNamesManager worksheetNamesManager, IRange cell)
        {
            // A row counts as a section header if any name on it has "Section_" or "SubSection_"
            // anywhere in its identifier, e.g. a name "Section_Revenue".
            var names = worksheetNamesManager.GetAllNamesByRow(cell.Row);
            return System.Linq.Enumerable.Any(names, name => name.Identifier.Contains("Section_") || name.Identifier.Contains("SubSection_"));
        }

        private string GetResultFilePath()
        {
            var filePath = Path.GetDirectoryName(workbook.FullName);
            // The suffix carries the local time from DateTime.Now, formatted with DateTimeFormat,
            // and the copy goes in the original's folder.
            var postFixFileName = FileNameUtils.BuildPostfixFileName(workbook.FullName, $" - Highlights Removed {string.Format(DateTimeFormat, DateTime.Now)}");
            return FileNameUtils.BuildLegalFilePath(filePath, postFixFileName);
        }
    }
}
