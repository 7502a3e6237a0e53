/*
 * Carries a label's path and its self URL as the nested "label" object of a LabelAssociation.
 */
namespace ResearchUtilities.MdsRequests.MdsLabels
{
    using Lanvora.LanvoraLabels;
    using Newtonsoft.Json;

    public class LabelAssociationSerializer
    {
        [JsonConstructor]
        public LabelAssociationSerializer()
        {
        }

        public LabelAssociationSerializer(AppliedRowLabel appliedRowLabel)
        {
            // Only the path comes from the applied label, so LabelUrl remains null.
            this.LabelPath = appliedRowLabel.Path;
        }

        [JsonProperty("path")]
        public string LabelPath { get; set; }

        [JsonProperty("self")]
        public string LabelUrl { get; set; }
    }
}
