/*
 * Recolors a workbook in a requested scheme. The constructor loads the palette JSON at once, so a
 * scheme without an embedded file fails before Run is ever called. Run validates first, then
 * applies scheme-specific formatting, then font and fill colors on each existing standard
 * worksheet, and last records the scheme and colorizer version as workbook names. Failures surface
 * as exceptions, so a result returned by Run always has Success set to true.
 */
using QuavaNix;
using QuavaNix.Construct;
using Colorizer.Constructs;
using Colorizer.Exceptions;
using System;

namespace Colorizer
{
    public class ColorizerMain
    {
        private readonly LanvoraWorkbook lanvoraWorkbook;
        private readonly ModelColorScheme modelColorScheme;
        private readonly StandardWorksheetColorPalette standardWorksheetColorPalette;

        private readonly ColorizerValidator colorizerValidator;

        public ColorizerMain(LanvoraWorkbook lanvoraWorkbook, ModelColorScheme modelColorScheme)
        {
            this.lanvoraWorkbook = lanvoraWorkbook;
            this.modelColorScheme = modelColorScheme;
            standardWorksheetColorPalette = ColorSchemeJsonDeserializer.LoadStandardWorksheetColorPalette(modelColorScheme);

            colorizerValidator = new ColorizerValidator(lanvoraWorkbook, modelColorScheme);
        }

        public ColorizerResult Run()
        {
            colorizerValidator.Validate();
            ApplyModelColorScheme();
            return new ColorizerResult(true, lanvoraWorkbook);
        }

        private void ApplyModelColorScheme()
        {
            // The scheme-specific step runs before font and fill coloring, so its checks read cell
            // formatting as it was before this run recolored anything.
            ApplyColorPaletteIndependentFormattingChanges();
            ApplyFontAndFillColor();
            // The names are written only after coloring finishes, so if coloring throws,
            // AA.ModelColorScheme stays unchanged and the validator will not reject a retry as
            // already done.
            ModifyAAModelColorSchemeName();
            ModifyAAColorizerVersionName();
        }

        private void ApplyFontAndFillColor()
        {
            var fontColorizer = new FontColorizer(standardWorksheetColorPalette.FontColorPalette);
            var fillColorizer = new FillColorizer(standardWorksheetColorPalette.FillColorPalette);

            foreach (var worksheet in lanvoraWorkbook.LanvoraWorksheets)
            {
                if (worksheet.Exists())
                {
                    // Other worksheet types are skipped. Each standard sheet gets one boundary
                    // that both the font pass and the fill pass share.
                    if (worksheet is StandardWorksheet standardWorksheet)
                    {
                        var formatBoundary = new WorksheetFormatBoundary(standardWorksheet);
                        fontColorizer.SetFontColor(standardWorksheet, formatBoundary);
                        fillColorizer.SetFillColor(standardWorksheet, formatBoundary);
                    }
                }
            }
        }

        private void ModifyAAModelColorSchemeName()
        {
            // The stored enum name is what CheckAAModelColorSchemeName compares against on the
            // next run.
            lanvoraWorkbook.Workbook.AddNameByRefersToValue("AA.ModelColorScheme", modelColorScheme.ToString(), true);
        }

        private void ModifyAAColorizerVersionName()
        {
            lanvoraWorkbook.Workbook.AddNameByRefersToValue("AA.ColorizerVersion", ColorizerVersionHelper.Version.ToString(), true);
        }

        private void ApplyColorPaletteIndependentFormattingChanges()
        {
            // Classic is the only enum member, so the else branch is reached only after a new
            // member is added without its own branch here.
            if (modelColorScheme == ModelColorScheme.Classic)
            {
                new ClassicMiscFormatter(lanvoraWorkbook).Run();
                new ClassicHistoricalAssumptionCommentHandler(lanvoraWorkbook).AddCommentsToHistoricalAssumptionCells();
            }
            else
            {
                throw new InvalidColorSchemeException("Current color scheme does not have its own switch case. " +
                    $"Add a switch case and create a MiscFormatter class if additional formatting is necessary.", lanvoraWorkbook);
            }
        }
    }
}
