namespace XlInterface
{
    /// <summary>How a shape (a comment) is attached to the cells beneath it.</summary>
    public enum Placement
    {
        /// <summary>
        /// Numbering starts at 1, so default(Placement) is no member. The other names are aliases.
        /// </summary>
        MoveAndSize = 1,
        Move = 2,
        FreeFloating = 3,
        IMoveAndSize = MoveAndSize,
        xlMoveAndSize = MoveAndSize,
        xlMove = Move,
        xlFreeFloating = FreeFloating,
    }
}
