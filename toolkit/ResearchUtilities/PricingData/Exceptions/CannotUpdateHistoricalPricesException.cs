/*
 * An exception type carrying only a message; the price updater returns it rather than throwing it.
 */
using QuavaNix.Exceptions;

namespace ResearchUtilities.PricingData.Exceptions
{
    public class CannotUpdateHistoricalPricesException : BaseLanvoraException
    {
        public CannotUpdateHistoricalPricesException(string message)
            : base(message)
        {
        }
    }
}
