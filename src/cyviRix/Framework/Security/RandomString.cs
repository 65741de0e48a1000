/*
 * Builds random strings from an alphabet, one cryptographic random byte per candidate character.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

namespace cyviRix.Framework.Security {
    public class RandomString {
        public const string AlphabetWithoutSimilarCharacters = "abcdefghjkmnpqrstuvwxyzABCDEFGHJKMNPQRSTUVWXYZ23456789";
        public const string AlphabetFull = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        public string GenerateRandomString(int maxLength, string alphabet = RandomString.AlphabetWithoutSimilarCharacters) {
            // Bytes at or above this bound are rejected so that every character is equally likely.
            // For the 54-character default, 256 % 54 = 40, so the bound is 216; for AlphabetFull
            // it is 248. An empty alphabet throws DivideByZeroException.
            int outOfRange = Byte.MaxValue + 1 - (Byte.MaxValue + 1) % alphabet.Length;
            // The sequence is lazy, and Take stops it after exactly maxLength accepted bytes. A
            // zero or negative maxLength gives "".
            return new string(
            Enumerable.Repeat(0, Int32.MaxValue)
                .Select(e => RandomByte())
                .Where(randomByte => randomByte < outOfRange)
                .Take(maxLength)
                .Select(randomByte => alphabet[randomByte % alphabet.Length])
                .ToArray());
        }

        private byte RandomByte() {
			using (var provider = new RNGCryptoServiceProvider()) {
				var randomBytes = new byte[1];
				provider.GetBytes(randomBytes);
				return randomBytes.Single();
			}
		}
    }
}
