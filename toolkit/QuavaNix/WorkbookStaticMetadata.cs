using Newtonsoft.Json.Linq;
using QuavaNix.Constructs;
using XlInterface;

namespace QuavaNix
{
    /// <summary>
    /// The workbook's static metadata (its origin), kept as JSON in the workbook's custom XML part "StaticMetadata".
    /// </summary>
    public class WorkbookStaticMetadata
    {
        public const string CustomXmlName = "StaticMetadata";

        private readonly IWorkbook workbook;

        public WorkbookStaticMetadata(IWorkbook workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>
        /// Whether the workbook's static metadata says it was made by Dravovo.
        /// </summary>
        public bool HasOriginDravovoMetadata()
        {
            var json = workbook.GetCustomXMLData(CustomXmlName);
            // A missing or empty part returns false without parsing. Otherwise the "origin" value
            // must equal the default StaticMetadata Origin.
            return !string.IsNullOrEmpty(json) && JObject.Parse(json).Value<string>("origin") == new StaticMetadata().Origin;
        }
    }
}
