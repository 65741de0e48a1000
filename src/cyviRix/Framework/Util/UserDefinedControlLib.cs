/*
 * Reads answers out of an XML parameter document and checks whether a value appears in a delimited
 * answer. GetParameterValue finds a Control by the text of its Name child, quoting the name
 * through ToXPathLiteral, and returns the text of an Answer under that Control.
 */
using System;
using System.Linq;
using System.Xml;
namespace cyviRix.Framework.Util
{
    public abstract class UserDefinedControlLib
    {
        public static string GetParameterValue(XmlDocument XmlParameters, string sParameterName)
        {
            string sReturn = null;

            if (XmlParameters != null && sParameterName != null && sParameterName != string.Empty)
            {
                XmlNode myNode;
                // Only the first Control whose Name text matches exactly is used. A null or empty
                // document or name, or no match, returns null.
                string str = ".//Control/Name[.=" + ToXPathLiteral(sParameterName) + "]";
                var nameNode = XmlParameters.SelectSingleNode(str);
                myNode = nameNode;
                if (myNode != null && myNode.ParentNode != null)
                {
                    var answerNode = myNode.ParentNode.SelectSingleNode(".//Answer");
                    if (answerNode != null)
                    {
                        sReturn = answerNode.InnerText;
                    }
                }
            }
            return sReturn;
        }

        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            // When both quote kinds appear, the value is rebuilt with concat and each apostrophe
            // is wrapped in double quotes: a'b"c becomes concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        public static bool IsContainedIn(string Value, string Answer, char[] delimiter)
        {
            if (Value == null || Answer == null || Value.Equals(String.Empty) || Answer.Equals(String.Empty))
                return false;

            var substrings = Answer.Split(delimiter);

            // Pieces are not trimmed and the match is case-sensitive, so "x, y" contains " y" but
            // not "y".
            return Array.IndexOf(substrings, Value) >= 0;
        }

        public static bool IsContainedIn(Guid Value, string Answer, char[] delimiter)
        {
            // Guid.ToString gives lowercase hyphenated text, so the same GUID written in uppercase
            // does not match.
            return IsContainedIn(Value.ToString(), Answer, delimiter);
        }

        public static bool IsContainedIn(string Value, string Answer)
        {
            return IsContainedIn(Value, Answer, new[] { ',' });
        }

        public static bool IsContainedIn(Guid Value, string Answer)
        {
            return IsContainedIn(Value.ToString(), Answer);
        }
    }
}
