/*
 * Row-name identifiers shared across worksheets. NamesHelper marks a worksheet for cleanup when
 * one of its sheet-scoped names contains any of these identifiers.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities
{
    [ExcludeFromCodeCoverage]
    public static class CommonRowNames
    {
        public static string IPOTemplateVersion { get; } = "IPO.TemplateVersion";
        public static readonly List<string> CommonNames = new List<string>
        {
            "MO_Common_ColumnHeader",
            "DW_Common_ColumnHeader",
            "SP_Common_ColumnHeader",
            IPOTemplateVersion
        };
    }
}
