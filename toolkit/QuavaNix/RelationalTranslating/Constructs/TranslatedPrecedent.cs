using XlInterface;

namespace QuavaNix.RelationalTranslating.Constructs
{
    /// <summary>
    /// Class to hold a translated version of a relational <see
    /// cref="Precedent"/> from one place to another.
    /// </summary>
    public class TranslatedPrecedent
    {
        /// <summary>
        /// Gets the respective <see cref="Precedent"/>.
        /// </summary>
        public Precedent OriginalPrecedent { get; }

        /// <inheritdoc cref="Precedent.Address"/>
        public string Address { get; }

        public bool IsRangeAddress { get; }

        /// <summary>
        /// Gets a boolean indicating if the precedent was able to be
        /// successfully translated into the target spot.
        /// </summary>
        public bool SuccessfullyTranslated => string.IsNullOrEmpty(this.ErrorMessage);

        /// <summary>
        /// Null or empty means success. Any non-empty text marks the precedent as failed.
        /// </summary>
        public string ErrorMessage { get; }

        public TranslatedPrecedent(
            Precedent originalPrecedent,
            string address,
            string errorMessage = null)
        {
            this.OriginalPrecedent = originalPrecedent;
            // Copied here so the formula builder can read it without the original precedent. A
            // null originalPrecedent throws NullReferenceException.
            this.IsRangeAddress = originalPrecedent.IsRangeAddress;
            this.Address = address;
            this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslatedPrecedent"/>
        /// class with successful translation.
        /// </summary>
        /// <param name="newCell">
        /// The correct <see cref="IRange"/> based on the shifted row and
        /// column.
        /// </param>
        /// <param name="originalPrecedent">
        /// The respective unshifted <see cref="Precedent"/> this
        /// <see cref="TranslatedPrecedent"/> is shifted from.
        /// </param>
        /// <param name="includeWorksheetName">
        /// Whether or not to include the worksheet name when getting the
        /// addresss. This will be false when <paramref name="newCell"/> is on
        /// the same worksheet as the push cell and true otherwise.
        /// </param>
        public TranslatedPrecedent(
            IRange newCell,
            Precedent originalPrecedent,
            bool includeWorksheetName)
        {
            // This constructor always leaves ErrorMessage null, so SuccessfullyTranslated is
            // always true for it.
            this.ErrorMessage = null;
            // The original row and column absolute flags are reused, so any $ markers carry over
            // into the new address.
            this.Address = newCell.GetAddress(
                originalPrecedent.RowIsAbsolute,
                originalPrecedent.ColumnIsAbsolute,
                includeWorksheetName: includeWorksheetName);
            this.OriginalPrecedent = originalPrecedent;
            this.IsRangeAddress = originalPrecedent.IsRangeAddress;
        }
    }
}
