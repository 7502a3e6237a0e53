/*
 * Exception for an invalid fiscal period day. Its single message-only constructor always sets the
 * fixed code and title.
 */
namespace QuavaNix.Exceptions
{
    public class InvalidFiscalPeriodDayException : BaseLanvoraException
    {
        public InvalidFiscalPeriodDayException(string message) : base(message)
        {
            Initialize();
        }

        private void Initialize()
        {
            ErrorCode = ExceptionHelper.InvalidFiscalPeriodDayExceptionCode;
            ErrorTitle = ExceptionHelper.ErrorTitles[ExceptionHelper.InvalidFiscalPeriodDayExceptionCode];
        }
    }
}
