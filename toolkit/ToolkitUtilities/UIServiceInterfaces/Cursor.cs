/*
 * The two cursor states the UI service can set.
 */
namespace ToolkitUtilities.UIServiceInterfaces
{
    public enum Cursor
    {
        Default,
        Wait,
    }
}
