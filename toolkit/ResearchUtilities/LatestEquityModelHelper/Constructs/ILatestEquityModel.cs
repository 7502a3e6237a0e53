/*
 * Marker interface with no members, for a latest equity model.
 */
namespace ResearchUtilities.LatestEquityModelHelper.Constructs
{
    public interface ILatestEquityModel
    {
    }
}
