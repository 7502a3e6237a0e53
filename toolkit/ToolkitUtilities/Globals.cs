/*
 * Holds one identifier, generated on first use of the class and kept for the rest of the run, that
 * tags the current toolkit session.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities
{
    [ExcludeFromCodeCoverage]
    public class Globals
    {
        static Globals()
        {
            ToolkitSessionId = Guid.NewGuid();
        }

        public static readonly Guid ToolkitSessionId;
    }
}
