using FunctionsMapperCore.Enums;
using FunctionsMapperCore.Formats;
using System;
using System.Collections.Generic;
using System.Linq;
using XlInterface;

namespace FunctionsMapperCore
{
    //-> Value includes a scale factor (to represent case where value is found in a different scale elsewhere in the doc, e.g., the value is 5,203 (in millions) but is shown 5,203 in the context of a table with values in thousands. We generate a Value that is 100x the cell value, to account for this.

    //-> Value includes a percent factor (to represent the cases wherein a number is found in percentage form elsewhere in the doc, e.g., the value is 5.0% but shown as 5.0, or 4.983%, in the context of a table)
    public class Constant
    {
        /// <summary>
        /// A null number counts as having no significant digits, so only a minimum below 1 passes.
        /// Sign, point and leading/trailing zeros are dropped first: "-0.0450" becomes "45" (2
        /// digits), and "1200" becomes "12" (2 digits).
        /// </summary>
        public static bool NumberHasMinimumSignificantDigits(string number, int minimumSignificantDigits)
        {
            if (number == null)
            {
                return minimumSignificantDigits < 1;
            }
            string result = number.Replace(".", String.Empty).Replace("-", String.Empty).TrimEnd('0').TrimStart('0');
            return result.Length >= minimumSignificantDigits;
        }

        /// <summary>
        /// Drops spaces, "$", point, sign, commas and parentheses, then leading and trailing zeros:
        /// "$(1,200.50)" becomes "12005". An all-zero input leaves an empty string, which fails to
        /// parse and returns null. A null number throws.
        /// </summary>
        public static string GetNumberWithoutScale(string number)
        {
            string cleanNumber = number.Replace(" ", String.Empty).Replace(".", String.Empty).Replace("$", String.Empty).Replace("-", String.Empty).Replace(",", String.Empty).Replace("(", String.Empty).Replace(")", String.Empty).TrimEnd('0').TrimStart('0');
            if (!Double.TryParse(cleanNumber, out _))
            {
                return null;
            }
            return cleanNumber;
        }
        
        /// <summary>
        /// Same counting as NumberHasMinimumSignificantDigits but with no null guard, so a null
        /// number throws.
        /// </summary>
        public static int GetNumberOfSignificantDigits(string number)
        {
            string result = number.Replace(".", String.Empty).Replace("-", String.Empty).TrimEnd('0').TrimStart('0');
            return result.Length;
        }

        /// <summary>
        /// Order matters: OriginalValue must be set before GetModifiedCellValue reads it, and
        /// CellNumberFormat before the rounding and GetFormat use it.
        /// </summary>
        public Constant(IRange cell)
        {
            CellValue = cell.Value;
            CellHasFormula = cell.HasFormula;
            CellNumberFormat = cell.NumberFormat.ToString();

            OriginalValue = GetOriginalValue(CellValue);
            ModifiedValue = GetModifiedCellValue();
            Format = GetFormat(CellNumberFormat);
        }

        public object CellValue { get; }
        public bool CellHasFormula { get; }
        public string CellNumberFormat { get; }

        /// <summary>
        /// Keeps the cell's sign; null when the value does not parse as a decimal.
        /// </summary>
        public decimal? OriginalValue { get; }
        /// <summary>
        /// Always non-negative; formula values are also rounded to the decimals the format shows.
        /// </summary>
        public decimal? ModifiedValue { get; }

        public IFormat Format { get; }

        /// <summary>
        /// One entry per scale factor of Format, each the absolute, formula-rounded value times the
        /// factor's underlying enum value. Empty when the cell has no numeric value.
        /// </summary>
        public Dictionary<ScaleTransformationFactorsEnum, double> GetScaledNumbers()
        {
            if (ModifiedValue.HasValue)
            {
                // return <1x, 1000x, 1000000x number>
                return Format.ScaleTransformationFactors.Select(s => new KeyValuePair<ScaleTransformationFactorsEnum, double>(s, Convert.ToDouble(ModifiedValue.Value 
                    * Convert.ToDecimal(s))))
                    .ToDictionary(d => d.Key, d => d.Value); ;
            }
            return new Dictionary<ScaleTransformationFactorsEnum, double>();
        }


