/*
 * Serializable snapshot of a worksheet, holding its workbook and sheet name. Location renders as
 * "[Model.xlsx]Sheet1", or as "[]Sheet1" when the workbook is missing; Json.NET rebuilds it
 * through the parameterless constructor.
 */
using Newtonsoft.Json;
using XlInterface;

namespace ResearchUtilities.LightXl
{
    public class LightWorksheet : ILightXlObject
    {
        [JsonConstructor()]
        public LightWorksheet() { }

        public LightWorksheet(IWorksheet worksheet)
        {
            Workbook = new LightWorkbook(worksheet.Workbook);
            WorksheetName = worksheet.Name;
        }

        public LightWorkbook Workbook { get; set; }

        public string WorksheetName { get; set; }

        public string Location { get => $"[{Workbook?.WorkbookName}]{WorksheetName}"; }

        public override string ToString()
        {
            return Location;
        }
    }
}
