using System.Collections.Generic;
using QuavaNix.Construct;

namespace FunctionsMapperCore
{
    /// <summary>
    /// Finds the source file values that may be a model cell's value.
    /// </summary>
    public interface IValuesGenerator
    {
        /// <summary>
        /// The implementation shown returns an empty list with a reason when nothing is found, and
        /// a null reason otherwise.
        /// </summary>
        string Name { get; }

        (List<PotentialGeneratedValue>, string) GetPotentialMatchingValues(IndexedCell cellToTest, bool autoHardcoding);
    }
}
