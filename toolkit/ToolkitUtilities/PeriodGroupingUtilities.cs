/*
 * Maps a period layout, given either as the PeriodLayout enum or as a one-letter string, to the
 * number of sub-year periods that make up one group. Quarter and half-year counts are read from
 * the workbook extension SubyearTypes constants. Any other value throws ArgumentException.
 */
using System;
using QuavaNix;
using QuavaNix.ColumnManagement.Constants;

namespace ToolkitUtilities
{
    public static class PeriodGroupingUtilities
    {
        public static int GetSubyearsInGroup(PeriodLayout periodLayout)
        {
            int subyearsInGroup;
            switch(periodLayout)
            {
                case PeriodLayout.Q:
                    subyearsInGroup = QuavaNix.LanvoraWorkbookExtensions.SubyearTypes.Quarters.NumberOfPeriods;
                    break;
                case PeriodLayout.H:
                    subyearsInGroup = QuavaNix.LanvoraWorkbookExtensions.SubyearTypes.HalfYears.NumberOfPeriods;
                    break;
                case PeriodLayout.Y:
                    // Y uses a fixed count instead of a library constant. The string overload has
                    // no "Y" case, so "Y" throws there.
                    subyearsInGroup = 6;
                    break;
                default:
                    throw new ArgumentException("The Period Layout of the workbook is not supported.");
            }

            return subyearsInGroup;
        }

        public static int GetSubyearsInGroup(string periodType) 
        {
            // The match is exact and case-sensitive, so "q" or " Q" throws ArgumentException.
            switch(periodType)
            {
                case "Q":
                    return QuavaNix.LanvoraWorkbookExtensions.SubyearTypes.Quarters.NumberOfPeriods;
                case "H":
                    return QuavaNix.LanvoraWorkbookExtensions.SubyearTypes.HalfYears.NumberOfPeriods;
                default:
                    throw new ArgumentException("The Period Type of the column is not supported.");
            }
        }
    }
}
