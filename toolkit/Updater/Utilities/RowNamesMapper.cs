using System.Collections.Generic;

namespace Updater.Utilities
{
    /// <summary>
    /// Holds info regarding Result Row Name to mapped Custom Row Name. Allows look up of Custom Row Name with Result Row name
    /// </summary>
    public class RowNamesMapper
    {
        // Mapping used => resultToCustomRowNames We normally process rows starting from the result worksheet, so looking up based on result row name is more appropriate
        private readonly Dictionary<string, string> resultToCustomRowNames;
        public RowNamesMapper()
        {
            resultToCustomRowNames = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns the Custom Row Name from the Result Row Name
        /// </summary>
        /// <returns>Returns CommonRowName if the key exists otherwise returns null if key not found</returns>
        public string GetCommonRowNameByResultName(string resultRowName)
        {
            if (resultRowName == null)
            {
                return null;
            }

            // Unknown names give null, and so does a null input.
            return resultToCustomRowNames.TryGetValue(resultRowName, out string customRowName) ? customRowName : null;
        }

        /// <summary>
        /// Returns true if the result name row exists in the mapping
        /// </summary>
        public bool ResultNameExists(string resultRowName)
        {
            // Unlike the lookup above, a null name throws ArgumentNullException here.
            return resultToCustomRowNames.ContainsKey(resultRowName);
        }

        public void MapResultToCustomRowName(string resultRowName, string customRowName)
        {
            // The indexer overwrites, so a remapped result name keeps only the last custom name. A
            // null result name throws.
            resultToCustomRowNames[resultRowName] = customRowName;
        }
    }
}
