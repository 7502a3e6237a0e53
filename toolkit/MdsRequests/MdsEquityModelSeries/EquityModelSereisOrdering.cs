/*
 * Sort orders by publication time, newest first or oldest first, taken by the ordering parameters
 * of IMdsEquityModelSeries.
 */
namespace MdsRequests.MdsEquityModelSeries
{
    public enum EquityModelSereisOrdering
    {
        PublishedAtDescending,
        PublishedAtAscending
    }
}
