/*
 * YamlDotNet emission visitor that omits any property whose value is null or an empty enumerable
 * and passes all others to the next visitor in the chain. Returning false from EnterMapping drops
 * both the key and the value.
 */
using System.Collections;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.ObjectGraphVisitors;

namespace ModelModification.Serialization
{
    public sealed class YamlSkipEmptyPropertiesObjectGraphVisitor : ChainedObjectGraphVisitor
    {
        public YamlSkipEmptyPropertiesObjectGraphVisitor(IObjectGraphVisitor<IEmitter> nextVisitor) : base(nextVisitor) { }

        private bool IsEmptyCollection(IObjectDescriptor value)
        {
            // Runs only after the null check below, so value.Value is non-null. Strings are
            // IEnumerable, so an empty string is omitted too.
            return typeof(IEnumerable).IsAssignableFrom(value.Value.GetType())
                && !((IEnumerable)value.Value).GetEnumerator().MoveNext();
        }

        public override bool EnterMapping(IPropertyDescriptor key, IObjectDescriptor value, IEmitter context)
        {
            if (value.Value == null)
            {
                return false;
            }

            if (IsEmptyCollection(value))
            {
                return false;
            }

            return base.EnterMapping(key, value, context);
        }
    }
}
