using QuavaNix.ColumnManagement.Construct;
using System.Text.RegularExpressions;

namespace QuavaNix.RelationalTranslating.Constructs
{
    /// <summary>
    /// Class for containing data about a precedent reference within a relational formula.
    /// </summary>
    public class Precedent
    {
        /// <summary>
        /// NotOnSheet shares RowNameDeletedError's value, so the two cannot be told apart at run
        /// time. A switch listing both as case labels does not compile.
        /// </summary>
        public enum ParseErrors
        {
            ExternalWorkbookPrecedentsError, 
            CouldNotGetStandardWorksheetError,
            RowNameDeletedError,
            UnableToGetRowNameError,
            UnableToGetPeriodError,
            UnableToGetIRangeError,
            EntireRowOrColumnRangePrecedentsError,
            CircularReference,
            // the period inserter's (023) summary-page errors; this parser doesn't report them
            IsNotLegalAddress,
            IsPastLeftBoundOfWorksheet,
            NotOnSheet = RowNameDeletedError
        }

        public static string RefErrorAddress => "#REF!";

        #region Regular Expressions

        /// <summary>
        /// Regular expressions identifying the structure of a relational cell.
        /// </summary>
        public static readonly Regex RelationalCellRegex =
            new Regex(@"^\{([a-zA-Z0-9_]+[^-\s])\|[Q|H|F|A]-?([0-9]|(Column(A|B)))\}$");

        /// <summary>
        /// Regular expression identifying the structure of a relational title column cell.
        /// </summary>
        public static readonly Regex TitleColumnRegex =
            new Regex(@"(?<=\|A-)Column(A|B)(?=\})");

        #endregion

        /// <summary>
        /// The error-only constructor leaves RowName null. Such precedents are non-relational, and
        /// their RelationalAddress is the raw Address.
        /// </summary>
        public bool IsRelational => this.RowName != null;


        /// <summary>
        /// Gets a boolean indicating if the precedent was written as a range,
        /// e.g. Model!A1:B1, or as a single cell, e.g. Model!A1.
        /// </summary>
        public bool IsRangeAddress { get; }

        /// <summary>
        /// Gets the <see cref="PeriodTypeRelation"/>. It is important to keep
        /// this property distinct from the <see cref="PeriodTypeRelation"/>
        /// within <see cref="Column"/> because that will be the
        /// <see cref="PeriodTypeRelation"/> of the formula, not the
        /// precedent.
        /// 
        /// For example, if the quarterly formula is the FY period prefix, then
        /// that property will be F for fiscal year. However, <see
        /// cref="PeriodTypeRelation"/> will be <see cref="PeriodTypeRelations.Quarter"/>
        /// since the precedent is on quarterly.
        /// </summary>
        public PeriodTypeRelation PeriodTypeRelation { get;}

        /// <summary>
        /// Gets the <see cref="ColumnManagement.Construct.Column"/> of the precedent.
        /// </summary>
        public Column Column { get; }

        /// <summary>
        /// Gets  the name of the header cell, e.g. 'QuarterN'.
        /// </summary>
        public string RowName { get; }

        /// <summary>
        /// Gets the address of the precedent. Ex: A1 or Model!A1:B1.
        /// </summary>
        public string Address { get; }

        /// <summary>
        /// Gets the readable address of this <see cref="Precedent"/> if relational. This takes on the format {rangeName|period}, example: {Workings_EBT|Q-1}.
        /// </summary>
        public string RelationalAddress { get; }

        /// <summary>
        /// Gets the integer representing the offset between the precedent 
        /// and the formula's address. This will be zero if the precedent
        /// is not indexed relationally.
        /// </summary>
        public int NegativeOffset { get; }

        /// <summary>
        /// Gets a boolean representing if the precedents strongly rely on
        /// referencing the transition columns.
        /// </summary>
        public bool IsTransition => (this.Column as Period)?.IsTransition ?? false;


        /// <inheritdoc cref="Address"/>
        public bool ColumnIsAbsolute { get; }

        /// <inheritdoc cref="Address"/>
        public bool RowIsAbsolute { get; }

        /// <summary>
        /// Gets a boolean indicating if the precedent is an entire range
        /// precedent, such as 'sme!1:1'.
        /// </summary>
        public bool IsEntireRowRange { get; }

