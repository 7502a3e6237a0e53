namespace XlInterface
{
    /// <summary>Base of the implementations' built-in document properties: holds the wrapped collection.</summary>
    public abstract class BuiltInPropertiesCollection<TProperties>
    {
        /// <summary>
        /// Stores the argument as given with no null check, so Self is null if null is passed.
        /// </summary>
        protected BuiltInPropertiesCollection(TProperties properties)
        {
            Self = properties;
        }

        /// <summary>
        /// Virtual, so a derived wrapper can return another object than the one passed to the
        /// constructor.
        /// </summary>
        public virtual TProperties Self { get; }
    }
}
