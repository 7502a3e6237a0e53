using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using Castle.Core.Internal;
using XlInterface;

namespace ResearchUtilities.LanvoraNameManager
{
    public class LanvoraNameManager
    {
        /// <summary>
        /// This is the combined set of Lanvora Constructs as well as the extra logic needed to interact with worksheets and define names
        /// </summary>
        private LanvoraWorkbook _lanvoraWorkbook;

        /// <summary>
        /// This is the library that can execute Research Utility functions using a LanvoraWorkbook
        /// </summary>
        /// <param name="lanvoraWorkbook"></param>
        public LanvoraNameManager(LanvoraWorkbook lanvoraWorkbook)
        {
            this._lanvoraWorkbook = lanvoraWorkbook;
        }
        
        /// <summary>
        ///  This function will add a new name (e.g. Primary_Currency) to an existing defined name (e.g. CAN_CURRENCY) in the workbook
        ///  New name will have a scope at the Workbook level
        /// </summary>
        /// <param name="nameToBeCheckedForExistence">CAN_CURRENCY</param>
        /// <param name="additionalNameToBeAdded">Primary_Currency</param>
        /// <param name="overrideAddress">set to true to override an existing name that happens to be refering to the same address in the workbook</param>
        /// <returns></returns>
        public bool AddAdditionalName(string nameToBeCheckedForExistence, string additionalNameToBeAdded, bool overrideAddress = true)
        {
            // Wraps the single name in a list so both overloads share the same checks.
            return this.AddAdditionalNames(nameToBeCheckedForExistence, new List<string> {additionalNameToBeAdded}, overrideAddress);
        }
        
        /// <summary>
        ///  This function will add a new name (e.g. Primary_Currency) to an existing defined name (e.g. CAN_CURRENCY) in the workbook
        ///  New name will have a scope at the Workbook level
        /// </summary>
        /// <param name="nameToBeCheckedForExistence">CAN_CURRENCY</param>
        /// <param name="additionalNamesToBeAdded">Primary_Currency</param>
        /// <param name="overrideAddress">set to true to override an existing name that happens to be refering to the same address in the workbook</param>
        /// <returns></returns>
        public bool AddAdditionalNames(string nameToBeCheckedForExistence, List<string> additionalNamesToBeAdded, bool overrideAddress = true)
        {
            // All arguments are checked before the workbook is touched, so invalid input never
            // leaves some names added.
            if (nameToBeCheckedForExistence == null)
            {
                throw new System.NotSupportedException("nameToBeCheckedForExistence cannot be null");
            }

            if (additionalNamesToBeAdded.IsNullOrEmpty())
            {
                throw new System.NotSupportedException("additionalNamesToBeAdded cannot be null or empty");
            }
            
            if (additionalNamesToBeAdded.Any(n => n == null))
            {
                throw new System.NotSupportedException("additionalNamesToBeAdded cannot contain null element");
            }

            // If the existing name is not found, nothing is added and the result is false.
            IRange checkForExistence =
                this._lanvoraWorkbook.Workbook.GetRangeByName(nameToBeCheckedForExistence);
            if (checkForExistence == null)
            {
                return false;
            }

            // Names are added in list order. An exception partway through leaves the earlier names
            // in place.
            foreach (var additionalName in additionalNamesToBeAdded)
            {
                // Every new name refers to the same range as the existing one. overrideAddress is
                // passed through unchanged.
                this._lanvoraWorkbook
                    .Workbook
                    .AddName(additionalName,
                        checkForExistence, overrideAddress);
            }

            return true;
        }

        /// <summary>
        /// This function deletes any name that has been created by Research Utilities package with temp_ prefix
        /// </summary>
        public void DeleteTempRowNames()
        {
            // Names are collected first and removed afterwards, so the workbook's name collection
            // is not changed while being enumerated.
            List<string> nameListTobeDeleted = new List<string>();

            // create a list of names that have 'temp_'
            foreach (var name in this._lanvoraWorkbook.Workbook.GetNames())
            {
                // StartsWith(string) uses current-culture comparison and is case-sensitive, so
                // "Temp_" names are kept.
                if (name.Identifier.StartsWith("temp_"))
                {
                    nameListTobeDeleted.Add(name.Identifier);
                }
            }

            if (nameListTobeDeleted.Count < 0)
            {
                return;
            }

            // All collected names are removed in a single call, which is made even when the list
            // is empty.
            this._lanvoraWorkbook.Workbook.RemoveNames(nameListTobeDeleted.ToArray());
            
        }
    }
}
