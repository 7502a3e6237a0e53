/*
 * Decides whether two cells look alike. It first tries whole-style equality, and if that fails it
 * checks field by field: the font, the fill colours and pattern, the number-format settings and
 * rotation, and the line style and colour of each border.
 */
namespace Aspose
{
    using Cells;

    public static class FormattingDiff
    {
        public static bool AreEqual(Cell a, Cell b)
        {
            var styleA = a.Self.GetStyle(false);
            var styleB = b.Self.GetStyle(false);
            if (styleA.Equals(styleB))
            {
                return true;
            }

            // All four checks must hold. && short-circuits, so later checks are skipped once one
            // fails.
            if (CompareFonts(styleA.Font, styleB.Font) &&
                CompareCellColours(styleA, styleB) &&
                CompareFontTypes(styleA, styleB) &&
                CompareBorders(styleA.Borders, styleB.Borders))
            {
                return true;
            }

            return false;
        }

        static bool CompareCellColours(Style a, Style b)
        {
            return a.BackgroundColor == b.BackgroundColor
                && a.Pattern == b.Pattern
                && a.ForegroundColor == b.ForegroundColor
                && a.IsGradient == b.IsGradient;
        }

        /// <summary>
        /// Custom, CultureCustom and Number together describe the number format; rotation angle is
        /// checked here too.
        /// </summary>
        static bool CompareFontTypes(Style a, Style b)
        {
            return a.Custom == b.Custom &&
                a.CultureCustom == b.CultureCustom &&
                a.RotationAngle == b.RotationAngle &&
                a.Number == b.Number;
        }

        static bool CompareBorders(BorderCollection a, BorderCollection b)
        {
            // Only the border positions listed in Cell.BorderIndexes are compared; any other
            // border is ignored.
            foreach (var borderIndex in Cell.BorderIndexes.Values)
            {
                var borderA = a[borderIndex];
                var borderB = b[borderIndex];
                if (borderA.LineStyle != borderB.LineStyle ||
                    borderA.Color != borderB.Color)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fonts are compared by their own Equals and nothing more.
        /// </summary>
        static bool CompareFonts(Font a, Font b)
        {
            return a.Equals(b);
        }
    }
}
