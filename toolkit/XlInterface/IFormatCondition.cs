using System.Drawing;

namespace XlInterface
{
    /// <summary>
    /// One conditional formatting rule. Operator is nullable and Text applies only to some rules.
    /// Check Type before relying on either of them.
    /// </summary>
    public interface IFormatCondition
    {
        /// <summary>Gets the first formula used in the conditional formatting.</summary>
        string Formula1 { get; }

        /// <summary>Gets the second formula used in the conditional formatting.</summary>
        string Formula2 { get; }

        /// <summary>Gets and sets the interior colour of <see cref="IFormatCondition"/>.</summary>
        Color InteriorColor { get; set; }

        /// <summary>Gets and sets the font colour of <see cref="IFormatCondition"/>.</summary>
        Color FontColor { get; set; }

        /// <summary>Gets the type of <see cref="IFormatCondition"/> (<see cref="FormatConditionType"/>).</summary>
        FormatConditionType Type { get; }

        /// <summary>If applicable, gets the operator of the <see cref="IFormatCondition"/> (<see cref="FormatConditionOperator"/>).</summary>
        FormatConditionOperator? Operator { get; }

        /// <summary>If applicable, gets the text of the <see cref="IFormatCondition"/>.</summary>
        string Text { get; }
    }

    /// <inheritdoc />
    public interface IFormatCondition<TFormatCondition> : IFormatCondition
    {
        /// <summary>
        /// Typed access to this rule as TFormatCondition. Code holding only IFormatCondition is
        /// limited to the members above.
        /// </summary>
        TFormatCondition Self { get; }
    }
}
