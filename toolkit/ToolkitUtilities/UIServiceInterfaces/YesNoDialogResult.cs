/*
 * Results of a Yes/No dialog: the two buttons, plus NoPress.
 */
namespace ToolkitUtilities.UIServiceInterfaces
{
    public enum YesNoDialogResult
    {
        Yes,
        No,
        NoPress,
    }
}
