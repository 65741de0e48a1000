/*
 * Splits RTF read from a text reader into tokens, one per nextToken call. Line breaks, tabs and
 * NUL characters are skipped before each token. The next character then decides the kind: a group
 * start, a group end, a backslash sequence or a run of text. Backslash sequences become either a
 * one-character control symbol or a letter keyword with an optional signed decimal parameter.
 * Every call advances the shared reader, so tokens must be taken in order.
 */
using System;
using System.Data.SqlClient;
using System.IO;
namespace cyviRix.Framework.RTF
{
    public class RtfLex
    {
        private TextReader rtf;
        private const int EOF = -1;

        public RtfLex(System.IO.StreamReader rtffile)
        {
            rtf = rtffile;
        }
        public RtfLex(System.IO.StringReader rtftext)
        {
            rtf = rtftext;
        }

        public RtfToken nextToken()
        {
            int car;
            RtfToken token = new RtfToken();

            car = rtf.Read();
            // These characters are dropped before a token starts; inside a text run parseText drops
            // only the line breaks.
            while (car == '\r' || car == '\n' || car == '\t' || car == '\0')
            {
                car = rtf.Read();
            }
            // After the end of input Read keeps returning -1, so every further call returns an EOF
            // token.
            if (car != EOF)
            {
                switch (car)
                {
                    case '{':
                        token.type = TOKEN_TYPE.GROUP_START;
                        break;
                    case '}':
                        token.type = TOKEN_TYPE.GROUP_END;
                        break;
                    case '\\':
                        parseKeyword(token);
                        break;
                    default:
                        token.type = TOKEN_TYPE.TEXT;
                        parseText(car, token);
                        break;
                }
            }
            else
            {
                token.type = TOKEN_TYPE.EOF;
            }
            return token;
        }
        private void parseKeyword(RtfToken token)
        {
            string key = "";
            string val = "";
            int iVal = 0;
            int car;
            bool neg = false;

            car = rtf.Peek();
            // A non-letter after the backslash is a control symbol such as \\ or \{, stored as a
            // one-character key.
            if (!isLetter(car))
            {
                rtf.Read();
                token.type = TOKEN_TYPE.CONTROL;
                token.key = ((char)car).ToString();
                // The two characters after \' are read as hex digits without any check; e.g. \'e9
                // gives param 233.
                if (token.key == "'")
                {
                    string hexDigits = "";
                    hexDigits += ((char)rtf.Read()).ToString();
                    hexDigits += ((char)rtf.Read()).ToString();
                    token.hasParam = true;
                    token.param = System.Convert.ToInt32(hexDigits, 16);
                }
                return;
            }

            car = rtf.Peek();
            while (isLetter(car))
            {
                rtf.Read();
                key += ((char)car).ToString();
                car = rtf.Peek();
            }
            token.type = TOKEN_TYPE.KEYWORD;
            token.key = key;
            // A digit or minus right after the letters starts the parameter; e.g. \fs24 gives key
            // fs and param 24, and \li-360 gives param -360.
            if (isDigit(car) || car == '-')
            {
                token.hasParam = true;
                if (car == '-')
                {
                    neg = true;
                    rtf.Read();
                }
                car = rtf.Peek();
                while (isDigit(car))
                {
                    rtf.Read();
                    val += ((char)car).ToString();
                    car = rtf.Peek();
                }
                iVal = System.Convert.ToInt32(val);
                if (neg) iVal = -iVal;
                token.param = iVal;
            }
            // One space after a keyword is its delimiter and is consumed. Further spaces, and a
            // space after a control symbol, become text.
            if (car == ' ')
            {
                rtf.Read();
            }
            return;
        }
        private void parseText(int car, RtfToken token)
        {
            int cars = car;
            string text = ((char)cars).ToString();
            cars = rtf.Peek();
            // The run stops before a backslash, a brace or the end of input, leaving that
            // character for the next call.
            while (cars != '\\' && cars != '}' && cars != '{' && cars != EOF)
            {
                rtf.Read();
                if (cars != '\r' && cars != '\n')
                    text += ((char)cars).ToString();
                cars = rtf.Peek();
            }
            token.key = text;
        }
        private bool isLower(int c)
        {
            if (c < 97) return false;
            if (c > 122) return false;
            return true;
        }
        private bool isUpper(int c)
        {
            if (c < 65) return false;
            if (c > 90) return false;
            return true;
        }
        /// <summary>
        /// Only ASCII letters count, so a keyword ends at the first character outside a-z and A-Z.
        /// </summary>
        private bool isLetter(int c)
        {
            return isLower(c) || isUpper(c);
        }
        private bool isDigit(int c)
        {
            if (c < 48) return false;
            if (c > 57) return false;
            return true;
        }
        /// <summary>
        /// Maps a small set of character codes to accented Latin letters; any other code gives an
        /// empty string.
        /// </summary>
        private string translateAnsiCode(int cod)
        {
            string res = "";
            switch (cod)
            {
                case 193: res = "Á"; break;
                case 201: res = "É"; break;
                case 205: res = "Í"; break;
                case 211: res = "Ó"; break;
                case 218: res = "Ú"; break;
                case 225: res = "á"; break;
                case 233: res = "é"; break;
                case 237: res = "í"; break;
                case 243: res = "ó"; break;
                case 250: res = "ú"; break;
                case 241: res = "ñ"; break;
                case 209: res = "Ñ"; break;
            }
            return res;
        }
    }
}
