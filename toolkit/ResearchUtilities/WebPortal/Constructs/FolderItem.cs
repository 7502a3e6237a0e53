/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace ResearchUtilities.WebPortal.Constructs
{
    public class FolderItem
    {
        public FolderItem()
        {
        }
    }
}
