/*
 * Builds plain-text support blocks of "name: value" lines, one describing a workbook file and one
 * describing the formulas add-in session. Each method fills a StringBuilder through a local
 * helper. If reading the data throws, the method appends a single line with the exception message
 * instead of failing, so callers always get a string back.
 */
using System;
using System.Text;
using QuavaNix;
using ToolkitUtilities;
using ToolkitUtilities.AddinCommunication;

namespace LandeZo
{
    public static class ContactFormSupportInformation
    {
        public static string GetWorkbookInformation(string workbookName, bool formatForOfficeAddinEmail = false)
        {
            var workbookInfo = new StringBuilder("Workbook Information:" + Environment.NewLine + Environment.NewLine);

            // When formatForOfficeAddinEmail is true, each line gets four leading spaces, e.g. "
            // Model Version: <value>"; the header line is never indented.
            void AddInformation(string name, string value)
            {
                //Adding extra column to workbook support information str for easier parsing and formatting
                if (formatForOfficeAddinEmail)
                {
                    workbookInfo.Append("    ");
                }

                workbookInfo.Append(name + ": " + value + Environment.NewLine);
            }

            // Lines added before a failure stay in the result; if opening the file throws, only
            // the header and the exception line are returned.
            try
            {
                var workbook = new LanvoraWorkbook(new Aspose.Workbook(workbookName));

                AddInformation("Company Name", workbook.Meta.CompanyName);
                AddInformation("CSIN", workbook.Meta.Csin);
                AddInformation("Model Version", workbook.Meta.ModelVersion);
                AddInformation("Period Order", workbook.PeriodOrderType());
                AddInformation("Drivers Worksheet", workbook.HasDriversWorksheet() ? "Yes" : "No");
                AddInformation("Model Color Scheme", workbook.ModelColorScheme());
            }
            catch (Exception e)
            {
                AddInformation("Could not load workbook as a Lanvora Workbook. Exception", e.Message);
            }

            return workbookInfo.ToString();
        }

        public static string GetFunctionsAddinInformation(FunctionsAddinSupportInfo functionsInfo)
        {
            var addinInfo = new StringBuilder();

            void AddinInformation(string name, string value)
            {
                addinInfo.Append(name + ": " + value + Environment.NewLine);
            }

            // A null functionsInfo throws on the first property read and is reported as the
            // exception line; unlike the workbook block, this one has no header.
            try
            {
                AddinInformation("Source", functionsInfo.Source);
                AddinInformation("User Email", functionsInfo.UserEmail);
                AddinInformation("User ID", functionsInfo.UserId);
                AddinInformation("Session ID", functionsInfo.SessionId);
            }
            catch (Exception e)
            {
                AddinInformation("Could not get information from Dravovo formulas addin. Exception", e.Message);
            }

            return addinInfo.ToString();
        }
    }
}
