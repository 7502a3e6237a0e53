namespace GardaNia
{
    public static partial class LanvoraNames
    {
        /// <summary>
        /// Workbook-scoped names of the Model worksheet's structure rows.
        /// </summary>
        public static class ModelStructure
        {
            public static class NamedRange
            {
                /// <summary>
                /// Follows the MO_ prefix that RowStartComponents.Model gives Model worksheet row
                /// names.
                /// </summary>
                public const string MO_Common_FPDays = "MO_Common_FPDays";
            }
        }
    }
}
