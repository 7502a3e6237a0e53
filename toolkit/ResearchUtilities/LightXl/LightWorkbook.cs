/*
 * Serializable snapshot of a workbook's name and full name. The JsonConstructor lets Json.NET
 * build an empty instance and fill the setters, and Location returns the short name.
 */
using Newtonsoft.Json;
using XlInterface;

namespace ResearchUtilities.LightXl
{
    public class LightWorkbook : ILightXlObject
    {
        [JsonConstructor()]
        public LightWorkbook() { }

        public LightWorkbook(IWorkbook workbook)
        {
            WorkbookName = workbook.Name;
            WorkbookFullName = workbook.FullName;
        }

        public string WorkbookName { get; set; }

        public string WorkbookFullName { get; set; }

        public string Location { get => WorkbookName; }

        public override string ToString()
        {
            return Location;
        }
    }
}
