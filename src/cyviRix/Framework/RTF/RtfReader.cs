/*
 * Drives an RTF lexer over a file or a string and passes each token to a SARParser as a callback,
 * so one parser can consume any rich-text source. A caller constructs RtfReader with the parser,
 * loads text with LoadRtfFile or LoadRtfText, then calls Parse. Parse uses the lexer that the load
 * call created, so calling it before loading fails on a null lexer. RtfToken carries one token's
 * type, key and optional numeric parameter from the lexer to the reader.
 */
using System.IO;

namespace cyviRix.Framework.RTF
{
    /// <summary>
    /// Base class for the RTFReader class which extracts rtf-tokens and
    /// notifies derived classes of what it found.
    /// </summary>
    public class RtfReader
    {
        /// <summary>
        /// Handle to the input file.
        /// Supports working with Unicode files too
        /// </summary>
        private TextReader  rtf;     
        /// <summary>
        /// The lexer for parsing the rtf-file
        /// </summary>
        private RtfLex lex;

        /// <summary>
        /// The current token
        /// </summary>
        private RtfToken tok;
        /// <summary>
        /// The parser that is notified of the tokens
        /// </summary>
        private SARParser reader;
        /// <summary>
        /// RtfReader Constructor
        /// </summary>
        public RtfReader(SARParser reader)
        {
            // Nothing is read until a Load method installs the input reader and the lexer.
            this.lex    = null;
            this.tok    = null;
            this.rtf    = null;
            this.reader = reader;
        }

        /// <summary>
        /// Loads rtf-text from a file, supports unicode and special characters
        /// </summary>
        /// <param name="path">Rtf file to load</param>
        /// <returns>0 if successfull, -1 if not</returns>
        public int LoadRtfFile(string path)
        {
            // err is never changed, so both load methods always return 0; a missing file shows up
            // as an exception from StreamReader instead.
            int      err;
            err       = 0;
            if (rtf != null) rtf.Close();
            rtf       = new StreamReader(path);
            lex       = new RtfLex((StreamReader)rtf);
            return err;
        }

        /// <summary>
        /// Loads rtf-text from a string
        /// </summary>
        /// <param name="text">The string to load</param>
        /// <returns>0 if successfull, -1 if not</returns>
        public int LoadRtfText(string text)
        {
            int err;
            err       = 0;
            if (rtf != null) rtf.Close();
            rtf       = new StringReader(text);
            lex       = new RtfLex((StringReader)rtf);
            return err;
        }

        /// <summary>
        /// Parses the rtf-text. Calls the corresponding virtual methods during
        /// parsing.
        /// </summary>
        /// <returns>0 if successfull, -1 if an error occured</returns>
        public int Parse()
        {
            int err;

            err = 0;
            // The parser always gets StartRtfDocument before any token and EndRtfDocument after
            // the loop, even when an unknown token type has set the error.
            reader.StartRtfDocument();
            // The EOF token ends the loop and is not forwarded to the parser.
            for (tok = lex.nextToken(); 
                tok.type != TOKEN_TYPE.EOF; 
                tok = lex.nextToken())
            { 
                switch (tok.type)
                {
                    case TOKEN_TYPE.GROUP_START : 
                        reader.StartRtfGroup();
                        break; 

                    case TOKEN_TYPE.GROUP_END : 
                        reader.EndRtfGroup(); 
                        break; 

                    case TOKEN_TYPE.KEYWORD :     
                        // hasParam lets a parser tell a keyword with no number apart from one with
                        // an explicit 0.
                        reader.RtfKeyword(tok.key, tok.hasParam, tok.param);
                        break;
 
                    case TOKEN_TYPE.CONTROL : 
                        reader.RtfControl(tok.key, tok.hasParam, tok.param);
                        break; 

                    case TOKEN_TYPE.TEXT : 
                        reader.RtfText(tok.key);
                        break; 

                    // Any other type, such as NONE, makes the result -1, but parsing still
                    // continues to the end.
                    default : err = -1;    // something is wrong
                        break; 
                }
            }
            reader.EndRtfDocument();
            rtf.Close();
            return err;
        }
    }

    /// <summary>
    /// Stores different tokens that need to be catched by the parser
    /// </summary>
    public class RtfToken 
    {
        public TOKEN_TYPE type;
        public string key;
        public bool hasParam;
        public int param;
        /// <summary>
        /// Creates a new RtfToken object
        /// </summary>
        public RtfToken()
        {
            // A fresh token has type NONE, which Parse would count as an error if one ever reached
            // it.
            this.type     = TOKEN_TYPE.NONE;
            this.key      = "";
            this.hasParam = false;
            this.param    = 0;
        }
    }
    /// <summary>
    /// Wait for specialization...
    /// </summary>
    public abstract class SARParser
    {
        /// <summary>
        /// The callbacks arrive in the order Parse raises them, with group starts and ends paired
        /// as the lexer reports them, so an implementation can keep its formatting state on a stack
        /// per group.
        /// </summary>
        public abstract void StartRtfDocument();
        public abstract void EndRtfDocument();
        public abstract void StartRtfGroup();
        public abstract void EndRtfGroup();
        public abstract void RtfKeyword(string key, bool hasParam, int param);
        public abstract void RtfControl(string key, bool hasParam, int param);
        public abstract void RtfText(string text);
    }
}
