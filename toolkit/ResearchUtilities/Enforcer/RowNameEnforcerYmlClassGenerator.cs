/*
 * Loads row name enforcement definitions from a YAML file embedded in this assembly. The file is
 * the test one or the normal one, chosen by useTestYmlFile. Each file is deserialized into a list,
 * and all the lists are concatenated in file order.
 */
using ResearchUtilities.Enforcer.YmlFileConstructs;
using ModelModification.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ResearchUtilities.Enforcer
{
    public class RowNameEnforcerYmlClassGenerator
    {
        public static List<RowNameEnforcerYmlClass> GenerateRowNameEnforcerYmlClass(bool useTestYmlFile)
        {
            List<string> ymlFileNames;
            
            if (useTestYmlFile)
            {
                ymlFileNames = new List<string> { "ResearchUtilities.Enforcer.RowNameEnforcerLibrary.RowNameEnforcementsModelCheckerTest.yml" };
            }
            else
            {
                ymlFileNames = new List<string> { "ResearchUtilities.Enforcer.RowNameEnforcerLibrary.RowNameEnforcements.yml" };
            }

            List<RowNameEnforcerYmlClass> allRowNameEnforcements = new List<RowNameEnforcerYmlClass>();
            
            // A resource name that does not match an embedded resource exactly yields a null
            // stream, and the StreamReader constructor then throws ArgumentNullException. Both the
            // stream and the reader are disposed at the end of each iteration.
            foreach (string ymlFileName in ymlFileNames)
            {
                using Stream stream = Assembly.GetAssembly(typeof(RowNameEnforcerYmlClassGenerator)).GetManifestResourceStream(ymlFileName);
                using StreamReader streamReader = new StreamReader(stream);
                List<RowNameEnforcerYmlClass> rowNameEnforcerYmlClasses = YmlSerializer.DeserializeFromYaml<List<RowNameEnforcerYmlClass>>(streamReader.ReadToEnd());
                allRowNameEnforcements.AddRange(rowNameEnforcerYmlClasses);
            }

            return allRowNameEnforcements;
        }
    }
}
