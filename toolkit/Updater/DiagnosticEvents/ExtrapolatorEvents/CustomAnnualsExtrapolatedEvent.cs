/*
 * Diagnostic event for custom annual columns. Its name depends on whether extrapolation has
 * finished. The count of added annuals, the last new annual's period string and the completion
 * flag are taken once in the constructor; Props builds a new dictionary from them on each read.
 */
using System.Collections.Generic;
using ToolkitUtilities.Logging;

namespace Updater.DiagnosticEvents.ExtrapolatorEvents
{
    public class CustomAnnualsExtrapolatorEvent : BaseDiagnosticEvent
    {
        public override Dictionary<string, object> Props => new Dictionary<string, object>
        {
            { "#addedCustomAnnuals", AddedCustomAnnuals },
            { "lastNewAnnual", ModelLastNewAnnual },
            { "extrapolationIsComplete", ExtrapolationIsComplete }
        };

        private int AddedCustomAnnuals { get; }
        private string ModelLastNewAnnual { get; }
        private bool ExtrapolationIsComplete { get; }

        public CustomAnnualsExtrapolatorEvent(Updater.WorkExtrapolator.ColumnExtrapolation.CustomColumns.CustomForecastedAnnualAdder customAnnualAdder, bool extrapolationCompleted = false)
        {
            if (extrapolationCompleted)
            {
                EventName = "Custom Annuals Extrapolation Completed";
            } else
            {
                EventName = "Custom Annuals Added Successfully";
            }
            // Only the count of AddedCustomAnnuals is stored, so later additions to the adder are
            // not reflected in this event.
            AddedCustomAnnuals = customAnnualAdder.AddedCustomAnnuals.Count;
            ModelLastNewAnnual = customAnnualAdder.LastNewAnnual.PeriodString;
            ExtrapolationIsComplete = extrapolationCompleted;
        }
    }
}
