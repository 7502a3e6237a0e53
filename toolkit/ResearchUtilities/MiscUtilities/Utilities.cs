/*
 * Holds the default source-file folder, SourceFiles on the current user's desktop, and a check for
 * tickers ending in US.
 */
using System;
using System.IO;

namespace ResearchUtilities.MiscUtilities
{
    public class Utilities
    {
        public static readonly string DefaultSourceFileFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "SourceFiles");

        public static bool IsUsBloombergTicker(string bloombergTicker)
        {
            // Null gives false, and the ending matches in any case, e.g. "XYZ us".
            return bloombergTicker != null && bloombergTicker.ToUpper().EndsWith("US");
        }
    }
}
