/*
 * Fails a workbook that contains a macro or any form control, and marks the result as not fixable.
 * The constructor builds a separate workbook object from the active workbook's FullName path. Run
 * reads the macro flag, then scans each worksheet's shapes against a list of control types and
 * checks the sheet's button collection. Both findings are stored in fields, and
 * createFailedCheckDescription reads those fields afterwards to choose its wording.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using XlInterface;
using Worksheet = Aspose.Worksheet;
using Workbook = Aspose.Workbook;
using ShapeCollection = Aspose.ShapeCollection;

namespace ToolkitCompatibilityChecks.Checks
{
    public class MacrosAndFormControlsCheck : ICompatibilityCheck
    {
        private readonly Workbook workbook;
        private bool containsMacro;
        private bool containsFormControls;

        /// <summary>
        /// Shapes are matched by exact runtime type through Contains(shape.GetType()), so a type
        /// derived from one of these entries would not match.
        /// </summary>
        private List<Type> formControls = new List<Type>()
        {
            typeof(ComboBox),
            typeof(CheckBox),
            typeof(Spinner),
            typeof(ListBox),
            typeof(RadioButton),
            typeof(GroupBox),
            typeof(Label),
            typeof(ScrollBar),
            typeof(Aspose.Cells.Drawing.TextBox)
        };

        public string CheckName => "Macros and Form Controls Check";
        
        private readonly string passDescription = "There are no macros or form controls included in your custom workbook.";
        
        public MacrosAndFormControlsCheck(IWorkbook activeWorkbook)
        {
            // Rather than wrapping the instance passed in, a new workbook object is constructed
            // from the file path held in FullName.
            workbook = new Workbook(activeWorkbook.FullName);
        }

        public CompatibilityCheckResult Run()
        {
            containsMacro = workbook.Self.HasMacro;

            foreach (IWorksheet worksheet in workbook.GetWorksheets())
            {
                ShapeCollection shapeCollection = (ShapeCollection)((Worksheet)worksheet).ShapeCollection;
                foreach (Shape shape in shapeCollection.Self)
                {
                    if (formControls.Contains(shape.GetType()))
                    {
                        containsFormControls = true;
                        // This break leaves only the shape loop. The button check for the current
                        // sheet still runs afterwards.
                        break;
                    }
                }

                // Buttons are checked apart from the shape type list. Finding any button ends the
                // scan over the remaining worksheets, because one control is enough to fail.
                if (shapeCollection.Buttons.Any())
                {
                    containsFormControls = true;
                    break;
                }
            }

            var checkPassed = !containsMacro && !containsFormControls;

            return new CompatibilityCheckResult(
                CheckName,
                checkPassed
                    ? passDescription
                    : createFailedCheckDescription(),
                checkPassed,
                CompatibilityCheckResult.Fixable.No
            );
        }

        private string createFailedCheckDescription()
        {
            const string baseMessage = "There are {0} included in your custom workbook. The Updater does not support {0}. To update your workbook please remove all {0} or contact the Lanvora Support Team for help.";
            string formControlTypes;
            // This method is only reached on failure, so the final else means form controls alone.
            // The chosen phrase fills all three {0} placeholders; for example, macros alone give
            // "There are macros included ... please remove all macros ...".
            var macrosAndForms = containsMacro && containsFormControls;
            if (macrosAndForms)
                formControlTypes = "macros and form controls";
            else if (containsMacro)
                formControlTypes = "macros";
            else
                formControlTypes = "form controls";

            return string.Format(baseMessage, formControlTypes);
        }
    }
}
