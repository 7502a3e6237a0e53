/*
 * Validation error for a badly formatted period header, raised with no model attached. Its
 * Initialize runs after the base one and replaces the generic code with "2.2.1" and its title.
 */
#region

using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;

#endregion

namespace DataBridge.Exceptions
{
    public class InvalidPeriodHeaderFormatException : BaseDataBridgeException
    {
        public InvalidPeriodHeaderFormatException(string message) : base(null, message, ErrorType.Validation)
        {
            Initialize();
        }

        private void Initialize()
        {
            this.ErrorCode = DataBridgeExceptionHelper.InvalidProperties.IncorrectPeriodFormatExceptionCode;
            this.ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[DataBridgeExceptionHelper.InvalidProperties.IncorrectPeriodFormatExceptionCode];
        }
    }
}
