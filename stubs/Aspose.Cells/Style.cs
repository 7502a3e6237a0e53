// Stands in for Aspose.Cells.Style, Font, BorderCollection and Border: a detached copy of a cell's (or a
// conditional format's) ClosedXML style; SetStyle writes back what changed.
namespace Aspose.Cells
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using ClosedXML.Excel;

    public class Style
    {
        private BackgroundType pattern;
        private Color foregroundColor;
        private Color backgroundColor;

        public Style()
        {
            Font = new Font { Changed = f => OnChanged() };
            Borders = new BorderCollection();
        }

        /// <summary>Set for a style that writes through (a conditional format's).</summary>
        internal Action<Style> Changed { get; set; }

        public Font Font { get; private set; }

        public BorderCollection Borders { get; private set; }

        public BackgroundType Pattern { get => pattern; set { pattern = value; OnChanged(); } }

        public Color ForegroundColor { get => foregroundColor; set { foregroundColor = value; OnChanged(); } }

        public Color BackgroundColor { get => backgroundColor; set { backgroundColor = value; OnChanged(); } }

        public TextAlignmentType HorizontalAlignment { get; set; }

        public int IndentLevel { get; set; }

        public int RotationAngle { get; set; }

        public int Number { get; set; }

        public string Custom { get; set; }

        /// <summary>
        /// Here this is the same string as Custom, with no change for the current culture.
        /// Aspose.Cells gives and takes this format in the culture's own form.
        /// </summary>
        public string CultureCustom { get => Custom; set => Custom = value; }

        /// <summary>
        /// Always false in this stub. Aspose.Cells returns true when the cell has a gradient fill.
        /// </summary>
        public bool IsGradient => false;

        private void OnChanged() => Changed?.Invoke(this);

        internal static Style Read(IXLStyle x, Workbook workbook)
        {
            var style = new Style
            {
                pattern = Maps.Pattern.FirstOrDefault(p => p.Value == x.Fill.PatternType).Key,
                HorizontalAlignment = Maps.Alignment.FirstOrDefault(p => p.Value == x.Alignment.Horizontal).Key,
                IndentLevel = x.Alignment.Indent,
                RotationAngle = x.Alignment.TextRotation,
                Number = x.NumberFormat.NumberFormatId < 0 ? 0 : x.NumberFormat.NumberFormatId,
                Custom = x.NumberFormat.Format ?? string.Empty,
            };
            if (style.pattern == BackgroundType.Solid)
            {
                style.foregroundColor = style.backgroundColor = Colors.ToColor(x.Fill.BackgroundColor, workbook);
            }
            else if (style.pattern != BackgroundType.None)
            {
                style.foregroundColor = Colors.ToColor(x.Fill.PatternColor, workbook);
                style.backgroundColor = Colors.ToColor(x.Fill.BackgroundColor, workbook);
            }
            style.Font = Font.Read(x.Font, workbook);
            style.Font.Changed = f => style.OnChanged();
            style.Borders.Read(x.Border, workbook);
            return style;
        }

        /// <summary>Writes to the ClosedXML style what differs from the style it had (<paramref name="old"/>).</summary>
        internal void WriteTo(IXLStyle x, Style old)
        {
            Font.WriteTo(x.Font, old.Font);
            if (pattern != old.pattern || foregroundColor != old.foregroundColor || backgroundColor != old.backgroundColor)
            {
                if (pattern == BackgroundType.None)
                {
                    x.Fill.PatternType = XLFillPatternValues.None;
                }
                else if (pattern == BackgroundType.Solid)
                {
                    var color = foregroundColor != old.foregroundColor || backgroundColor == old.backgroundColor ? foregroundColor : backgroundColor;
                    x.Fill.BackgroundColor = Colors.ToXL(color);
                    x.Fill.PatternType = color.IsEmpty ? XLFillPatternValues.None : XLFillPatternValues.Solid; // an empty colour is no fill
                }
                else
                {
                    x.Fill.PatternType = Maps.Pattern[pattern];
                    x.Fill.PatternColor = Colors.ToXL(foregroundColor);
                    x.Fill.BackgroundColor = Colors.ToXL(backgroundColor);
                }
            }
            if (HorizontalAlignment != old.HorizontalAlignment) x.Alignment.Horizontal = Maps.Alignment[HorizontalAlignment];
            if (IndentLevel != old.IndentLevel) x.Alignment.Indent = IndentLevel;
            if (RotationAngle != old.RotationAngle) x.Alignment.TextRotation = RotationAngle;
            if (Custom != old.Custom) x.NumberFormat.Format = Custom;
            else if (Number != old.Number) x.NumberFormat.NumberFormatId = Number;
            Borders.WriteTo(x.Border, old.Borders);
        }

        /// <summary>Writes the fill and font of a conditional format's style.</summary>
        internal void WriteDifferential(IXLStyle x)
        {
            // Only the fill colour, font colour, bold and italic reach a conditional format here.
            // Borders, pattern, underline and number format are dropped, whereas Aspose.Cells
            // applies them to the conditional format as well.
            if (!backgroundColor.IsEmpty) x.Fill.BackgroundColor = Colors.ToXL(backgroundColor);
            if (!Font.Color.IsEmpty) x.Font.FontColor = Colors.ToXL(Font.Color);
            x.Font.Bold = Font.IsBold;
            x.Font.Italic = Font.IsItalic;
        }

        public override bool Equals(object obj)
        {
            return obj is Style other && pattern == other.pattern && foregroundColor == other.foregroundColor &&
                   backgroundColor == other.backgroundColor && HorizontalAlignment == other.HorizontalAlignment &&
                   IndentLevel == other.IndentLevel && RotationAngle == other.RotationAngle && Number == other.Number &&
                   Custom == other.Custom && Font.Equals(other.Font) && Borders.Equals(other.Borders);
        }

        public override int GetHashCode() => (Custom ?? string.Empty).GetHashCode() ^ foregroundColor.GetHashCode() ^ Font.GetHashCode();
    }

    public class Font
    {
        private bool isBold;
        private bool isItalic;
        private FontUnderlineType underline;
        private Color color;
        private double size = 11;
        private string name = "Calibri";

        internal Action<Font> Changed { get; set; }

        public bool IsBold { get => isBold; set { isBold = value; Changed?.Invoke(this); } }

        public bool IsItalic { get => isItalic; set { isItalic = value; Changed?.Invoke(this); } }

        public FontUnderlineType Underline { get => underline; set { underline = value; Changed?.Invoke(this); } }

        public Color Color { get => color; set { color = value; Changed?.Invoke(this); } }

        public double DoubleSize { get => size; set { size = value; Changed?.Invoke(this); } }

        public int Size { get => (int)size; set => DoubleSize = value; }

        public string Name { get => name; set { name = value; Changed?.Invoke(this); } }

        internal static Font Read(IXLFont x, Workbook workbook) => new Font
        {
            isBold = x.Bold,
            isItalic = x.Italic,
            underline = Maps.Underline.FirstOrDefault(p => p.Value == x.Underline).Key,
            color = Colors.ToColor(x.FontColor, workbook),
            size = x.FontSize,
            name = x.FontName,
        };

        internal void WriteTo(IXLFont x, Font old)
        {
            if (isBold != old.isBold) x.Bold = isBold;
            if (isItalic != old.isItalic) x.Italic = isItalic;
            if (underline != old.underline) x.Underline = Maps.Underline[underline];
            if (color != old.color) x.FontColor = Colors.ToXL(color);
            if (size != old.size) x.FontSize = size;
            if (name != old.name) x.FontName = name;
        }

        internal void WriteTo(IXLFormattedText<IXLRichText> x)
        {
            x.SetBold(isBold).SetItalic(isItalic).SetUnderline(Maps.Underline[underline]);
            if (!color.IsEmpty) x.SetFontColor(Colors.ToXL(color));
        }

        public override bool Equals(object obj) =>
            obj is Font other && isBold == other.isBold && isItalic == other.isItalic && underline == other.underline &&
            color == other.color && size == other.size && name == other.name;

        public override int GetHashCode() => (name ?? string.Empty).GetHashCode() ^ size.GetHashCode() ^ color.GetHashCode();
    }

    public class BorderCollection
    {
        private readonly Dictionary<BorderType, Border> borders =
            ((BorderType[])Enum.GetValues(typeof(BorderType))).ToDictionary(t => t, t => new Border());

        public Border this[BorderType borderType] => borders[borderType];

        internal void Read(IXLBorder x, Workbook workbook)
        {
            Set(BorderType.TopBorder, x.TopBorder, x.TopBorderColor, workbook);
            Set(BorderType.BottomBorder, x.BottomBorder, x.BottomBorderColor, workbook);
            Set(BorderType.LeftBorder, x.LeftBorder, x.LeftBorderColor, workbook);
            Set(BorderType.RightBorder, x.RightBorder, x.RightBorderColor, workbook);
            if (x.DiagonalUp) Set(BorderType.DiagonalUp, x.DiagonalBorder, x.DiagonalBorderColor, workbook);
            if (x.DiagonalDown) Set(BorderType.DiagonalDown, x.DiagonalBorder, x.DiagonalBorderColor, workbook);
        }

        private void Set(BorderType type, XLBorderStyleValues style, XLColor color, Workbook workbook)
        {
            borders[type].LineStyle = Maps.Border.FirstOrDefault(p => p.Value == style).Key;
            borders[type].Color = style == XLBorderStyleValues.None ? Color.Empty : Colors.ToColor(color, workbook);
        }

        internal void WriteTo(IXLBorder x, BorderCollection old)
        {
            if (Changed(BorderType.TopBorder, old)) { x.TopBorder = StyleOf(BorderType.TopBorder); x.TopBorderColor = ColorOf(BorderType.TopBorder); }
            if (Changed(BorderType.BottomBorder, old)) { x.BottomBorder = StyleOf(BorderType.BottomBorder); x.BottomBorderColor = ColorOf(BorderType.BottomBorder); }
            if (Changed(BorderType.LeftBorder, old)) { x.LeftBorder = StyleOf(BorderType.LeftBorder); x.LeftBorderColor = ColorOf(BorderType.LeftBorder); }
            if (Changed(BorderType.RightBorder, old)) { x.RightBorder = StyleOf(BorderType.RightBorder); x.RightBorderColor = ColorOf(BorderType.RightBorder); }
            if (Changed(BorderType.DiagonalUp, old) || Changed(BorderType.DiagonalDown, old))
            {
                var diagonal = this[BorderType.DiagonalUp].LineStyle != CellBorderType.None ? BorderType.DiagonalUp : BorderType.DiagonalDown;
                x.DiagonalUp = this[BorderType.DiagonalUp].LineStyle != CellBorderType.None;
                x.DiagonalDown = this[BorderType.DiagonalDown].LineStyle != CellBorderType.None;
                x.DiagonalBorder = StyleOf(diagonal);
                x.DiagonalBorderColor = ColorOf(diagonal);
            }
        }

        private bool Changed(BorderType type, BorderCollection old) =>
            this[type].LineStyle != old[type].LineStyle || this[type].Color != old[type].Color;

        private XLBorderStyleValues StyleOf(BorderType type) => Maps.Border[this[type].LineStyle];

        private XLColor ColorOf(BorderType type) =>
            this[type].Color.IsEmpty ? XLColor.Black : XLColor.FromColor(this[type].Color);

        public override bool Equals(object obj) =>
            obj is BorderCollection other && borders.Keys.All(k => !Changed(k, other));

        public override int GetHashCode() => borders.Count;
    }

    public class Border
    {
        public CellBorderType LineStyle { get; set; }

        public Color Color { get; set; }
    }

    internal static class Maps
    {
        internal static readonly Dictionary<BackgroundType, XLFillPatternValues> Pattern = new Dictionary<BackgroundType, XLFillPatternValues>
        {
            { BackgroundType.None, XLFillPatternValues.None },
            { BackgroundType.Solid, XLFillPatternValues.Solid },
            { BackgroundType.Gray6, XLFillPatternValues.Gray0625 },
            { BackgroundType.Gray12, XLFillPatternValues.Gray125 },
            { BackgroundType.Gray25, XLFillPatternValues.LightGray },
            { BackgroundType.Gray50, XLFillPatternValues.MediumGray },
            { BackgroundType.Gray75, XLFillPatternValues.DarkGray },
            { BackgroundType.HorizontalStripe, XLFillPatternValues.DarkHorizontal },
            { BackgroundType.VerticalStripe, XLFillPatternValues.DarkVertical },
            { BackgroundType.ReverseDiagonalStripe, XLFillPatternValues.DarkDown },
            { BackgroundType.DiagonalStripe, XLFillPatternValues.DarkUp },
            { BackgroundType.DiagonalCrosshatch, XLFillPatternValues.DarkGrid },
            { BackgroundType.ThickDiagonalCrosshatch, XLFillPatternValues.DarkTrellis },
            { BackgroundType.ThinHorizontalStripe, XLFillPatternValues.LightHorizontal },
            { BackgroundType.ThinVerticalStripe, XLFillPatternValues.LightVertical },
            { BackgroundType.ThinReverseDiagonalStripe, XLFillPatternValues.LightDown },
            { BackgroundType.ThinDiagonalStripe, XLFillPatternValues.LightUp },
            { BackgroundType.ThinHorizontalCrosshatch, XLFillPatternValues.LightGrid },
            { BackgroundType.ThinDiagonalCrosshatch, XLFillPatternValues.LightTrellis },
        };

        internal static readonly Dictionary<TextAlignmentType, XLAlignmentHorizontalValues> Alignment = new Dictionary<TextAlignmentType, XLAlignmentHorizontalValues>
        {
            { TextAlignmentType.General, XLAlignmentHorizontalValues.General },
            { TextAlignmentType.Left, XLAlignmentHorizontalValues.Left },
            { TextAlignmentType.Center, XLAlignmentHorizontalValues.Center },
            { TextAlignmentType.Right, XLAlignmentHorizontalValues.Right },
            { TextAlignmentType.Fill, XLAlignmentHorizontalValues.Fill },
            { TextAlignmentType.Justify, XLAlignmentHorizontalValues.Justify },
            { TextAlignmentType.CenterAcross, XLAlignmentHorizontalValues.CenterContinuous },
            { TextAlignmentType.Distributed, XLAlignmentHorizontalValues.Distributed },
        };

        internal static readonly Dictionary<FontUnderlineType, XLFontUnderlineValues> Underline = new Dictionary<FontUnderlineType, XLFontUnderlineValues>
        {
            { FontUnderlineType.None, XLFontUnderlineValues.None },
            { FontUnderlineType.Single, XLFontUnderlineValues.Single },
            { FontUnderlineType.Double, XLFontUnderlineValues.Double },
            { FontUnderlineType.Accounting, XLFontUnderlineValues.SingleAccounting },
            { FontUnderlineType.DoubleAccounting, XLFontUnderlineValues.DoubleAccounting },
        };

        internal static readonly Dictionary<CellBorderType, XLBorderStyleValues> Border =
            ((CellBorderType[])Enum.GetValues(typeof(CellBorderType))).ToDictionary(t => t,
                t => (XLBorderStyleValues)Enum.Parse(typeof(XLBorderStyleValues), t == CellBorderType.SlantedDashDot ? "SlantDashDot" : t.ToString()));
    }

    public enum BackgroundType
    {
        None = 0, Solid, Gray6, Gray12, Gray25, Gray50, Gray75, HorizontalStripe, VerticalStripe, ReverseDiagonalStripe,
        DiagonalStripe, DiagonalCrosshatch, ThickDiagonalCrosshatch, ThinHorizontalStripe, ThinVerticalStripe,
        ThinReverseDiagonalStripe, ThinDiagonalStripe, ThinHorizontalCrosshatch, ThinDiagonalCrosshatch,
    }

    public enum TextAlignmentType
    {
        General = 0, Left, Center, Right, Fill, Justify, CenterAcross, Distributed, Top, Bottom,
    }

    public enum FontUnderlineType
    {
        None = 0, Single, Double, Accounting, DoubleAccounting,
    }

    public enum BorderType
    {
        TopBorder = 0, BottomBorder, LeftBorder, RightBorder, DiagonalDown, DiagonalUp, Horizontal, Vertical,
    }

    public enum CellBorderType
    {
        None = 0, Thin, Medium, Dashed, Dotted, Thick, Double, Hair, MediumDashed, DashDot, MediumDashDot, DashDotDot,
        MediumDashDotDot, SlantedDashDot,
    }
}
