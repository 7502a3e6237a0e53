/*
 * Bundles a translated formula string, the addresses that could not be parsed, and a chart-warning
 * flag into one mutable value returned as a unit.
 */
using System.Collections.Generic;

namespace Updater.WorkExtrapolator
{
    public struct CellIndexTranslatorResult
    {
        public string FormulaResult { get; set; }
        /// <summary>
        /// Null in a default-constructed struct; the constructor stores the caller's list reference
        /// rather than a copy.
        /// </summary>
        public List<string> NonParseableAddresses { get; set; }
        public bool IssueInvalidChartValueWarning { get; set; }

        /// <summary>
        /// The warning flag defaults to false, so callers pass it only when a warning is required.
        /// </summary>
        public CellIndexTranslatorResult(string formulaResult, List<string> nonParseableAddresses, bool issueInvalidChartValueWarning = false)
        {
            this.FormulaResult = formulaResult;
            this.NonParseableAddresses = nonParseableAddresses;
            this.IssueInvalidChartValueWarning = issueInvalidChartValueWarning;
        }

    }
}
