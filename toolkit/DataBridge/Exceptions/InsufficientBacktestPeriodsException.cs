/*
 * Validation error for too few back-test periods, raised with no model attached. Its own
 * Initialize runs after the base one and replaces the generic code with "2.2.4" and the matching
 * title.
 */
#region

using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;

#endregion

namespace DataBridge.Exceptions
{
    public class InsufficientBacktestPeriodsException : BaseDataBridgeException
    {
        public InsufficientBacktestPeriodsException(string message) : base(null, message, ErrorType.Validation)
        {
            Initialize();
        }

        private void Initialize()
        {
            this.ErrorCode = DataBridgeExceptionHelper.InvalidProperties.InsufficientBacktestPeriodsException;
            this.ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[DataBridgeExceptionHelper.InvalidProperties.InsufficientBacktestPeriodsException];
        }
    }
}
