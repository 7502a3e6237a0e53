/*
 * Bundles an identifier, a worksheet name, the range it refers to and an override-existing flag;
 * the constructor sets all four, and each property stays publicly settable.
 */
using XlInterface;

namespace DataBridge
{
    internal class NameStructure
    {
        public string Identifier { get; set; }

        public string WorksheetName { get; set; }

        public IRange RefersTo  { get; set; }
        
        public bool OverrideExisting { get; set; }

        public NameStructure(string identifier, string worksheetName, IRange refersTo, bool overrideExisting)
        {
            Identifier = identifier;
            WorksheetName = worksheetName;
            RefersTo = refersTo;
            OverrideExisting = overrideExisting;
        }
    }
}
