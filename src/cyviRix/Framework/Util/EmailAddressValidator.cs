/*
 * Checks an email address by converting its domain to the ASCII punycode form with IdnMapping and
 * then letting MailAddress parse the result. A failed conversion, a parse error or a regex that
 * exceeds its 200 ms limit each yield false instead of an exception.
 */
using System;
using System.Globalization;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace cyviRix.Framework.Util
{
    public class EmailAddressValidator
    {
        public bool IsValid(string emailAddress)
        {
            if (string.IsNullOrEmpty(emailAddress))
            {
                return false;
            }

            try
            {
                // The pattern matches from the first "@" that has text after it to the end of the
                // string; group 1 is "@" and group 2 the domain, so a domain such as
                // bücher.example is replaced by its xn-- ASCII form.
                var unicodeTranslatedAddress = Regex.Replace(emailAddress, @"(@)(.+)$", this.TranslateUnicodeCharactersToPunnycode,
                                      RegexOptions.None, System.TimeSpan.FromMilliseconds(200));

                // A failed domain conversion removes the matched "@domain" part, leaving only the
                // local part, which MailAddress then rejects for lacking "@"; this check catches
                // input that began with "@".
                if (string.IsNullOrEmpty(unicodeTranslatedAddress))
                {
                    return false;
                }

                // Constructed only for its parsing; the object is discarded, and a throw from it
                // is mapped to false below.
                new MailAddress(unicodeTranslatedAddress);

                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        private string TranslateUnicodeCharactersToPunnycode(Match match)
        {
            // throws exception if the email domain includes incorrect asian characters
            var idn = new IdnMapping();
            string domainName = match.Groups[2].Value;
            try
            {
                domainName = idn.GetAscii(domainName);
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }

            return match.Groups[1].Value + domainName;
        }
    }
}
