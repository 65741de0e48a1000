/*
 * Normalises and checks North American style phone numbers. Cleaning strips punctuation and
 * spaces, digit extraction feeds the fixed-position area code and exchange slices, and validation
 * is one regular expression whose Match the caller inspects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace cyviRix.Framework.Util
{
    public static class PhoneNumberUtil
    {
        static readonly Dictionary<string, string> PhoneNumberReplacements = new Dictionary<string, string> { { "(", "" }, { ")", "" }, { "-", "" }, { ".", "" }, { " ", "" } };
        public static string CleanFaxNumber(string s)
        {
            return Clean(s, PhoneNumberReplacements);
        }
        public static string CleanPhoneNumber(string phoneNumber)
        {
            return Clean(phoneNumber, PhoneNumberReplacements);
        }

        public static string Clean(string s, Dictionary<string, string> replacements)
        {
            // Each key is replaced in turn, so "(555) 123-4567" becomes "5551234567"; letters such
            // as an "x" extension marker survive.
            return replacements.Keys.Aggregate(s, (current, toReplace) => current.Replace(toReplace, replacements[toReplace]));
        }

        public static string PhoneAsNumbersOnly(string phone)
        {
            return new string(phone.Where(char.IsDigit).ToArray());
        }

        //gets the 7 digit NXX-XXXX from the phone number
        public static string GetNxxAndSubscriberNumber(string phoneNumber)
        {
            var s = PhoneAsNumbersOnly(phoneNumber);
            // Treats the first three digits as the area code; with fewer than ten digits Substring
            // throws, and a leading country digit shifts both slices by one.
            return s.Substring(3, 7);
        }

        //gets the 3 digit area code
        public static string GetAreaCode(string phoneNumber)
        {
            var s = PhoneAsNumbersOnly(phoneNumber);
            return s.Substring(0, 3);
        }

        //Checks for repeating digits
        public static bool IsMaxRepeatingDigitCountExceeded(string phoneNumber, int repeatCount)
        {
            var count = repeatCount - 1;
            var s = PhoneAsNumbersOnly(phoneNumber);
            // The pattern matches any digit followed by at least repeatCount-1 copies of itself,
            // so repeatCount 4 matches "5555" but not "555".
            var m = Regex.Match(s, @"(.)\1{" + count + @",}", RegexOptions.IgnoreCase);
            return m.Success;
        }

        public static string GetPhoneNumberAsNumberWithExtension(string s)
        {
            var s1 = CleanPhoneNumber(s);
            return s1;
        }

        public static Match ValidatePhoneNumber(string phoneNumber, int maxExtensionLength = 4)
        {
            // Area code and exchange must start with 2-9 and may not end in "11"; parentheses and
            // separators are optional, then four digits and an optional extension of 1 to
            // maxExtensionLength digits, optionally preceded by "x".
            return Regex.Match(phoneNumber,
                @"^\(?([2-9](?:1[023456789]|[023456789]1|[023456789][023456789])\)?\s*?|[\s.-]?[2-9](?:1[023456789]|[023456789]1|[023456789][023456789])[\s.-]?)[2-9](?:1[023456789]|[023456789]1|[023456789][023456789])[\s.-]?\d{4}\b?((x){0,1}([0-9]){1," + maxExtensionLength + "}){0,1}?$");
        }
    }
}
