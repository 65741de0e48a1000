/*
 * Checks that each random helper returns the requested length and draws only from the given
 * alphabet. When the password length equals the alphabet size, the no-repeat generator must use
 * every character exactly once. A pattern that begins with a wildcard must keep its fixed text.
 */
using System.Linq;
using cyviRix.Framework.Security;
using cyviRix.Framework.Util;
using Xunit;

namespace Framework.Tests
{
    public class RandomTests
    {
        [Fact]
        public void RandomValuesAndPasswordsFollowTheirAlphabet()
        {
            var password = GenerateRandomPassword.CreatePassword(40);
            Assert.Equal(40, password.Length);
            Assert.All(password, c => Assert.Contains(c, GenerateRandomPassword.AllowAlpaNumericOnly));

            var distinct = GenerateRandomPassword.CreatePasswordNoRepeatingCharacters(10, "abcdefghij");
            // Ten distinct characters from a ten-letter alphabet must, once sorted, spell out that
            // alphabet.
            Assert.Equal("abcdefghij", new string(distinct.OrderBy(c => c).ToArray()));

            var token = new RandomString().GenerateRandomString(50, "xyz");
            Assert.Equal(50, token.Length);
            Assert.All(token, c => Assert.Contains(c, "xyz"));

            Assert.Equal(12, RandomGenerator.NextString(12).Length);
            Assert.Equal(7, RandomGenerator.NextBytes(7).Length);
            // Next(5) yields 0 to 4; the upper bound is excluded.
            Assert.InRange(RandomHelper.Instance.Next(5), 0, 4);
        }

        [Fact]
        public void PatternKeepsItsFixedTextWhenItStartsWithWildcard()
        {
            var value = RandomGenerator.NextString(10, "*-end");
            Assert.Equal(10, value.Length);
            Assert.Contains("-end", value);
        }
    }
}
