/*
 * Diagnostic event that carries only an event name; it reads nothing from the extrapolator.
 */
using ToolkitUtilities.Logging;

namespace Updater.DiagnosticEvents.ExtrapolatorEvents
{
    public class VbaModulesExtrapolatedEvent : BaseDiagnosticEvent
    {
        public VbaModulesExtrapolatedEvent(VbaModuleExtrapolator vbaModuleExtrapolator)
        {
            EventName = "Vba Modules Extrapolated Successfully";
        }
    }
}
