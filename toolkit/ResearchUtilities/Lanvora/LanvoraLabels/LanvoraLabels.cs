/*
 * Fetches label catalogs and per-row label associations through one shared MdsLabels client,
 * blocking on each async call through .Result. To publish, it merges additions and removals into a
 * row's current labels and sends the whole set as an override.
 */
using System.Collections.Generic;
using System.Linq;
using MdsRequests.MdsEquityModelSeries.Constructs;
using ResearchUtilities.MdsRequests;

namespace ResearchUtilities.Lanvora.LanvoraLabels 
{
    public static class LanvoraLabels
    {
        private static MdsRequests.MdsLabels.MdsLabels MdsLabels { get; } = new MdsRequests.MdsLabels.MdsLabels();

        /// <summary>
        /// A call with only jwt binds here rather than to the overload with defaults, so no leaf
        /// filtering is applied.
        /// </summary>
        public static List<Label> GetLabels(string jwt)
        {
            return MdsLabels.GetAllLabels(jwt, null, null).Result.Results;
        }

        public static List<Label> GetLabels(
            string jwt,
            string labelPathBeginsWith = null,
            string labelPathIs = null,
            bool leafOnly = true)
        {
            var resultLabels = MdsLabels.GetAllLabels(jwt, labelPathBeginsWith, labelPathIs).Result.Results;
            if (leafOnly)
            {
                resultLabels = GetAllLeafOnlyLabels(resultLabels);
            }
            return resultLabels;
        }

        /// <summary>
        ///  This function will only return Lanvora labels that do not have children associated with them.
        ///     These are the only labels that are valid to present too a user for selection.
        /// </summary>
        /// <returns>valid list of lanvora labels to be displayed</returns>
        private static List<Label> GetAllLeafOnlyLabels(List<Label> labels)
        {
            // Keeps a label only if no other label's path begins with its path plus the separator,
            // e.g. with separator s, "A" is dropped when "A"+s+"B" exists. The appended separator
            // stops "AB" from counting as a child of "A".
            return labels
                .Where(curLbl => !labels
                    .Any(lbl => lbl.Path.StartsWith(curLbl.Path + Label.LabelPathSeperator)))
                .ToList();
        }

        public static List<AppliedRowLabel> GetLabels(
            string jwt,
            string csin,
            string companySpecificRowName)
        {
            var resultLabels = MdsLabels.GetTimeSeriesLabelings(
                jwt,
                csin,
                companySpecificRowName).Result.LabelAssociations
                .Select(l => new AppliedRowLabel(l, companySpecificRowName))
                .ToList();

            return resultLabels;
        }
        
        public static bool PublishLabelsToMds(
            string jwt,
            string csin,
            string companySpecificRowName,
            List<AppliedRowLabel> labelsToAdd,
            List<AppliedRowLabel> labelsToRemove,
            List<AppliedRowLabel> existingLabels = null)
        {
            // When existingLabels is null the current associations are fetched first. ChangeList
            // edits the given list in place, so a caller's existingLabels list is changed.
            var newLabels = ChangeList(
                    existingLabels ?? GetLabels(jwt, csin, companySpecificRowName), labelsToAdd, labelsToRemove)
                        .Select(l => new MdsRequests.MdsLabels.LabelAssociation(l))
                        .ToList();

            var newInstance = new MdsRequests.MdsLabels.TimeSeriesLabelingInstance(companySpecificRowName, csin, newLabels);
            
            // The override replaces the row's whole label set, so newLabels must hold every label
            // to keep.
            return MdsLabels.OverrideTimeSeriesLabelings(
                jwt,
                newInstance).IsSuccessful;
        }

        private static List<AppliedRowLabel> ChangeList(
            List<AppliedRowLabel> currentlyApplied,
            List<AppliedRowLabel> labelsToAdd,
            List<AppliedRowLabel> labelsToRemove)
        {
            
            // Additions go in first, so a removal can cancel a label added in the same call.
            currentlyApplied.AddRange(labelsToAdd);
            // Each removal entry drops at most one match on Path and Subtractive; with no match,
            // Remove(null) removes nothing.
            labelsToRemove.ForEach(l => currentlyApplied.Remove(currentlyApplied.FirstOrDefault(c => c.Path == l.Path && c.Subtractive == l.Subtractive)));

            return currentlyApplied;
        }
        
    }
}
