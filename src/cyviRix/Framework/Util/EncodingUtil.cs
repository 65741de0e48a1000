/*
 * UTF-8 conversions between byte arrays and strings; BytesToString copies the decoded text through
 * a StringBuilder, yielding the same string.
 */
using System.Text;

namespace cyviRix.Framework.Util
{
    public static class EncodingUtil
    {
        public static string BytesToString(byte[] bytes)
        {
            var builder = new StringBuilder(Encoding.UTF8.GetString(bytes));
            return builder.ToString();
        }

        public static byte[] StringToBytes(string str)
        {
            var encoding = new UTF8Encoding();
            var bytes = encoding.GetBytes(str);
            return bytes;
        }
    }
}
