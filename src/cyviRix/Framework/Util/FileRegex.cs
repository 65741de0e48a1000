/*
 * Regex built from a file wildcard. The text is escaped, then "*" becomes ".*" and "?" becomes
 * ".", and the result is anchored at both ends, so "*.txt" becomes ^.*\.txt$ and matches
 * case-sensitively.
 */
using System.Text.RegularExpressions;

namespace cyviRix.Framework.Util
{
    public class FileRegex : Regex
    {
        public FileRegex(string pattern)
            : base(WildcardToRegex(pattern))
        {
        }

        public static string WildcardToRegex(string pattern)
        {
            return "^" + Escape(pattern).
            Replace(@"\*", ".*").
            Replace(@"\?", ".") + "$";
        }
    }
}
