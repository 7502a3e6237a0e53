using System;
using System.Collections.Generic;
using System.Linq;
using Updater.Constructs.UpdaterWorkbooks;

namespace Updater.Utilities
{
    /// <summary>
    /// Class that handles the color scheme conversion of worksheets for interim update
    /// </summary>
    public class ModelColorSchemeUtilities
    {
        /// <summary>
        /// Caption of the dialog box that announces the color scheme conversion
        /// </summary>
        public static string ColorTranslationDialogBoxCaption { get; } = "Workbook Conversion Notice";

        /// <summary>
        /// Method that returns text to include in data packet about the worksheets which will require color translation
        /// </summary>
        public static string GetColorTranslationDialogBoxText(List<string> worksheetNames)
        {
            // The same description appears twice in the message.
            string worksheetDescription = GetWorksheetDescription(worksheetNames);

            return "Your preferred color scheme is Classic. As a result, this update will include a " +
                "one-time color scheme conversion of the " + worksheetDescription + " from the current " +
                "Lanvora color scheme to your preferred Classic color scheme." + 
                Environment.NewLine + Environment.NewLine + 
                
                "Any custom color formatting on the " + worksheetDescription + " will be removed and the" +
                " following color changes will be applied:" + Environment.NewLine +
                " - Hardcoded values: blue font" + Environment.NewLine +
                " - Links to other worksheets: green font" + Environment.NewLine +
                " - All other formulas: black font" + Environment.NewLine +
                " - Annual columns: grey background fill" + Environment.NewLine +
                " - Quarter and half-year columns: white background fill" + Environment.NewLine +
                Environment.NewLine + 

                "You may skip the one-time color conversion and proceed with the update by selecting \"No\". " +
                Environment.NewLine + Environment.NewLine +

                "Would you like to proceed with the update and color formatting conversion?";
        }

        /// <summary>
        /// Method which returns worksheet description (singular or plural) for color translation
        /// </summary>
        public static string GetWorksheetDescription(List<string> worksheetNames)
        {
            // For an empty list FirstOrDefault gives null, producing " worksheet". One name gives
            // "Sheet1 worksheet".
            if (worksheetNames.Count <= 1)
            {
                return worksheetNames.FirstOrDefault() + " worksheet";
            }
            else
            {
                // Example: A, B, C gives "A, B and C worksheets", with no comma before "and".
                return string.Join(", ", worksheetNames.Take(worksheetNames.Count - 1)) + " and " + worksheetNames.Last() + " worksheets";
            }
        }

        /// <summary>
        /// Method which determines whether worksheet requires color translation
        /// </summary>
        public static bool IsClassicTranslationRequired(string preferredColorScheme, string customWorkbookColorScheme, bool originalWorkbookExistsInPreferredColorSchemeOnWp)
        {
            // Exact, case-sensitive comparisons. Translation happens only when
            // originalWorkbookExistsInPreferredColorSchemeOnWp is false.
            return preferredColorScheme == "Classic" && customWorkbookColorScheme == "Lanvora" && !originalWorkbookExistsInPreferredColorSchemeOnWp;
        }

        /// <summary>
        /// Method which performs the actual color translate of the selected worksheets
        /// </summary>
        public static void TranslateLanvoraToClassic(UpdaterWorkbookContainer workbookContainer)
        {
            // Convert the colors of the original, custom and new workbooks
            new ColorizerWrapper.ClassicColorizerWrapper(workbookContainer.OriginalWorkbook).Run();
            // All three workbooks are converted before the result workbook is reset below.
            new ColorizerWrapper.ClassicColorizerWrapper(workbookContainer.CustomWorkbook).Run();
            new ColorizerWrapper.ClassicColorizerWrapper(workbookContainer.NewWorkbook).Run();

            // Resetting result workbook after committing color translation to worksheets
            workbookContainer.ResetResultWorkbook();

            // Remove custom highlighting on model title and subtitle columns
            RemoveCustomFormattingOnModelTitleColumn(workbookContainer.CustomWorkbook);
            // This runs after the colorizer, so its white fill and black font are what remain on
            // these columns.
            RemoveCustomFormattingOnModelSubtitleColumn(workbookContainer.CustomWorkbook);

            // Account for potential missing drivers worksheet e.g. pro plan
            if (workbookContainer.CustomWorkbook.Workbook.CheckWorksheetExists("Drivers"))
            {
                // Drivers columns 1 and 2 get the same treatment as the model's columns A and B.
                RemoveCustomFormattingOnDriversTitleColumn(workbookContainer.CustomWorkbook);
                RemoveCustomFormattingOnDriversSubtitleColumn(workbookContainer.CustomWorkbook);
            }
        }

