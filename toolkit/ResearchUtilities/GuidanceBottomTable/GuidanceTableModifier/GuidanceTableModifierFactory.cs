/*
 * Picks the modifier subclass for the model's period layout; returns null when the workbook has no
 * GD_Item_Name range and throws for any other layout.
 */
using System;
using QuavaNix;
using QuavaNix.ColumnManagement.Constants;
using ResearchUtilities.MiscUtilities.ExtensionMethods;

namespace ResearchUtilities.GuidanceBottomTable.GuidanceTableModifier
{
    public class GuidanceTableModifierFactory
    {
        public IGuidanceTableModifier GetGuidanceTableModifier(LanvoraWorkbook lanvoraWorkbook)
        {
            PeriodLayout periodLayout = lanvoraWorkbook.Model.ColumnManager.PeriodLayout;

            // Callers must handle null here, since no modifier is built without guidance item
            // names.
            if (lanvoraWorkbook.Workbook.GetRangeByName("GD_Item_Name") == null)
                return null;

            IGuidanceTableModifier guidanceTableModifier;
            switch (periodLayout)
            {
                case PeriodLayout.Quarterly:
                    guidanceTableModifier = new QfyGuidanceTableModifier(lanvoraWorkbook);
                    break;
                case PeriodLayout.HalfYearly:
                    guidanceTableModifier = new HfyGuidanceTableModifier(lanvoraWorkbook);
                    break;
                case PeriodLayout.QuarterlyHalfYearly:
                    guidanceTableModifier = new QhfyGuidanceTableModifier(lanvoraWorkbook);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return guidanceTableModifier;
        }
    }
}
