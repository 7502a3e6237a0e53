/*
 * Checks workbook names before anything is changed. Validate first requires AA.TemplateVersion to
 * exist and compare, through VersionTools, as at least 7.0.0.0. It then rejects a workbook whose
 * AA.ModelColorScheme already equals the requested scheme. Each failure throws a
 * BaseColorizerException subtype that carries the workbook; passing returns nothing.
 */
using QuavaNix;
using QuavaNix.MiscUtilities;
using Colorizer.Constructs;
using Colorizer.Exceptions;
using System.Text;
using XlInterface;

namespace Colorizer
{
    public class ColorizerValidator
    {
        private const string MinimumTemplateVersion = "7.0.0.0";

        private readonly LanvoraWorkbook lanvoraWorkbook;
        private readonly IWorkbook workbook;
        private readonly ModelColorScheme modelColorScheme;

        public ColorizerValidator(LanvoraWorkbook lanvoraWorkbook, ModelColorScheme modelColorScheme)
        {
            this.lanvoraWorkbook = lanvoraWorkbook;
            this.workbook = lanvoraWorkbook.Workbook;
            this.modelColorScheme = modelColorScheme;
        }

        public void Validate()
        {
            CheckMinimumTemplateVersionRequirement();
            CheckAAModelColorSchemeName();
        }

        private void CheckMinimumTemplateVersionRequirement()
        {
            //AA.TemplateVersion must exist and be >= 7.0.0.0 for Colorizer to run

            if (workbook.CheckNameExists("AA.TemplateVersion"))
            {
                // GetValueByName returns an object; ToString turns it into the string form that
                // VersionTools compares.
                string templateVersion = (workbook.GetValueByName("AA.TemplateVersion")).ToString();
                if (!VersionTools.IsTemplateVersionGreaterThanEqualTo(templateVersion, MinimumTemplateVersion))
                {
                    string ColorizerMinimumTemplateVersionErrorMessage
                        = new StringBuilder()
                              .Append($"Minimum template version requirement of 7.0.0.0 was not met. ")
                              .Append($"The given workbook's template version is {templateVersion}.")
                              .ToString();

                    throw new ColorizerTemplateVersionException(ColorizerMinimumTemplateVersionErrorMessage, lanvoraWorkbook);
                }
            }
            else
            {
                string templateVersionNameDoesNotExistErrorMessage
                = new StringBuilder()
                      .Append("The name AA.TemplateVersion is required to exist ")
                      .Append("and it is required to have a minimum value of 7.0.0.0.")
                      .ToString();

                throw new ColorizerTemplateVersionException(templateVersionNameDoesNotExistErrorMessage, lanvoraWorkbook);
            }
        }

        private void CheckAAModelColorSchemeName()
        {
            // Short-circuit && reads the value only when the name exists, so a workbook with no
            // recorded scheme passes. The comparison is exact and case-sensitive against the enum
            // name, for example Classic.
            if (workbook.CheckNameExists("AA.ModelColorScheme") && workbook.GetValueByName("AA.ModelColorScheme").ToString() == modelColorScheme.ToString())
            {
                throw new AlreadyInDesiredColorSchemeException(
                    $"Current model is already in `{modelColorScheme.ToString()}` color scheme.", 
                    lanvoraWorkbook
                );
            }
        }
    }
}
