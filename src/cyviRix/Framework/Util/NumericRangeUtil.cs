/*
 * Validates and expands number range strings such as "1-3;7", where ';' separates entries and '-'
 * joins a low and a high bound. IsNumberRangeValid first screens the characters with the
 * CharactersAllowedInNumericRange regex, then checks each entry and reports the first problem it
 * finds as text. SplitString turns a string into a sorted list of distinct integers; it parses
 * without checks and throws on input that fails validation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System;

namespace cyviRix.Framework.Util
{
    public class NumericRangeUtil
    {
        /// <summary>
        /// The character class allows whitespace, '*', digits, ';' and '-'. A '*' passes this
        /// screen but later fails integer parsing.
        /// </summary>
        readonly Regex defaultAllowedCharacters =
            new Regex(@"^[\s*1234567890;-]+$");

        public NumericRangeUtil()
        {
            CharactersAllowedInNumericRange = defaultAllowedCharacters;
        }

        /// <summary>
        /// Can be replaced after construction; IsNumberRangeValid and
        /// HasValidNumericRangeCharactersOnly both read it.
        /// </summary>
        public Regex CharactersAllowedInNumericRange { get; set; }


        public bool IsNumberRangeValid(string range, out string errorText)
        {
            if (string.IsNullOrEmpty(range))
            {
                errorText = "No number or range.";
                return false;
            }
            try
            {
                bool hasValidText = HasValidNumericRangeCharactersOnly(range);
                if (!hasValidText)
                {
                    errorText = "Only numbers, ';' or '-' allowed.";
                    return false; 
                }

                errorText = null;
                // Splitting "1-3;;7" gives ["1","3"], [""] and ["7"], and the empty middle entry
                // fails in case 1, as does the empty entry left by a trailing ';'. int.TryParse
                // accepts surrounding spaces, so " 5 " passes.
                var numberRanges = range.Split(';').Select(x => x.Split('-'));
                foreach (string[] split in numberRanges)
                {
                    switch (split.Length)
                    {
                        //single data not a range
                        case 1:
                            if (string.IsNullOrEmpty(split[0]))
                            {
                                errorText = "Number or range required after seperator.";
                                return false;
                            }
                            int result;
                            bool isParseable = int.TryParse(split[0], out result);
                            if (!isParseable)
                            {
                                errorText = "Value must be a number";
                                return false;
                            }
                            break;
                        //range data
                        case 2:
                            // A leading '-', as in "-5", splits into ["", "5"] and is rejected
                            // here, so negative numbers cannot be entered.
                            if (string.IsNullOrEmpty(split[0]) || string.IsNullOrEmpty(split[1]))
                            {
                                errorText = "Two numbers required for a range.";
                                return false;
                            }
                            int firstInt;
                            isParseable = int.TryParse(split[0], out firstInt);
                            if (!isParseable)
                            {
                                errorText = "First value in a range must be a number.";
                                return false;
                            }
                            int secondInt;
                            isParseable = int.TryParse(split[1], out secondInt);
                            if (!isParseable)
                            {
                                errorText = "Second value in a range must be a number.";
                                return false;
                            }
                            // Equal bounds such as "4-4" pass.
                            if (secondInt < firstInt)
                            {
                                errorText = "First number must be less than second number in range.";
                                return false;
                            }
                            break;

                        case 0:
                            break;
                        default:
                            // Reached for three or more parts, such as "1-2-3".
                            errorText = "Must be a number or number range.";
                            return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                errorText = "invalid number or range specified.";
                return false;
            }
        }

        public bool HasValidNumericRangeCharactersOnly(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            return CharactersAllowedInNumericRange.IsMatch(str);
        }

        public IEnumerable<int> SplitString(string numberRange, char splitCchar = ';')
        {
            if (string.IsNullOrEmpty(numberRange))
            {
                return new List<int>();
            }
            // With "3-5;1;4" the entries expand to 3,4,5 then 1 then 4, and after ordering and
            // removing duplicates the result is 1,3,4,5. A single number uses the same value for
            // First and Last. A reversed range gives a negative count and Enumerable.Range throws.
            var intList = numberRange.Split(splitCchar).Select(x => x.Split('-'))
                .Select(p => new
                {
                    First = Int32.Parse(p.First()),
                    Last = Int32.Parse(p.Last())
                })
                .Select(x => Enumerable.Range(x.First, x.Last - x.First + 1))
                .SelectMany(z => z)
                .OrderBy(z => z)
                .Distinct()
                .ToList();

            return intList;
        }

        public bool ContainsNumber(List<int> numbers, int number)
        {
            if (numbers == null)
            {
                // A null list counts as not containing the number.
                return false;
            }
            return numbers.Contains(number);
        }

        public string RemoveAllWhiteSpace(string numberRange)
        {
            if (string.IsNullOrEmpty(numberRange))
            {
                return "";
            }
            // Removes spaces, tabs and line breaks anywhere in the string, so " 1 - 3 ; 7" becomes
            // "1-3;7".
            return Regex.Replace(numberRange, @"\s+", "");
        }
    }

}
