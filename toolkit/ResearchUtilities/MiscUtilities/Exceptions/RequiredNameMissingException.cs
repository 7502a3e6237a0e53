/*
 * An exception that lists every missing defined name in one comma-separated message. The
 * single-name constructor wraps its name in a one-item array and passes it to the list
 * constructor.
 */
using System;
using System.Collections.Generic;

namespace ResearchUtilities.MiscUtilities.Exceptions
{
    public class RequiredNameMissingException: Exception
    {
        public RequiredNameMissingException(string name):this(new []{name})
        {
        }
        
        public RequiredNameMissingException(IEnumerable<string> names) :base($"Missing Names: {string.Join(", ", names)}")
        {
        }
    }
}
