/*
 * Colorizer exception that carries only a message and no workbook.
 */
namespace Colorizer.Exceptions
{
    public class InvalidColorizerPropertiesException : BaseColorizerException
    {
        public InvalidColorizerPropertiesException(string message) : base(message)
        {
        }
    }
}
