/*
 * Serializable snapshot of a workbook name, holding the workbook, identifier and refers-to text
 * taken from an IName. Location renders as "[Book]Identifier", and a missing workbook gives
 * "[]Identifier"; Json.NET rebuilds it through the parameterless constructor.
 */
using Newtonsoft.Json;
using XlInterface;

namespace ResearchUtilities.LightXl
{
    public class LightName : ILightXlObject
    {
        [JsonConstructor()]
        public LightName() { }

        public LightName(IName name)
        {
            Workbook = new LightWorkbook(name.Workbook);
            Identifier = name.Identifier;
            RefersTo = name.RefersTo;
        }

        public LightWorkbook Workbook { get; set; }

        public string Identifier { get; set; }

        public string RefersTo { get; set; }

        public string Location { get => $"[{Workbook?.WorkbookName}]{Identifier}"; }

        public override string ToString()
        {
            return Location;
        }
    }
}
