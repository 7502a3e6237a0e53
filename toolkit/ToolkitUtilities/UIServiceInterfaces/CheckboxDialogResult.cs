namespace ToolkitUtilities.UIServiceInterfaces
{
    /// <summary>
    /// The button the user pressed in a dialog with a checkbox, and the checkbox's state.
    /// </summary>
    public class CheckboxDialogResult
    {
        /// <summary>
        /// Immutable: both values are fixed by the constructor.
        /// </summary>
        public CheckboxDialogResult(YesNoDialogResult result, CheckboxResult checkboxResult)
        {
            Result = result;
            CheckboxResult = checkboxResult;
        }

        public YesNoDialogResult Result { get; }

        public CheckboxResult CheckboxResult { get; }
    }
}
