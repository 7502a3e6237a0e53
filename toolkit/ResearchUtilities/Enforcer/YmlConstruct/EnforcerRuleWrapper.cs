/*
 * Reads an embedded YAML resource once, keeps its text, and deserializes it on request into
 * RowNameEnforcerRules objects. Each rule holds a header-row rule and a list of data-row rules.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ModelModification.Serialization;

namespace ResearchUtilities.Enforcer.YmlConstruct
{
    public class EnforcerRuleWrapper
    {
        private string ymlFileContent;

        /// <summary>
        /// A missing resource gives a null stream, which makes the StreamReader constructor throw,
        /// so a wrong name fails here rather than in GetRowNameEnforcerRules.
        /// </summary>
        public EnforcerRuleWrapper(string resourceFileName, Assembly assembly)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceFileName))
            using (StreamReader streamReader = new StreamReader(stream))
            {
                this.ymlFileContent = streamReader.ReadToEnd();
            }
        }
        
        /// <summary>
        /// The stored text is deserialized again on every call, so each call returns new objects,
        /// and changes to one result do not carry into the next.
        /// </summary>
        public List<RowNameEnforcerRules> GetRowNameEnforcerRules()
        {
            List<RowNameEnforcerRules> rowNameEnforcerRules =
                YmlSerializer.DeserializeFromYaml<List<RowNameEnforcerRules>>(ymlFileContent);
            return rowNameEnforcerRules;
        }
    }

    public class RowNameEnforcerRules
    {
        public System.Version Version { get; set; }
        
        public string Name { get; set; }
        
        public HeaderRowNameRules HeaderRowNameRules { get; set; }

        public List<DataRowNameRules> DataRowNameRules { get; set; }
    }

    public class HeaderRowNameRules
    {
        public string RowName { get; set; }

        public List<string> ColAValue { get; set; }
    }

    /// <summary>
    /// Unlike the header rule, a data-row rule can also list column A formulas.
    /// </summary>
    public class DataRowNameRules
    {
        public string RowName { get; set; }

        public List<string> ColAValue { get; set; }

        public List<string> ColAFormula { get; set; }
    }
}
