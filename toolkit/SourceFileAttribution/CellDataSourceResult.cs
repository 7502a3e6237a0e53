/*
 * Turns a data-source check result into what a cell's UI needs: whether the feature is enabled,
 * which screen tip to show, and the identifier passed along.
 */
using System.Collections.Generic;

namespace SourceFileAttribution
{
    public class CellDataSourceResult
    {
        public DataSourceCheckResult dataSourceCheckResult { get; }
        public bool enabled { get; }
        public string screenTipMessage { get; }
        public string dataSourceIdentifier { get; }
        /// <summary>
        /// Three results, including Success, map to an empty tip; a result missing from this table
        /// would make the constructor throw KeyNotFoundException.
        /// </summary>
        private Dictionary<DataSourceCheckResult, string> ScreenTipMessages = new Dictionary<DataSourceCheckResult, string>() {
                { DataSourceCheckResult.Success, "" },
                { DataSourceCheckResult.Loading, "Data sources are loading." },
                { DataSourceCheckResult.Failed_NoDataSource, "" },
                { DataSourceCheckResult.Failed_MultipleCellsSelected, "" },
                { DataSourceCheckResult.Failed_NotLanvoraWorkbook, "This feature is only supported on Dravovo models."},
                { DataSourceCheckResult.Failed_NotStandardWorksheet, "This feature is not supported for this worksheet." },
                { DataSourceCheckResult.Failed_NotNumericValue, "This feature is only supported for numeric values." },
                { DataSourceCheckResult.Failed_InvalidPeriod, "Please check if this cell has a valid period." },
                { DataSourceCheckResult.Failed_InvalidRowName, "Please check if this cell has a valid row name." }
            };
        public CellDataSourceResult(DataSourceCheckResult result, string identifier = null)
        {
            dataSourceCheckResult = result;
            // Only Success enables the feature; Loading and every failure leave it disabled.
            enabled = result == DataSourceCheckResult.Success;
            // Field initializers run before the constructor body, so the table is already filled
            // here.
            screenTipMessage = ScreenTipMessages[result];
            dataSourceIdentifier = identifier;
        }
    }
}
