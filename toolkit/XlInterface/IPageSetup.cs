namespace XlInterface
{
    /// <summary>
    /// Print layout of a worksheet. All margins are in points, at 72 points per inch, so a one-inch
    /// left margin is LeftMargin 72. Fit-to-pages and percent scaling exclude each other. Setting
    /// FitToPagesWide or FitToPagesTall turns IsPercentScale off, and setting IsPercentScale to
    /// true turns fit-to-pages off. Zoom is meant for percent scaling and accepts 10 to 400. The
    /// header and footer setters each take a VBA script as text, one per position.
    /// </summary>
    public interface IPageSetup
    {
        /// <summary>Gets or sets a <see cref="PageOrientation"/> value that represents the page orientation.</summary>
        PageOrientation Orientation { get; set; }

        /// <summary>Gets or sets the bottom margin measured in points.</summary>
        double BottomMargin { get; set; }

        /// <summary>Gets or sets the top margin measured in points.</summary>
        double TopMargin { get; set; }

        /// <summary>Gets or sets the right margin measured in points.</summary>
        double RightMargin { get; set; }

        /// <summary>Gets or sets the left margin measured in points.</summary>
        double LeftMargin { get; set; }

        /// <summary>Gets or sets the margin size from the footer to the bottom of the page, measured in points.</summary>
        double FooterMargin { get; set; }

        /// <summary>Gets or sets the margin size from the header to the top of the page, measured in points.</summary>
        double HeaderMargin { get; set; }

        /// <summary>Gets or sets the print area.</summary>
        string PrintArea { get; set; }

        /// <summary>Gets or sets the title row area.</summary>
        string PrintTitleRows { get; set; }

        /// <summary>Gets or sets the number of pages wide to fit the printed worksheet. Corresponds to the FitToPages wide option in the UI.</summary>
        /// <remarks>If <see cref="IsPercentScale" /> is True, becomes False.</remarks>
        int FitToPagesWide { get; set; }

        /// <summary>Gets or sets the number of pages tall to fit the printed worksheet. Corresponds to the FitToPages tall option in the UI.</summary>
        /// <remarks>If <see cref="IsPercentScale" /> is True, becomes False.</remarks>
        int FitToPagesTall { get; set; }

        /// <summary>Determines whether or not the printed sheet is zoomed by a percentage.</summary>
        /// <remarks>Setting this property to True sets the FitToPages options to False. </remarks>
        bool IsPercentScale { get; set; }

        /// <summary>Gets or sets the zoom percentage of the printed sheet.</summary>
        /// <remarks>Valid values from 10 to 400.</remarks>
        int Zoom { get; set; }

        /// <summary>Set the text for the left header given a VBA header script.</summary>
        /// <param name="headerScript">Header script to run as text.</param>
        void SetLeftHeader(string headerScript);

        /// <summary>Set the text for the center header given a VBA header script.</summary>
        /// <param name="headerScript">Header script to run as text.</param>
        void SetCenterHeader(string headerScript);

        /// <summary>Set the text for the right header given a VBA header script.</summary>
        /// <param name="headerScript">Header script to run as text.</param>
        void SetRightHeader(string headerScript);

        /// <summary>Set the text for the left footer given a VBA footer script.</summary>
        /// <param name="footerScript">Footer script to run as text.</param>
        void SetLeftFooter(string footerScript);

        /// <summary>Set the text for the center footer given a VBA footer script.</summary>
        /// <param name="footerScript">Footer script to run as text.</param>
        void SetCenterFooter(string footerScript);

        /// <summary>Set the text for the right footer given a VBA footer script.</summary>
        /// <param name="footerScript">Footer script to run as text.</param>
        void SetRightFooter(string footerScript);
    }

    /// <inheritdoc />
    public interface IPageSetup<TPageSetup> : IPageSetup
    {
        /// <summary>
        /// Typed access to this page setup as TPageSetup. Code holding only IPageSetup is limited
        /// to the members above.
        /// </summary>
        TPageSetup Self { get; }
    }
}
