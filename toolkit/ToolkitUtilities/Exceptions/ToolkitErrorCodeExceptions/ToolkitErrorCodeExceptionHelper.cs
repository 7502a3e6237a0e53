/*
 * Holds the shared text used by the toolkit's error-code exceptions. Each exception constructor in
 * this namespace assigns a dotted code string and then reads that code's title from ErrorTitles,
 * so this table and those constructors have to agree.
 */
using System.Collections.Generic;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    public static class ToolkitErrorCodeExceptionHelper
    {
        /// <summary>
        /// The text begins with a space so it can be appended directly after another sentence.
        /// </summary>
        public static string CommonSupportMessage => " An unexpected error occurred, and the operation was not completed. Please contact Support for assistance.";

        /// <summary>
        /// Keys are matched as exact strings, so "4.4.2" and "4.4.29" are separate entries and
        /// there is no numeric ordering. Adding a new exception code means adding its entry here
        /// first; otherwise the dictionary indexer in that exception's constructor throws
        /// KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<string, string> ErrorTitles = new Dictionary<string, string>
        {
            { "1.1.0", "Uncategorized" },
            { "2.2.1", "Incorrect Period Format" },
            { "2.2.3", "Mismatched Periods" },
            { "2.2.4", "Insufficient Historical Data" },
            { "2.2.5", "Missing Historical Period" },
            { "2.3.0", "Incompatible Data Table" },
            { "2.4.0", "Out Of Date Workbook" },
            { "2.6.0", "Inconsistent Period Layout" },
            { "2.7.0", "Required Names Missing" },
            { "3.1.0", "Variance Report Failure" },
            { "3.2.0", "Could Not Save Download" },
            { "4.1.0", "Web Portal Error" },
            { "4.1.1", "Not Logged In" },
            { "4.1.2", "Forbidden" },
            { "4.2.0", "New Model Not Available" },
            { "4.3.0", "Original Model Not Available" },
            { "4.4.0", "File Download Error" },
            { "4.4.1", "Resource Not Found" },
            { "4.4.2", "Unauthorized" },
            { "4.4.3", "Invalid Requested Variant" },
            { "4.4.29", "Download Limit Exceeded" },
            { "4.5.1", "Not Authorized" },
        };
    }
}