        /// <summary>
        /// Gets a boolean indicating if the precedent is an entire range
        /// precedent, such as 'sme!A:A'.
        /// </summary>
        public bool IsEntireColumnRange { get; }

        /// <summary>
        /// Gets if the precedent was indexed with a period.
        /// This is false when a non-relational precedent is found within a formula.
        /// </summary>
        public bool SourceHasPeriod { get; }

        /// <summary>
        /// Gets a boolean indicating if the precedent needs to be fixed to its column.
        /// </summary>
        public bool ShouldFixPrecedent => !this.SourceHasPeriod || this.ColumnIsAbsolute || this.IsTransition;

        /// <summary>
        /// Gets a message will be a non-null string if there was an error 
        /// parsing the formula precedent.
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// Gets the type of error that occured while attempting to parse the formula's precedent. This will be null if there were no errors.
        /// </summary>
        public ParseErrors? ParseError { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Precedent"/> class, supplying
        /// only the original address as the indexed address and indicating
        /// there is an error in parsing the precedent.
        /// </summary>
        /// <param name="address">The address of the precedent.</param>
        /// <param name="isRangeAddress">
        /// Indicates whether the precedent was written as a range,
        /// e.g. Model!A1:B1, or as a single cell, e.g. Model!A1.
        /// </param>
        /// <param name="errorMessage">
        /// The <c>System.String</c> of the generated error message as to why
        /// the precedent could not be parsed correctly.
        /// </param>
        /// <param name="parseError">The type of the parse error.</param>
        public Precedent(string address, bool isRangeAddress, string errorMessage, ParseErrors parseError)
        {
            // Column, RowName and PeriodTypeRelation stay null here. NegativeOffset stays 0.
            this.Address = address;
            this.IsRangeAddress = isRangeAddress;
            this.ErrorMessage = errorMessage;
            this.ParseError = parseError;

            // RowName is null at this point, so this simply returns Address.
            this.RelationalAddress = CreateRelationalAddress();
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Precedent"/> class, supplying
        /// all of the members.
        /// </summary>
        /// <param name="address">The address of the precedent.</param>
        /// <param name="rowName">The name of the row in the indexed worksheet, e.g. 'Revenue'.</param>
        /// <param name="negativeOffset">The integer that represents the 
        /// offset from the cell within one worksheet to another, e.g. A1 to C1 has -2</param>
        /// <param name="columnIsAbsolute">Whether or not the precedent is absolutely refenced or not.</param>
        /// <param name="rowIsAbsolute">Whether or not the precedent row is absolutely refenced or not.</param>
        /// <param name="column">The <see cref="ColumnManagement.Construct.Column"/> of the header column.</param>
        /// <param name="sourceHasPeriod">
        /// Indicates whether the precedent was indexed with a period.
        /// Example: CompanyODC-Q-2 would return false because the source was not relationally indexed.
        /// </param>
        /// <param name="isRangeAddress">
        /// Indicates whether the precedent was written as a range,
        /// e.g. Model!A1:B1, or as a single cell, e.g. Model!A1.
        /// </param>
        /// <param name="isEntireRowRange">
        /// Indicates whether or not the precedent is an entire row range,
        /// such as 'sme!1:1'.
        /// </param>
        /// <param name="isEntireColumnRange">
        /// Indicates whether or not the precedent is an entire column range,
        /// such as 'sme!A:A'.
        /// </param>
        public Precedent(
            string address,
            string rowName,
            int negativeOffset,
            bool columnIsAbsolute,
            bool rowIsAbsolute,
            Column column,
            bool sourceHasPeriod,
            bool isRangeAddress,
            bool isEntireRowRange = false,
            bool isEntireColumnRange = false)
        {
            // Assignment order matters. GetPrecedentColumnPrefix reads ShouldFixPrecedent, which
            // reads SourceHasPeriod, ColumnIsAbsolute and Column. CreateRelationalAddress then
            // reads PeriodTypeRelation.
            this.Address = address;
            this.RowName = rowName;
            this.NegativeOffset = negativeOffset;
            this.ColumnIsAbsolute = columnIsAbsolute;
            this.RowIsAbsolute = rowIsAbsolute;
            this.Column = column;
            this.SourceHasPeriod = sourceHasPeriod;
            this.IsRangeAddress = isRangeAddress;
            this.IsEntireRowRange = isEntireRowRange;
            this.IsEntireColumnRange = isEntireColumnRange;

            // A null Column is not a Period, so it yields Absolute.
            this.PeriodTypeRelation = this.GetPrecedentColumnPrefix(column);
            this.RelationalAddress = CreateRelationalAddress();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Precedent"/> class, supplying
        /// all of the members.
        /// </summary>
        /// <param name="address">The address of the precedent.</param>
        /// <param name="rowName">The name of the row in the indexed worksheet, e.g. 'Revenue'.</param>
        /// <param name="negativeOffset">The integer that represents the 
        /// offset from the cell within one worksheet to another, e.g. A1 to C1 has -2</param>
        /// <param name="columnIsAbsolute">Whether or not the precedent is absolutely refenced or not.</param>
        /// <param name="rowIsAbsolute">Whether or not the precedent row is absolutely refenced or not.</param>
        /// <param name="column">The <see cref="ColumnManagement.Construct.Column"/> of the header column.</param>
        /// <param name="sourceHasPeriod">
        /// Indicates whether the precedent was indexed with a period.
        /// Example: CompanyODC-Q-2 would return false because the source was not relationally indexed.
        /// </param>
        /// <param name="isRangeAddress">
        /// Indicates whether the precedent was written as a range,
        /// e.g. Model!A1:B1, or as a single cell, e.g. Model!A1.
        /// </param>
        /// <param name="errorMessage">The error message from parsing the precedent.</param>
        /// <param name="parseError">The type of the parse error.</param>
        public Precedent(
            string address,
            string rowName,
            int negativeOffset,
            bool columnIsAbsolute,
            bool rowIsAbsolute,
            Column column,
            bool sourceHasPeriod,
            bool isRangeAddress,
            string originalTextSnippet,
            ParseErrors parseError) : this(address, rowName, negativeOffset, columnIsAbsolute, rowIsAbsolute, column, sourceHasPeriod, isRangeAddress)
        {
            // RelationalAddress was already built by the chained constructor. The error text and
            // parse error set here do not affect it.
            this.ErrorMessage = originalTextSnippet;
            this.ParseError = parseError;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Precedent"/> class from a
        /// relational cell address formatted as {rowName|period}.
        /// </summary>
        /// <exception cref="System.ArgumentException">
        /// Thrown if <paramref name="relationalCellAddress"/> does not match
        /// the <see cref="RelationalCellRegex"/> regex.
        /// </exception>
        /// <param name="relationalCellAddress">
        /// The <c>System.String</c> formatted as {rowName|period}.
        /// </param>
        /// <param name="isRangeAddress">
        /// Indicates whether the precedent was written as a range,
        /// e.g. Model!A1:B1, or as a single cell, e.g. Model!A1.
        /// </param>
        public Precedent(
            string relationalCellAddress,
            bool isRangeAddress)
        {
            // The pattern allows Q, H, F or A, then an optional '-', then a single digit or
            // ColumnA/ColumnB. So a period offset written here has one digit.
            if (!RelationalCellRegex.IsMatch(relationalCellAddress))
            {
                throw new System.ArgumentException(
                    "Invalid relational cell string. It should match the RelationalCellRegex structure.",
                    nameof(relationalCellAddress));
            }

            // Be sure to set the other properties of this class if this 
            // method is invoked.
            this.SourceHasPeriod = !TitleColumnRegex.IsMatch(relationalCellAddress);
            this.Column = null;
            this.RowIsAbsolute = false;
            this.ColumnIsAbsolute = false;

            // The ^\{ anchor makes openingIndex 0, so Substring(1, ampersandIndex - 1) is exactly
            // the row name. For "{Rev|Q-1}", '|' is at 4, which gives "Rev".
            var openingIndex = relationalCellAddress.IndexOf('{');
            var ampersandIndex = relationalCellAddress.IndexOf('|');
            var closingIndex = relationalCellAddress.IndexOf('}');

            // Grab the row name without the '{'.
            this.RowName = relationalCellAddress.Substring(openingIndex + 1, ampersandIndex - 1);
            // This skips the prefix letter and keeps the sign. For "{Rev|Q-1}" it takes
            // Substring(6, 2) = "-1", which gives NegativeOffset 1; "{Rev|Q1}" gives -1. Q, H or F
            // followed by ColumnA or ColumnB passes the regex but makes int.Parse throw
            // FormatException.
            this.NegativeOffset = !this.SourceHasPeriod
                ? 0
                : -int.Parse(relationalCellAddress.Substring(ampersandIndex + 2, closingIndex - ampersandIndex - 2));

            // This is the single character after '|'. "A" with a digit passes the regex but makes
            // GetPeriodTypeRelation throw ArgumentException.
            var periodPrefix = relationalCellAddress.Substring(ampersandIndex + 1, 1);

            // The input is stored verbatim rather than rebuilt, so ToString round-trips it
            // exactly.
            this.RelationalAddress = relationalCellAddress;
            this.IsRangeAddress = isRangeAddress;
            // The title-column form "A-ColumnA" or "A-ColumnB" is always Absolute with offset 0.
            this.PeriodTypeRelation = 
                this.SourceHasPeriod == false 
                ? PeriodTypeRelations.Absolute
                : this.GetPeriodTypeRelation(periodPrefix);
        }


        /// <summary>
        /// For error precedents this is the raw Address.
        /// </summary>
        public override string ToString()
        {
            return this.RelationalAddress;
        }

        private string CreateRelationalAddress()
        {
            // An entire-row range keeps only the row name, e.g. "{Rev}".
            if (!this.IsRelational) { return this.Address; }
            else if (IsEntireRowRange) { return $"{{{this.RowName}}}"; }

            //if the rowname and the period need to be fixed in the translated cell, fix the Column part of the relational address.
            //if a column is not defined and the source does not have a period and ShouldFixPrecedent == true, that means that the precedent contains GLOBAL-A-QuarterN or something like that. And that should be retained
            var relationalColumnString = $"{this.PeriodTypeRelation.Identifier}{(this.ShouldFixPrecedent ? $"-{this.Column}" : (-1 * this.NegativeOffset).ToString())}";

            // An entire-column range drops the row name and keeps only the period part.
            if (IsEntireColumnRange) { return $"{{{relationalColumnString}}}"; }

            // A fixed precedent prints the identifier, '-', then the Column text. Otherwise it
            // prints the identifier and the negated offset: NegativeOffset 1 gives
            // "{Rev|<identifier>-1}" and 0 gives "{Rev|<identifier>0}".
            return $"{{{this.RowName}|{relationalColumnString}}}";
        }

        /// <summary>
        /// Gets the <see cref="PeriodTypeRelation"/> corresponding to the
        /// <see cref="Column"/> provided.
        /// </summary>
        /// <param name="column">The column to get the period type prefix of.</param>
        /// <returns>
        /// The <see cref="PeriodTypeRelation"/> corresponding to the
        /// class of given <see cref="Column"/>.
        /// </returns>
        private PeriodTypeRelation GetPrecedentColumnPrefix(Column column)
        {
            // Fixed precedents and non-Period columns, including null, are Absolute. This also
            // guarantees the cast below yields a Period.
            if (this.ShouldFixPrecedent || !(column is Period))
            {
                return PeriodTypeRelations.Absolute;
            }
            var periodPrefix = (column as Period).PeriodPrefix;

            return GetPeriodTypeRelation(periodPrefix);
        }

        /// <summary>
        /// Only "Q", "F" and "H" map, matched case-sensitively. Any other prefix, "A" included,
        /// throws ArgumentException.
        /// </summary>
        private PeriodTypeRelation GetPeriodTypeRelation(string periodPrefix)
        {

            if (periodPrefix == "Q")
            {
                return PeriodTypeRelations.Quarter;
            }

            if (periodPrefix == "F")
            {
                return PeriodTypeRelations.FiscalYear;
            }

            if (periodPrefix == "H")
            {
                return PeriodTypeRelations.Half;
            }
            throw new System.ArgumentException($"The period type prefix '{periodPrefix}' could not be accurately parsed");
        }
    }
}
