/*
 * Renames workbook defined names, either one at a time or from a map of old to new names. Each
 * outcome is reported as a (success, error) tuple instead of an exception. RenameDefinedName first
 * checks that the old name exists and the new one does not. It then either changes the identifier
 * directly or, when the two names differ only by letter case, deletes and recreates the name. If
 * the new name cannot be added on that path, the old name is restored.
 */
namespace ResearchUtilities.MiscUtilities.DefinedNameRenaming
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using XlInterface;
    using XlInterface.Exceptions;

    public class DefinedNameRenamer
    {
        /// <summary>
        /// These texts appear as the tuple's second item, so callers can compare against the
        /// constants.
        /// </summary>
        public const string OldNameNotFoundError = "name not found";
        public const string NewNameAlreadyExistsError = "new name already exists";

        /// <summary>
        /// Renames a defined name within a workbook, if it exists. 
        /// </summary>
        /// <param name="existingName"></param>
        /// <param name="newName"></param>
        /// <param name="workbook"></param>
        public static Tuple<bool, string> RenameDefinedName(string existingName, string newName, IWorkbook workbook)
        {
            // The checks run in this order, so a missing old name is reported even when the new
            // name is also taken.
            if (!workbook.CheckNameExists(existingName))
            {
                return new Tuple<bool, string>(false, OldNameNotFoundError);
            }

            //if the new name exists.
            if (workbook.CheckNameExists(newName))
            {
                return new Tuple<bool, string>(false, NewNameAlreadyExistsError);
            }

            //CASING
            var nameToRename = workbook.GetNamedItem(existingName);
            // For example, Revenue to REVENUE takes the casing path, while Revenue to Sales goes
            // to RenameName.
            if (existingName.Equals(newName, StringComparison.OrdinalIgnoreCase))
            {
                return RenameNameWithDifferentCasing(nameToRename, newName, workbook);
            }

            return RenameName(nameToRename, newName);
        }

        public DefinedNameRenamer(Dictionary<string, string> namesToRename)
        {
            this.NamesToRename = namesToRename;
        }

        /// <summary>
        /// Dictionary containing all the names to be renamed.
        /// Keyed by the original name.
        /// </summary>
        public Dictionary<string, string> NamesToRename { get; set; }

        /// <summary>
        /// Renames everything contained within NamesToRename.
        /// </summary>
        /// <param name="workbook"></param>
        /// <returns>Dictionary keyed by the original name with the result of each rename.</returns>
        public Dictionary<string, Tuple<bool, string>> RenameAllNames(IWorkbook workbook)
        {
            // Renames run one by one, in the dictionary's enumeration order, against the same
            // workbook. An earlier rename can therefore change whether a later entry's existence
            // checks pass. The result map has exactly the keys of NamesToRename.
            return NamesToRename
                .ToDictionary(kvp => kvp.Key, kvp => RenameDefinedName(kvp.Key, kvp.Value, workbook));
        }

        /// <summary>
        /// If the passed names are the same except for casing, handle it properly.
        /// </summary>
        /// <returns></returns>
        private static Tuple<bool,string> RenameNameWithDifferentCasing(IName nameToRename, string newName, IWorkbook workbook)
        {
            // The range, refers-to text and identifier are captured before Delete, so the name can
            // still be rebuilt under either identifier once it is gone.
            var existingRange = nameToRename.RefersToRange;
            var existingRangeRefersTo = nameToRename.RefersToValue?.ToString();
            var existingIdentifier = nameToRename.Identifier;

            nameToRename.Delete();

            try
            {
                if (existingRange != null)
                {
                    // A name tied to a range is re-added through that range in workbook scope.
                    // Otherwise it is recreated from its refers-to text as a name with visible set
                    // to false.
                    existingRange.AddNameToWorkbookScope(name: newName, reallyAddName: false);
                }
                else
                {
                    workbook.AddName(name: newName, refersTo: existingRangeRefersTo, visible: false);
                }
            }
            catch(NameNotAddedException)
            {
                // The rollback restores the original identifier the same way, then reports failure
                // with a generic message.
                if (existingRange != null)
                {
                    existingRange.AddNameToWorkbookScope(name: existingIdentifier, reallyAddName: false);
                }
                else
                {
                    workbook.AddName(name: existingIdentifier, refersTo: existingRangeRefersTo, visible: false);
                }
                return new Tuple<bool, string>(false, "unexpected error");
            }
            
            return new Tuple<bool, string>(true, null);
        }

        private static Tuple<bool,string> RenameName(IName nameToRename, string newName)
        {
            try
            {
                // Setting Identifier performs the rename. A NameNotAddedException becomes a
                // failure tuple instead of propagating.
                nameToRename.Identifier = newName;
            }
            catch(NameNotAddedException)
            {
                return new Tuple<bool, string>(false, "unexpected error");
            }

            return new Tuple<bool, string>(true, null);
        }
    }
}
