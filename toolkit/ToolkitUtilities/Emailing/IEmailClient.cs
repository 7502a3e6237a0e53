/*
 * Sends support and model update e-mails; each call returns true only when the mail was sent.
 */
using System;
using System.Threading.Tasks;

namespace ToolkitUtilities.Emailing
{
    public interface IEmailClient
    {
        Task<bool> TrySendSupportEmail(string diagnosticsString, Exception exception, string errorDescription, bool attachWorkbook, string workbookPath);

        Task<bool> TrySendModelUpdateRequestEmail(string companyName, string ticker, string modelVersion);
    }
}
