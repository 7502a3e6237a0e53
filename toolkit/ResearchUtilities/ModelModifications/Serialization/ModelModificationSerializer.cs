/*
 * Turns model-modification YAML into a ModelModificationWrapper. The YAML can come from an
 * embedded resource, a file next to the executing assembly, a stream, a StreamReader or a string.
 * Every path reads the whole text first. The text then goes through ConditionEvaluator, built from
 * the optional workbook, which returns rewritten text. YmlSerializer deserializes that output. The
 * synchronous entry points block on the async ones. The second class is a YamlDotNet emit visitor
 * that leaves out properties whose value is null or an empty collection.
 */
using ResearchUtilities.ModelModifications.Conditionality;
using ResearchUtilities.ModelModifications.RowInsertionAndModification;
using ResearchUtilities.Serialization;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.ObjectGraphVisitors;
using System.Collections;
using QuavaNix;
using YamlDotNet.Core;

namespace ResearchUtilities.ModelModifications.Serialization
{
    public class ModelModificationSerializer
    {
        /// <summary>
        /// Directory of the assembly file, computed once and used as the base for relative paths in
        /// DeserializeModelModsFromFile.
        /// </summary>
        private static readonly string RootPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;

        public static ModelModificationWrapper DeserializeModelModsFromEmbeddedYaml(string resourceName,
            Assembly assembly, LanvoraWorkbook lanvoraWorkbook = null)
        {
            using Stream stream = assembly.GetManifestResourceStream(resourceName) ??
                                               throw new FileNotFoundException("Resource: " + resourceName + " is not found in Assembly ($" + assembly.ManifestModule.Name + ")");
            // Blocks on the async path; the stream stays open until that call has finished reading
            // it.
            return DeserializeModelModsFromStreamAsync(stream, lanvoraWorkbook).GetAwaiter().GetResult();
        }

        public static ModelModificationWrapper DeserializeModelModsFromFile(string filePath,
            LanvoraWorkbook lanvoraWorkbook = null)
        {
            // The path is joined with a backslash, so "Mods\\a.yml" resolves to
            // RootPath\Mods\a.yml; an absolute filePath would still be prefixed.
            return DeserializeModelModsFromFileAsync(new FileInfo($"{RootPath}\\{filePath}"), lanvoraWorkbook)
                .GetAwaiter().GetResult();
        }

        public static async Task<ModelModificationWrapper> DeserializeModelModsFromFileAsync(FileInfo filePath, LanvoraWorkbook lanvoraWorkbook)
        {
            using var reader = new StreamReader(filePath.FullName);
            return await DeserializeModelModsFromStreamReader(reader, lanvoraWorkbook);
        }

        public static async Task<ModelModificationWrapper> DeserializeModelModsFromStreamAsync(Stream stream, LanvoraWorkbook lanvoraWorkbook)
        {
            using var reader = new StreamReader(stream);
            return await DeserializeModelModsFromStreamReader(reader, lanvoraWorkbook);
        }

        public static async Task<ModelModificationWrapper> DeserializeModelModsFromStreamReader(StreamReader streamReader, LanvoraWorkbook lanvoraWorkbook)
        {
            var rawYml = await streamReader.ReadToEndAsync();
            // Conditions are evaluated on the raw text before any YAML parsing, so the
            // deserializer only sees the rewritten output; the workbook is passed through as
            // given, including null.
            return YmlSerializer.DeserializeFromYaml<ModelModificationWrapper>(new ConditionEvaluator(lanvoraWorkbook).Evaluate(rawYml));
        }

        public static ModelModificationWrapper DeserializeModelModsFromYmlContent(string yml, LanvoraWorkbook lanvoraWorkbook)
        {
            return YmlSerializer.DeserializeFromYaml<ModelModificationWrapper>(new ConditionEvaluator(lanvoraWorkbook).Evaluate(yml));
        }
    }

    /// <summary>
    /// Visitor placed in a YamlDotNet emit chain; it filters mapping entries and hands the rest to
    /// the next visitor.
    /// </summary>
    public sealed class YamlSkipEmptyPropertiesObjectGraphVisitor : ChainedObjectGraphVisitor
    {
        public YamlSkipEmptyPropertiesObjectGraphVisitor(IObjectGraphVisitor<IEmitter> nextVisitor)
            : base(nextVisitor)
        {
        }

        /// <summary>
        /// Anything enumerable with no first element counts as empty; strings are IEnumerable, so
        /// an empty string value is skipped as well.
        /// </summary>
        bool IsEmptyCollection(IObjectDescriptor value) =>
            typeof(IEnumerable).IsAssignableFrom(value.Value.GetType()) && !((IEnumerable)value.Value).GetEnumerator().MoveNext();

        public override bool EnterMapping(IPropertyDescriptor key, IObjectDescriptor value, IEmitter context)
        {
            // Returning false means neither the key nor the value is emitted.
            if (value.Value is null)
                return false;

            if (IsEmptyCollection(value))
                return false;

            // Non-empty values are left to the next visitor in the chain.
            return base.EnterMapping(key, value, context);
        }
    }
}
