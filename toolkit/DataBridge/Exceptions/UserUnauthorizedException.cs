/*
 * Business error that keeps the model information for diagnostics. Its Initialize writes the
 * literal "4.5.1" code directly, not a helper constant, and reads the title from
 * ToolkitErrorCodeExceptionHelper.
 */
#region

using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;

#endregion

namespace DataBridge.Exceptions
{
    public class UserUnauthorizedException : BaseDataBridgeException
    {
        public UserUnauthorizedException(FunctionsMapper.Constructs.CustomModelInformation customModelInfo, string message) : base(customModelInfo, message, ErrorType.Business)
        {
            Initialize();
        }

        private void Initialize()
        {
            this.ErrorCode = "4.5.1";
            this.ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles["4.5.1"];
        }
    }
}
