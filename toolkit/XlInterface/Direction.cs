/*
 * Four directions numbered 0 to 3; the lowercase and xl-prefixed members are aliases with the same
 * values.
 */
namespace XlInterface
{
    public enum Direction
    {
        Up = 0,
        Right = 1,
        Down = 2,
        Left = 3,
        right = Right,
        down = Down,
        xlUp = Up,
        xlToRight = Right,
        xlDown = Down,
        xlToLeft = Left,
    }
}
