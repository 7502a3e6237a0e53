/*
 * Plain holder for a row's name, its column-A description, its section's name and description, its
 * worksheet name and free-form notes.
 */
namespace ModelModification.RowDefinitions
{
    public class RowNameProperties
    {
        public string RowName { get; set; }
        public string RowColumnADescription { get; set; }
        public string SectionRowName { get; set; }
        public string SectionDescription { get; set; }
        public string WorksheetName { get; set; }
        public string Notes { get; set; }

        public RowNameProperties(){}

        /// <summary>
        /// Notes is not set here and stays null until it is assigned.
        /// </summary>
        public RowNameProperties(string rowName, string rowColumnADescription, string sectionRowName,
            string sectionDescription, string worksheetName)
        {
            RowName = rowName;
            RowColumnADescription = rowColumnADescription;
            SectionRowName = sectionRowName;
            SectionDescription = sectionDescription;
            WorksheetName = worksheetName;
        }
    }
}
