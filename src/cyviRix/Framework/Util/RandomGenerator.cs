/*
 * Convenience random values drawn from one shared Random seeded from clock ticks; strings are cut
 * from Base64 of random bytes, so their characters are letters, digits, "+" and "/".
 */
using System;

namespace cyviRix.Framework.Util
{
	public abstract class RandomGenerator : Random
	{
        /// <summary>Random number generator</summary>
		public static Random random = new Random((int)DateTime.Now.Ticks);

		public static byte[] NextBytes(int size)
		{
			byte[] bytes = new byte[size];
			random.NextBytes(bytes);
			return bytes;
		}

		public static string NextString(int size)
		{
			string s = Convert.ToBase64String(NextBytes(size));
			// Base64 of n bytes has at least n characters, so the first size characters are in
			// range for any non-negative size.
			return s.Substring(0, size);
		}

        public static string NextString(int size, string pattern)
		{
			pattern = pattern.Replace("?", NextString(1));
			string[] parts = pattern.Split('*');
			int bad = 0;
			foreach(string part in parts)
				bad += part.Length;
			if(bad > size)
				throw new InvalidOperationException("Pattern larger than indicated size");
			int difference = size - bad;
			// Free length is split evenly between parts, remainder appended at the end: size 10
			// with "ab*cd" adds 3 random characters per part; size 11 adds one more. Every "?"
			// becomes the same random character.
			int each = difference / parts.Length;
			string result = "";
			foreach(string part in parts)
			{
				if(pattern.StartsWith("*"))
                    result += NextString(each) + part;
				else
				{
					result += part;
                    result += NextString(each);
				}
			}
			difference = size - result.Length;
			if(difference > 0)
                result += NextString(difference);
			return result;
		}

        public static int NextInt()
		{
			return random.Next();
		}

        public static float NextFloat()
		{
			return (float)(random.NextDouble() * int.MaxValue);
		}

        public static double NextDouble()
		{
			return random.NextDouble() * int.MaxValue;
		}

        public static bool NextBool()
		{
			if(random.NextDouble() < .5)
				return true;
			return false;
		}

        public static short NextShort()
		{
			return (short)(random.NextDouble() * short.MaxValue);
		}
	}
}
