/*
 * Regex subclass that tests strings against a simple wildcard pattern, where * and % match any run
 * of characters and ? matches one; a null pattern becomes empty and then matches everything.
 */
using System;
using System.Text.RegularExpressions;

namespace cyviRix.Framework.Util
{
    public class SimpleWildcardPatternMatch : Regex
    {
        public SimpleWildcardPatternMatch(string pattern)
            : base(ConvertToRegex(!String.IsNullOrEmpty(pattern) ? pattern : String.Empty))
        {
        }

        public SimpleWildcardPatternMatch(string pattern, RegexOptions options)
            : base(ConvertToRegex(!String.IsNullOrEmpty(pattern) ? pattern : String.Empty), options)
        {
        }

        public bool DoStringsMatch(string s)
        {
            bool bRetValue = IsMatch(!String.IsNullOrEmpty(s) ? s : String.Empty);
            if (bRetValue)
                return true;

            return false;
        }

        public static string ConvertToRegex(string pattern)
        {
            // Escape turns * and ? into \* and \?, which are then replaced. The trailing .* makes
            // this a prefix match: "ab?" becomes "^ab..*$" and matches "abcdef".
            return "^"
                   + Regex.Escape(pattern).
                            Replace("%", ".*").
                            Replace("\\*", ".*").
                            Replace("\\?", ".") +
                   ".*$";
        }
    }
}
