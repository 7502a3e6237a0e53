using QuavaNix;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using ResearchUtilities.Enforcer;
using ResearchUtilities.Operations.Constructs;
using System.Collections.Generic;
using System.Linq;
using XlInterface;

namespace ResearchUtilities.RowAndRowNameRemover
{
    /// <summary>
    /// Every removal first runs RowNameEnforcer with isTryingToRemoveRow set, and all results are
    /// gathered into one OpResult.
    /// </summary>
    public static class RowAndRowNameRemover
    {
        /// <summary>
        /// Given a header name, remove the corresponding row in its associated model worksheet.
        /// </summary>
        /// <param name="lanvoraWorkbook">Lanvora workbook to remove row from</param>
        /// <param name="headerNameToRemove">Header name to remove</param>
        /// <param name="expectedHeaderColAs">Expected header column A's in the model worksheet for header <paramref name="headerNameToRemove"/></param>
        /// <returns>OpResult outlining status, including any information/warning/errors</returns>
        public static OpResult RemoveHeaderAndItsRowNames(
            LanvoraWorkbook lanvoraWorkbook,
            string headerNameToRemove,
            HashSet<string> expectedHeaderColAs)
        {
            var opResult = new OpResult();

            // Perform necessary Row Name Enforcement.
            var rowNameEnforcer = new RowNameEnforcer(
                lanvoraWorkbook, headerNameToRemove, expectedHeaderColAs, nonHeaderRowNameToExpectedColAMap: null, isTryingToRemoveRow: true);

            opResult.AddOpResult(rowNameEnforcer.Run());

            // The row is removed only if enforcement raised no errors and the name still exists.
            // An already absent name is not reported as an error here.
            if (opResult.Errors.Count == 0 & lanvoraWorkbook.Workbook.CheckNameExists(headerNameToRemove))
            {
                opResult.AddOpResult(RemoveRowAndAssociatedNames(lanvoraWorkbook, headerNameToRemove));
            }

            // Reloads whether or not anything was removed, so the names manager matches the
            // workbook afterwards.
            lanvoraWorkbook.NamesManager.Reload();

            return opResult;
        }

        /// <summary>
        /// Given a header name and a mapping between row names under that header to remove and some addresses to expect in column A
        /// for each of those headers, remove their corresponding rows and their associated names in the supplied Lanvora model.
        /// </summary>
        /// <param name="lanvoraWorkbook">Lanvora workbook to remove rows from</param>
        /// <param name="headerName">Header name to remove rows under</param>
        /// <param name="expectedHeaderColAs">Expected header column A's in the model worksheet for
        /// header <paramref name="headerName"/></param>
        /// <param name="nonHeaderRowNamesToRemove">Mapping of <see cref="string"/> (name) to <see cref="HashSet{T}"/>
        /// of <see cref="string"/> (expected addresses) that represent the names of rows to remove under <paramref name="headerName"/>
        /// and their expected addresses in column in the model.
        /// </param>
        /// <returns>OpResult outlining status, including any information/warning/errors</returns>
        public static OpResult RemoveNonHeaderRowsAndTheirRowNames(
         LanvoraWorkbook lanvoraWorkbook,
         string headerName,
         HashSet<string> expectedHeaderColAs,
         Dictionary<string, HashSet<string>> nonHeaderRowNamesToRemove)
        {
            var opResult = new OpResult();

            // Each row is enforced and removed on its own, so an error on one row does not stop
            // the others.
            foreach (var nonHeaderRowNamesToRemoveKVPair in nonHeaderRowNamesToRemove)
            {
                opResult.AddOpResult(
                    RemoveNonHeaderRowAndItsRowNames(
                        lanvoraWorkbook, headerName, expectedHeaderColAs, nonHeaderRowNamesToRemoveKVPair.Key,
                        nonHeaderRowNamesToRemoveKVPair.Value));
            }

            // Reloaded once after all rows rather than once per row. An empty map only triggers
            // the reload.
            lanvoraWorkbook.NamesManager.Reload();

            return opResult;
        }

        private static OpResult RemoveNonHeaderRowAndItsRowNames(
            LanvoraWorkbook lanvoraWorkbook,
            string headerName,
            HashSet<string> expectedHeaderColAs,
            string nonHeaderRowNameToRemove,
            HashSet<string> expectedNonHeaderRowColA)
        {
            var opResult = new OpResult();

            // Perform necessary Row Name Enforcement.
            var rowNameEnforcer = new RowNameEnforcer(
                lanvoraWorkbook, headerName, expectedHeaderColAs,
                new Dictionary<string, HashSet<string>>
                {
                    { nonHeaderRowNameToRemove, expectedNonHeaderRowColA }
                },
                isTryingToRemoveRow: true);

            opResult.AddOpResult(rowNameEnforcer.Run());

            if (opResult.Errors.Count == 0 & lanvoraWorkbook.Workbook.CheckNameExists(nonHeaderRowNameToRemove))
            {
                opResult.AddOpResult(RemoveRowAndAssociatedNames(lanvoraWorkbook, nonHeaderRowNameToRemove));
            }

            return opResult;
        }

        private static OpResult RemoveRowAndAssociatedNames(
            LanvoraWorkbook lanvoraWorkbook,
            string nameToRemove)
        {
            var opResult = new OpResult();

            IRange rangeOfNameToRemove = lanvoraWorkbook.Workbook.GetRangeByName(nameToRemove);

            // The name exists but refers to no range, so only the name itself is dropped.
            if (rangeOfNameToRemove == null)
            {
                lanvoraWorkbook.Workbook.RemoveNames(nameToRemove);

                opResult.AddInfo(new Info("Name Removed", $"{nameToRemove} is removed. Originally, it was not applied to any row."));
            }
            else
            {
                // Names are read through this range, so they are collected into an array and
                // removed before the row is deleted.
                var namesToRemove = rangeOfNameToRemove.GetAllRowNames().ToArray();
                lanvoraWorkbook.Workbook.RemoveNames(namesToRemove);
                rangeOfNameToRemove.Worksheet.DeleteRow(rangeOfNameToRemove.Row);

                opResult.AddInfo(new Info("Name Removed", $"{nameToRemove} is removed. Originally, it was applied to {rangeOfNameToRemove.GetAddress(true, true)}."));
            }

            return opResult;
        }
    }
}
