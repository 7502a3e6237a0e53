/*
 * Thrown when a named range that the format boundary depends on is absent.
 */
using QuavaNix;

namespace Colorizer.Exceptions
{
    public class RequiredNameDoesntExistException : BaseColorizerException
    {
        public RequiredNameDoesntExistException(string message, LanvoraWorkbook lanvoraWorkbook) : base(message, lanvoraWorkbook)
        {
        }
    }
}
