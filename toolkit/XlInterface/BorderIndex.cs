/*
 * Numbers each border side of a range from 0 to 7, then adds alias names that share those values,
 * so any of the spellings picks out the same border.
 */
namespace XlInterface
{
    public enum BorderIndex
    {
        Top = 0,
        Right = 1,
        Bottom = 2,
        Left = 3,
        InsideVertical = 4,
        InsideHorizontal = 5,
        DiagonalUp = 6,
        DiagonalDown = 7,
        /// <summary>
        /// Each alias takes the value of a primary member, so comparisons, switch cases and
        /// IndexedBorders keys treat an alias and its primary as equal.
        /// </summary>
        Horizontal = InsideHorizontal,
        Vertical = InsideVertical,
        EdgeTop = Top,
        EdgeRight = Right,
        EdgeBottom = Bottom,
        EdgeLeft = Left,
        xlEdgeTop = Top,
        xlEdgeRight = Right,
        xlEdgeBottom = Bottom,
        xlEdgeLeft = Left,
        xlInsideVertical = InsideVertical,
        xlInsideHorizontal = InsideHorizontal,
        xlDiagonalUp = DiagonalUp,
        xlDiagonalDown = DiagonalDown,
        TopBorder = Top,
        RightBorder = Right,
        LeftBorder = Left,
        TopEdge = Top,
        BottomEdge = Bottom,
    }
}
