/*
 * Orientation of a page; default value 0 matches no member.
 */
namespace XlInterface
{
    public enum PageOrientation
    {
        Portrait = 1,
        Landscape = 2,
    }
}
