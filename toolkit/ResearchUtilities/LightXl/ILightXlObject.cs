/*
 * A lightweight Excel object that can describe its own location as text.
 */
namespace ResearchUtilities.LightXl
{
    public interface ILightXlObject
    {
        string Location { get; }
    }
}
