using QuavaNix.MiscUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using XlInterface;

namespace QuavaNix.RelationalTranslating
{
    /// <summary>
    /// A static class used to create new formulas that account for relational addresses.
    /// </summary>
    public static class FormulaBuilder
    {
        /// <summary>
        /// Builds a formula using a list of non-addresses and a list of new addresses.
        /// </summary>
        /// <param name="nonAddresses">The list of non-addresses (string parts of the original formula that aren't addresses)</param>
        /// <param name="addresses">The list of new addresses (to be inserted into where the original addresses were)</param>
        /// <returns>
        /// A StringBuilder representing a formula which was created using the provided list of
        /// non-addresses and addresses
        /// </returns>
        public static StringBuilder BuildFormula(List<string> nonAddresses, List<(string address, bool isLeadingRange)> addresses)
        {
            // Each merged pair counts as a single address, so nonAddresses must match the merged
            // count, not the precedent count.
            return CombineAddressesAndNonAddresses(nonAddresses, CreateAddressList(addresses));
        }

        /// <summary>
        /// Creates a list of addresses that are valid for insertion into a new formula.
        /// </summary>
        /// <param name="precedents">The original list of precedents to base the address list on</param>
        /// <returns>A new list of valid addresses for insertion into a new formula</returns>
        public static List<string> CreateAddressList(List<( /* address */ string, /* isLeadingRange */ bool)> precedents)
        {
            List<string> addressList = new List<string>();
            bool skipNext = false;

            for (int i = 0; i < precedents.Count; i++) {

                if (skipNext) {
                    skipNext = false;
                    continue;
                }

                /* For most forumlas, the precedents list will simply contain one
                 * address on each index represent by the original address found in 
                 * the formula. However, the problem is that the original address will not
                 * be deciphered in this way when the address is a range. For example, the 
                 * precedents list might contain ="G19" instead of ="G5:F19" b/c Irony gets 
                 * individual references in an addresses, not the range itself if the reference
                 * is a range. So to fix this, the code in the if statement below will concatenate
                 * positioned next to each other in the precedents list to form the full original 
                 * address IF the two references are from the same range (from the same named range
                 * or relative range).
                 * */

                string address = precedents[i].Item1;
                // Pairs are consumed two at a time, so three consecutive flagged entries give one
                // merged range plus a lone third address. For example, ("Sheet1!G5", true) and
                // ("Sheet1!F19", true) become "Sheet1!G5:F19".
                if (i + 1 < precedents.Count && precedents[i].Item2 && precedents[i + 1].Item2) {
                    // Only the text before any colon is kept from each half. The second half has
                    // its sheet prefix stripped so the merged range names the sheet once.
                    addressList.Add(address.Split(':')[0] + ":" + GetSecondRangeAddress(precedents[i + 1].Item1).Split(':')[0]);
                    skipNext = true;
                } else {
                    addressList.Add(address);
                }
            }

            return addressList;
        }

        /// <summary>
        /// Combines the provided addresses and non-addresses into a new StringBuilder to create a valid formula.
        /// </summary>
        /// <param name="nonAddresses">The list of non-addresses (string parts of the original formula that aren't addresses)</param>
        /// <param name="newAddresses">The list of new addresses (to be inserted into where the original addresses were)</param>
        /// <returns>
        /// A StringBuilder representing a formula which was created using the provided list of non-addresses
        /// and addresses
        /// </returns>
        private static StringBuilder CombineAddressesAndNonAddresses(List<string> nonAddresses, List<string> newAddresses)
        {
            // Equal counts mean the formula ends with an address. One extra non-address means it
            // ends with trailing text. Any other difference throws.
            if (nonAddresses.Count != newAddresses.Count && nonAddresses.Count != newAddresses.Count + 1) {
                throw new ArgumentException("The number of non-addresses must be equal to or one greater than the number of new addresses in order to build a formula.");
            }

            // We insert "nonAddress1, address1, nonAddress2, address2" and so on inside of the sb
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < newAddresses.Count; i++) {
                sb.Append(nonAddresses[i]);
                sb.Append(newAddresses[i]);
            }

            // The trailing non-address is the only one the loop above never reaches.
            if (nonAddresses.Count > newAddresses.Count) {
                sb.Append(nonAddresses.Last());
            }

            return sb;
        }

        /// <summary>
        /// Converts an address (from a leading RelationalFormula) that is in the format
        /// "Sheet1!A1" to "A1".
        /// </summary>
        /// <param name="secondAddress">The address to convert</param>
        /// <returns>The converted address</returns>
        private static string GetSecondRangeAddress(string secondAddress)
        {
            if (secondAddress.Contains('!')) {
                // Only the first worksheet match is used. With no match, the address is returned
                // unchanged.
                Match match = AddressParser.GetWorksheetNameMatches(secondAddress).FirstOrDefault();

                if (match != null) {
                    // Quoting is applied so the removed prefix matches how the sheet name is
                    // written in the address.
                    string worksheetName = WorksheetNameUtilities.WrapInSingleQuotesIfNecessary(match.Value);
                    // Replace removes every occurrence of the prefix, not just the leading one.
                    secondAddress = secondAddress.Replace($"{worksheetName}!", string.Empty).Replace("''!", string.Empty);
                }
            }

            return secondAddress;
        }
    }
}
