/*
 * Thrown when ColorizerMain has no formatting branch for the requested scheme.
 */
using QuavaNix;

namespace Colorizer.Exceptions
{
    public class InvalidColorSchemeException : BaseColorizerException
    {
        public InvalidColorSchemeException(string message, LanvoraWorkbook lanvoraWorkbook) : base(message, lanvoraWorkbook)
        {
        }
    }
}
