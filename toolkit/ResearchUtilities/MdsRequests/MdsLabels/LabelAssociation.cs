/*
 * Models one label attached to a time series in the association_type/label JSON shape. It is built
 * either empty by the JSON deserializer or from an AppliedRowLabel.
 */
namespace ResearchUtilities.MdsRequests.MdsLabels
{
    using Lanvora.LanvoraLabels;
    using Newtonsoft.Json;

    public class LabelAssociation
    {
        [JsonConstructor]
        public LabelAssociation()
        {
            // The nested label object starts non-null even before deserialization fills it.
            this.LabelAssociationSerializer = new LabelAssociationSerializer();
        }

        public LabelAssociation(AppliedRowLabel appliedRowLabel)
        {
            this.AssociationType = appliedRowLabel.AssociationType;
            // Only the label path is copied in, so the label's self URL stays unset.
            this.LabelAssociationSerializer = new LabelAssociationSerializer(appliedRowLabel);
        }

        [JsonProperty("association_type")]
        public string AssociationType { get; set; }

        [JsonProperty("label")]
        public LabelAssociationSerializer LabelAssociationSerializer { get; set; }

        public bool ShouldSerializeLabelAssociationSerializerUrl()
        {
            return false;
        }
    }
}
