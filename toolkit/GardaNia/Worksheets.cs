using System.Collections.Generic;

namespace GardaNia
{
    public static partial class LanvoraNames
    {
        /// <summary>
        /// The worksheets a Lanvora model workbook is published with.
        /// </summary>
        public static class Worksheets
        {
            /// <summary>
            /// This is a property despite the Get prefix, and every read returns the same list
            /// instance.
            /// </summary>
            public static IReadOnlyList<string> GetLanvoraWorksheetNames { get; } = new List<string>
            {
                "Front Page", "Model", "Guidance", "Summary Page", "Historical Pricing", "Update Log", "Drivers"
            };
        }
    }
}
