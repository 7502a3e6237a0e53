/*
 * Flat holder for a variant preference as two strings and a flag, with ToString giving a one-line
 * comma-separated summary.
 */
namespace Updater.VariantPreferenceFetcher
{
    public class VariantPreference
    {
        public string PeriodOrderType { get; set; }
        public bool IncludesDriversWorksheet { get; set; }
        public string ModelColorScheme { get; set; }

        public override string ToString()
        {
            return $"{PeriodOrderType}, {ModelColorScheme}, {nameof(IncludesDriversWorksheet)}={IncludesDriversWorksheet}";
        }
    }
}
