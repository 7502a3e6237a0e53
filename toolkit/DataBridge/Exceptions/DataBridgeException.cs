/*
 * Defines the base data bridge exception, which can carry the CustomModelInformation of the failed
 * run for diagnostics, and a helper of error-code constants and titles. Every constructor calls
 * Initialize, which sets the generic "1.1.0" code and looks its title up in
 * ToolkitErrorCodeExceptionHelper.ErrorTitles. Subclass constructors run afterwards and overwrite
 * both values with their own codes.
 */
#region

using System;
using System.Collections.Generic;
using FunctionsMapper.Constructs;
using ToolkitUtilities;
using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;
using ToolkitUtilities.MDS;

#endregion

namespace DataBridge.Exceptions
{
    public class BaseDataBridgeException : BaseWebHostClientException
    {
        /// <summary>
        /// This is null when a constructor without a model is used, and diagnostics then give an
        /// empty string.
        /// </summary>
        public CustomModelInformation CustomModelInfo { get; set; }

        public BaseDataBridgeException(string message, Exception inner) : base(message, inner)
        {
            Initialize();
        }

        public BaseDataBridgeException(CustomModelInformation customModelInfo, string message, ErrorType errorType, Exception inner = null) : base(message, errorType, inner)
        {
            this.CustomModelInfo = customModelInfo;
            Initialize();
        }

        public BaseDataBridgeException(CustomModelInformation customModelInfo, string message, Exception inner) : base(message, inner)
        {
            this.CustomModelInfo = customModelInfo;
            Initialize();
        }

        private void Initialize()
        {
            // This runs before any subclass constructor body, so derived exceptions replace this
            // code and title later.
            this.ErrorCode = DataBridgeExceptionHelper.UnhandledCodes.BaseErrorExceptionCode;
            this.ErrorTitle = ToolkitErrorCodeExceptionHelper.ErrorTitles[DataBridgeExceptionHelper.UnhandledCodes.BaseErrorExceptionCode];
        }

        public override string GenerateDiagnosticsString()
        {
            // Forcing the ToString() to allow mocking its functionality
            return CustomModelInfo != null ? CustomModelInfo.ToString() : string.Empty;
        }
    }

    public class DataBridgeExceptionHelper
    {
        /// <summary>
        /// Maps each code string to its title; its keys match the constants in the nested classes
        /// below.
        /// </summary>
        public static readonly Dictionary<string, string> ErrorTitles = new Dictionary<string, string>
        {
            {"1.1.0", "Uncategorized"},
            {"4.1.1", "Not Logged In"},
            {"1.3", "Not Authorized"},
            {"1.7", "Support Email Failed"},
            { "2.2.1", "Incorrect Period Format" },
            { "2.2.4", "Insufficient Historical Data" },
        };

        public static class UnhandledCodes
        {
            public const string BaseErrorExceptionCode = "1.1.0";
        }

        public static class WpErrors
        {
            public const string AuthenticationErrorExceptionCode = "4.1.1";
            public const string AuthorizationErrorExceptionCode = "1.3";
        }

        public static class EmailErrors
        {
            public const string SupportEmailFailedExceptionCode = "1.7";
        }

        public static string CommonSupportMessage => "An unexpected error occurred during the update, and it was not completed.";

        /// <summary>
        /// A static version of the instance override; it also returns an empty string when the
        /// exception itself is null.
        /// </summary>
        public static string GenerateDiagnosticsString(BaseDataBridgeException ex)
        {
            if (ex == null) return string.Empty;
            return ex.CustomModelInfo?.ToString() ?? string.Empty;
        }

        public static class InvalidProperties
        {
            public const string IncorrectPeriodFormatExceptionCode = "2.2.1";
            public const string InsufficientBacktestPeriodsException = "2.2.4";
        }
    }
}
