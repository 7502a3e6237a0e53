using System.Linq;
using DropInTemplateTool.DropInTemplateFetcher;

namespace DropInTemplateTool
{
    /// <summary>
    /// A drop-in template button of the ribbon: its template, and whether it can be pressed (a template with worksheets
    /// but none compatible with the model can't).
    /// </summary>
    public class RibbonButtonProperty
    {
        public DropInTemplateMetadata Metadata { get; }
        public bool Enabled { get; }
        public string DisabledReason { get; }

        public RibbonButtonProperty(DropInTemplateMetadata metadata)
        {
            Metadata = metadata;
            // Null or empty worksheet metadata leaves the button enabled; only a non-empty list in
            // which no sheet has AddToWorkbook disables it, and only then is DisabledReason set.
            Enabled = metadata.WorksheetMetadata == null || metadata.WorksheetMetadata.Count == 0 || metadata.WorksheetMetadata.Any(sheet => sheet.AddToWorkbook);
            DisabledReason = Enabled ? null : "This template has no worksheet compatible with the model's reporting frequency and period order.";
        }

        /// <summary>
        /// Allows var (metadata, enabled, reason) = property;
        /// </summary>
        public void Deconstruct(out DropInTemplateMetadata metadata, out bool enabled, out string disabledReason)
        {
            metadata = Metadata;
            enabled = Enabled;
            disabledReason = DisabledReason;
        }
    }
}
