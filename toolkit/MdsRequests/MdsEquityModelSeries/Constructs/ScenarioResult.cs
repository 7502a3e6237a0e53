using System;
using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// Represents a scenario result
    /// </summary>
    public class ScenarioResult : BaseEquityModelClass<ScenarioResult>
    {
        private string name;
        private DateTime createdAt;

        /// <summary>
        /// Gets or sets the name of the scenario generated.
        /// </summary>
        [JsonProperty("name")]
        public string Name
        {
            // The key is the name field, following the field-name pattern.
            get { return (string) this.SafeReturn("name", false); }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the timestamp of when the scenario was created
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime CreatedAt
        {
            // Unboxing to DateTime throws if SafeReturn gives null.
            get { return (DateTime)this.SafeReturn("createdAt", false); }
            set { createdAt = value; }
        }
    }
}
