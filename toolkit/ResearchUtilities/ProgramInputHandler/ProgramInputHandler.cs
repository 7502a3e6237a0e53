/*
 * Reads command-line arguments by position: model and new file paths at indexes 0 and 1, an
 * optional boolean at index 2 and an optional integer threshold at index 3.
 */
namespace ResearchUtilities.ProgramInputHandler
{
    public class ProgramInputHandler
    {
        public (string, string) ExtractFilePaths(string[] args)
        {
            // A null array or fewer than two arguments yields (null, null) rather than a partial
            // pair.
            if (args != null && args.Length >= 2)
            {
                string modelFilePath = args[0];
                string newFilePath = args[1];
                return (modelFilePath, newFilePath);
            }
            else
            {
                return (null, null);
            }
        }

        public bool? ExtractExcludeDelistedAndHoldbacksFolders(string[] args)
        {
            // Both optional readers return null when the argument is absent or fails to parse,
            // leaving the default to the caller.
            if (args.Length <= 2)
            {
                return null;
            }

            if (!bool.TryParse(args[2], out bool excludeDelistedAndHoldbacks))
            {
                return null;
            }
            return excludeDelistedAndHoldbacks;
        }

        public int? ExtractThresholdForSecondWorkbook(string[] args)
        {
            if (args.Length <= 3)
            {
                return null;
            }

            if (!int.TryParse(args[3], out int threshold))
            {
                return null;
            }
            return threshold;
        }
    }
}
