using System;
using System.Text.RegularExpressions;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// Matches only alphanumeric strings
    /// </summary>
    public class TextStringValidator
    {
        // Alphanumeric matcher
        private const string RegExValidCharacters = @"^[a-zA-Z0-9]+$";

        /// <summary>
        /// Matches only alphanumeric text
        /// </summary>
        public TextStringValidator()
        {
            ValidCharacters = RegExValidCharacters;
        }

        /// <summary>
        /// Provide a specific regular expression for valid characters
        /// </summary>
        /// <param name="validCharacters"></param>
        public TextStringValidator(string validCharacters)
        {
            ValidCharacters = validCharacters;
        }

        public string ValidCharacters { get; private set; }

        public bool IsValid(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return false;
            }
            return Regex.IsMatch(text, ValidCharacters);
        }

        public bool IsValid(char c)
        {
            return IsValid(c.ToString());
        }
    }
}
