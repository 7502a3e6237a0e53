namespace Colorizer.Constructs
{
    // New model color scheme types must be added as json files in the JsonColorSchemes folder
    public enum ModelColorScheme
    {
        /// <summary>
        /// This name must match an embedded JSON resource and a branch in
        /// ApplyColorPaletteIndependentFormattingChanges.
        /// </summary>
        Classic
    }
}
