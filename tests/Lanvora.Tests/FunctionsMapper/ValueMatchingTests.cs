using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FunctionsMapperCore;
using FunctionsMapperCore.CheckingFilters;
using FunctionsMapperCore.CheckingGenerators;
using FunctionsMapperCore.Enums;
using Lanvora.Tests.Fixtures;
using QuavaNix;
using QuavaNix.Construct;
using SourceFileManagement;
using SourceFileManagement.SourceFiles;
using SourceFileManagement.TableGenerator.TableGenerators;
using Xunit;

namespace Lanvora.Tests.FunctionsMapper
{
    [Collection("Aspose")]
    public class ValueMatchingTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-matching-" + Guid.NewGuid().ToString("N"));
        private readonly ModelWorkbookBuilder builder = new ModelWorkbookBuilder()
            .AddRow("z_ABCDEF1234_Revenue", "Revenue, mm", 10, 11, 12, 13, 46, 14, 15, 16, 17, 62)
            .AddRow("z_ABCDEF1234_CostOfRevenue", "Cost of revenues, mm", -5, -5, -6, -6, -22, -7, -7, -8, -8, -30);

        public ValueMatchingTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        // The store of source files is downloaded in the add-in; here it holds the one filing
        private class FilingSourceFileManager : SourceFileManager
        {
            public FilingSourceFileManager(LanvoraWorkbook workbook, SourceFile filing) : base(workbook, null)
            {
                AddSourceFileToCaches(filing);
            }
        }

        // Meta reads MO.MRFPColumnNumber as text: here it refers to a cell holding the number
        private string BuildModel()
        {
            var path = builder.Build(folder);
            using (var model = new ClosedXML.Excel.XLWorkbook(path))
            {
                model.Worksheet("Front Page").Cell(2, 1).Value = builder.ColumnOf(builder.MostRecentPeriod);
                model.DefinedNames.Delete("MO.MRFPColumnNumber");
                model.DefinedNames.Add("MO.MRFPColumnNumber", "'Front Page'!$A$2");
                model.Save();
            }
            return path;
        }

        private GeneratedValue Generate(int modelRow)
        {
            var workbook = new LanvoraWorkbook(new global::Aspose.Workbook(BuildModel()));
            var path = SourceFileTests.WriteFiling(folder, SourceFileTests.Filing);
            var filing = new SourceFile(HtmlTableGenerator.GenerateResultForFileAndModifyHtmlFile(path, "filing.htm", "Q3-2021", workbook.Meta.Csin), path, null);
            var context = new FunctionsMapperTestModelContext(workbook);
            var sourceFiles = new FilingSourceFileManager(workbook, filing);
            var rule = new GeneratorRule(
                new List<IValuesGenerator> { new SameValueSamePeriodGenerator(sourceFiles) },
                new List<IValuesFilter> { new PercentFormatInTableFilter(context), new ColumnADescriptionComparisonFilter(context) },
                _ => 1);
            var cell = workbook.Model.Worksheet.GetCell(ModelWorkbookBuilder.RowOf(modelRow), builder.ColumnOf("Q3-2021"));

            var generated = new GeneratedValue(context, sourceFiles, new List<GeneratorRule> { rule }, new IndexedCell(cell, workbook));
            generated.Generate();
            return generated;
        }

        [Fact]
        public void ModelValueIsFoundInTheFilingTableInThousandsUnderASimilarDescription()
        {
            var generated = Generate(0);

            var match = generated.GeneratedValuesThatPassFilters.Single();
            Assert.Equal(16m, generated.ResolvedValueToPutIntoModel);
            Assert.True(generated.CorrectValueWasGeneratedAsOption);
            Assert.Equal(ScaleTransformationFactorsEnum.Thousand, match.NumberRepresentationFactor.Scale);
            Assert.True(match.Detail.SimilarityInfo.LabelsAreSimilar);
        }

        [Fact]
        public void NegativeModelValueMatchesTheParenthesizedFilingValue()
        {
            var generated = Generate(1);

            var matches = generated.GeneratedValuesThatPassFilters;
            Assert.Equal(-8m, generated.ResolvedValueToPutIntoModel);
            var cost = matches.Single(m => m.Detail.SimilarityInfo.LabelsAreSimilar);
            Assert.True(cost.SourceFileValue.ParsedAsNegative);
            Assert.False(cost.NumberRepresentationFactor.InvertPosNegSign);
        }
    }
}
