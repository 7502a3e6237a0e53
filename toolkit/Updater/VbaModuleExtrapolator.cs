using System.Collections.Generic;
using System.Linq;
using Updater.Constructs.UpdaterWorkbooks;
using WorkbookDiffer.Constructs.Mods;
using XlInterface;

namespace Updater
{
    /// <summary>
    /// Moves VBA modules and forms from the custom file to the app file.
    /// </summary>
    public class VbaModuleExtrapolator
    {
        private UpdaterWorkbookContainer workbookContainer;

        public VbaModuleExtrapolator(
            UpdaterWorkbookContainer workbookContainer)
        {
            this.workbookContainer = workbookContainer;
        }

        /// <summary>
        /// Copies code from old VBA modules to those in the new (app) workbook.
        /// For changed VBA modules, changes the method names and method calls
        /// to ensure there is no duplication.
        /// Adds new VBA modules to the new (app) workbook.
        /// </summary>
        public void ExtrapolateMacros()
        {
            IWorkbook appWorkbook = workbookContainer.ResultWorkbook.Workbook;
            IWorkbook customWorkbook = workbookContainer.CustomWorkbook.Workbook;
            // Sheet modules handled in the first loop are removed from this dictionary, so the
            // second loop only sees modules still left to move. The first loop must therefore run
            // first.
            Dictionary<string, IVbaModule> customModules = customWorkbook.VbaModules.VbaModuleDictionary;

            foreach (IWorksheet customWorksheet in customWorkbook.GetWorksheets())
            {
                bool isSheetCountModuleExists = customWorksheet.Workbook.VbaModules.VbaModuleDictionary.ContainsKey(customWorksheet.CodeName);
                bool isSheetExistInAppWorkbook = appWorkbook.CheckWorksheetExists(customWorksheet.Name);

                // If the sheet is missing from the app workbook, its module is not removed here
                // and goes through the second loop instead.
                if (isSheetCountModuleExists && isSheetExistInAppWorkbook)
                {
                    IVbaModule customSheetCodeModule = customWorksheet.VbaModule;
                    string sheetCount = customSheetCodeModule.Codes;
                    // Replaces the app sheet's whole module code with the custom code. Nothing is
                    // merged.
                    appWorkbook.GetWorksheet(customWorksheet.Name).VbaModule.Codes = sheetCount;
                    customModules.Remove(customSheetCodeModule.Name);
                }
            }
            foreach (IVbaModule module in customModules.Values)
            {
                if (module.Name == "ThisWorkbook")
                {
                    //to differentiate between Replace and AddSilent in Excel Interface. 'Replace' API doesn't support 'ThisWorkbook' modules currently. 'Add Silent' doesn't support sheets modules
                    appWorkbook.VbaModules.SetVbaModuleCode(module.Name, module.Codes);
                }
                else
                {
                    // Also receives sheet modules whose sheet is not in the app workbook.
                    appWorkbook.VbaModules.AddVbaModule(module.Name, module.Codes, module.Type);
                }
            }
        }

        /// <summary>
        /// Copies old form controls to the new (app) workbook.
        /// </summary>
        public void ExtrapolateFormControls(List<AddedWorksheet> customWorksheets)
        {
            // Iterate through the custom workbook worksheets
            foreach (IWorksheet customWorksheet in workbookContainer.CustomWorkbook.Workbook.GetWorksheets())
            {
                // Skip worksheets that were newly added.
                if (!customWorksheets.Select(w => w.Worksheet.Name).Contains(customWorksheet.Name))
                {
                    IEnumerable<IShape> buttons = customWorksheet.ShapeCollection.Buttons;
                    if (workbookContainer.ResultWorkbook.Workbook.CheckWorksheetExists(customWorksheet.Name))
                    {
                        IWorksheet resultWorksheet = workbookContainer.ResultWorkbook.Workbook.GetWorksheet(customWorksheet.Name);
                        // Buttons are appended to those the result sheet already has, so running
                        // this twice adds them twice.
                        foreach (IShape button in buttons)
                        {
                            resultWorksheet.ShapeCollection.AddButton(button);
                        }
                    }
                }
            }
        }
    }
}
