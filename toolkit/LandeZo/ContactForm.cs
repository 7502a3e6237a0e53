/*
 * A support-message window: the user types text and chooses whether to attach the workbook. Send
 * then joins workbook diagnostics and the optional add-in support data into one text and hands it,
 * with the message, to the EmailClient. The window closes only when sending reports success;
 * otherwise it stays open with the message kept.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using Serilog;
using ToolkitUtilities.AddinCommunication;
using ToolkitUtilities.Emailing;

namespace LandeZo
{
    /// <summary>
    /// The "Contact Support" window: the user writes a message, which goes to Support with the workbook's
    /// information (and, if the user ticks it, the workbook itself).
    /// </summary>
    public class ContactForm : Form
    {
        private readonly EmailClient emailClient;
        private readonly string workbookFullName;
        private readonly ILogger logger;
        private readonly TextBox messageBox;
        private readonly CheckBox attachWorkbookBox;

        public ContactForm(EmailClient emailClient, string workbookFullName, ILogger logger)
        {
            this.emailClient = emailClient;
            this.workbookFullName = workbookFullName;
            this.logger = logger;

            Text = "Contact Lanvora Support";
            ClientSize = new Size(480, 300);
            messageBox = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Top, Height = 220 };
            // The attach box starts ticked only when a workbook path was given.
            attachWorkbookBox = new CheckBox { Text = "Attach the workbook", Dock = DockStyle.Top, Checked = workbookFullName != null };
            var sendButton = new Button { Text = "Send", Dock = DockStyle.Bottom };
            sendButton.Click += SendButton_Click;
            Controls.Add(attachWorkbookBox);
            // Docking is applied from the last control added back to the first, so the message box
            // takes the top edge and the checkbox sits beneath it.
            Controls.Add(messageBox);
            Controls.Add(sendButton);
        }

        /// <summary>Support information of the Dravovo Formulas add-in, added to the message when it is sent.</summary>
        public FunctionsAddinSupportInfo FunctionsInfo { get; set; }

        public void AddMessage(string message)
        {
            messageBox.AppendText(message);
        }

        private async void SendButton_Click(object sender, EventArgs e)
        {
            try
            {
                // With no workbook the diagnostics start as an empty string, and the support data
                // is then appended after a newline as JSON.
                var diagnostics = workbookFullName == null ? "" : ContactFormSupportInformation.GetWorkbookInformation(workbookFullName);
                if (FunctionsInfo != null)
                {
                    diagnostics += Environment.NewLine + JsonConvert.SerializeObject(FunctionsInfo);
                }
                // A false result leaves the form open for another try; exceptions are logged and
                // swallowed so none escapes this async void handler.
                if (await emailClient.TrySendSupportEmail(diagnostics, null, messageBox.Text, attachWorkbookBox.Checked, workbookFullName))
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to send the support e-mail");
            }
        }
    }
}
