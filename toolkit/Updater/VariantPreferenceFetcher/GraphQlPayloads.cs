/*
 * Newtonsoft.Json data classes for a GraphQL response, nested as Query.me → User.variantPreference
 * → three enum fields. Enum member names line up with the strings in the response, since
 * Newtonsoft.Json reads a string enum value by member name.
 */
using Newtonsoft.Json;

namespace Updater.VariantPreferenceFetcher
{
    public class GraphQLTypes
    {
        public class Query
        {
            [JsonProperty("me")]
            public User Me { get; set; }
        }
        public class User
        {
            [JsonProperty("variantPreference")]
            public VariantPreference VariantPreference { get; set; }
        }
        /// <summary>
        /// Each JsonProperty name must match the field name in the query's selection, or the
        /// property stays at its default.
        /// </summary>
        public class VariantPreference
        {
            [JsonProperty("driversWorksheets")]
            public DriversWorksheetsKind DriversWorksheets { get; set; }

            [JsonProperty("periodOrder")]
            public PeriodOrderKind PeriodOrder { get; set; }

            [JsonProperty("theme")]
            public ThemeKind Theme { get; set; }
        }

        public enum DriversWorksheetsKind
        {
            NULL,
            STANDARD_FCF
        }

        public enum PeriodOrderKind
        {
            CHRONOLOGICAL,
            ANNUAL_GROUPED
        }

        public enum ThemeKind
        {
            LANVORA,
            CLASSIC
        }
    }
}
