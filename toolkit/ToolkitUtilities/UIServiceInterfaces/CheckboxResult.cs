/*
 * The two states a dialog checkbox can report back.
 */
namespace ToolkitUtilities.UIServiceInterfaces
{
    public enum CheckboxResult
    {
        Checked,
        Unchecked,
    }
}
