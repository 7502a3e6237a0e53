namespace XlInterface
{
    /// <summary>Base of the implementations' conditional-format collections: holds the wrapped collection.</summary>
    public abstract class FormatConditions<TFormatConditions>
    {
        /// <summary>
        /// Stores the argument as given with no null check.
        /// </summary>
        protected FormatConditions(TFormatConditions formatConditions)
        {
            Self = formatConditions;
        }

        /// <summary>
        /// Virtual, so a derived class may return another object than the one stored by the
        /// constructor.
        /// </summary>
        public virtual TFormatConditions Self { get; }
    }
}
