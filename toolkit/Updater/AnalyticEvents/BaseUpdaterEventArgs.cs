/*
 * Captures version and identity details of the new, original and custom workbooks from an
 * UpdaterWorkbookContainer once, at construction, and exposes them as a property dictionary for
 * analytic events. A workbook missing from the container leaves its fields null, so the matching
 * dictionary entries hold null values instead of being left out.
 */
using QuavaNix.ColumnManagement.Construct;
using System;
using System.Collections.Generic;

using QuavaNix.Construct;
using Updater.Constructs.UpdaterWorkbooks;

namespace Updater.AnalyticEvents
{
    public abstract class BaseUpdaterEventArgs : EventArgs
    {
        /// <summary>
        /// Builds a fresh dictionary on every read, so a caller can add keys without affecting
        /// later reads. Versions and periods are stored as strings through ToString, and the
        /// original workbook contributes only its MRQ period, not its model version.
        /// </summary>
        public Dictionary<string, object> BaseProps =>
            new Dictionary<string, object>
            {
                { "applicationVersion", ApplicationVersion },
                { "newWorkbookMrq", NewWorkbookModelVersion?.Period.ToString() },
                { "newWorkbookModelVersion", NewWorkbookModelVersion?.ToString() },
                { "customWorkbookCompanyName", CustomWorkbookCompanyName },
                {"customWorkbookMrq", CustomWorkbookMrq?.ToString()},
                { "originalWorkbookMrq", OriginalWorkbookMrq?.ToString() },
                { "customWorkbookModelVersion", CustomWorkbookModelVersion?.ToString() },
                { "customWorkbookCsin", CustomWorkbookCsin }
            };

        private ModelVersion NewWorkbookModelVersion { get; }

        private ModelVersion OriginalWorkbookModelVersion { get;  }

        private ModelVersion CustomWorkbookModelVersion { get; }

        private string ApplicationVersion { get; }

        private string CustomWorkbookCsin { get; }

        private string CustomWorkbookCompanyName { get; }

        /// <summary>
        /// Derived from the stored model version on each read; null when the original workbook or
        /// its model version is missing.
        /// </summary>
        private Period OriginalWorkbookMrq => OriginalWorkbookModelVersion?.Period;

        private Period CustomWorkbookMrq => CustomWorkbookModelVersion?.Period;

        public BaseUpdaterEventArgs(UpdaterWorkbookContainer container, string applicationVersion)
        {
            ApplicationVersion = applicationVersion;
            NewWorkbookModelVersion = container.NewWorkbook?.ModelVersion;
            OriginalWorkbookModelVersion = container.OriginalWorkbook?.ModelVersion;
            CustomWorkbookModelVersion = container.CustomWorkbook?.ModelVersion;
            CustomWorkbookCsin = container.CustomWorkbook?.Meta.Csin;
            CustomWorkbookCompanyName = container.CustomWorkbook?.Meta.CompanyName;
        }
    }
}
