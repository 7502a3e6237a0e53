/*
 * Serializable snapshot of a range, holding its worksheet and address text. Location joins the two
 * with "!", so worksheet "[Model.xlsx]Sheet1" and address "B5" give "[Model.xlsx]Sheet1!B5";
 * Json.NET rebuilds it through the parameterless constructor.
 */
using Newtonsoft.Json;
using XlInterface;

namespace ResearchUtilities.LightXl
{
    public class LightRange : ILightXlObject
    {
        [JsonConstructor()]
        public LightRange() { }

        public LightRange(IRange range)
        {
            Worksheet = new LightWorksheet(range.Worksheet);
            Address = range.GetAddress();
        }

        public LightWorksheet Worksheet { get; set; }

        public string Address { get; set; }

        public string Location { get => $"{Worksheet?.Location}!{Address}"; }

        public override string ToString()
        {
            return Location;
        }
    }
}
