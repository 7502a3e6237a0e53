using System.Collections.Generic;

namespace XlInterface
{
    /// <summary>
    /// Read-only view of conditional formatting rules. Count is a method here, not a property as on
    /// the other collections.
    /// </summary>
    public interface IFormatConditions
    {
        /// <summary>Gets a non-generic IEnumerable of <see cref="IFormatConditions"/>. Allows interfaces that we write to be agnostic of the Aspose and Interop implementations.</summary>
        IEnumerable<IFormatCondition> GetConditions();

        /// <summary>Gets the number of <see cref="IFormatConditions"/> available.</summary>
        /// <returns>The number of the <see cref="IFormatConditions"/>.</returns>
        int Count();
    }
}
