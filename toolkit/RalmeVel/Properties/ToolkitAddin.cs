/*
 * Keeps the add-in's per-user options in the ApplicationSettingsBase store. Each property reads
 * and writes the entry that matches its own name, and changes persist only when Save is called.
 * Default is the single instance the add-in uses, so readers and writers share the same values.
 * The update-feed URL falls back to the host's appSettings when the user value is empty.
 */
using System.Configuration;

namespace RalmeVel.Properties
{
    /// <summary>The add-in's user settings (the Updater's options, the add-ins connection).</summary>
    internal sealed class ToolkitAddin : ApplicationSettingsBase
    {
        /// <summary>
        /// SettingsBase.Synchronized marks the given instance as synchronized and returns that same
        /// object, which is why the cast back to ToolkitAddin is valid.
        /// </summary>
        public static ToolkitAddin Default { get; } = (ToolkitAddin)Synchronized(new ToolkitAddin());

        /// <summary>
        /// The provider converts the DefaultSettingValue strings "True" and "False" to bool the
        /// first time a setting is read without a stored value.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            // The indexer returns object, so the value is unboxed; the setting's declared type
            // keeps it a bool.
            get => (bool)this[nameof(UpgradeRequired)];
            set => this[nameof(UpgradeRequired)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AddinsConnectionEnabled
        {
            get => (bool)this[nameof(AddinsConnectionEnabled)];
            set => this[nameof(AddinsConnectionEnabled)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool PreserveDrivers
        {
            get => (bool)this[nameof(PreserveDrivers)];
            set => this[nameof(PreserveDrivers)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CreateVarianceReportWorkbook
        {
            get => (bool)this[nameof(CreateVarianceReportWorkbook)];
            set => this[nameof(CreateVarianceReportWorkbook)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CreateVarianceReportTab
        {
            get => (bool)this[nameof(CreateVarianceReportTab)];
            set => this[nameof(CreateVarianceReportTab)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DisableComments
        {
            get => (bool)this[nameof(DisableComments)];
            set => this[nameof(DisableComments)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool PreserveRowPositioning
        {
            get => (bool)this[nameof(PreserveRowPositioning)];
            set => this[nameof(PreserveRowPositioning)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PreserveRowGroupings
        {
            get => (bool)this[nameof(PreserveRowGroupings)];
            set => this[nameof(PreserveRowGroupings)] = value;
        }

        /// <summary>The add-in's update feed (JSON: version, installer); when not set, the host's appSettings key
        /// addin_update_feed_url; neither: no update check.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AddinUpdateFeedUrl
        {
            // Example: with an empty user value and an appSettings key of addin_update_feed_url,
            // the key's value is returned. With neither set, AppSettings yields null.
            get => string.IsNullOrEmpty((string)this[nameof(AddinUpdateFeedUrl)]) ? ConfigurationManager.AppSettings["addin_update_feed_url"] : (string)this[nameof(AddinUpdateFeedUrl)];
            set => this[nameof(AddinUpdateFeedUrl)] = value;
        }
    }
}
