namespace XlInterface
{
    /// <summary>Interface for a series in an <see cref="IChart"/>.</summary>
    public interface IChartSeries
    {
        /// <summary>Y values.</summary>
        string Values { get; set; }

        /// <summary>X values.</summary>
        string XValues { get; set; }

        /// <summary>If the series is filtered or not.</summary>
        bool IsFiltered { get; set; }
    }

    /// <inheritdoc />
    public interface IChartSeries<TChartSeries> : IChartSeries
    {
        /// <summary>
        /// Typed access to this series as TChartSeries. Values and XValues are plain strings.
        /// </summary>
        TChartSeries Self { get; }
    }
}
