/*
 * Pins the exact output of the string, comparison, validation, phone-number and enum-description
 * helpers, one fixed input per assertion. A change in how any of them parses, orders or trims text
 * fails exactly one line.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using cyviRix.Framework.Util;
using Xunit;

namespace Framework.Tests
{
    public class TextTests
    {
        /// <summary>
        /// Red carries a Description attribute and Blue has none, so the two GetDescription checks
        /// cover both the attribute text and the fallback to the member name.
        /// </summary>
        private enum Color { [Description("Bright red")] Red, Blue }

        [Fact]
        public void TextToolsWorkOnTypicalInput()
        {
            var names = new List<string> { "file10", "file9", "File1" };
            // Digit runs compare by value: 9 sorts before 10, although an ordinal compare would
            // put "file10" ahead of "file9".
            names.Sort(new StringLogicalComparer());
            Assert.Equal(new[] { "File1", "file9", "file10" }, names);

            // The value keeps its trailing "==", so only the first '=' of each pair splits name
            // from value.
            Assert.Equal("QQ==", StringLib.GetQueryParameters("?a=1&b=QQ==")["b"]);
            // Only the first "Winco" is replaced; the second one stays.
            Assert.Equal("I have a Levi with Winco", StringLib.ReplaceFirst("I have a Winco with Winco", "Winco", "Levi"));
            // Version parts compare as numbers, so 10 > 9 gives 1, although a plain string compare
            // would rank "1.10" below "1.9".
            Assert.Equal(1, "1.10".CompareVersions("1.9"));
            Assert.Equal("hello", EncodingUtil.BytesToString(EncodingUtil.StringToBytes("hello")));
            Assert.Equal(6, new StringBuilder("Hello world").IndexOf("world"));

            Assert.True(new TextStringValidator().IsValid("abc123"));
            // The embedded space makes the otherwise valid "abc123" fail.
            Assert.False(new TextStringValidator().IsValid("abc 123"));
            Assert.Matches(new FileRegex("*.tx?"), "report.txt");
            // Here '%' acts as the wildcard, matching the rest of "report".
            Assert.True(new SimpleWildcardPatternMatch("rep%").DoStringsMatch("report"));
            Assert.True(new EmailAddressValidator().IsValid("john.doe@example.com"));
            Assert.False(new EmailAddressValidator().IsValid("john.doe"));

            Assert.Equal("5035551234", PhoneNumberUtil.CleanPhoneNumber("(503) 555-1234"));
            Assert.Equal("503", PhoneNumberUtil.GetAreaCode("(503) 555-1234"));
            Assert.True(PhoneNumberUtil.ValidatePhoneNumber("503-555-1234").Success);
            Assert.True(PhoneNumberUtil.IsMaxRepeatingDigitCountExceeded("555-5555", 4));

            Assert.Equal("Bright red", Color.Red.GetDescription());
            Assert.Equal("Blue", Color.Blue.GetDescription());
        }

        [Fact]
        public void BoundedStringKeepsAllTextBeforeLongEndMarker()
        {
            // The end marker "-->" is three characters long, and all of "value" must survive
            // before it.
            Assert.Equal("value", StringLib.GetBoundedString("<!--value-->", "<!--", "-->"));
            Assert.Equal("value", StringLib.GetBoundedString("[value]", "[", "]"));
            // A null end marker takes everything after the start marker to the end of the text.
            Assert.Equal("value", StringLib.GetBoundedString("key=value", "=", null));
        }

        [Fact]
        public void RemoveCharactersKeepsRepeatedLetters()
        {
            // Only the listed '-' characters go; the doubled "ll" and "oo" stay.
            Assert.Equal("balloon", "b-all-oon".RemoveCharacters("-"));
        }
    }
}
