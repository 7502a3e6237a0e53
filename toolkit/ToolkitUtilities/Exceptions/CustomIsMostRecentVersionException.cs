/*
 * Carries a company name, ticker and model version along with the message, each set once in the
 * constructor; the constructor takes ticker before modelVersion.
 */
using System.Diagnostics.CodeAnalysis;
namespace ToolkitUtilities.Exceptions
{
    [ExcludeFromCodeCoverage]
    public class CustomIsMostRecentVersionException : BaseToolkitException
    {
        public string CompanyName { get; }
        public string ModelVersion { get; }
        public string Ticker { get; }

        public CustomIsMostRecentVersionException(string message, string companyName, string ticker, string modelVersion) : base(message)
        {
            this.CompanyName = companyName;
            this.ModelVersion = modelVersion;
            this.Ticker = ticker;
        }
    }
}
