using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;


namespace ToolkitUtilities.Logging
{
    /// <summary>
    /// Base class for tracking diagnostic events, logged with their properties as enriched events.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class BaseDiagnosticEvent : EventArgs
    {
        public string EventName { get; set; }

        /// <summary>
        /// The base returns null, which WithProperties treats as an empty property set.
        /// </summary>
        public virtual Dictionary<string, object> Props { get; }

        public DateTime TimeStamp { get; }

        public BaseDiagnosticEvent()
        {
            this.TimeStamp = DateTime.UtcNow;
        }
    }
}
