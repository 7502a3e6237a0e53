/*
 * Uploads workbook files or in-memory streams to Amazon S3 through one TransferUtility created at
 * construction. It also builds the object keys for them. GetS3LanvoraWorkbookFileName makes the
 * file name, and GetEnvAndDateBasedKey nests that name under environment/year/month/day.
 */
namespace ResearchUtilities.Logging
{
    using System;
    using System.Threading.Tasks;
    using global::Aws;
    using Amazon;
    using Amazon.S3;
    using Amazon.S3.Transfer;
    using QuavaNix.LanvoraWorkbookExtensions;

    public class AwsS3WorkbookLoggingUtilities
    {
        #region Private Fields

        private readonly TransferUtility awsTransferUtility;

        #endregion Private Fields

        #region Public Constructors

        public AwsS3WorkbookLoggingUtilities(AwsCredentials awsCredentials)
        {
            // The client is bound to RegionEndpoint.USWest2, and every upload from this instance
            // goes through it.
            this.awsTransferUtility = new TransferUtility((IAmazonS3)AwsAuthorization.GetClient(awsCredentials, RegionEndpoint.USWest2));
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Callers pass key before bucketName, but UploadAsync takes the bucket first and the key
        /// second. The stream overload follows the same order.
        /// </summary>
        public Task SendWorkbookToS3(string filePath, string key, string bucketName)
        {
            return this.awsTransferUtility.UploadAsync(filePath, bucketName, key);
        }

        public Task SendWorkbookToS3(System.IO.MemoryStream stream, string key, string bucketName)
        {
            return this.awsTransferUtility.UploadAsync(stream, bucketName, key);
        }

        #endregion Public Methods

        #region Public Static Methods

        public static string GetS3LanvoraWorkbookFileName(Meta workbookMeta, DateTime currentTime)
        {
            // The timestamp is zero-padded year-month-day, two dashes, 24-hour hour-minute-second,
            // then four digits of fractional seconds.
            return workbookMeta.CompanyName + "_" + workbookMeta.ModelVersion + "_" + currentTime.ToString("yyyy-MM-dd--HH-mm-ss-ffff") + ".xlsx";
        }

        public static string GetEnvAndDateBasedKey(string environment, string fileNameToUse, DateTime currentTime)
        {
            // Date parts are joined as plain integers, so month 3 and day 7 become segments 3 and
            // 7, not 03 and 07.
            return string.Join("/", environment, currentTime.Year, currentTime.Month, currentTime.Day, fileNameToUse);
        }

        #endregion Public Static Methods
    }
}
