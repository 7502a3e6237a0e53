using Newtonsoft.Json;
using QuavaNix.Constructs;
using XlInterface;

namespace QuavaNix
{
    /// <summary>
    /// The workbook's metadata (time series and their LTM eligibility), kept as JSON in the workbook's custom XML part "Metadata".
    /// </summary>
    public class WorkbookMetadata
    {
        public const string CustomXmlName = "Metadata";

        private readonly IWorkbook workbook;

        public WorkbookMetadata(IWorkbook workbook)
        {
            this.workbook = workbook;
        }

        public Metadata GetMetadata()
        {
            var json = workbook.GetCustomXMLData(CustomXmlName);
            // A missing or empty part gives null, not an empty Metadata.
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<Metadata>(json);
        }

        public void AddOrUpdate(Metadata metadata)
        {
            // Removing the part first keeps a single "Metadata" part instead of adding a duplicate
            // next to the old one.
            workbook.RemoveCustomXMLData(CustomXmlName);
            workbook.AddCustomXMLData(CustomXmlName, JsonConvert.SerializeObject(metadata));
        }
    }
}
