using Amazon;
using Amazon.Runtime;
using Amazon.S3;

namespace Aws
{
    public static class AwsAuthorization
    {
        /// <summary>An S3 client signed with the given credentials, in the given region.</summary>
        public static IAmazonService GetClient(AwsCredentials credentials, RegionEndpoint regionEndpoint)
        {
            // Returns the concrete S3 client; S3DataFileClient casts the result back to IAmazonS3.
            return new AmazonS3Client(new BasicAWSCredentials(credentials.AccessKeyId, credentials.SecretAccessKey), regionEndpoint);
        }
    }
}
