namespace GardaNia
{
    public static partial class LanvoraNames
    {
        /// <summary>
        /// A section of a standard worksheet: the row name of its section header row (Name) and the short form used in company specific row names (ShortName).
        /// </summary>
        public class SectionHeader
        {
            /// <summary>
            /// identifierName is stored as ShortName, e.g. OS for MO_Section_OperatingStats.
            /// </summary>
            public SectionHeader(string name, string identifierName)
            {
                Name = name;
                ShortName = identifierName;
            }

            public string Name { get; }

            public string ShortName { get; }
        }
    }
}
