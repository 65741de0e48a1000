/*
 * Makes random passwords from a character set using a cryptographic random number generator.
 * Indexes are drawn by rejection sampling so every character in the set is equally likely. The
 * default set has 57 characters, and CreatePasswordNoRepeatingCharacters additionally forbids
 * repeats.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace cyviRix.Framework.Util
{
    public class GenerateRandomPassword
    {
        private const string allowedAlphaNumCharacters = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ123456789";
        //letters no o, l, capital O or capital I, numbers no zero
        private const string allowedNonAlphaNumCharacters = "!@#$%^&*_-+=;:|./?";
        /// <summary>
        /// Combines the 57 alphanumerics with 18 symbols for 75 characters; these properties are
        /// meant to be passed as allowedCharacters.
        /// </summary>
        public static string AllowWithSpecialCharacters { get { return allowedAlphaNumCharacters + allowedNonAlphaNumCharacters; } }
        public static string AllowAlpaNumericOnly { get { return allowedAlphaNumCharacters; } }



        public static string CreatePassword(int passwordLength, string allowedCharacters = null)
        {
            // A null or empty set falls back to the default alphanumerics.
            var charsToUse = string.IsNullOrEmpty(allowedCharacters)
                ? allowedAlphaNumCharacters
                : allowedCharacters;
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                StringBuilder password = new StringBuilder();
                int maximumNumber = charsToUse.Length;
                var builder = password;

                // A zero or negative length gives an empty string.
                for (int i = 0; i < passwordLength; i++)
                {
                    char newchar = charsToUse[NextIndex(rng, maximumNumber)];
                    builder.Append(newchar);
                }

                return password.ToString();
            }
        }

        public static string CreatePasswordNoRepeatingCharacters(int passwordLength, string allowedCharacters = null)
        {
            var charsToUse = string.IsNullOrEmpty(allowedCharacters)
                ? allowedAlphaNumCharacters
                : allowedCharacters;
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                StringBuilder password = new StringBuilder();
                int maximumNumber = charsToUse.Length;
                var builder = password;
                int i = 0;

                // Precondition: passwordLength must not exceed the number of distinct characters
                // in the set, 57 for the default, or no new character can ever be accepted and the
                // loop does not end.
                while (i < passwordLength)
                {
                    char newchar = charsToUse[NextIndex(rng, maximumNumber)];
                    // A drawn character already present is discarded and redrawn, so only accepted
                    // draws advance i.
                    if (!builder.Contains(newchar.ToString()))
                    {
                        builder.Append(newchar);
                        i++;
                    }
                }

                return password.ToString();
            }
        }

        /// <summary>
        /// Returns an index in 0 to maximumNumber - 1 from 4 random bytes read as a uint, redrawing
        /// until the value falls below a multiple of maximumNumber so no index is favoured.
        /// </summary>
        private static int NextIndex(RandomNumberGenerator rng, int maximumNumber)
        {
            var buffer = new byte[4];
            // For the 57-character set: uint.MaxValue % 57 is 24, so limit is 4294967271, which is
            // 57 × 75350303; the 24 values from there up are rejected.
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)maximumNumber);
            uint value;
            do
            {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            }
            while (value >= limit);

            return (int)(value % (uint)maximumNumber);
        }
    }
}
