/*
 * Two cut directions; ToRight and InsertShiftBelow are aliases equal to Right and Down.
 */
namespace XlInterface
{
    public enum CutPasteDirection
    {
        Down = 0,
        Right = 1,
        ToRight = Right,
        InsertShiftBelow = Down,
    }
}
