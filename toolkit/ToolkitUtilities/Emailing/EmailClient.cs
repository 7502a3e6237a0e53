/*
 * Builds plain-text e-mails to a support mailbox and sends them through the e-mail library. An
 * e-mail is either a support request, which can carry the workbook, or a model update request.
 * Both kinds start with lines naming the user and the application. Both then go through one send
 * routine that catches every failure, shows the user a dialog with the outcome, and returns
 * whether the mail went.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using MdsRequests.Auth.App;
using ResearchUtilities.EmailTools;
using Serilog;
using ToolkitUtilities.UIServiceInterfaces;

namespace ToolkitUtilities.Emailing
{
    /// <summary>
    /// Sends the toolkit's e-mails to Support (support requests with the workbook, model update requests)
    /// and tells the user whether they went.
    /// </summary>
    public class EmailClient : IEmailClient
    {
        private const string EmailServerToken = "LANVORA_TOOLKIT_EMAIL_SERVER_TOKEN";
        private const string SenderAddress = "toolkit@lanvora.example";
        private const string SupportAddress = "support@lanvora.example";
        private const string DialogCaption = "Contact Support";

        private readonly IUIService uiService;
        private readonly ILogger logger;
        private readonly UserProfile userProfile;
        private readonly string applicationName;
        private readonly string applicationVersion;
        private readonly string supportEmailRecipients;
        private readonly ApplicationType applicationType;

        public EmailClient(IUIService uiService, ILogger logger, UserProfile userProfile, string applicationName, string applicationVersion,
            string supportEmailRecipients = null, ApplicationType applicationType = ApplicationType.DravovoToolkitAddIn)
        {
            this.uiService = uiService;
            this.logger = logger;
            this.userProfile = userProfile;
            this.applicationName = applicationName;
            this.applicationVersion = applicationVersion;
            // A null recipient list falls back to the built-in support address.
            this.supportEmailRecipients = supportEmailRecipients ?? SupportAddress;
            this.applicationType = applicationType;
        }

        public async Task<bool> TrySendSupportEmail(string diagnosticsString, Exception exception, string errorDescription, bool attachWorkbook, string workbookPath)
        {
            var body = new StringBuilder(UserAndApplicationLines());
            body.AppendLine($"Issue: {errorDescription}");
            body.AppendLine($"Workbook: {workbookPath}");
            body.AppendLine();
            body.AppendLine(diagnosticsString);
            // A null exception adds just an empty line.
            body.AppendLine(exception?.ToString());

            // The workbook path always appears in the body, but the file is attached only when
            // attachWorkbook is set.
            return await TrySend($"{applicationName} support request from {userProfile?.Email}", body.ToString(), attachWorkbook ? workbookPath : null);
        }

        public async Task<bool> TrySendModelUpdateRequestEmail(string companyName, string ticker, string modelVersion)
        {
            var body = new StringBuilder(UserAndApplicationLines());
            body.AppendLine($"Model update requested for {companyName} ({ticker}), model version {modelVersion}.");

            return await TrySend($"Model update request: {companyName} ({ticker})", body.ToString(), null);
        }

        private string UserAndApplicationLines()
        {
            // A null profile leaves the user fields blank rather than failing.
            return $"User: {userProfile?.FirstName} {userProfile?.LastName} <{userProfile?.Email}>, company {userProfile?.CompanyName}{Environment.NewLine}" +
                   $"Application: {applicationName} {applicationVersion} ({applicationType}){Environment.NewLine}";
        }

        private async Task<bool> TrySend(string subject, string body, string workbookPath)
        {
            bool sent;
            try
            {
                var email = new LanvoraEmail(supportEmailRecipients, SenderAddress, subject, body, applicationType.ToString(), userProfile?.Email);
                // A path that is empty or not on disk sends the mail without an attachment and
                // without any warning.
                if (!string.IsNullOrEmpty(workbookPath) && File.Exists(workbookPath))
                {
                    email.AttachExcelFile(workbookPath, Path.GetFileName(workbookPath));
                }

                // The library's own result decides success, and a false result also gets the
                // failure dialog.
                sent = await new LanvoraEmailClient(EmailServerToken).SendMailAsync(email);
            }
            catch (Exception e)
            {
                logger.Error(e, "Sending the e-mail to Support failed");
                // Failures in building the mail, attaching the file or sending are all logged and
                // reported as not sent.
                sent = false;
            }

            // The dialog is awaited before returning, for both outcomes; the failure text names
            // the built-in address even when other recipients were configured.
            await uiService.ShowModalDialogAsync(DialogCaption,
                sent ? "Your e-mail was sent to Support." : $"The e-mail to Support could not be sent. Please write to {SupportAddress}.",
                sent ? DialogIcon.Information : DialogIcon.Error);
            return sent;
        }
    }
}
