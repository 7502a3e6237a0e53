using System.Collections.Generic;

namespace FunctionsMapper.Constructs.XmlStore {
    /// <summary>
    /// The function mappings of a custom model, kept in the workbook as custom XML to restore them on the next run.
    /// </summary>
    public class FunctionMappingStore {
        public string LanvoraTicker { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// When true, saved rows are revalidated by the formula text in their named range.
        /// Otherwise they are revalidated by their saved values.
        /// </summary>
        public bool UpdateAsFormulas { get; set; }
        public List<MappedWorksheetData> WorksheetsResults { get; set; }
    }
}
