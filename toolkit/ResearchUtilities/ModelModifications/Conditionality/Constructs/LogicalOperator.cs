/*
 * Base for condition nodes: Result calls Evaluate only on the first read and caches the outcome in
 * _result.
 */
namespace ResearchUtilities.ModelModifications.Conditionality.Constructs
{
    public abstract class LogicalOperator
    {
        private bool? _result;

        public bool Result => _result ?? (bool) (_result = Evaluate());

        protected abstract bool Evaluate();
    }
}