        /// <summary>
        /// Works from the unrounded OriginalValue, made absolute. With 5.45667 at a factor of one
        /// it yields (5.45667,4), (5.46,3), (5.5,2), (5,1). Roundings equal to an earlier value are
        /// skipped, so 5.5 yields only (5.5,4), (6,1).
        /// </summary>
        public Dictionary<ScaleTransformationFactorsEnum, IEnumerable<(double value, int digitsOfPrecision)>> GetScaledAndRoundedValuesWithWeights()
        {
            var scaledValues = new Dictionary<ScaleTransformationFactorsEnum, IEnumerable<(double value, int digitsOfPrecision)>>();
            if (!OriginalValue.HasValue)
            {
                return scaledValues;
            }

            foreach (var scaleTransformationFactor in Format.ScaleTransformationFactors)
            {
                // Return rounded numbers with weights that represent the level of rounding from 1 to 4 where 4 is the lowest
                // I.e., 4 = 4 digits of rounding precision, 3 = 3 digits of rounding precision, 2 = 2 digits of rounding precision, 1 = 1 digit of rounding precision
                var scaledAndRoundedValuesWithWeights = new List<(double value, int digitsOfPrecision)>();

                // Scaling is done in decimal before converting to double. Math.Round defaults to
                // rounding halves to even, so 4.5 gives 4 and 5.5 gives 6.
                double scaledValue = Convert.ToDouble(Math.Abs(OriginalValue.Value) * Convert.ToDecimal(scaleTransformationFactor));
                // Round to 0 decimal places, e.g., round 5.45667 to 5
                double roundedAt0 = Math.Round(scaledValue);
                // Round to 1 decimal place, e.g., round 5.45667 to 5.5
                double roundedAt1 = Math.Round(scaledValue, 1);
                // Round to 2 decimal places, e.g., round 5.45667 to 5.46
                double roundedAt2 = Math.Round(scaledValue, 2);

                // Create hash set as there may be duplicate results and we don't want to generate duplicate values
                HashSet<double> generatedValues = new HashSet<double>();

                // The unrounded value gets the highest weight
                scaledAndRoundedValuesWithWeights.Add((scaledValue, 4));
                generatedValues.Add(scaledValue);

                // Add rounding to 2 decimal places
                if (!generatedValues.Contains(roundedAt2))
                {
                    scaledAndRoundedValuesWithWeights.Add((roundedAt2, 3));
                    generatedValues.Add(roundedAt2);
                }

                // Add rounding to 1 decimal place if it differs from the previous values
                if (!generatedValues.Contains(roundedAt1))
                {
                    scaledAndRoundedValuesWithWeights.Add((roundedAt1, 2));
                    generatedValues.Add(roundedAt1);
                }

                // Add rounding to 0 decimal places if it differs from all previous rounded numbers
                if (!generatedValues.Contains(roundedAt0))
                {
                    scaledAndRoundedValuesWithWeights.Add((roundedAt0, 1));
                    generatedValues.Add(roundedAt0);
                }

                scaledValues.Add(scaleTransformationFactor, scaledAndRoundedValuesWithWeights);
            }

            return scaledValues;
        }


        /// <summary>
        /// Parses the cell's text form with the current culture. Null or non-numeric values, and
        /// exponent forms such as "1E-05", give null.
        /// </summary>
        private decimal? GetOriginalValue(object cellValue)
        {
            if (Decimal.TryParse(cellValue?.ToString(), out decimal result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Formats with a comma take the decimals from the value itself, capped at 12 when it has
        /// 13 or more; other formats take them from the format string.
        /// </summary>
        private int GetDecimalsForFormulaValue(decimal cellValue, string cellNumberFormat)
        {
            if (cellNumberFormat.Contains(','))
            {
                // A formated value woth a comma is generally rounded to a maximum of 12 digits. e.g., $#,##0.0 is rounded to 13 decimal places. Account for and fix this
                int valueDecimals = CountDecimalsFromValue(cellValue);
                if (valueDecimals >= 13)
                {
                    return 12;
                }
                return valueDecimals;
            }
            return CountDecimalsFromFormat(cellNumberFormat);
        }

        /// <summary>
        /// Counts characters after '.' in the decimal's text. Decimal keeps trailing zeros, so
        /// 1.50m counts 2.
        /// </summary>
        private int CountDecimalsFromValue(decimal constant)
        {
            string cellValue = constant.ToString();
            if (cellValue.Contains('.'))
            {
                string[] numberSegments = cellValue.Split('.');
                return numberSegments[1].Length;
            }
            return 0;
        }

        /// <summary>
        /// Only the positive section before ';' is read, and it counts the run of the first
        /// character after the point. "$#,##0.00_);($#,##0.00)" gives 2, and "0.0%" gives 1.
        /// </summary>
        private int CountDecimalsFromFormat(string format)
        {
            // Remove any negative cell formatting
            format = format.Split(';')[0];

            if (!format.Contains('.'))
            {
                return 0;
            }

            string decimalsFormatSection = format.Split('.')[1];

            char decimalFormattingCharacter = decimalsFormatSection[0];
            int count = 0;
            foreach (char c in decimalsFormatSection)
            {
                if (c != decimalFormattingCharacter)
                {
                    return count;
                }
                count++;
            }
            return count;
        }
        /// <summary>
        /// Constants are kept as entered; formulas are rounded to their shown decimals. Both are
        /// made absolute.
        /// </summary>
        private decimal? GetModifiedCellValue()
        {
            //-> Formulas can return values with a large number of decimal places, so they are rounded to the cell's formatted decimal places

            if (OriginalValue == null)
            { return null; }

            if (!CellHasFormula)
            { return Math.Abs(OriginalValue.Value); }
            else
            {
                return Math.Abs(RoundFormulaValue());
            }
        }

        /// <summary>
        /// Requires OriginalValue to have a value. Percent cells store the fraction, so 2 extra
        /// decimals are kept: 0.12345 under "0.0%" rounds to 3 places, 0.123.
        /// </summary>
        public decimal RoundFormulaValue()
        {
            int decimals = GetDecimalsForFormulaValue(OriginalValue.Value, CellNumberFormat);
            if (CellNumberFormat != null && CellNumberFormat.Contains("%"))
            {
                decimals += 2;
            }
            return Math.Round(OriginalValue.Value, decimals);
        }

        /// <summary>
        /// Any '%' anywhere in the format picks the percentage scale factors.
        /// </summary>
        private IFormat GetFormat(string cellNumberFormat)
        {
            if (cellNumberFormat.Contains("%"))
            {
                return new PercentageFormat();
            }
            else
            {
                return new BaseFormat();
            }
        }
    }
}
