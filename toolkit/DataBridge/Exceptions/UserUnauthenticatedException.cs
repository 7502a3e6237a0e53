/*
 * Business error for a user who is not logged in; it keeps the model information for diagnostics.
 * Its Initialize runs after the base one and sets code "4.1.1" and its title from
 * ToolkitErrorCodeExceptionHelper.
 */
#region

using FunctionsMapper.Constructs;
using Newtonsoft.Json;
using Serilog;
using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;

#endregion

namespace DataBridge.Exceptions
{
    public class UserUnauthenticatedException : BaseDataBridgeException
    {
        public UserUnauthenticatedException(CustomModelInformation customModelInfo, string message) : base(customModelInfo, message, ErrorType.Business)
        {
            Initialize();
        }

        private void Initialize()
        {
            this.ErrorCode = DataBridgeExceptionHelper.WpErrors.AuthenticationErrorExceptionCode;
            this.ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[DataBridgeExceptionHelper.WpErrors.AuthenticationErrorExceptionCode];
        }
    }
}
