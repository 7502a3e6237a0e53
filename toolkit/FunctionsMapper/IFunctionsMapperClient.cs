/*
 * Reads a workbook's default custom model settings, optionally for one worksheet.
 */
using FunctionsMapper.Constructs;
using XlInterface;

namespace FunctionsMapper
{
    public interface IFunctionsMapperClient
    {
        CustomModelInformation GetWorkbookDefaults(IWorksheet worksheet = null, bool ignoreCircularRefs = false);
    }
}
