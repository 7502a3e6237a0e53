using System;
using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// Represents a label, labels are a hierarchical system for classifying metrics and calculations
    /// </summary>
    public class Label : BaseEquityModelClass<Label>
    {
        /// <summary>
        /// Path seperator
        /// </summary>
        public const string LabelPathSeperator = ":";

        private string slug;
        private string name;
        private string description;
        private string path;
        private Label parent;
        private Uri subLabelsUri;
        private MdsRootListResultObject<Label> subLabels;

        /// <summary>
        /// Gets or sets the slug for the label
        /// </summary>
        [JsonProperty("slug")]
        public string Slug
        {
            // Keys are the private field names, which is the same pattern as the other construct
            // classes.
            get { return (string) this.SafeReturn("slug", false); }
            set { this.slug = value; }
        }

        /// <summary>
        /// Gets or sets the label name
        /// </summary>
        [JsonProperty("name")]
        public string Name
        {
            get { return (string) this.SafeReturn("name", false); }
            set { this.name = value; }
        }

        /// <summary>
        /// Gets or sets the description of the label
        /// </summary>
        [JsonProperty("description")]
        public string Description
        {
            get { return (string) this.SafeReturn("description", false); }
            set { this.description = value; }
        }

        /// <summary>
        /// Gets or sets the path
        /// </summary>
        [JsonProperty("path")]
        public string Path
        {
            get { return (string) this.SafeReturn("path", false); }
            set { this.path = value; }
        }

        /// <summary>
        /// Gets or sets the parent label of the label
        /// </summary>
        [JsonProperty("parent")]
        public Label Parent
        {
            // A Label holds another Label here, so a hierarchy can nest parents to any depth.
            get { return (Label) this.SafeReturn("parent", false); }
            set { this.parent = value; }
        }

        /// <summary>
        /// Gets or sets the URI where all sub labels of this label can be found
        /// </summary>
        [JsonProperty("sub_labels")]
        public Uri SubLabelsUri
        {
            get { return (Uri) this.SafeReturn("subLabelsUri", false); }
            set { this.subLabelsUri = value; }
        }

        /// <summary>
        /// Gets or sets all sub labels of this label
        /// </summary>
        public MdsRootListResultObject<Label> SubLabels
        {
            // No Lazy here, unlike EquityModelSeries.EquityModels, so each read makes a new
            // GetFromUriAndReturn call. The "subLabels" key matches the field name.
            get { return this.GetFromUriAndReturn<MdsRootListResultObject<Label>, Label>("subLabels"); }
            set { this.subLabels = value; }
        }


        /// <summary>
        /// Gets the label root from its path
        /// </summary>
        public string Root => GetRoot(Path);


        /// <summary>
        /// Gets the root of a path
        /// </summary>
        /// <param name="path">Path to get root of</param>
        /// <returns>Root of path</returns>
        private string GetRoot(string path)
        {
            // The root is everything before the first ":". "a:b:c" gives "a", "abc" gives "abc",
            // and ":x" gives "". A null Path throws a NullReferenceException.
            var policySeperatorLocation = path.IndexOf(LabelPathSeperator);
            if (policySeperatorLocation != -1)
            {
                // Substring stops just before the separator, so the ":" itself is dropped.
                return path.Substring(0, policySeperatorLocation);
            }
            // With no separator the whole path counts as its own root.
            return path;
        }

    }
}
