/*
 * Error type for a working-range formula whose precondition fails.
 */
using QuavaNix.Exceptions;

namespace ResearchUtilities.WorkingRangeFormulas.Exceptions {
    public class WorkingRangeFormulaPreConditionException : BaseLanvoraException {
        public WorkingRangeFormulaPreConditionException(string message) : base(message) {}
    }
}
