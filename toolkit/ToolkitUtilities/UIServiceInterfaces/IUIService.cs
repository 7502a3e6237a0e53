using System.Threading.Tasks;

namespace ToolkitUtilities.UIServiceInterfaces
{
    /// <summary>
    /// The dialogs and cursor of the host's user interface, so the toolkit's logic does not depend on one UI framework.
    /// </summary>
    public interface IUIService
    {
        /// <summary>
        /// Dialogs default to Information for plain messages and Question for choices.
        /// </summary>
        Task ShowModalDialogAsync(string caption, string text, DialogIcon icon = DialogIcon.Information);

        Task<YesNoDialogResult> ShowYesNoModalDialogAsync(string caption, string text, DialogIcon icon = DialogIcon.Question);

        Task<OKCancelDialogResult> ShowOKCancelModalDialogAsync(string caption, string text, DialogIcon icon = DialogIcon.Question);

        Task<CheckboxDialogResult> ShowCheckboxDialogAsync(string caption, string message, string checkboxCaption, DialogIcon icon = DialogIcon.Question);

        void SetCursor(Cursor cursor);

        /// <summary>
        /// Returns the two workbook file paths as a named tuple.
        /// </summary>
        Task<(string newFilepath, string originalFilepath)> GetOfflineUpdateFilePaths();
    }
}
