using Aspose.Cells.Drawing;
using XlInterface;

namespace Aspose
{
    /// <summary>
    /// Represents drop-down, check box, option button, etc.
    /// </summary>
    public class Button : IShape<Aspose.Cells.Drawing.Button>
    {
        /// <summary>
        /// A property (getter/setter) that gets/sets a Macro name for macro enabled button.
        /// </summary>
        /// <returns> Macro name. </returns>
        public string MacroName
        {
            // All members pass straight through to the wrapped Aspose button. No conversion or
            // caching is done.
            get => Self.MacroName;
            set => Self.MacroName = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets FontName of the text of the relevant button.
        /// </summary>
        /// <returns> Font name of the button object. </returns>
        public string FontName
        {
            // Font settings are made on the button's own font object.
            get => Self.Font.Name;
            set => Self.Font.Name = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets FontBold property of the text of the relevant button.
        /// </summary>
        /// <returns> FontBold of the button object. </returns>
        public bool FontBold
        {
            get => Self.Font.IsBold;
            set => Self.Font.IsBold = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets Height of the button object.
        /// </summary>
        /// <returns> Height of button object. </returns>
        public int Height
        {
            // Sizes and positions are returned and stored in the units the Aspose button uses. No
            // scaling is applied here.
            get => Self.Height;
            set => Self.Height = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets Left of the button object.
        /// </summary>
        /// <returns> Left of button. </returns>
        public int Left
        {
            get => Self.Left;
            set => Self.Left = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets Up-Left column of the button object.
        /// </summary>
        /// <returns> Up-Left column of button object. </returns>
        public int UpperLeftColumn
        {
            get => Self.UpperLeftColumn;
            set => Self.UpperLeftColumn = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets Up-left row of the button object.
        /// </summary>
        /// <returns> Up-left row of the button object. </returns>
        public int UpperLeftRow
        {
            get => Self.UpperLeftRow;
            set => Self.UpperLeftRow = value;
        }


        /// <summary>
        /// A property (getter/setter) that gets/sets text value containing in the button object.
        /// </summary>
        /// <returns> Text value of the button object. </returns>
        public string Text
        {
            get => Self.Text;
            set => Self.Text = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets Top row of the button object.
        /// </summary>
        /// <returns> Top row of the excel button. </returns>
        public int Top
        {
            get => Self.Top;
            set => Self.Top = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets width of the button object.
        /// </summary>
        /// <returns> Width of the button object. </returns>
        public int Width
        {
            get => Self.Width;
            set => Self.Width = value;
        }
        /// <summary>
        /// A property that returns Self
        /// </summary>
        public Aspose.Cells.Drawing.Button Self { get; }

        /// <summary>
        /// Self is get-only and is set only here, so a wrapper stays bound to one Aspose button.
        /// </summary>
        public Button(Aspose.Cells.Drawing.Button button)
        {
            Self = button;
        }
    }
}
