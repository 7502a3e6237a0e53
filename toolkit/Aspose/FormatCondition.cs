/*
 * Adapts a spreadsheet library's conditional-format object to the toolkit's IFormatCondition
 * interface, and translates condition types and comparison operators between the toolkit's enums
 * and the library's. FormatCondition reads and writes through to the wrapped object it holds in
 * Self. Its Type and Operator getters call the extension methods below, which look values up in
 * static dictionaries.
 */
namespace Aspose
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    using XlInterface;

    using OperatorType = Cells.OperatorType;
    using AsposeFormatConditionType = Cells.FormatConditionType;

    public class FormatCondition : IFormatCondition<Cells.FormatCondition>
    {
        public FormatCondition(Cells.FormatCondition formatCondition)
        {
            Self = formatCondition;
        }

        public Cells.FormatCondition Self { get; }

        #region IFormatCondition Implementation

        public virtual string Formula1 => Self.Formula1;

        public virtual string Formula2 => Self.Formula2;

        /// <summary>
        /// Getter and setter both go through Self.Style.Font on every access, so this wrapper
        /// caches nothing.
        /// </summary>
        public virtual Color FontColor
        {
            get => Self.Style.Font.Color;
            set => Self.Style.Font.Color = value;
        }

        /// <summary>
        /// Throws KeyNotFoundException when the wrapped condition's type has no entry in
        /// TypesFromAspose.
        /// </summary>
        public FormatConditionType Type => Self.Type.FromAspose();

        /// <summary>
        /// Null for every condition type other than CellValue, so the wrapped Operator is only read
        /// and translated for cell-value rules; an operator with no entry in OperatorsFromAspose
        /// then throws KeyNotFoundException.
        /// </summary>
        public FormatConditionOperator? Operator => Self.Type != AsposeFormatConditionType.CellValue ? (FormatConditionOperator?) null : Self.Operator.FromAspose();

        public virtual Color InteriorColor
        {
            get => Self.Style.BackgroundColor;
            set => Self.Style.BackgroundColor = value;
        }

        public string Text => Self.Text;

        #endregion
    }

    public static class FormatConditionExtensions
    {
        /// <summary>
        /// One-to-one map between the toolkit's eight comparison operators and the library's. The
        /// reverse map is derived from it, so each value must stay unique or ToDictionary throws
        /// while the type initialises.
        /// </summary>
        static readonly Dictionary<FormatConditionOperator, OperatorType> OperatorsToAspose = new Dictionary<FormatConditionOperator, OperatorType>
        {
            { FormatConditionOperator.Between, OperatorType.Between },
            { FormatConditionOperator.NotBetween, OperatorType.NotBetween },
            { FormatConditionOperator.EqualTo, OperatorType.Equal },
            { FormatConditionOperator.NotEqualTo, OperatorType.NotEqual },
            { FormatConditionOperator.GreaterThan, OperatorType.GreaterThan },
            { FormatConditionOperator.LessThan, OperatorType.LessThan },
            { FormatConditionOperator.GreaterThanOrEqualTo, OperatorType.GreaterOrEqual },
            { FormatConditionOperator.LessThanOrEqualTo, OperatorType.LessOrEqual }
        };

        /// <summary>
        /// Depends on OperatorsToAspose already being built: static initialisers run in text order,
        /// so moving this line above it would hand ToDictionary a null source.
        /// </summary>
        static readonly Dictionary<OperatorType, FormatConditionOperator> OperatorsFromAspose = OperatorsToAspose.ToDictionary(v => v.Value, v => v.Key);

        static readonly Dictionary<FormatConditionType, AsposeFormatConditionType> TypesToAspose = new Dictionary<FormatConditionType, AsposeFormatConditionType>
        {
            { FormatConditionType.CellValue, AsposeFormatConditionType.CellValue },
            { FormatConditionType.Expression, AsposeFormatConditionType.Expression },
            { FormatConditionType.ColorScale, AsposeFormatConditionType.ColorScale },
            { FormatConditionType.DataBar, AsposeFormatConditionType.DataBar },
            { FormatConditionType.Top10, AsposeFormatConditionType.Top10 },
            { FormatConditionType.IconSets, AsposeFormatConditionType.IconSet },
            { FormatConditionType.UniqueValues, AsposeFormatConditionType.UniqueValues },
            { FormatConditionType.TextString, AsposeFormatConditionType.ContainsText },
            { FormatConditionType.BlanksCondition, AsposeFormatConditionType.ContainsBlanks },
            { FormatConditionType.TimePeriod, AsposeFormatConditionType.TimePeriod },
            { FormatConditionType.AboveAverageCondition, AsposeFormatConditionType.AboveAverage },
            { FormatConditionType.NoBlanksCondition, AsposeFormatConditionType.NotContainsBlanks },
            { FormatConditionType.ErrorsCondition, AsposeFormatConditionType.ContainsErrors },
            { FormatConditionType.NoErrorsCondition, AsposeFormatConditionType.NotContainsErrors }
        };

        /// <summary>
        /// Starts from the inverse of TypesToAspose, then adds library types that have no toolkit
        /// counterpart of their own, folding each into the nearest one. Reading is therefore
        /// many-to-one and a round trip is not exact, e.g. BeginsWith reads as TextString, which
        /// writes back as ContainsText. Like OperatorsFromAspose, this field must stay below its
        /// source field.
        /// </summary>
        static readonly Dictionary<AsposeFormatConditionType, FormatConditionType> TypesFromAspose = new Dictionary<AsposeFormatConditionType, FormatConditionType>(TypesToAspose.ToDictionary(v => v.Value, v => v.Key))
        {
            { AsposeFormatConditionType.DuplicateValues, FormatConditionType.UniqueValues },
            { AsposeFormatConditionType.NotContainsText, FormatConditionType.TextString },
            { AsposeFormatConditionType.BeginsWith, FormatConditionType.TextString },
            { AsposeFormatConditionType.EndsWith, FormatConditionType.TextString }
        };

        /// <summary>
        /// These lookups use the dictionary indexer, so an unmapped value throws
        /// KeyNotFoundException rather than falling back to a default.
        /// </summary>
        public static OperatorType ToAspose(this FormatConditionOperator op) => OperatorsToAspose[op];

        public static FormatConditionOperator FromAspose(this OperatorType asposeOperator) => OperatorsFromAspose[asposeOperator];

        public static AsposeFormatConditionType ToAspose(this FormatConditionType type) => TypesToAspose[type];

        public static FormatConditionType FromAspose(this AsposeFormatConditionType asposeType) => TypesFromAspose[asposeType];
    }
}
