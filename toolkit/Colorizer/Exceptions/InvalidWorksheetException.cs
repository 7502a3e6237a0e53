/*
 * Thrown when a standard worksheet's type has no first-row name.
 */
using QuavaNix;

namespace Colorizer.Exceptions
{
    public class InvalidWorksheetException : BaseColorizerException
    {
        public InvalidWorksheetException(string message, LanvoraWorkbook lanvoraWorkbook) : base(message, lanvoraWorkbook)
        {
        }
    }
}
