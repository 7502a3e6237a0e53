namespace ModelModification.Constants
{
    /// <summary>
    /// Constant unsigned numeric values
    /// </summary>
    public class ConstantNumbers
    {
        /// <summary>
        /// Default height for a Lanvora model row in Excel pixels
        /// </summary>
        public const double RowHeight = 15;

        /// <summary>
        /// Row height is often times half of 15px
        /// </summary>
        public const double HalfRowHeight = RowHeight/2;
    }
}
