/*
 * Converts objects to and from YAML text, using PascalCase member names in both directions so that
 * output of SerializeToYaml can be read back by DeserializeFromYaml.
 */
using ResearchUtilities.ModelModifications.Serialization;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace ResearchUtilities.Serialization
{
	public class YmlSerializer
	{
		private static INamingConvention YamlSerializationNamingConvention = PascalCaseNamingConvention.Instance;

		/// <summary>
		/// Aliases are disabled, so an object referenced twice is written out twice instead of as
		/// an anchor and alias.
		/// </summary>
		public static string SerializeToYaml(object obj) =>
			new SerializerBuilder().DisableAliases()
				.WithNamingConvention(YamlSerializationNamingConvention)
				.WithEmissionPhaseObjectGraphVisitor(args => new YamlSkipEmptyPropertiesObjectGraphVisitor(args.InnerVisitor))
				.Build()
				.Serialize(obj);

		public static T DeserializeFromYaml<T>(string yml) =>
			new DeserializerBuilder().WithNamingConvention(YamlSerializationNamingConvention).Build().Deserialize<T>(yml);
	}
}
