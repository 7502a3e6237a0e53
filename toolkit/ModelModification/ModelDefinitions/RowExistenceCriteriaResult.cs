/*
 * The outcome of a row-existence check: whether it passed, plus a message that may be null.
 */
namespace ModelModification.ModelDefinitions
{
    public class RowExistenceCriteriaResult
    {
        public RowExistenceCriteriaResult(bool criteriaPassed, string failureMessage = null)
        {
            CriteriaPassed = criteriaPassed;
            FailureMessage = failureMessage;
        }

        public bool CriteriaPassed { get; }

        public string FailureMessage { get; }
    }
}
