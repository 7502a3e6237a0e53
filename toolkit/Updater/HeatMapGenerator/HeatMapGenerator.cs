/*
 * Builds a "Heat Map" worksheet in the result workbook that shows where each cell's content came
 * from. Generate first removes any earlier heat map. It then copies the result model sheet and
 * deletes the defined names scoped to that copy. Next it colours cells from the debug resolutions
 * that Resolutions creates through the extrapolator. Finally it inserts a legend above the model.
 * Cells whose chosen source matches the original keep the copied formatting.
 */
using QuavaNix;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;
using Updater.Constructs;
using XlInterface;

namespace Updater.HeatMapGenerator
{
    public class HeatMapGenerator
    {
        private const string HeatMapWorksheetName = "Heat Map";
        private MainExtrapolator MainExtrap { get; }
        private LanvoraWorkbook ResultWorkbook { get; }
        /// <summary>
        /// There are four fills: custom, custom conflict, new and new conflict. The legend shows
        /// the same values.
        /// </summary>
        private Color CustomCellColour { get; } = Color.FromArgb(75, 149, 19);
        private Color ConflictCustomCellColour { get; } = Color.FromArgb(106, 190, 112);
        private Color NewCellColour { get; } = Color.FromArgb(180, 38, 52);
        private Color ConflictNewCellColour { get; } = Color.FromArgb(229, 131, 140);
        /// <summary>
        /// Pattern overlaid on cells whose target column differs from their source cell's column.
        /// The legend calls these rolled-forward cells.
        /// </summary>
        private InteriorPattern CastedPattern { get; } = (InteriorPattern)8;

        public HeatMapGenerator(MainExtrapolator mainExtrap, LanvoraWorkbook workbook)
        {
            MainExtrap = mainExtrap;
            ResultWorkbook = workbook;
        }

        public void Generate(Resolutions resolutions)
        {
            // Removing the old sheet first means a second Generate call replaces the earlier heat
            // map rather than keeping both.
            DeleteWorksheetIfExists(HeatMapWorksheetName);

            IWorksheet heatMapSheet = this.CreateDuplicatedModelSheet(HeatMapWorksheetName);

            IterateDebugCellResolutions(heatMapSheet, resolutions.CreateDebugResolutions(this.MainExtrap));

            AddLegend(heatMapSheet);
        }

        private IWorksheet CreateDuplicatedModelSheet(string newWorksheetName)
        {
            // Copies the model sheet of the extrapolator's result workbook. The names and the
            // returned sheet are then looked up in this.ResultWorkbook.
            this.MainExtrap.ResultWorkbook.Model.Worksheet.Copy(null, this.MainExtrap.ResultWorkbook.Model.Worksheet, newWorksheetName);

            var nameEnumber = this.ResultWorkbook.Workbook.GetNames();

            // turn the name enumerator into a List so we can safely iterate it without using the Get interface functions
            // because those modify the collection, thereby invalidating the existing IEnumerator
            foreach (var name in nameEnumber.ToList())
            {
                // Removes every defined name whose identifier refers to the newly created sheet.
                if (name.NameIdentifier.WorksheetName == newWorksheetName)
                {
                    name.Delete();
                }
            }
            return this.ResultWorkbook.Workbook.GetWorksheet(HeatMapWorksheetName);
        }

        private void DeleteWorksheetIfExists(string worksheetName)
        {
            if (this.ResultWorkbook.Workbook.GetWorksheets().Any(x => x.Name == worksheetName))
            {
                this.ResultWorkbook.Workbook.GetWorksheet(worksheetName).Delete();
            }
        }

