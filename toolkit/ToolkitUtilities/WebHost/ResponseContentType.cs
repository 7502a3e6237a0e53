/*
 * The two forms a web host response can send its content in.
 */
namespace ToolkitUtilities.WebHost
{
    public enum ResponseContentType
    {
        Text,
        Json,
    }
}
