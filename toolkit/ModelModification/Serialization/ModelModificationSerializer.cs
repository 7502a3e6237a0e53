/*
 * Loads a ModelModificationWrapper from YAML, whether the YAML comes from an embedded assembly
 * resource, a file, a stream, a StreamReader or an in-memory string. Every path ends in the same
 * two steps. First a ConditionEvaluator built from the optional LanvoraWorkbook rewrites the raw
 * YAML text, then YmlSerializer turns the result into the wrapper. The synchronous entry points
 * block on the async ones, and each one disposes the reader or stream it opens.
 */
using System;
using System.Reflection;
using System.IO;
using System.Threading.Tasks;
using QuavaNix;
using ResearchUtilities.ModelModifications.Conditionality;
using ModelModification.ModelDefinitions;

namespace ModelModification.Serialization
{
    public class ModelModificationSerializer
    {
        /// <summary>
        /// Directory of the executing assembly, computed once. DeserializeModelModsFromFile
        /// resolves relative paths against it rather than against the process working directory.
        /// </summary>
        static string RootPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
        public static ModelModificationWrapper DeserializeModelModsFromEmbeddedYaml(string resourceName, Assembly assembly, LanvoraWorkbook lanvoraWorkbook = null)
        {
            // GetManifestResourceStream returns null for an unknown name, so that case is turned
            // into a FileNotFoundException naming the resource and module.
            using (var stream = (assembly.GetManifestResourceStream(resourceName) ?? throw new FileNotFoundException("Resource: " + resourceName + " is not found in Assembly ($" + assembly.ManifestModule.Name + ")")))
            {
                // Blocks on the async path. The stream stays open until the read finishes because
                // the result is awaited inside the using block.
                return DeserializeModelModsFromStreamAsync(stream,lanvoraWorkbook).GetAwaiter().GetResult();
            }
        }

        public static ModelModificationWrapper DeserializeModelModsFromFile(string filePath, LanvoraWorkbook lanvoraWorkbook = null)
        {
            // Path.Combine returns filePath unchanged when it is rooted, so absolute paths bypass
            // RootPath.
            return DeserializeModelModsFromFileAsync(new FileInfo(Path.Combine(RootPath, filePath)), lanvoraWorkbook).GetAwaiter().GetResult();
        }

        public static async Task<ModelModificationWrapper> DeserializeModelModsFromFileAsync(FileInfo filePath, LanvoraWorkbook lanvoraWorkbook)
        {
            using (StreamReader reader = new StreamReader(filePath.FullName))
            {
                return await DeserializeModelModsFromStreamReader(reader,lanvoraWorkbook);
            }
        }

        public static async Task<ModelModificationWrapper> DeserializeModelModsFromStreamAsync(Stream stream, LanvoraWorkbook lanvoraWorkbook)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                return await DeserializeModelModsFromStreamReader(reader,lanvoraWorkbook);
            }
        }

        public static async Task<ModelModificationWrapper> DeserializeModelModsFromStreamReader(StreamReader streamReader,
            LanvoraWorkbook lanvoraWorkbook)
        {
            // The whole document is read into memory so conditions can be evaluated on the full
            // text before any YAML parsing.
            var yaml = await streamReader.ReadToEndAsync();
            return YmlSerializer.DeserializeFromYaml<ModelModificationWrapper>(
                new ConditionEvaluator(lanvoraWorkbook).Evaluate(yaml));
        }

        /// <summary>
        /// Same conditional evaluation and deserialization as the stream path, for YAML that is
        /// already held as a string.
        /// </summary>
        public static ModelModificationWrapper DeserializeModelModsFromYmlContent(string yml,
            LanvoraWorkbook lanvoraWorkbook)
        {
            return YmlSerializer.DeserializeFromYaml<ModelModificationWrapper>(
                new ConditionEvaluator(lanvoraWorkbook).Evaluate(yml));
        }
    }
}
