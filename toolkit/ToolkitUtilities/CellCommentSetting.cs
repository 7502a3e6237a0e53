/*
 * Process-wide switch, read by every CellComment constructor, that blanks tool-generated comment
 * text while set.
 */
namespace ToolkitUtilities
{
    public static class CellCommentSetting
    {
        public static bool IsDisabled { get; private set; }

        public static void SetDisabled(bool isDisabled)
        {
            IsDisabled = isDisabled;
        }
    }
}
