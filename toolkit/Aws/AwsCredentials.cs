namespace Aws
{
    /// <summary>The access key pair the research utilities sign their AWS requests with.</summary>
    public class AwsCredentials
    {
        /// <summary>
        /// The pair is stored as given and only read when an S3 client is built.
        /// </summary>
        public AwsCredentials(string accessKeyId, string secretAccessKey)
        {
            AccessKeyId = accessKeyId;
            SecretAccessKey = secretAccessKey;
        }

        public string AccessKeyId { get; }

        public string SecretAccessKey { get; }
    }
}
