/*
 * Adds a Contact Support button to the source window; the button sends the controller the cell
 * shown last, rather than its source identifier.
 */
using MdsRequests.Auth.App;
using Serilog;
using ToolkitUtilities.Emailing;
using ToolkitUtilities.UIServiceInterfaces;
using XlInterface;

namespace SourceFileAttribution
{
    /// <summary>The newer Audit Sources window: the same, with "Contact Support" about the selected cell.</summary>
    public class SourceFileAttributionWindowNew : SourceFileAttributionWindow
    {
        private IRange selectedCell;

        public SourceFileAttributionWindowNew(ILogger logger, SourceFileAttributionMain controller, IEmailClient emailClient,
            UserProfile userProfile, IUIService uiService, string activeWorkbookName, IRange activeCell)
            : base(logger, controller, userProfile, activeCell)
        {
            selectedCell = activeCell;
            AddButton("Contact Support", () => controller.ContactSupportWithData(selectedCell));
        }

        /// <summary>
        /// Hides the base method, so only calls through this type update the cell. The base
        /// constructor's call and its Shown handler bypass it, which is why the constructor sets
        /// the cell itself.
        /// </summary>
        public new void SetAndShowSelectedCell(IRange cell)
        {
            selectedCell = cell;
            base.SetAndShowSelectedCell(cell);
        }
    }
}
