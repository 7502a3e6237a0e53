using System;
using System.Windows.Forms;
using Serilog;
using ToolkitUtilities.Emailing;

namespace LandeZo
{
    /// <summary>
    /// The "contact support" window: the user writes a message (which may start with a text the caller adds), and Send
    /// mails it to Lanvora Support with the workbook's name.
    /// </summary>
    public class ContactForm : Form
    {
        private readonly EmailClient emailClient;
        private readonly string workbookFullName;
        private readonly ILogger logger;
        private readonly TextBox messageBox = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };

        public ContactForm(EmailClient emailClient, string workbookFullName, ILogger logger)
        {
            this.emailClient = emailClient;
            this.workbookFullName = workbookFullName;
            this.logger = logger;

            Text = "Contact Lanvora Support";
            Width = 480;
            Height = 320;
            var sendButton = new Button { Text = "Send", Dock = DockStyle.Bottom };
            sendButton.Click += SendButton_Click;
            Controls.Add(messageBox);
            Controls.Add(sendButton);
        }

        public void AddMessage(string message)
        {
            messageBox.AppendText(message);
        }

        private async void SendButton_Click(object sender, EventArgs e)
        {
            try
            {
                var diagnostics = messageBox.Text + Environment.NewLine + Environment.NewLine + "Workbook: " + workbookFullName;
                await emailClient.TrySendSupportEmail(diagnostics, null, "User contacted support.", false, workbookFullName);
                Close();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Could not send the support message.");
            }
        }
    }
}
