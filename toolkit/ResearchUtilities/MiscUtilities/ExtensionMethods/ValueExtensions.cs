/*
 * Negates a value's text form when that text parses as a number.
 */
namespace ResearchUtilities.MiscUtilities.ExtensionMethods
{
    public static class ValueExtensions
    {
        #region Public Methods

        /// <summary>
        /// If object is null, return null
        /// </summary>
        /// <param name="value"></param>
        public static string GetNegative(this object value)
        {
            if (value == null)
            {
                return null;
            }

            // Parsing and printing use the current culture. "5" becomes "-5", "-2.5" becomes
            // "2.5", and unparseable text such as "abc" is returned unchanged.
            return double.TryParse(value.ToString(), out var doubleValue) ? (doubleValue * -1.0).ToString() : value?.ToString();
        }

        #endregion Public Methods
    }
}
