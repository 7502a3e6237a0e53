/*
 * Wraps a CSIN string that is checked once, at construction, so every instance holds ten
 * characters: six uppercase letters or digits followed by four digits.
 */
using System.Text.RegularExpressions;
using QuavaNix.Exceptions;
using Irony.Parsing;

namespace QuavaNix.Construct
{
    public class Csin
    {
        public string Self { get; }
        /// <summary>
        /// Example: "AB12CD3456" matches, while the same text in lowercase, or one character
        /// shorter, fails.
        /// </summary>
        private Regex csinRegex = new Regex(@"^[A-Z0-9]{6}\d{4}$");

        public Csin(string csin)
        {
            Self = ValidateCsin(csin);
        }

        private string ValidateCsin(string csin)
        {
            if (string.IsNullOrEmpty(csin))
            {
                throw new InvalidCsinException("This provided CSIN is null or empty");
            }

            if (!csinRegex.IsMatch(csin))
            {
                throw new InvalidCsinException("This provided CSIN of " + csin + " is not valid.");
            }

            return csin;
        }
    }
}
