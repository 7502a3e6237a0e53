/*
 * Represents one label applied to a named row, with display text and an association type for
 * sending back. It is built either from a Label, taking its name and path, or from a
 * LabelAssociation. In the second case the last segment of the path becomes Value, and a negative
 * association type sets Subtractive. The Label constructor leaves Subtractive false, although its
 * public setter can change it later.
 */
using MdsRequests.MdsEquityModelSeries.Constructs;
using ResearchUtilities.MdsRequests.MdsLabels;

namespace ResearchUtilities.Lanvora.LanvoraLabels
{
    public class AppliedRowLabel
    {
        public const string NegativeAssociation = "negative";
        public const string PositiveAssociation = "positive";
        public AppliedRowLabel(Label lanvoraLabel, string rowName)
        {
            RowName = rowName;
            Value = lanvoraLabel.Name;
            Path = lanvoraLabel.Path;
        }

        public AppliedRowLabel(LabelAssociation labelAssociation, string rowName)
        {
            RowName = rowName;
            Path = labelAssociation.LabelAssociationSerializer.LabelPath;
            Value = GetLeaf(labelAssociation.LabelAssociationSerializer.LabelPath);
            UpdateSubtractive(labelAssociation);
        }

        public string Value { get; }
        public string RowName { get; }
        public string Path { get; }
        public bool Subtractive { get; set; }

        /// <summary>
        /// This is the inverse of UpdateSubtractive, so a label read in with type negative goes
        /// back out as negative.
        /// </summary>
        public string AssociationType
        {
            get
            {
                if (Subtractive)
                {
                    return NegativeAssociation;
                }

                return PositiveAssociation;
            }
        }

        public string Display
        {
            get
            {
                var prefix = Subtractive ? "[-] " : string.Empty;
                return $"{prefix}{Value}";
            }
        }

        private void UpdateSubtractive(LabelAssociation labelAssociation)
        {
            // The match is exact and case-sensitive. Any other value, including null, counts as
            // positive.
            if (labelAssociation.AssociationType == NegativeAssociation)
            {
                Subtractive = true;
            }
            else
            {
                Subtractive = false;
            }
        }

        private string GetLeaf(string path)
        {
            // Value is the text after the last colon, so a:b:c gives c. A path with no colon is
            // returned whole.
            var lastDelimitanator = path.LastIndexOf(":");
            if (lastDelimitanator != -1)
            {
                return path.Substring(lastDelimitanator + 1);
            }
            return path;
        }
    }
}
