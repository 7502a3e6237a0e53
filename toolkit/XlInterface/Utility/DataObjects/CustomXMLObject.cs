namespace XlInterface.Utility.DataObjects
{
    /// <summary>A named value kept in a workbook's custom XML part.</summary>
    public class CustomXMLObject
    {
        /// <summary>
        /// Public get/set properties and the implicit parameterless constructor let XmlSerializer
        /// round-trip it.
        /// </summary>
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