        /// <summary>
        /// Method which sets the white fill and black font on the title column of the model
        /// </summary>
        private static void RemoveCustomFormattingOnModelTitleColumn(CustomUpdaterWorkbook customWorkbook)
        {
            // The named column is cut down to the model's working rows, from the first working row
            // to the last.
            var modelTitleColumn = customWorkbook.Workbook.GetRangeByName("MO_Common_Column_A")
                .ChangeRows(
                    customWorkbook.Model.FirstWorkingRangeRowNumber,
                    customWorkbook.Model.GetLastWorkingRow().Row
                );

            SetWhiteFill(modelTitleColumn, customWorkbook.Model.WorksheetNamesManager);
            SetBlackFont(modelTitleColumn, customWorkbook.Model.WorksheetNamesManager);
        }

        /// <summary>
        /// Method which sets the white fill on the subtitle column of the model
        /// </summary>
        private static void RemoveCustomFormattingOnModelSubtitleColumn(CustomUpdaterWorkbook customWorkbook)
        {
            var modelSubtitleColumn = customWorkbook.Workbook.GetRangeByName("MO_Common_Column_B")
                .ChangeRows(
                    customWorkbook.Model.FirstWorkingRangeRowNumber,
                    customWorkbook.Model.GetLastWorkingRow().Row
                );

            SetWhiteFill(modelSubtitleColumn, customWorkbook.Model.WorksheetNamesManager);
        }

        /// <summary>
        /// Method which sets the white fill and black font on the title column of the drivers worksheet
        /// </summary>
        private static void RemoveCustomFormattingOnDriversTitleColumn(CustomUpdaterWorkbook customWorkbook)
        {
            // Column 1 of Drivers, from the first working row to the last.
            var driversTitleColumn = customWorkbook.Drivers.Worksheet.GetRange(
                    customWorkbook.Drivers.FirstWorkingRangeRowNumber, 1,
                    customWorkbook.Drivers.GetLastWorkingRow().Row, 1);

            SetWhiteFill(driversTitleColumn, customWorkbook.Drivers.WorksheetNamesManager);
            SetBlackFont(driversTitleColumn, customWorkbook.Drivers.WorksheetNamesManager);
        }

        /// <summary>
        /// Method which sets the white fill on the subtitle column of the drivers worksheet
        /// </summary>
        private static void RemoveCustomFormattingOnDriversSubtitleColumn(CustomUpdaterWorkbook customWorkbook)
        {
            var driversSubtitleColumn = customWorkbook.Drivers.Worksheet.GetRange(
                    customWorkbook.Drivers.FirstWorkingRangeRowNumber, 2,
                    customWorkbook.Drivers.GetLastWorkingRow().Row, 2);

            SetWhiteFill(driversSubtitleColumn, customWorkbook.Drivers.WorksheetNamesManager);
        }

        /// <summary>
        /// A row counts as a header if any name on it starts with "Section_" or "SubSection_", or
        /// if the cell's fill equals the Lanvora header colour.
        /// </summary>
        private static bool IsInSectionHeaderRow(XlInterface.IRange cell, QuavaNix.NamesManagement.WorksheetNamesManager worksheetNamesManager)
        {
            var isInSection = worksheetNamesManager.GetAllNamesByRow(cell.Row)
                .Any(n => n.Identifier.StartsWith("Section_") || n.Identifier.StartsWith("SubSection_"));

            // Compared by ARGB value so that equal colours match however each Color was created.
            var hasHeaderColor = cell.InteriorColor.ToArgb() == GardaNia.ColorLibrary.LanvoraDefaultInterior.Header.ToArgb();

            return  isInSection || hasHeaderColor;
        }

        private static void SetWhiteFill(XlInterface.IRange range, QuavaNix.NamesManagement.WorksheetNamesManager worksheetNamesManager)
        {
            var rangeCells = range.GetCells();

            foreach (var cell in rangeCells)
            {
                // Header rows keep their fill.
                if (!IsInSectionHeaderRow(cell, worksheetNamesManager))
                {
                    cell.InteriorColor = GardaNia.ColorLibrary.GeneralColors.White;
                }
            }
        }

        private static void SetBlackFont(XlInterface.IRange range, QuavaNix.NamesManagement.WorksheetNamesManager worksheetNamesManager)
        {
            var rangeCells = range.GetCells();

            foreach (var cell in rangeCells)
            {
                // Header rows keep their font colour.
                if (!IsInSectionHeaderRow(cell, worksheetNamesManager))
                {
                    cell.FontColor = GardaNia.ColorLibrary.GeneralColors.Black;
                }
            }
        }
    }
}
