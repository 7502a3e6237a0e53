/*
 * Supplies the add-in's build environment, its application name and the ribbon's images. Every
 * image property creates a new empty square bitmap of 64 or 128 pixels on each read.
 */
using System.Drawing;

namespace RalmeVel.Properties
{
    /// <summary>
    /// The add-in's resources. The ribbon's images are blank placeholders (the art is not in the first commit).
    /// </summary>
    internal static class Resources
    {
        /// <summary>The environment the add-in is built for: one of <see cref="Utilities.Environments"/>.</summary>
        internal static string Environment => Utilities.Environments.PRODUCTION;

        internal static string ApplicationName => "Lanvora AddIn";

        /// <summary>
        /// Bitmap is IDisposable, and each call allocates a new GDI+ image. Two reads of the same
        /// property therefore return different objects.
        /// </summary>
        private static Bitmap Blank(int size) => new Bitmap(size, size);

        /// <summary>
        /// The size follows the 64 or 128 in each property's name; names without a size number get
        /// 64.
        /// </summary>
        internal static Bitmap ActivateFormulas => Blank(64);
        internal static Bitmap RefreshFormulas => Blank(64);
        internal static Bitmap RefreshFormulasDataAvailable => Blank(64);
        internal static Bitmap Update_model_64x64 => Blank(64);
        internal static Bitmap audit_sources_641 => Blank(64);
        internal static Bitmap build_table_64 => Blank(64);
        internal static Bitmap build_table_641 => Blank(64);
        internal static Bitmap cancel_update_full_model_641 => Blank(64);
        internal static Bitmap contact_us_641 => Blank(64);
        /// <summary>
        /// From here on, the properties whose names end in 128 or 1281 get 128-pixel images.
        /// </summary>
        internal static Bitmap find_model_1281 => Blank(128);
        internal static Bitmap help_center_641 => Blank(64);
        internal static Bitmap insert_function_64 => Blank(64);
        internal static Bitmap insert_function_641 => Blank(64);
        internal static Bitmap insert_period_128 => Blank(128);
        internal static Bitmap insert_template_641 => Blank(64);
        internal static Bitmap my_account_128 => Blank(128);
        internal static Bitmap new_version_1281 => Blank(128);
        internal static Bitmap refresh_data_128 => Blank(128);
        internal static Bitmap remove_highlights_128 => Blank(128);
        internal static Bitmap restart_1281 => Blank(128);
        internal static Bitmap sign_in => Blank(64);
        internal static Bitmap sign_out => Blank(64);
        internal static Bitmap update_full_model_641 => Blank(64);
        internal static Bitmap update_model_data_641 => Blank(64);
        internal static Bitmap updater_settings_641 => Blank(64);
        internal static Bitmap updater_settings_642 => Blank(64);
    }
}
