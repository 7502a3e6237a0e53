// Stand-in for PostmarkDotNet.PostmarkResponse and PostmarkStatus of the Postmark e-mail client, which no registry serves here.
namespace PostmarkDotNet
{
    public enum PostmarkStatus
    {
        Unknown,
        Success,
        UserError,
        ServerError
    }

    public class PostmarkResponse
    {
        public PostmarkStatus Status { get; set; }
        public string Message { get; set; }
    }
}
