/*
 * Icons a dialog can show.
 */
namespace ToolkitUtilities.UIServiceInterfaces
{
    public enum DialogIcon
    {
        None,
        Question,
        Error,
        Warning,
        Information,
        /// <summary>
        /// An alias with Information's value.
        /// </summary>
        Info = Information,
    }
}
