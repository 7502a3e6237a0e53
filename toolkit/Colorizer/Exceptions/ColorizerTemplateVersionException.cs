/*
 * Thrown when AA.TemplateVersion is missing or lower than the validator's minimum.
 */
using QuavaNix;

namespace Colorizer.Exceptions
{
    public class ColorizerTemplateVersionException : BaseColorizerException
    {
        public ColorizerTemplateVersionException(string message, LanvoraWorkbook lanvoraWorkbook) : base(message, lanvoraWorkbook)
        {
        }
    }
}
