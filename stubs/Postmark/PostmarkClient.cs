// Stand-in for PostmarkDotNet.PostmarkClient of the Postmark e-mail client, which no registry serves here.
// A plain stand-in: it sends nothing; it writes each message (and its attachments) to a folder,
// LANVORA_MAIL_DIR or else <temp>/LanvoraMail.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PostmarkDotNet
{
    public class PostmarkClient
    {
        public PostmarkClient(string serverToken, string apiBaseUri)
        {
            ServerToken = serverToken;
            ApiBaseUri = apiBaseUri;
        }

        public string ServerToken { get; }
        public string ApiBaseUri { get; }

        public static string MailFolder =>
            Environment.GetEnvironmentVariable("LANVORA_MAIL_DIR") ?? Path.Combine(Path.GetTempPath(), "LanvoraMail");

        public Task<PostmarkResponse> SendMessageAsync(PostmarkMessage message)
        {
            var folder = Path.Combine(MailFolder, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fffffff"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "message.txt"),
                $"From: {message.From}\nTo: {message.To}\nReply-To: {message.ReplyTo}\nSubject: {message.Subject}\nTag: {message.Tag}\n\n{message.TextBody}");
            foreach (var (name, _, content) in message.Attachments)
            {
                File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(name)), content);
            }

            return Task.FromResult(new PostmarkResponse { Status = PostmarkStatus.Success, Message = folder });
        }
    }
}
