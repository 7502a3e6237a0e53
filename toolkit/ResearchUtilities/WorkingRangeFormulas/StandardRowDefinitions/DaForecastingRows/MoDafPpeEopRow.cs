/*
 * Defines the end-of-period PPE row as a same-column reference to the MO_BS_PPE row for every
 * column, through one base formula.
 */
using System;
using System.Collections.Generic;
using QuavaNix;
using QuavaNix.Construct;
using ResearchUtilities.WorkingRangeFormulas.Constructs;
using ModelModification;
using ModelModification.WorkingRangeFormulas;

namespace ResearchUtilities.WorkingRangeFormulas.StandardRowDefinitions.DaForecastingRows {
    public class MoDafPpeEopRow : WorkingRangeFormula {
        protected override Func<LanvoraWorkbook, int, string> BaseFormula {
            get { return TemplateModificationTools.SameColumnReferenceFormulaCreator("MO_BS_PPE", true); }
        }

        protected override List<string> RequiredNames {
            // Returns an empty list, so nothing is listed as a required name here.
            get { return new List<string>(); }
        }
    }
}
