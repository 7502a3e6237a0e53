using QuavaNix.Exceptions;

namespace ModelModification.Exceptions
{
    /// <summary>
    /// Thrown when reading working range formulas to ensure correctness
    /// </summary>
    public class WorkingRangeFormulaPreConditionException : BaseLanvoraException
    {
        /// <inheritdoc />
        public WorkingRangeFormulaPreConditionException(string message) : base(message)
        {
        }
    }
}
