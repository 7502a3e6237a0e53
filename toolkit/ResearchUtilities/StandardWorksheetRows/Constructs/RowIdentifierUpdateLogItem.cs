/*
 * Bundles the results of an identifier update with the keys of the original, input and output
 * workbooks for logging. ConvertToSimpleDictionary exposes the four values under fixed string keys
 * and stores the results object as-is rather than flattening it.
 */
using System.Collections.Generic;

namespace ResearchUtilities.StandardWorksheetRows.Constructs
{
    public class RowIdentifierUpdateLogItem
    {
        public RowIdentifierUpdateLogItem(UpdateCompanySpecificRowIdentifiersResults results, 
            string originalWorkbookS3Key, string inputWorkbookS3Key, string outputWorkbookS3Key)
        {
            Results = results;
            OriginalWorkbookS3Key = originalWorkbookS3Key;
            InputWorkbookS3Key = inputWorkbookS3Key;
            OutputWorkbookS3Key = outputWorkbookS3Key;
        }
        public UpdateCompanySpecificRowIdentifiersResults Results { get; }
        public string OriginalWorkbookS3Key { get; }
        public string InputWorkbookS3Key { get; }
        public string OutputWorkbookS3Key { get; }

        /// <summary>
        /// The keys equal the property names except for the results, which are stored under
        /// "UpdateCompanySpecificRowIdentifiersResults".
        /// </summary>
        public Dictionary<string, object> ConvertToSimpleDictionary() =>
            new Dictionary<string, object>()
            {
                {"UpdateCompanySpecificRowIdentifiersResults", Results},
                {"OriginalWorkbookS3Key", OriginalWorkbookS3Key},
                {"InputWorkbookS3Key", InputWorkbookS3Key},
                {"OutputWorkbookS3Key", OutputWorkbookS3Key}
            };
    }
}
