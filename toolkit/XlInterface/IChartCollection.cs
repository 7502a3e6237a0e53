using System.Collections.Generic;

namespace XlInterface
{
    /// <summary>Interface representing a Microsoft Excel ChartsObject.</summary>
    public interface IChartCollection
    {
        /// <summary>Gets the number of <see cref="IChart"/> in the <see cref="IChartCollection"/>.</summary>
        int Count { get; }

        /// <summary>Gets a list of <see cref="IChart"/> in the <see cref="IChartCollection"/>.</summary>
        IEnumerable<IChart> Charts { get; }
    }

    /// <inheritdoc />
    public interface IChartCollection<TChartsCollection> : IChartCollection
    {
        /// <summary>
        /// Typed access to this collection as TChartsCollection. Count and Charts come from the
        /// non-generic interface.
        /// </summary>
        TChartsCollection Self { get; }
    }
}
