/*
 * Runs the colorizer with the Classic scheme over one workbook and adapts what comes back for the
 * toolkit. A successful run is wrapped in a ColorizerToolkitResult. Four specific colorizer
 * exceptions are rethrown as matching toolkit exceptions that carry the same message.
 */
using QuavaNix;
using Colorizer;
using Colorizer.Constructs;
using Colorizer.Exceptions;
using ColorizerWrapper.Exceptions;

namespace ColorizerWrapper
{
    public class ClassicColorizerWrapper
    {
        public ColorizerMain ColorizerMain { get; }

        /// <summary>
        /// Creates a ColorizerWrapper instance.
        /// </summary>
        /// <param name="lanvoraWorkbook">The workbook to run the colorizer on.</param>
        public ClassicColorizerWrapper(LanvoraWorkbook lanvoraWorkbook)
        {
            // The scheme is fixed to Classic here, so every later call to Run uses this one
            // ColorizerMain and workbook.
            ColorizerMain = new ColorizerMain(lanvoraWorkbook, ModelColorScheme.Classic);
        }

        /// <summary>
        /// Runs the colorizer on the given lanvora workbook returning a ColorizerToolkitResult.
        /// </summary>
        /// <returns>ColorizerToolkitResult</returns>
        public ColorizerToolkitResult Run()
        {
            // Only these four exception types are translated, and only their message string is
            // passed on; any other exception from the colorizer propagates unchanged.
            try
            {
                return new ColorizerToolkitResult(ColorizerMain.Run());
            }
            catch (AlreadyInDesiredColorSchemeException e)
            {
                throw new AlreadyInDesiredColorSchemeToolkitException(e.Message);
            }
            catch (ColorizerTemplateVersionException e)
            {
                throw new ColorizerTemplateVersionToolkitException(e.Message);
            }
            catch (InvalidColorizerPropertiesException e)
            {
                throw new InvalidColorizerPropertiesToolkitException(e.Message);
            }
            catch (InvalidColorSchemeException e)
            {
                throw new InvalidColorSchemeToolkitException(e.Message);
            }
        }
    }
}
