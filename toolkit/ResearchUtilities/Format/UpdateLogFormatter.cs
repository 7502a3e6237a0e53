/*
 * Holds the worksheet given at construction for update-log formatting and defines no formatting
 * steps of its own.
 */
using GardaNia;
using QuavaNix;
using XlInterface;

namespace ResearchUtilities.Format
{
    public class UpdateLogFormatter
    {
        public UpdateLogFormatter(IWorksheet worksheet)
        {
            Worksheet = worksheet;
        }

        public virtual IWorksheet Worksheet { get; }
    }
}
