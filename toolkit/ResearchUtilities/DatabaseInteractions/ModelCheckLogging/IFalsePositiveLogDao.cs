/*
 * Contract for saving a batch of false-positive items and reading back every item stored for one
 * csin.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ResearchUtilities.DatabaseInteractions.ModelCheckLogging
{
    public interface IFalsePositiveLogDao
    {
        Task Add(IList<FalsePositiveLogItem> logItems);
        Task<List<FalsePositiveLogItem>> GetAllByCsin(string csin);
    }
}
