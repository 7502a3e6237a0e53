/*
 * Turns the support contact cell of a worksheet into a styled email link. When M7 holds text,
 * SetFormat activates the sheet, selects and merges M7 to O7, and adds a mailto hyperlink unless
 * one already exists. It then sets the font size, background fill and link font colour.
 */
using GardaNia;
using System.Linq;
using XlInterface;

namespace ResearchUtilities.Format
{
    public class SupportEmailFormatter
    {
        public SupportEmailFormatter(IWorksheet worksheet)
        {
            Worksheet = worksheet;
        }

        public virtual IWorksheet Worksheet { get; }

        public virtual void SetFormat()
        {
            // Row 7, column 13 is M7; an empty or missing value leaves the sheet unchanged.
            if (!string.IsNullOrEmpty(Worksheet.GetCell(7, 13)?.Value?.ToString()))
            {
                IRange supportEmailCell = Worksheet.GetRange(7, 13, 7, 15);
                // The sheet is activated first because a range can only be selected on the active
                // sheet.
                supportEmailCell.Worksheet.Activate();
                supportEmailCell.Select();
                supportEmailCell.Merge();
                FormatSupportEmail(supportEmailCell);
                supportEmailCell.FontSize = 14;
                supportEmailCell.InteriorColor = ColorLibrary.LanvoraDefaultInterior.Background;
                supportEmailCell.FontColor = ColorLibrary.LanvoraDefaultFont.Hyperlink;
            }
        }

        private void FormatSupportEmail(IRange supportEmailCell)
        {
            // An existing hyperlink is kept, so repeated runs do not replace it.
            if (supportEmailCell.Hyperlink is null)
            {
                string emailAddress = @"support@northwind.example";
                // The subject and body are read from workbook named values for the company name,
                // ticker and model version.
                string subject = $"Northwind Support: {Worksheet.Workbook.GetValueByName("MO.CompanyName").ToString()} {Worksheet.Workbook.GetValueByName("MO.Ticker.Bloomberg").ToString()}";
                string leftMessage = $"Model Version: {Worksheet.Workbook.GetValueByName("UL.ModelVersion").ToString()}";
                string cellDescription = @"Click to directly email Northwind support";
                // The subject and the model version text become the mailto subject and body
                // parameters.
                string hyperlink = $@"mailto:{emailAddress}?subject={subject}&body={leftMessage}";

                supportEmailCell.AddHyperlink(hyperlink, cellDescription, emailAddress);
            }
        }

    }
}
