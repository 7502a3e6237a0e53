/*
 * Holds a key and an untyped Value; BoolValue casts Value, and is false when it is null.
 */
namespace ToolkitUtilities.FeatureFlags
{
    public class Flag
    {
        public string Key { get; set; }

        public object Value { get; set; }

        public bool BoolValue => Value != null && (bool)Value;
    }
}
