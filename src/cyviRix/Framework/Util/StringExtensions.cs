/*
 * String extension helpers for parsing and comparing version strings and for removing, replacing,
 * truncating and searching characters.
 */
using System;
using System.Linq;
using System.Text;

namespace cyviRix.Framework.Util
{
    public static class StringExtensions
    {
        public static int CompareVersions(this string lhs, string rhs)
        {
            var lhsVersion = StringToVersion(lhs);

            var rhsVersion = StringToVersion(rhs);

            // Returns the result of Version.CompareTo, so "1,10" against "1.9" is positive because
            // components compare as numbers.
            return lhsVersion.CompareTo(rhsVersion);
        }

        public static Version IntegerToVersion(this string value)
        {
            Version version;
            // int.Parse throws for text that is not an integer; a bare integer such as "5" becomes
            // version 5.0.
            Int32 parsedValue = int.Parse(value);
            Version.TryParse(string.Format("{0}.0", parsedValue), out version);
            return version;
        }

        public static Version StringToVersion(this string value)
        {
            Version version;

            // Commas are accepted as separators, so "1,2,3" parses as 1.2.3. A single number fails
            // here because Version needs at least two components, and falls through to
            // IntegerToVersion.
            if (Version.TryParse(value.Replace(",", "."), out version))
            {
                return version;
            }

            return IntegerToVersion(value);
        }

        public static string RemoveCharacters(this string value, string toRemove)
        {
            if (!String.IsNullOrEmpty(value))
            {
                // Keeps each character not found in toRemove: "a-b_c" with "-_" gives "abc".
                return new string(value.Where(c => toRemove.IndexOf(c) < 0).ToArray());
            }

            return value;
        }

        public static string ReplaceCharacters(this string value, string charactersToReplace, char replacementCharacter)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder @this = new StringBuilder().Append(value);

            // Replaces each character of charactersToReplace in turn: "a-b_c" with "-_" and '.'
            // gives "a.b.c".
            return charactersToReplace.Aggregate(@this, (current, nameChar) => current.Replace(nameChar, replacementCharacter)).ToString();
        }

        public static string Truncate(this string value, int maxLength)
        {
            // A maxLength of zero or less returns the value unchanged.
            if (string.IsNullOrEmpty(value) || (maxLength <= 0))
            {
                return value;
            }
            else if (value.Length > maxLength)
            {
                return value.Substring(0, maxLength);
            }
            else
            {
                return value;
            }
        }

        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            return source.IndexOf(toCheck, comp) >= 0;
        }
    }
}
