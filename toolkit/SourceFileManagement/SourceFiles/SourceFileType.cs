/*
 * The two kinds of source file: HTML pages and plain text.
 */
namespace SourceFileManagement.SourceFiles
{
    public enum SourceFileType
    {
        HTML,
        TXT
    }
}
