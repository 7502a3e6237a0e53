/*
 * Puts the WQA API store and the S3 store behind one source-file attribution interface. Writes,
 * meaning item changes and model-version updates, go to WQA first and then to S3, each only when
 * its send flag is set. Whenever WQA is enabled, the combined result follows the WQA outcome.
 * Reads come from exactly one store, chosen by fetchFromS3InsteadOfWqa and independent of the send
 * flags, so a read from a store whose send flag is off does not see writes made through this
 * object.
 */
using ResearchUtilities.DatabaseInteractions.Utilities;
using ResearchUtilities;
using ResearchUtilities.Enums;
using ResearchUtilities.Logging;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ResearchUtilities.DatabaseInteractions.SourceFileAttribution
{
    public class CombinedS3WqaSourceFileAttributionDao : ISourceFileAttributionDao
    {

        private readonly S3SourceFileAttributionDao s3Dao;
        private readonly SourceFileAttributionDao wqaDao;
        private readonly ILogger logger;
        private readonly HardcoderErrorHandler errorHandler;

        /// <summary>
        /// The three flags are set only in the constructor and are read on every call, so routing
        /// is fixed for the object's lifetime.
        /// </summary>
        private readonly bool sendToS3;
        private readonly bool sendToWqa;
        private readonly bool fetchFromS3InsteadOfWqa;

        public CombinedS3WqaSourceFileAttributionDao(
            S3SourceFileAttributionDao s3Dao, 
            SourceFileAttributionDao wqaDao,
            ILogger? logger,
            bool sendToS3,
            bool sendToWqa,
            bool fetchFromS3InsteadOfWqa )
        {
            this.s3Dao = s3Dao;
            this.wqaDao = wqaDao;
            // The error handler is tagged with the SourceFileAttribution tool and, with the
            // resolved logger, handles every log call below.
            errorHandler = new HardcoderErrorHandler(DataMappingToolEnum.SourceFileAttribution);
            // A null logger becomes a silent logger, so the logging calls below need no null
            // checks.
            this.logger = logger ?? SerilogHelpers.CreateSilentLogger();
            this.sendToS3 = sendToS3;
            this.sendToWqa = sendToWqa;
            this.fetchFromS3InsteadOfWqa = fetchFromS3InsteadOfWqa;
            // Example: with fetchFromS3InsteadOfWqa true, the log line shows "fetchSource:S3" next
            // to the two send flags.
            var fetchSource = fetchFromS3InsteadOfWqa ? "S3" : "WQA";
            errorHandler.LogInfo(this.logger, $"Instantiated {nameof(CombinedS3WqaSourceFileAttributionDao)} with the following settings: {nameof(sendToS3)}:{sendToS3}, {nameof(sendToWqa)}:{sendToWqa}, {nameof(fetchSource)}:{fetchSource}");
        }

        public async Task<bool> StoreValueAttributes(List<SourceFileAttributionItem> items)
        {
            // Single-list store and delete are rejected. Because the method is async, the
            // NotSupportedException surfaces when the returned task is awaited, not at the call
            // itself.
            throw new NotSupportedException("Use ModifyValueAttributes instead.");
        }

        public async Task<bool> DeleteValueAttributes(List<SourceFileAttributionItem> items)
        {
            throw new NotSupportedException("Use ModifyValueAttributes instead.");
        }

        /// <summary>
        /// The stores are updated one after the other, WQA first. An exception thrown by the WQA
        /// call, as opposed to a false result, leaves the method before S3 is tried. With both send
        /// flags off, nothing is written and true is returned.
        /// </summary>
        public async Task<bool> ModifyValueAttributes(string csin, List<SourceFileAttributionItem> itemsToAddOrUpdate, List<SourceFileAttributionItem> itemsToDelete)
        {
            var success = true;
            if (sendToWqa)
            {
                if (await wqaDao.ModifyValueAttributes(csin, itemsToAddOrUpdate, itemsToDelete))
                {
                    errorHandler.LogInfo(logger, "[CombinedS3WqaSourceFileAttributionDao] [WQA] Successfully updated SFA for " + csin);
                }
                else
                {
                    success = false;
                    errorHandler.LogException(logger, "CombinedS3WqaSourceFileAttributionDao] [WQA] Attempted and FAILED updating SFA for " + csin);
                }
            }
            // Example outcomes: WQA on and succeeds while S3 fails gives true. WQA on and fails
            // while S3 succeeds gives false. WQA off and S3 fails gives false.
            if (sendToS3)
            {
                if (await s3Dao.ModifyValueAttributes(csin, itemsToAddOrUpdate, itemsToDelete))
                {
                    errorHandler.LogInfo(logger, "[CombinedS3WqaSourceFileAttributionDao] [S3] Successfully updated SFA for " + csin);
                }
                else
                {
                    // only if sendToWqa is false, since if WQA fetch has been read/updated then whether S3 succeeds or fails should not impact the result, which is the WQA post result
                    if (!sendToWqa)
                    {
                        success = false;
                    }
                    errorHandler.LogException(logger, "CombinedS3WqaSourceFileAttributionDao] [S3] Attempted and FAILED updating SFA for " + csin);
                }
            }

            return success;
        }

        /// <summary>
        /// The send flags play no part here. The source is fixed by the constructor flag, and the
        /// chosen dao's list is returned unchanged.
        /// </summary>
        public async Task<List<SourceFileAttributionItem>> GetAllByCsinAndPeriod(string csin, string period)
        {
            if (this.fetchFromS3InsteadOfWqa)
            {
                errorHandler.LogInfo(logger, "[CombinedS3WqaSourceFileAttributionDao] [S3] Fetching SFA from S3 for " + csin + " " + period);
                return await s3Dao.GetAllByCsinAndPeriod(csin, period);
            }
            else
            {
                errorHandler.LogInfo(logger, "[CombinedS3WqaSourceFileAttributionDao] [WQA] Fetching SFA from WQA for " + csin + " " + period);
                return await wqaDao.GetAllByCsinAndPeriod(csin, period);
            }
        }

        /// <summary>
        /// Follows the same sequencing and result rule as ModifyValueAttributes: WQA first, an S3
        /// failure counts only when WQA is disabled, and both flags off return true with no update.
        /// </summary>
        public async Task<bool> UpdateModelVersion(string csin, string sessionId, string modelVersion)
        {
            var success = true;
            if (sendToWqa)
            {
                if (await wqaDao.UpdateModelVersion(csin, sessionId, modelVersion))
                {
                    errorHandler.LogInfo(logger, "[CombinedS3WqaSourceFileAttributionDao] [WQA] Successfully updated SFA model version to " + modelVersion + " for " + csin);
                }
                else
                {
                    success = false;
                    errorHandler.LogException(logger, "[CombinedS3WqaSourceFileAttributionDao] [WQA] Attempted and FAILED updating SFA model version to " + modelVersion + " for " + csin);
                }
            }
            if (sendToS3)
            {
                if (await s3Dao.UpdateModelVersion(csin, sessionId, modelVersion))
                {
                    errorHandler.LogInfo(logger, "CombinedS3WqaSourceFileAttributionDao] [S3] Successfully updated SFA model version to " + modelVersion + " for " + csin);
                }
                else
                {
                    // only if sendToWqa is false, since if WQA fetch has been read/updated then whether S3 succeeds or fails should not impact the result, which is the WQA post result
                    if (!sendToWqa)
                    {
                        success = false;
                    }
                    errorHandler.LogException(logger, "CombinedS3WqaSourceFileAttributionDao] [S3] Attempted and FAILED updating SFA model version to " + modelVersion + " for " + csin);
                }
            }


            return success;
        }
    }
}
