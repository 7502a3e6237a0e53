/*
 * Fixed string keys for toolkit feature flags, held as getter-only static properties that are
 * initialized once, so callers can read them but not reassign them. Every value starts with the
 * tk_ prefix.
 */
using System.Diagnostics.CodeAnalysis;
namespace ToolkitUtilities.FeatureFlags
{
    [ExcludeFromCodeCoverage]
    public class FeatureKeys
    {
        /// <summary>
        /// Property names and key strings use different wording, so find a flag by its string value
        /// rather than by the property name.
        /// </summary>
        public static string ActivationNotification { get; } = "tk_workbook_activation_notification";

        public static string PreserveCustomColumns { get; } = "tk_enable_custom_columns";

        public static string UseMdsSourceFileAttributionUrl { get; } = "tk_use_mds_sfa_url";

        public static string UseNewSFAWindow { get; } = "tk_sfa_new_ui";

        public static string EnableDataBridge { get; } = "tk_enable_data_bridge";

        public static string EnableDataBridgeHighlights { get; } = "tk_enable_data_bridge_highlights";

        public static string EnableDataBridgeMdsCall { get; } = "tk_databridge_mds_call";

        public static string FetchValuesFromLanvoraWorkbook { get; } = "tk_databridge_resolve_value_from_workbook";

        public static string EnableAuditSourcesForDravovoFormulas { get; } = "tk_audit_sources_for_tf";

        public static string EnableAddinCommunication { get; } = "tk_addin_communication";

        public static string EnablePreserveRowGrouping { get; } = "tk_preserve_row_groupings";

        public static string EnableInsertAllSheetsInDropinTemplatesAtOnce { get; } = "tk_dropin_templates_insert_all_at_once";
    }
}
