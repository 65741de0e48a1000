/*
 * Static string helpers for replacing a first occurrence, extracting space-delimited words that
 * follow a marker, counting, comparing prefixes case-insensitively or by a chosen mode, splitting
 * on a separator, extracting text between delimiters, formatting durations and parsing query
 * strings. Most methods work with IndexOf and Substring on plain indexes and do not check for null
 * input unless shown. Several of them treat null and empty strings alike.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace cyviRix.Framework.Util
{
    public static class StringLib
    {
        /// <summary>
        /// Selects the test that Compare uses; Default means whole-string equality ignoring case.
        /// </summary>
        public enum CompareType
        {
            Default = 0,
            StartsWith,
            EndsWith,
            Contains,
        }

        /// <summary>
        /// This method replaces the first occurence of a string within a string.
        /// It provides very basic string replacment without much fuss or bling.
        /// Example:
        /// str = "I have a Winco overalls with Winco label."
        /// oldval = "Winco"
        /// newval = "Levi"
        /// returns: str = "I have a Levi overalls with Winco label."
        /// </summary>
        /// <param name="str"></param>
        /// <param name="oldVal"></param>
        /// <param name="newVal"></param>
        /// <returns></returns>
        public static string ReplaceFirst(string str, string oldVal, string newVal)
        {
            // Finds the first occurence of oldVal.
            int i = str.IndexOf(oldVal);

            // If it does not exist simply return the original string.
            if (i < 0)
            {
                return str;
            }
            else
            {
                // Keeps the text before the match, inserts newVal and resumes right after oldVal,
                // so later occurrences stay.
                return str.Substring(0, i) + newVal + str.Substring(i + oldVal.Length);
            }
        }

        /// <summary>
        /// This method removes the first occurence of a string that matches the replacement string
        /// specifier plus everything until the next space. 
        /// Example:
        /// str = "I have Winco, Winco products."
        /// oldval = "Winco"
        /// newval = "Levi"
        /// returns: str = "I have Levi Winco products."
        /// </summary>
        /// <param name="str"></param>
        /// <param name="oldVal"></param>
        /// <param name="newVal"></param>
        /// <returns></returns>
        public static string ReplaceFirstStartingWith(string str, string oldVal, string newVal)
        {
            int i = str.IndexOf(oldVal);

            // If it does not exist simply returns the original string.
            if (i < 0)
            {
                return str;
            }
            else
            {
                // find the first blank after
                int iAfterBlank = i + 1;
                // Scans from the character after the match start to the next space, so oldVal and
                // any non-space characters after it are replaced while the space itself is kept.
                for(; (iAfterBlank < str.Length) && (str[iAfterBlank] != ' ') ; iAfterBlank++);
                if( iAfterBlank < str.Length )
                {
                    return str.Substring(0, i) + newVal + str.Substring(iAfterBlank);
                }
                else
                {
                    // With no space after the match, everything from the match to the end is
                    // replaced.
                    return str.Substring(0, i) + newVal;
                }
            }
        }
        /// <summary>
        /// Returns each word containing pattern, taken from one character after the match start up
        /// to the next space. With a one-character marker the marker alone is dropped: "a #x #yz"
        /// with "#" gives {"x", "yz"}.
        /// </summary>
        public static string[] GetStartWith(string str, string pattern)
        {
            ArrayList strings = new ArrayList();
            int i = 0;
            while (i < str.Length-1)
            {
                i = str.IndexOf(pattern, i);
                if(i<0)
                    break;

                // find the next blank
                int iAfterBlank = i + 1;
                for(; (iAfterBlank < str.Length) && (str[iAfterBlank] != ' ') ; iAfterBlank++);
                if( iAfterBlank < str.Length )
                {
                    strings.Add(str.Substring(i + 1, iAfterBlank-i-1));
                }
                else
                {
                    strings.Add(str.Substring(i + 1));
                }
                // Resumes after the space that ended the word, so a second match inside the same
                // word is not returned.
                i = iAfterBlank + 1;
            }

            string[] retStrings = (string[])strings.ToArray(typeof(string));
            return retStrings;
        }

        public static int CountOf(string str, string pattern)
        {
            int i = 0;
            int count = 0;
            while (i < str.Length)
            {
                // Counts non-overlapping matches: "aaaa" with "aa" finds positions 0 and 2, giving
                // 2.
                i = str.IndexOf(pattern, i);
                if(i<0)
                    break;

                count++;
                // A match at the last character ends the count.
                if( i >= str.Length-1)
                    break;

                i += pattern.Length;
            }
            return count;
        }

        public static bool IsTrimmedStringEmpty(string s)
        {
            // True for null, empty or whitespace-only text.
            if( s == null || String.IsNullOrEmpty(s.Trim())) 
                return true;

            return false;
        }

        /// <summary>
        /// Mind the argument order: compare is the prefix and str is the text searched, so
        /// BeginsWith("ab", "ABC") is true because the comparison ignores case.
        /// </summary>
        public static bool BeginsWith(string compare, string str)
        {
            if( str.Length <  compare.Length ) 
                return false;

            if( String.Compare(compare, str.Substring(0, compare.Length), true) == 0 ) 
                return true;

            return false;
        }

        public static string ParseTrim(string s, char start, char end)
        {
            int iStart = -1;
            int iEnd = -1;

            for(int i = 0; i < s.Length ; i++)
            {
                if( s[i] == start && iStart == -1 )
                {
                    // Text starts after the first start character; if start and end are the same
                    // character, the next occurrence ends the text.
                    iStart = i + 1;
                }
                else if( s[i] == end && iStart > -1  )
                {
                    iEnd =i;
                    break;
                }    
            }

            // Without an end character the text runs to the end of the string; without a start
            // character s is returned unchanged and untrimmed.
            if( iEnd == -1 ) iEnd = s.Length;
            if( iStart == -1 ) return s;

            // For example, "x[ ab ]y" with '[' and ']' gives "ab".
            return s.Substring(iStart, iEnd - iStart).Trim();
        }

        public static Guid[] ToGuidArray(string s, char seperator)
        {    
            string[] items = s.Split(seperator);
            Guid[] guids = new Guid[items.Length];

            for(int i = 0 ; i < items.Length ; i++)
            {
                // Each item must be GUID text that the Guid constructor accepts, or a
                // FormatException escapes; an empty s splits into one empty item, which also
                // fails.
                guids[i] = new Guid(items[i]);
            }
            return guids;
        }

        public static string StripLastItem(string s, char seperator)
        {
            if (String.IsNullOrEmpty(s))
            {
                return s;
            }

            int i = s.LastIndexOf(seperator);
            if (i == -1)
            {
                return s;
            }

            // Drops the last separator and what follows it: "a.b.c" with '.' gives "a.b".
            return s.Substring(0, i);
        }

        public static string GetFirstItem(string s, char seperator)
        {    
            if (String.IsNullOrEmpty(s))
            {
                return s;
            }

            int i = s.IndexOf(seperator);
            if (i == -1)
            {
                return s;
            }

            // Returns the text before the first separator: "a.b.c" gives "a".
            return s.Substring(0, i);
        }

        public static bool Compare(string text, string value, CompareType compareType)
        {
            if (String.IsNullOrEmpty(text))
            {
                // Null or empty text matches only a null or empty value.
                return String.IsNullOrEmpty(value);
            }

            switch (compareType)
            {
                case CompareType.StartsWith:
                    return text.StartsWith(value, StringComparison.OrdinalIgnoreCase);
                case CompareType.EndsWith:
                    return text.EndsWith(value, StringComparison.OrdinalIgnoreCase);
                case CompareType.Contains:
                    // Contains lowercases both sides with the current culture, while StartsWith
                    // and EndsWith use ordinal ignore-case comparison.
                    return text.ToLower().Contains(value.ToLower());
                default:
                    return String.Compare(text, value, true) == 0;
            }
        }

        public static string GetLastItem(string s, char seperator)
        {
            if (String.IsNullOrEmpty(s))
            {
                return s;
            }

            int i = s.LastIndexOf(seperator);
            if( i == -1 )
            {
                return s;
            }
            
            // Returns the text after the last separator: "a.b.c" gives "c", and "a." gives an
            // empty string.
            return s.Substring(i + 1, s.Length - i - 1);
        }

        public static string TimeSpanToString(TimeSpan ts)
        {
            // Picks a unit by size, and the fields are not zero-padded: 65.007 seconds gives
            // "1:5.7min", 1.5 seconds gives "1.50s" and 250 ms gives "250ms". Numbers use the
            // current culture's decimal separator.
            if (ts.TotalMilliseconds < 1000)
            {            
                return ts.TotalMilliseconds.ToString() + "ms";
            }
            else if(ts.TotalSeconds < 60)
            {
                return ts.TotalSeconds.ToString("0.00") + "s";
            }
            else if( ts.TotalMinutes < 60)
            {
                return ts.Minutes.ToString() + ":" + ts.Seconds.ToString()
                        + "."  + ts.Milliseconds.ToString() + "min" ;
            }
            else if (ts.TotalHours < 24)
            {
                return ts.Hours.ToString() + ":" +ts.Minutes.ToString() +":"
                        + ts.Seconds.ToString()  + "." + ts.Milliseconds.ToString() + "hour" ;
            }
            
            return ts.Days.ToString() + ":"
                + ts.Hours.ToString() +":"+ ts.Minutes.ToString() +":"+ts.Seconds.ToString()
                + "." + ts.Milliseconds.ToString()  + "day" ;
        }

        public static string GetBoundedString(string value, string start, string end)
        {
            int index = value.IndexOf(start);
            if (index == -1)
            {
                return String.Empty;
            }
            index += start.Length;

            int endindex;
            if (String.IsNullOrEmpty(end))
            {
                endindex = value.Length;
            }
            else
            {
                // The end marker is searched only after the start marker, so "k=[v];" with "[" and
                // "]" gives "v". A null or empty end takes the rest of the string, and a missing
                // marker gives an empty string.
                endindex = value.IndexOf(end, index);
            }
            if (endindex == -1)
            {
                return String.Empty;
            }
            
            return value.Substring(index, endindex - index);
        }

        public static NameValueCollection GetQueryParameters(string parameters)
        {
            NameValueCollection nvc = new NameValueCollection();

            if (String.IsNullOrEmpty(parameters))
            {
                return nvc;
            }

            // A leading '?' is dropped, so "?a=1" and "a=1" parse the same.
            if (parameters[0] == '?')
            {
                parameters = parameters.Substring(1);
            }

            string[] paramsArray = parameters.Split('&');
            foreach (string keyValue in paramsArray)
            {
                // Splits at the first '=' only, so values may contain '=': "a=1&b=x=y&c" gives
                // a="1", b="x=y" and c="". Values are not URL-decoded, and a repeated key adds
                // another value under the same name.
                string[] keyValueArray = keyValue.Split(new[] { '=' }, 2);
                nvc.Add(keyValueArray[0], keyValueArray.Length > 1 ? keyValueArray[1] : String.Empty);
            }

            return nvc;
        }

        /// <summary>
        /// Does a comparison of two strings (can be null) and returns true if they are equal.
        /// </summary>
        public static bool AreStringsEqual(string a, string b)
        {
            if (!string.IsNullOrEmpty(a))
            {
                // Null and empty count as equal; otherwise the strings are compared ordinally,
                // ignoring case.
                return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                return string.IsNullOrEmpty(b);
            }
        }       
    }
}
