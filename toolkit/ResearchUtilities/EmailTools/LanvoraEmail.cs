/*
 * Wraps one Postmark message that is built in the constructor. Callers can optionally attach a
 * spreadsheet file, then send the message through a PostmarkClient. The reply address falls back
 * to the sender when none is given.
 */
using System.IO;
using System.Threading.Tasks;
using PostmarkDotNet;

namespace ResearchUtilities.EmailTools
{
    public class LanvoraEmail
    {
        private PostmarkMessage emailMessage;
        public LanvoraEmail(string to, string from, string subject, string textBody, string tag, string replyTo = null)
        {
            emailMessage = new PostmarkMessage
            {
                To = to,
                From = from,
                Subject = subject,
                TextBody = textBody,
                ReplyTo = replyTo ?? from,
                Tag = tag,
            };
        }
        
        /// <summary>
        /// The file opens with FileShare.ReadWrite so a workbook that another process still has
        /// open can be read. The content type is fixed to the legacy Excel type whatever the file's
        /// extension.
        /// </summary>
        public void AttachExcelFile(string workbookFullName, string attachmentName)
        {
            FileStream fs = new FileStream(workbookFullName, 
                FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            emailMessage.AddAttachment(fs, attachmentName, 
                "application/vnd.ms-excel", null);
        }

        /// <summary>
        /// Exceptions from the client propagate to the caller. Otherwise the method returns true
        /// only when Postmark reports Success, and false for any other status.
        /// </summary>
        public async Task<bool> SendAsync(PostmarkClient client)
        {
            Task<PostmarkResponse> response = client.SendMessageAsync(emailMessage);
            await response;
            return response.Result.Status == PostmarkStatus.Success;
        }
    }
}
