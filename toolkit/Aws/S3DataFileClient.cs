/*
 * Stores objects of type T as JSON in a single S3 bucket. Uploads serialize with Json.NET, and
 * reads deserialize the object's whole body. A missing key reads as null instead of throwing. Key
 * listing follows continuation tokens, so it returns every key under a prefix, not only the first
 * page.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Newtonsoft.Json;
using Serilog;

namespace Aws
{
    public class S3DataFileClient<T> : IS3DataFileClient<T> where T : class
    {
        private readonly IAmazonS3 client;
        private readonly string bucketName;
        private readonly ILogger logger;

        public S3DataFileClient(AwsCredentials credentials, string bucketName, ILogger logger, RegionEndpoint regionEndpoint = null)
        {
            // The cast is needed because GetClient returns IAmazonService; the client is built for
            // US West 2 when no region is given.
            client = (IAmazonS3)AwsAuthorization.GetClient(credentials, regionEndpoint ?? RegionEndpoint.USWest2);
            this.bucketName = bucketName;
            this.logger = logger;
        }

        public async Task UploadDataModelAsJsonAsync(string key, T dataModel)
        {
            logger.Debug("Uploading {Key} to {Bucket}", key, bucketName);
            await client.PutObjectAsync(new PutObjectRequest
            {
                BucketName = bucketName,
                Key = key,
                ContentBody = JsonConvert.SerializeObject(dataModel),
                ContentType = "application/json"
            });
        }

        /// <returns>The data model, or null when the file does not exist.</returns>
        public async Task<T> GetJsonFileAsDataModelAync(string key)
        {
            try
            {
                using var response = await client.GetObjectAsync(bucketName, key);
                using var reader = new StreamReader(response.ResponseStream);
                // The body is read fully into a string before it is deserialized.
                return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
            }
            catch (AmazonS3Exception e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                logger.Debug("{Key} does not exist in {Bucket}", key, bucketName);
                return null;
            }
        }

        public async Task<List<string>> GetAllObjectKeysAsync(string prefix)
        {
            var keys = new List<string>();
            var request = new ListObjectsV2Request { BucketName = bucketName, Prefix = prefix };
            ListObjectsV2Response response;
            do
            {
                // Each call returns at most one page of keys (1000 by default); for example, 2,500
                // matching keys take three calls returning 1000, 1000 and 500.
                response = await client.ListObjectsV2Async(request);
                response.S3Objects.ForEach(o => keys.Add(o.Key));
                // Passing NextContinuationToken back asks for the next page; the loop ends when
                // IsTruncated is false.
                request.ContinuationToken = response.NextContinuationToken;
            } while (response.IsTruncated);

            return keys;
        }
    }
}
