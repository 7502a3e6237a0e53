/*
 * Converts objects to and from YAML, using PascalCase names on both sides.
 */
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace ModelModification.Serialization
{
    public class YmlSerializer
    {
        static INamingConvention YamlSerializationNamingConvention = PascalCaseNamingConvention.Instance;

        public static string SerializeToYaml(object obj)
        {
            // Aliases are disabled, so an object referenced twice is written out in full each time
            // rather than as an anchor and alias.
            var serialiserBuilder = new SerializerBuilder().DisableAliases().WithNamingConvention(YamlSerializationNamingConvention);
            // Null and empty properties are omitted, so after a round trip such properties keep
            // whatever the constructor used for deserialization leaves, often null.
            serialiserBuilder.WithEmissionPhaseObjectGraphVisitor
                (args => new YamlSkipEmptyPropertiesObjectGraphVisitor(args.InnerVisitor));
            var serializer = serialiserBuilder.Build();

            return serializer.Serialize(obj);
        }

        public static T DeserializeFromYaml<T>(string yml)
        {
            // No IgnoreUnmatchedProperties is set, so YAML keys without a matching property make
            // deserialization throw.
            var builder = new DeserializerBuilder().WithNamingConvention(YamlSerializationNamingConvention);

            var deserializer = builder.Build();

            return deserializer.Deserialize<T>(yml);
        }


    }
}
