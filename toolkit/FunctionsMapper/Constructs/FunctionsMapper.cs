using QuavaNix;
using Serilog;
using SourceFileManagement;
using SourceFileManagement.SourceFiles;
using SourceFileManagement.TableGenerator.Constructs;
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FunctionsMapper.Constructs
{
    // Class that stores the path of the workbook, information about which worksheets to map, and whether to use company specific function names
    public class FunctionsMapperInputs
    {
        public string LanvoraTicker { get; set; }
        public string CompanyName { get; set; }
        public bool UseCompanySpecificNames { get; set; }
        public string WorkbookFullName { get; set; }
        public List<FunctionsMapperParams> FunctionsMapperParamsList { get; set; }
        public bool UpdateAsDravovoFormulas { get; set; }
    }

    // Class that store information for a single template worksheet about the parameters of the functions mapper
    public class FunctionsMapperParams
    {
        // The row with the period headers (i.e. with 'Actual' and 'Current' or 'Current', 'Q1-QX', etc)
        public int PeriodHeaderRow { get; set; }
        // Column numbers that relate to each period on the template worksheet. Key = 'A-1' and Value = 15 (The 'current quarter' period is in column 15 of the template worksheet)
        public Dictionary<string, int> PeriodsToColumnNumbers { get; set; }
        /// <summary>
        /// When non-empty, its count sets the required agreement through
        /// UpdateMinBackTestPeriodsRequiredToAgree. The workbook setting is not used then.
        /// </summary>
        public List<int> PeriodsToBackTestMapping { get; set; }
        public int RequiredNumberOfBacktestingAgreementToCreateFunction { get; set; }
        // The column in the template worksheet from which the model row line item descriptions are derived
        public int DescriptionColumn { get; set; }
        /// <summary>
        /// Null when mapped row names are not written back to the worksheet.
        /// </summary>
        public int? OutputRowNameColumn { get; set; }
        public string WorksheetToGenerateFunctionsIn { get; set; }
        public List<int> AdditionalBackTestColumns { get; set; }
    }

    // Class that store the results from the functions mapper for a single worksheet
    public class FunctionsMapperWorksheetResult
    {
        public string WorksheetName { get; set; }
        public List<FunctionOutputResult> MappedFunctions { get; set; }
        public int FailedAttemptCellsCount { get; set; }
    }

    public class FunctionMapperResult
    {
        public List<FunctionsMapperWorksheetResult> WorksheetsResults { get; set; }
        public int TotalfailedAttempts { get; set; }
    }

    /// <summary>
    /// Serves a single source file built from one table block, whatever period is asked for.
    /// </summary>
    public class CustomWorksheetSourceFileManager : SourceFileManager
    {
        private readonly SourceFile sourceFileFromTableBlock;

        public CustomWorksheetSourceFileManager(TableBlock tableBlock) : base()
        {
            this.sourceFileFromTableBlock = new SourceFile(tableBlock);
        }

        public override (List<SourceFileTableValue> matchingValues, List<SourceFile> matchingSourceFiles) GetMatchingValues(string period, double searchValue, PeriodSearchOptions periodSearchOption = PeriodSearchOptions.AllRelevant)
        {
            if(this.sourceFileFromTableBlock.SourceFileValueCache.TryGetValue(searchValue, out var valuesList))
            {
                // Keeps only matches whose column headers parse to exactly the requested period
                // identifier.
                return (valuesList.Where(v => v.TableCell.GetPeriodsParsedInColumnHeaders().Any(p => p.Identifier == period)).ToList(), new List<SourceFile>() { this.sourceFileFromTableBlock } );
            }

            return (new List<SourceFileTableValue>(), new List<SourceFile>() { this.sourceFileFromTableBlock });
        }

        public override List<SourceFile> GetRelevantPeriodSourceFiles(string period, PeriodSearchOptions periodSearchOption = PeriodSearchOptions.AllRelevant)
        {
            return new List<SourceFile> { this.sourceFileFromTableBlock };
        }
    }

    /// <summary>
    /// Results are equal when their output column is equal, whatever their row.
    /// </summary>
    public class ResultColumnComparer : IEqualityComparer<FunctionOutputResult>
    {
        public bool Equals(FunctionOutputResult x, FunctionOutputResult y)
        {
            return x.OutputColumn.Equals(y.OutputColumn);
        }

        public int GetHashCode(FunctionOutputResult mapping)
        {
            return mapping.OutputColumn.GetHashCode();
        }
    }
}
