using System.Collections.Generic;

namespace XlInterface
{
    /// <summary>Interface representing a Microsoft Excel ChartObject.</summary>
    public interface IChart
    {
        /// <summary>Gets and sets the name of the <see cref="IChart"/>.</summary>
        string Name { get; set; }

        /// <summary>Gets wether the <see cref="IChart"/> is a Pivot chart.</summary>
        bool IsPivotChart { get; }

        /// <summary>Gets a list of the <see cref="IChartSeries"/> in the <see cref="IChart"/>.</summary>
        IList<IChartSeries> Series { get; }
    }

    /// <inheritdoc />
    public interface IChart<TChart> : IChart
    {
        /// <summary>
        /// Typed access to this chart as TChart. Code holding only IChart sees Name, IsPivotChart
        /// and Series.
        /// </summary>
        TChart Self { get; }
    }
}
