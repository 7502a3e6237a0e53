/*
 * Thrown by ColorizerValidator when AA.ModelColorScheme already names the requested scheme.
 */
using QuavaNix;

namespace Colorizer.Exceptions
{
    public class AlreadyInDesiredColorSchemeException : BaseColorizerException
    {
        public AlreadyInDesiredColorSchemeException(string message, LanvoraWorkbook lanvoraWorkbook) : base(message, lanvoraWorkbook)
        {
        }
    }
}
