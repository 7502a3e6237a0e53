/*
 * Runner contract. RunAsync is the entry point the web host client awaits, and the client casts
 * its object result to WebHostClientResponse. The other members call the functions mapper and
 * return body text with its result, turn column strings into column numbers, and fetch a workbook
 * by csin and ticker.
 */
#region

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuavaNix;
using FunctionsMapper.Constructs;
using XlInterface;

#endregion

namespace DataBridge
{
    public interface IDataBridgeRunner
    {
        Task<object> RunAsync(CustomModelInformation customModelInformation, CancellationToken cancellationToken);

        Task<(string bodyOfCompanyDataOnWorkbook, FunctionMapperResult result)> CallFunctionsMapper(FunctionsMapperInputs functionMapperInputs, IWorkbook backgroundWorkbook, CustomModelInformation webMessage, CancellationToken cancellationToken, bool isMdsCallEnabled = false, bool fetchValueFromWorkbook = false);
        int GetColumnNumber(string columnString, IWorksheet workSheetForFunction);
        List<int> GetColumnNumberList(List<string> columnStringList, IWorksheet workSheetForFunction);
        Task<LanvoraWorkbook> GetLanvoraWorkbookFromWebPortal(string csin, string lanvoraTicker, CustomModelInformation webMessage);
    }
}
