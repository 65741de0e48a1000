/*
 * Covers the number helpers: spelling quantities in words, validating and expanding numeric range
 * text, and matching codes against a list of codes and code ranges. The second test pins the exact
 * error text IsNumberRangeValid gives for each kind of bad input.
 */
using System.Linq;
using cyviRix.Framework.Util;
using Xunit;

namespace Framework.Tests
{
    public class NumberTests
    {
        [Fact]
        public void NumbersRangesAndCodesWork()
        {
            // The leading space and the thousands separator are dropped, the fraction is read
            // digit by digit after "point", and the unit "mg" is kept after the words.
            Assert.Equal("one thousand five hundred thirty-four point two five mg", Numbers.GetFormattedQuantity(" 1,534.25 mg"));
            Assert.Equal("two million twelve", Numbers.GetFormattedQuantity("2000012"));
            Assert.Equal("zero", Numbers.GetFormattedQuantity("0"));

            var ranges = new NumericRangeUtil();
            string error;
            Assert.True(ranges.IsNumberRangeValid("1-3; 7", out error));
            // SplitString expands 1-3, sorts the result and removes duplicates, so the 2 given
            // twice appears once.
            Assert.Equal(new[] { 1, 2, 3, 5, 7 }, ranges.SplitString("5;1-3;7;2").ToArray());

            // Both ; and , separate entries. Matching ignores letter case and trailing spaces, so
            // 250.4 falls inside 250.00-250.93 while 251 lies outside every entry.
            var codes = new CodeParser("250.00-250.93; v58.69, 401.1");
            Assert.True(codes.IsCodePresent("250.4"));
            Assert.True(codes.IsCodePresent("V58.69 "));
            Assert.True(codes.IsCodePresent("401.1"));
            Assert.False(codes.IsCodePresent("251"));
        }

        [Fact]
        public void InvalidRangesSayWhy()
        {
            var ranges = new NumericRangeUtil();
            string error;
            // A comma is not an allowed character.
            Assert.False(ranges.IsNumberRangeValid("1,2", out error));
            Assert.Equal("Only numbers, ';' or '-' allowed.", error);
            Assert.False(ranges.IsNumberRangeValid("5-2", out error));
            Assert.Equal("First number must be less than second number in range.", error);
            // A trailing separator with nothing after it is rejected.
            Assert.False(ranges.IsNumberRangeValid("1;", out error));
            Assert.Equal("Number or range required after seperator.", error);
            Assert.False(ranges.IsNumberRangeValid("1-2-3", out error));
            Assert.Equal("Must be a number or number range.", error);
        }
    }
}
