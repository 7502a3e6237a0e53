/*
 * Finds the identifier to use for a worksheet cell by looking up the names registered for its row.
 * It prefers the company-specific name and otherwise falls back to the first of the other names.
 */
using ResearchUtilities.Enums;
using QuavaNix;
using ResearchUtilities.Logging;
using XlInterface;

namespace ResearchUtilities.DatabaseInteractions.ModelCheckLogging
{
    public class FalsePositiveLogFormat
    {
        public static string GetCompanySpecificName(IRange cell, LanvoraWorkbook lanvoraWorkbook)
        {
            // A null cell, or a cell outside a standard worksheet, returns null before the names
            // manager is consulted.
            if (cell == null || lanvoraWorkbook.GetStandardWorksheetByRange(cell) == null)
            { return null; }

            var bestMatchCompanySpecificNames = 
                lanvoraWorkbook.NamesManager.WorksheetNamesManagers[cell.Worksheet.Name].GetRowNamesByRow(cell.Row);

            if (bestMatchCompanySpecificNames != null)
            {
                if (bestMatchCompanySpecificNames.CompanySpecific != null)
                {
                    return bestMatchCompanySpecificNames.CompanySpecific.Identifier;
                }
                else if (bestMatchCompanySpecificNames.OtherNames.Count > 0)
                {
                    return bestMatchCompanySpecificNames.OtherNames[0].Identifier;
                }
            }

            // Also reached when the row has names but neither a company-specific one nor any
            // other.
            return null;
        }
    }


}
