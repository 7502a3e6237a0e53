/*
 * Base diagnostic event for a loaded updater workbook. The constructor captures the workbook type,
 * file name and metadata as strings. Props reports them, and subclasses can extend that set.
 */
using System;
using System.Collections.Generic;
using QuavaNix;
using ToolkitUtilities.Logging;

namespace Updater.DiagnosticEvents.WorkbookLoadingEvents
{
    public class WorkbookLoadedEvent : BaseDiagnosticEvent
    {
        /// <summary>
        /// Result is never used by the loaded-event subclasses here, but it is still mapped below.
        /// </summary>
        public enum UpdaterWorkbookType
        {
            Original,
            Custom,
            New,
            Result
        }

        private string WorkbookType { get; set; }
        private string WorkbookName { get; }
        private string CompanyName { get; }
        private string ModelCsin { get; }
        private string ModelVersion { get; }
        private string MrqPeriod { get; }

        public WorkbookLoadedEvent(LanvoraWorkbook workbook, UpdaterWorkbookType workbookType)
        {
            this.WorkbookType = GetWorkbookTypeDescription(workbookType);
            // Builds names such as "Custom Workbook Loaded Successfully".
            this.EventName = $"{this.WorkbookType} Workbook Loaded Successfully";
            this.WorkbookName = workbook.Workbook.FullName;
            // Only the company name has a fallback. If reading Csin, ModelVersion or MrqPeriod
            // throws, the exception still leaves the constructor.
            try
            {
                this.CompanyName = workbook.Meta.CompanyName;
            }
            catch (Exception)
            {
                this.CompanyName = "N/A";
            }
            this.ModelCsin = workbook.Meta.Csin;
            this.ModelVersion = workbook.Meta.ModelVersion;
            this.MrqPeriod = workbook.Meta.MrqPeriod;
        }

        private string GetWorkbookTypeDescription(UpdaterWorkbookType workbookType)
        {
            // An enum value outside the four named members, such as one cast from an integer,
            // throws instead of producing a label.
            return workbookType switch
            {
                UpdaterWorkbookType.Original => "Original",
                UpdaterWorkbookType.Custom => "Custom",
                UpdaterWorkbookType.New => "New",
                UpdaterWorkbookType.Result => "Result",
                _ => throw new Exception($"Unsupported workbook type {workbookType}"),
            };
        }

        /// <summary>
        /// A fresh dictionary on each read lets a subclass getter add entries without affecting
        /// later reads.
        /// </summary>
        public override Dictionary<string, object> Props => new Dictionary<string, object>
        {
            { "workbookType", this.WorkbookType },
            { "workbookName", this.WorkbookName },
            { "companyName", this.CompanyName },
            { "modelCsin", this.ModelCsin },
            { "modelVersion", this.ModelVersion },
            { "mrqPeriod", this.MrqPeriod },
        };
    }
}
