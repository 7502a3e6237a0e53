/*
 * An exception whose message embeds the given name after a fixed "Required name missing" prefix.
 */
using System;

namespace ResearchUtilities.MiscUtilities.Exceptions
{
    public class RequiredSheetMissingException: Exception
    {
        public RequiredSheetMissingException(string name) :base($"Required name missing: {name}")
        {
        }
    }
}
