/*
 * Contract for reads from MDS. The data-point and series lookups return wrapped MdsResponse
 * objects and the company lookups return raw strings, while the name-mapping and all-company calls
 * are asynchronous and return lists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SourceFileAttribution;

namespace ToolkitUtilities.MDS
{
    public interface IMDSClient
    {
        MdsResponse<MdsResponseRoot<EquityModelSeries>> GetEquityModelSeries(string lanvoraTicker);

        MdsResponse<MdsResponseRoot<HistoricalDataPoint>> GetHistoricalDataPoints(string csin, string version, string rowName);

        string GetCompanies();

        string GetCompanyData(string lanvoraTicker);

        Task<List<NamesMapping>> GetNameMappings(string csin);

        Task<List<EquityModelSeries>> GetAllCompaniesEquityModelSeries();
    }
}
