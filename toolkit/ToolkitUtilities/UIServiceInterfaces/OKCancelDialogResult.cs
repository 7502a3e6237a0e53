/*
 * Results of an OK/Cancel dialog: the two buttons, plus NoPress.
 */
namespace ToolkitUtilities.UIServiceInterfaces
{
    public enum OKCancelDialogResult
    {
        OK,
        Cancel,
        NoPress,
    }
}
