/*
 * Maps the toolkit's format condition types and operators to the Excel interop enums and back, and
 * wraps a single Excel conditional format with typed accessors. Each reverse dictionary is built
 * from its forward one, so adding a pair to a forward table updates both directions. Font and
 * Interior wrappers are created fresh on every access. The wrapped COM object is released when the
 * wrapper is finalized.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using XlInterface;

namespace Interop
{
    public static class FormatConditionExtensions
    {
        /// <summary>
        /// Eight operators are mapped; passing any other value to ToXl makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<FormatConditionOperator, XlFormatConditionOperator> OperatorsToXl = new Dictionary<FormatConditionOperator, XlFormatConditionOperator>
        {
            {FormatConditionOperator.Between, XlFormatConditionOperator.xlBetween},
            {FormatConditionOperator.NotBetween, XlFormatConditionOperator.xlNotBetween},
            {FormatConditionOperator.Equal, XlFormatConditionOperator.xlEqual},
            {FormatConditionOperator.NotEqual, XlFormatConditionOperator.xlNotEqual},
            {FormatConditionOperator.Greater, XlFormatConditionOperator.xlGreater},
            {FormatConditionOperator.Less, XlFormatConditionOperator.xlLess},
            {FormatConditionOperator.GreaterEqual, XlFormatConditionOperator.xlGreaterEqual},
            {FormatConditionOperator.LessEqual, XlFormatConditionOperator.xlLessEqual},
        };

        /// <summary>
        /// ToDictionary throws ArgumentException if two keys share an Excel value, so every value
        /// in the forward table must be unique.
        /// </summary>
        private static readonly Dictionary<XlFormatConditionOperator, FormatConditionOperator> OperatorsFromXl =
            OperatorsToXl.ToDictionary(v => v.Value, v => v.Key);

        /// <summary>
        /// Fourteen type pairs; a type missing from this table throws on conversion in either
        /// direction.
        /// </summary>
        private static readonly Dictionary<FormatConditionType, XlFormatConditionType> TypesToXl = new Dictionary<FormatConditionType, XlFormatConditionType>
        {
            {FormatConditionType.CellValue, XlFormatConditionType.xlCellValue},
            {FormatConditionType.Expression, XlFormatConditionType.xlExpression},
            {FormatConditionType.ColorScale, XlFormatConditionType.xlColorScale},
            {FormatConditionType.DataBar, XlFormatConditionType.xlDatabar},
            {FormatConditionType.Top10, XlFormatConditionType.xlTop10},
            {FormatConditionType.IconSet, XlFormatConditionType.xlIconSets},
            {FormatConditionType.UniqueValues, XlFormatConditionType.xlUniqueValues},
            {FormatConditionType.TextString, XlFormatConditionType.xlTextString},
            {FormatConditionType.Blanks, XlFormatConditionType.xlBlanksCondition},
            {FormatConditionType.TimePeriod, XlFormatConditionType.xlTimePeriod},
            {FormatConditionType.AboveAverage, XlFormatConditionType.xlAboveAverageCondition},
            {FormatConditionType.NoBlanks, XlFormatConditionType.xlNoBlanksCondition},
            {FormatConditionType.Errors, XlFormatConditionType.xlErrorsCondition},
            {FormatConditionType.NoErrors, XlFormatConditionType.xlNoErrorsCondition},
        };

        private static readonly Dictionary<XlFormatConditionType, FormatConditionType> TypesFromXl =
            TypesToXl.ToDictionary(v => v.Value, v => v.Key);

        /// <summary>
        /// Plain indexer lookup, with no fallback for unmapped operators.
        /// </summary>
        public static XlFormatConditionOperator ToXl(this FormatConditionOperator op)
        {
            return OperatorsToXl[op];
        }

        public static FormatConditionOperator FromXl(this XlFormatConditionOperator xlOperator)
        {
            return OperatorsFromXl[xlOperator];
        }

        public static XlFormatConditionType ToXl(this FormatConditionType type)
        {
            return TypesToXl[type];
        }

        /// <summary>
        /// Excel types outside TypesToXl throw KeyNotFoundException here. Because Type calls this
        /// method, reading Type on such a condition throws as well.
        /// </summary>
        public static FormatConditionType FromXl(this XlFormatConditionType xlType)
        {
            return TypesFromXl[xlType];
        }
    }

    public class FormatCondition : IFormatCondition<Microsoft.Office.Interop.Excel.FormatCondition>
    {
        public FormatCondition(Microsoft.Office.Interop.Excel.FormatCondition formatCondition)
        {
            Self = formatCondition;
        }

        /// <summary>
        /// Releases the COM reference when the wrapper is collected; the null check covers a
        /// wrapper that was built around null.
        /// </summary>
        ~FormatCondition()
        {
            if (Self != null)
            {
                Marshal.FinalReleaseComObject(Self);
            }
        }

        /// <summary>
        /// Each access wraps Self.Font again, so FontColor's get and set each work on a separate
        /// Font wrapper.
        /// </summary>
        public virtual Font Font => new Font(Self.Font);

        public virtual Color FontColor
        {
            get => Font.Color;
            set => Font.Color = value;
        }

        public virtual string Formula1 => Self.Formula1;

        public virtual string Formula2 => Self.Formula2;

        /// <summary>
        /// Each access builds a new Interior, and each of those has its own finalizer that releases
        /// the interior COM object.
        /// </summary>
        public virtual Interior Interior => new Interior(Self.Interior);

        public virtual Color InteriorColor
        {
            get => Interior.Color;
            set => Interior.Color = value;
        }

        public virtual Microsoft.Office.Interop.Excel.FormatCondition Self { get; }

        /// <summary>
        /// Self.Type is cast to the interop enum and then mapped to the toolkit enum.
        /// </summary>
        public FormatConditionType Type => ((XlFormatConditionType) Self.Type).FromXl();

        /// <summary>
        /// Self.Operator is read only for CellValue conditions. Every other type returns null
        /// without reading it, so a CellValue condition is the only case in which the operator
        /// lookup can throw.
        /// </summary>
        public FormatConditionOperator? Operator => Type switch
        {
            FormatConditionType.CellValue => (FormatConditionOperator?) ((XlFormatConditionOperator) Self.Operator).FromXl(),
            _ => null
        };

        public string Text => Self.Text;

        public virtual void Delete()
        {
            Self.Delete();
        }
    }
}
