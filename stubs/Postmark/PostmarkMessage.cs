// Stand-in for PostmarkDotNet.PostmarkMessage of the Postmark e-mail client, which no registry serves here.
using System.Collections.Generic;
using System.IO;

namespace PostmarkDotNet
{
    public class PostmarkMessage
    {
        public string To { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public string TextBody { get; set; }
        public string ReplyTo { get; set; }
        public string Tag { get; set; }
        public List<(string Name, string ContentType, byte[] Content)> Attachments { get; } = new List<(string, string, byte[])>();

        public void AddAttachment(Stream content, string fileName, string contentType, string contentId)
        {
            using var memory = new MemoryStream();
            content.CopyTo(memory);
            // The contentId is ignored and the bytes are kept raw, unlike Postmark's client, which
            // keeps the ContentId and stores the content base64-encoded.
            Attachments.Add((fileName, contentType, memory.ToArray()));
        }
    }
}
