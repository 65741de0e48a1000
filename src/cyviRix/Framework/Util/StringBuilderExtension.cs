/*
 * Adds substring search and equality tests to StringBuilder that read its characters through the
 * indexer without building a string. Both IndexOf overloads do an ordinal, case-sensitive
 * brute-force scan, and Contains is built on the first one; these treat a null builder or an empty
 * value as not found.
 */
using System.Text;

namespace cyviRix.Framework.Util
{
    public static class StringBuilderExtension
    {
        /// <summary>
        /// Returns the index of the first occurrence of 'value' in 'theStringBuilder', or -1 if not found.
        /// </summary>
        public static int IndexOf(this StringBuilder theStringBuilder, string value)
        {
            if (theStringBuilder == null)
                return -1;
            if (string.IsNullOrEmpty(value))
                return -1;

            int sourceLength = theStringBuilder.Length;
            int valueLength = value.Length;
            if (sourceLength < valueLength)
                return -1;

            // Counts the start positions where value still fits: a length of 10 and a value length
            // of 3 give 8, so positions 0 to 7 are tried.
            int maxStartIndex = sourceLength - valueLength + 1;
            for (int sourceIndex = 0; sourceIndex < maxStartIndex; sourceIndex++)
            {
                bool matched = true;
                for (int charIndex = 0; charIndex < valueLength; charIndex++)
                {
                    // Compares UTF-16 code units ordinally, with no case or culture folding.
                    if (theStringBuilder[sourceIndex + charIndex] != value[charIndex])
                    {
                        matched = false;
                        break;
                    }
                }
                if (matched)
                    return sourceIndex;
            }
            return -1;
        }

        /// <summary>
        /// Returns the index of the first occurrence of 'value' in 'theStringBuilder', or -1 if not found.
        /// </summary>
        public static int IndexOf(this StringBuilder theStringBuilder, string value, int startPosition)
        {
            if (theStringBuilder == null)
                return -1;
            if (string.IsNullOrEmpty(value))
                return -1;

            int sourceLength = theStringBuilder.Length;
            int valueLength = value.Length;
            if (sourceLength < valueLength)
                return -1;

            int maxStartIndex = sourceLength - valueLength + 1;
            // A start at or past the last position where value fits returns -1 without scanning.
            if (startPosition >= maxStartIndex)
                return -1;

            for (int sourceIndex = startPosition; sourceIndex < maxStartIndex; sourceIndex++)
            {
                bool matched = true;
                for (int charIndex = 0; charIndex < valueLength; charIndex++)
                {
                    if (theStringBuilder[sourceIndex + charIndex] != value[charIndex])
                    {
                        matched = false;
                        break;
                    }
                }
                if (matched)
                    return sourceIndex;
            }
            return -1;
        }

        /// <summary>
        /// Returns a bool indicating whether 'compareString' appears as a substring within 'theStringBuilder'.
        /// </summary>
        public static bool Contains(this StringBuilder theStringBuilder, string compareString)
        {
            // An extension method can run on a null receiver, so a null builder gives false here
            // through IndexOf.
            return theStringBuilder.IndexOf(compareString) >= 0;
        }

        /// <summary>
        /// Returns a bool indicating whether 'theStringBuilder' equals 'compareString' (null equivalent to null).
        /// </summary>
        public static bool AreEqual(this StringBuilder theStringBuilder, string compareString)
        {
            // Two nulls are equal; null and any string, even an empty one, are not.
            if (theStringBuilder == null)
                return compareString == null;
            if (compareString == null)
                return false;

            int length = theStringBuilder.Length;
            // Different lengths decide the result early; otherwise each character is compared
            // ordinally.
            if (length != compareString.Length)
                return false;

            for (int i = 0; i < length; i++)
            {
                if (theStringBuilder[i] != compareString[i])
                    return false;
            }
            return true;
        }
    }
}
