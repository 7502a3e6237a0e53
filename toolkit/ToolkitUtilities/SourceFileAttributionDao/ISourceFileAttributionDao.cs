using System.Collections.Generic;
using System.Threading.Tasks;

namespace ToolkitUtilities.SourceFileAttributionDao
{
    /// <summary>
    /// Where the toolkit's Audit Sources read the source file attributions of a model's period.
    /// </summary>
    public interface ISourceFileAttributionDao
    {
        /// <summary>
        /// Returns the attributions for one csin and period.
        /// </summary>
        Task<List<SourceFileAttributionItem>> GetAllByCsinAndPeriod(string csin, string period);
    }
}