        private void IterateDebugCellResolutions(IWorksheet heatMapSheet, List<DebugCellResolution> resolutions)
        {
            foreach (var resolution in resolutions)
            {
                IRange resultCell = heatMapSheet.GetRange(resolution.ResultAddress);

                // A cell taken from the custom model is coloured only if it differs from the
                // original. A cell taken from the new model is treated the same way. A resolution
                // that differs in neither case stays unchanged.
                if (resolution.TookCustom && CustomIsDifferentThanOriginal(resolution))
                {
                    if (resolution.IsConflict)
                    {
                        resultCell.InteriorColor = ConflictCustomCellColour;
                        resultCell.FontColor = Color.White;
                    }
                    else
                    {
                        resultCell.InteriorColor = CustomCellColour;
                        resultCell.FontColor = Color.White;
                    }

                    // When the target column differs from the custom cell's column, the value was
                    // rolled forward, so the pattern is added on top of the fill.
                    if (resolution.TargetIndex.Column != resolution.CustomCell.Column)
                    {
                        resultCell.ApplyInteriorPattern(CastedPattern, Color.Black);
                    }
                }
                else if (!resolution.TookCustom && NewIsDifferentThanOriginal(resolution))
                {
                    if (resolution.IsConflict)
                    {
                        // This is the only case with black text, set against the conflict-new
                        // fill.
                        resultCell.InteriorColor = ConflictNewCellColour;
                        resultCell.FontColor = Color.Black;
                    }
                    else
                    {
                        resultCell.InteriorColor = NewCellColour;
                        resultCell.FontColor = Color.White;
                    }

                    // The rolled-forward test is the same as above, but it is measured against the
                    // new cell's column.
                    if (resolution.TargetIndex.Column != resolution.NewCell.Column)
                    {
                        resultCell.ApplyInteriorPattern(CastedPattern, Color.Black);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when there is no custom cell, so a missing custom cell is never shown as
        /// changed.
        /// </summary>
        private bool CustomIsDifferentThanOriginal(DebugCellResolution resolution)
        {
            if (resolution.CustomCell != null && UpdaterCellsAreDifferent(resolution.CustomCell, resolution.OriginalCell))
            {
                return true;
            }
            return false;
        }

        private bool NewIsDifferentThanOriginal(DebugCellResolution resolution)
        {
            if (resolution.NewCell != null && UpdaterCellsAreDifferent(resolution.NewCell, resolution.OriginalCell))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A missing original always counts as different. Formula presence is compared first, so an
        /// original constant 5 against a modified formula counts as changed whatever the values.
        /// Only when both cells are formulas or both are constants are their contents compared.
        /// </summary>
        private bool UpdaterCellsAreDifferent(UpdaterCell modifiedCell, UpdaterCell originalCell)
        {
            if (originalCell == null)
            {
                return true;
            }
            if (!originalCell.HasFormula.Equals(modifiedCell.HasFormula))
            {
                return true;
            }
            else if (originalCell.HasFormula)
            {
                // Compares relational formulas, so formulas are compared by their relational form.
                return !originalCell.RelationalFormula.Equals(modifiedCell.RelationalFormula);
            }
            else
            {
                // Constants are compared with Equals on their values.
                return !originalCell.Value.Equals(modifiedCell.Value);
            }
        }

        /// <summary>
        /// The legend occupies the rows inserted at the top. The title is in cell (1,1). Items
        /// follow in rows 2 to 6, with the label in column 1 and a swatch in column 2.
        /// </summary>
        private void AddLegend(IWorksheet heatMapSheet)
        {
            InsertLegendRows(heatMapSheet);
            FormatHeaderCell(heatMapSheet.GetCell(1, 1), "Heat Map Legend", 20, 1);

            var legendItems = new[]
            {
                ("Formula or constant from custom model", CustomCellColour, (InteriorPattern?)null),
                ("Formula or constant conflict from custom model", ConflictCustomCellColour, (InteriorPattern?)null),
                ("Formula or constant from new model", NewCellColour, (InteriorPattern?)null),
                ("Conflict cell from new model", ConflictNewCellColour, (InteriorPattern?)null),
                ("Rolled-forward formula or value", Color.White, (InteriorPattern?)CastedPattern),
            };

            // Item i goes to row i + 2. For example, index 4, the rolled-forward item, lands in
            // row 6 with a white fill and the pattern.
            for (var i = 0; i < legendItems.Length; i++)
            {
                var (legendLabel, fillColour, fillPattern) = legendItems[i];
                FormatHeaderCell(heatMapSheet.GetCell(i + 2, 1), legendLabel, 11);
                var fillCell = heatMapSheet.GetCell(i + 2, 2);
                fillCell.InteriorColor = fillColour;
                if (fillPattern != null)
                {
                    fillCell.ApplyInteriorPattern(fillPattern.Value, Color.Black);
                }
            }

            // AutoFit is applied to the title cell after all labels are written.
            heatMapSheet.GetCell(1, 1).AutoFit();
        }

        private void InsertLegendRows(IWorksheet heatMapSheet)
        {
            // The constant evaluates to 9 (7 + 2). InsertRows is called at row 1 with 9 - 1 = 8.
            // The white fill then covers rows 1 to 9, from column 1 to one column past the model's
            // last column.
            const int rowsToInsert = 7 + 2;
            heatMapSheet.InsertRows(1, rowsToInsert - 1);
            heatMapSheet.GetRange(1, 1, rowsToInsert, ResultWorkbook.Model.GetLastColumnNumber(true) + 1).InteriorColor = Color.White;
        }

        /// <summary>
        /// Every legend label and the title get a white background and bold text. The indent is 2
        /// unless the caller passes another value, and the title passes 1.
        /// </summary>
        private void FormatHeaderCell(IRange cell, string content, double fontSize = 11, int indentlevel = 2)
        {
            cell.Value = content;
            cell.FontSize = fontSize;
            cell.IndentLevel = indentlevel;
            cell.InteriorColor = Color.White;
            cell.FontBold = true;
        }
    }
}
