/*
 * Converts an RTF note into nested HTML font, b, i, u and s tags. The constructor optionally
 * strips ink data and loads the text into an RtfTree. transcribe first builds the font and color
 * tables from the header groups, then walks the document node and emits encoded text wrapped in
 * tags for the current formatting. That formatting lives in Actual, a PrmRtf that keywords update
 * in place; entering a group pushes it onto the extracts stack and replaces it with defaults, and
 * leaving the group restores it. Colors are written as #RRGGBB by the hexadecimal helpers.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Net; // WebUtility: under Mono, System.Web swaps the process configuration for a web one


namespace cyviRix.Framework.RTF
{
    public class TranscribeRtf
    {
        /// <summary>
        /// tree holds the parsed note; t_fonts and tColores map the f and cf keyword parameters to
        /// names and colors; extracts is the stack of formatting saved while inside a group.
        /// </summary>
        RtfTree tree;
        ArrayList t_fonts;
        ArrayList tColores;
        ArrayList extracts;

        private PrmRtf Actual;

        /// <summary>
        /// Transcribe an RTF into HTML
        /// </summary>
        /// <param name="sRTF">RTF String</param>
        public TranscribeRtf(string sRTF)
            : this(sRTF, false)
        {
            
        }

        public TranscribeRtf(string sRTF, bool hasInk)
        {
            // With ink present, FactorInk cuts out the hidden ink text and its placeholder picture
            // before parsing, so neither reaches the HTML; the uid it returns is not used here.
            if (hasInk)
            {
                Guid id;
                sRTF = RTF.FactorInk(sRTF, out id);                
            }

            // Both tables start empty and are filled only by transcribe, which must run before
            // transcribeText because that method reads entry 0 of each.
            this.t_fonts = new ArrayList(100);
            this.tColores = new ArrayList(100);
            this.extracts = new ArrayList();
            this.tree = new RtfTree();
            this.tree.LoadRtfText(sRTF);

        }

        /// <summary>
        /// Start the proccess of Transcribing
        /// </summary>
        /// <returns></returns>
        public string transcribe()
        {
            string ret = "";

            // extractFonts and extractColors each return at least one entry, and transcribeText
            // relies on that.
            this.t_fonts = this.extractFonts();
            this.tColores = this.extractColors();
            ret = this.transcribeText();
            return ret;
        }

        /// <summary>
        /// Transcribes an RTF text in its representaion on HTML, supporting RTF tags :
        ///bold, italic, underline, strike, fonts and colors
        /// </summary>
        /// <returns>A Transcribe RTF into HTML</returns>
        public string transcribeText()
        {
            string ret = string.Empty;

            Color color = Color.Black;
            if (tColores.Count > 0) { color = (Color)tColores[0]; }

            // The outer font tag uses size 10 as it stands, while initFormat divides the size by
            // 8.
            this.Actual = new PrmRtf((string)t_fonts[0], 10, color, false, false, false, false);

            ret += "<font face='" + WebUtility.HtmlEncode(Actual._font) + "' size='" + Actual._size.ToString() + "' color='" + this.toHTMLColor(Actual.color) + "'>";

            // Finds where the body starts: skip the leading keywords, then the run of header
            // groups such as the font and color tables, and stop at the first non-group after
            // them. Example: for children rtf1, ansi, {fonttbl}, {colortbl}, viewkind, text the
            // loop stops with pos 5, so prim is 4, the viewkind keyword. If no such node follows,
            // prim is the last child.
            bool reachedTexts = false;
            bool done = false;
            int pos = 0;
            RtfTreeNode nd = new RtfTreeNode();
            while (!done && pos < this.tree.RootNode.FirstChild.ChildNodes.Count)
            {
                nd = this.tree.RootNode.FirstChild.ChildNodes[pos];

                if (!reachedTexts)
                {
                    if (nd.NodeType == RTF_NODE_TYPE.GROUP)
                    {
                        reachedTexts = true;
                    }
                }
                else
                {
                    if (nd.NodeType != RTF_NODE_TYPE.GROUP)
                    {
                        done = true;
                    }
                }
                pos++;
            }

            int prim = pos - 1;

            ret += this.transcribeText(this.tree.RootNode.FirstChild, prim);

            ret += "</font>";

            return ret;
        }

        /// <summary>
        /// Transcribes an RTF text in its representaion on HTML, supporting RTF tags :
        ///bold, italic, underline, strike, fonts and colors
        /// </summary>
        /// <returns>A Transcribe RTF into HTML</returns>
        public string transcribeText(RtfTreeNode curNode, int prim)
        {
            string ret = "";
            RtfTreeNode baseNode = curNode;
            RtfTreeNode nd = new RtfTreeNode();
            // Walks the children from index prim and joins their HTML; nested groups recurse from
            // index 0, so only the top level skips its header.
            for (int i = prim; i < baseNode.ChildNodes.Count; i++)
            {
                nd = baseNode.ChildNodes[i];
                if (nd.NodeType == RTF_NODE_TYPE.GROUP)
                {
                    // Saves the enclosing formatting and starts the group from font 0, size 10 and
                    // color 0 instead of inheriting it; the pop below restores it, so keywords
                    // inside a group never change the formatting outside it.
                    this.extracts.Add(this.Actual);
                    this.Actual = new PrmRtf((string)t_fonts[0], 10, (Color)tColores[0], false, false, false, false);
                    ret += this.transcribeText(nd, 0);
                    this.Actual = (PrmRtf)this.extracts[this.extracts.Count - 1];
                    this.extracts.RemoveAt(this.extracts.Count - 1);
                }
                else if (nd.NodeType == RTF_NODE_TYPE.CONTROL)
                {
                    // Only the \' control symbol produces output: its parameter is cast straight
                    // to a char and HTML-encoded, wrapped in the current formatting like a text
                    // run; other control symbols are dropped.
                    if (nd.NodeKey == "'")
                    {
                        ret += this.initFormat();
                        ret += WebUtility.HtmlEncode(((char)nd.Parameter).ToString());
                        ret += this.finalFormat();
                    }
                }
                else if (nd.NodeType == RTF_NODE_TYPE.KEYWORD)
                {
                    switch (nd.NodeKey)
                    {
                        case "f":
                            // f indexes the fonts by their number in the font table and cf the
                            // colors by position; a number past the end makes the ArrayList
                            // indexer throw.
                            this.Actual._font = (string)this.t_fonts[nd.Parameter];
                            break;
                        case "cf":
                            this.Actual.color = (Color)this.tColores[nd.Parameter];
                            break;
                        case "fs":
                            // The raw fs value, which RTF gives in half-points, is stored;
                            // initFormat scales it.
                            this.Actual._size = nd.Parameter;
                            break;
                        case "b":
                            // A bare \b or \b1 turns bold on and any other number, such as \b0,
                            // turns it off; i and strike follow the same rule.
                            if ((!nd.HasParameter) || (nd.Parameter == 1))
                            {
                                this.Actual._bold = true;
                            }
                            else
                            {
                                this.Actual._bold = false;
                            }
                            break;
                        case "i":
                            if ((!nd.HasParameter) || (nd.Parameter == 1))
                            {
                                this.Actual._italic = true;
                            }
                            else
                            {
                                this.Actual._italic = false;
                            }
                            break;
                        case "strike":
                            if ((!nd.HasParameter) || (nd.Parameter == 1))
                            {
                                this.Actual._strike = true;
                            }
                            else
                            {
                                this.Actual._strike = false;
                            }
                            break;
                        case "ul":
                            this.Actual._underline = true;
                            break;
                        case "ulnone":
                            this.Actual._underline = false;
                            break;
                        case "par":
                            // Each paragraph mark becomes a line break; keywords not listed here
                            // are ignored.
                            ret += "<br/>";
                            break;
                        case "shp":
                        case "stylesheet":
                        case "generator":
                        case "txfielddata":
                        case "txfieldtext":
                            // These destinations end the walk of the current group at once and
                            // drop its remaining children; the enclosing call then carries on with
                            // its own siblings.
                            return ret;
                    }
                }
                else if (nd.NodeType == RTF_NODE_TYPE.TEXT)
                {
                    ret += this.initFormat();

                    // An empty text node still emits an empty pair of formatting tags.
                    if (nd.NodeKey != null && nd.NodeKey != String.Empty)
                    {
                        ret += WebUtility.HtmlEncode(nd.NodeKey); 
                    }
                    ret += this.finalFormat();
                }
            }

            return ret;
        }

        /// <summary>
        /// Iniciates the format of the text to show
        /// </summary>
        /// <returns>HTML tags with start format</returns>
        public string initFormat()
        {
            // Opens a font tag with the current face, size and color, then b, i, u and s as the
            // flags require; finalFormat writes the closing tags from the same flags, in reverse
            // order, so Actual must not change between the two calls.
            string ret = "";
            // Size is the fs value divided by 8 in integer division: \fs24 gives size 3, and
            // anything under \fs8 gives 0.
            ret += "<font face='" + WebUtility.HtmlEncode(Actual._font) + "' size='" + (Actual._size / 8).ToString() + "' color='" + this.toHTMLColor(Actual.color) + "'>";
            if (Actual._bold)
            {
                ret += "<b>";
            }
            if (Actual._italic)
            {
                ret += "<i>";
            }
            if (Actual._underline)
            {
                ret += "<u>";
            }
            if (Actual._strike)
            {
                ret += "<s>";
            }
            return ret;
        }
        /// <summary>
        /// Finish the format of the text to show
        /// </summary>
        /// <returns>HTML tags with end format</returns>
        public string finalFormat()
        {
            string ret = "";
            if (Actual._strike)
            {
                ret += "</s>";
            }
            if (Actual._underline)
            {
                ret += "</u>";
            }
            if (Actual._italic)
            {
                ret += "</i>";
            }
            if (Actual._bold)
            {
                ret += "</b>";
            }
            ret += "</font>";
            return ret;
        }
        /// <summary>
        /// Verify if the color is valid for the style languaje
        /// </summary>
        /// <param name="actColor">Color to Analize</param>
        /// <returns>String with the Color with the style languaje format</returns>
        public string toHTMLColor(Color actColor)
        {
            // Each channel is padded to two hex digits, so Color.FromArgb(255, 0, 10) gives
            // #FF000A.
            return "#" + intToHex(actColor.R,2) + intToHex(actColor.G,2) + intToHex(actColor.B,2);
        }
        /// <summary>
        /// Convert a Integer Value in a Hexadecimal charrceter 
        /// </summary>
        /// <param name="hexint">Integer to convet</param>
        /// <returns>Hex char String representando the Integer</returns>
        public string intToHex(int hexint)
        {
            // Builds the digits least significant first: each pass takes hexint modulo 16^pow,
            // divides by 16^(pow-1), and maps 0-9 and 10-15 to '0'-'9' and 'A'-'F' through the
            // offsets 48 and 55; the string is then reversed. Example: 200 gives 8 then C,
            // reversed to C8, and 0 gives a single 0.
            int pow = 1;
            int next;
            string hex = "";

            while (hexint + 15 > Math.Pow(16, pow - 1))
            {
                next = (int)(hexint % ((int)(Math.Pow(16, pow))));
                next = (int)(next / ((int)(Math.Pow(16, pow - 1))));
                if (next <= 9)
                {
                    hex += ((char)(next + 48)).ToString();
                }
                else
                {
                    hex += ((char)(next + 55)).ToString();
                }
                hexint -= next;
                pow++;
            }

            return this.ReverseString(hex);
        }
        /// <summary>
        /// REverse a String
        /// </summary>
        /// <param name="inStr">String to revert</param>
        /// <returns>Invert String</returns>
        public string ReverseString(string inStr)
        {
            string outStr = "";
            for (int i = inStr.Length - 1; i >= 0; i--)
            {
                outStr += inStr[i].ToString();
            }
            return outStr;
        }
        /// <summary>
        /// Convet a Int value in a group of Hexadecimal char with a set spacing
        /// </summary>
        /// <param name="hexint">Integer to cancer</param>
        /// <param name="length">allowed spacing</param>
        /// <returns>String of Hexadecimal representaion for the integer with the allowed spacing</returns>
        public string intToHex(int hexint, int length)
        {
            string hex = this.intToHex(hexint);
            string ret = "";
            // Left-pads with zeros to the requested width; a longer result is returned unchanged
            // and never cut short.
            if (hex.Length < length)
            {
                for (int i = 0; i < length - hex.Length; i++)
                {
                    ret += "0";
                }
            }
            return ret + hex;

        }
        /// <summary>
        /// Obtain the diferents fonts used on the text and their Order in the list
        /// </summary>
        /// <returns>
        /// ArrayList with the diferents fonts in the order of the RTF
        /// </returns>
        public ArrayList extractFonts()
        {
            ArrayList ret = new ArrayList();

            // Looks among the first child's groups for the one whose first node is the fonttbl
            // keyword; only the first match is used.
            RtfTreeNode rt = this.tree.RootNode;
            RtfTreeNode second = rt.FirstChild;

            bool found = false;
            int pos = 0;
            RtfTreeNode nd = new RtfTreeNode();
            while (!found && pos < second.ChildNodes.Count)
            {
                if (second.ChildNodes[pos].NodeType == RTF_NODE_TYPE.GROUP)
                {
                    if (second.ChildNodes[pos].FirstChild.NodeKey == "fonttbl")
                    {
                        found = true;
                        nd = second.ChildNodes[pos];
                    }
                }
                pos++;
            }

            // Child 0 is the fonttbl keyword itself, and each later child is taken as one font
            // entry. The entry's last text node, minus its final character (the terminating
            // semicolon), becomes the name. It is stored at the entry's font number (its first
            // keyword, \fN), so \f2 finds it though the table skips \f1; a number missing from
            // the table, like an entry with no text, leaves null at its place.
            for (int i = 1; i < nd.ChildNodes.Count; i++)
            {
                RtfTreeNode fuente = nd.ChildNodes[i];
                string fText = null;
                foreach (RtfTreeNode ak in fuente.ChildNodes)
                {
                    if (ak.NodeType == RTF_NODE_TYPE.TEXT) { fText = ak.NodeKey.Substring(0, ak.NodeKey.Length - 1); }
                }
                int number = fuente.FirstChild.NodeKey == "f" ? fuente.FirstChild.Parameter : ret.Count;
                while (ret.Count <= number) { ret.Add(null); }
                ret[number] = fText;
            }
            // With no table, or an empty one, the list falls back to Times New Roman, so index 0
            // always exists.
            if (ret.Count == 0)
            {
                ret.Add("Times New Roman");
            }

            return ret;
        }
        /// <summary>
        /// Obtain the diferents colors used on the text and their Order in the list
        /// </summary>
        /// <returns>
        /// ArrayList with the diferents colors in the order of the RTF
        /// </returns>
        public ArrayList extractColors()
        {
            ArrayList ret = new ArrayList();

            RtfTreeNode rt = this.tree.RootNode;
            RtfTreeNode second = rt.FirstChild;

            bool found = false;
            int pos = 0;
            RtfTreeNode nd = new RtfTreeNode();
            while (!found && pos < second.ChildNodes.Count)
            {
                if (second.ChildNodes[pos].NodeType == RTF_NODE_TYPE.GROUP)
                {
                    if (second.ChildNodes[pos].FirstChild.NodeKey == "colortbl")
                    {
                        found = true;
                        nd = second.ChildNodes[pos];
                    }
                }
                pos++;
            }

            int red = 0;
            int green = 0;
            int blue = 0;

            // Components build up from red, green and blue keywords until a ';' text node emits a
            // color and resets them. So \red255\green0\blue0; adds (255,0,0), a bare leading ';'
            // adds black, and components missing from an entry count as 0. A component above 255
            // makes Color.FromArgb throw.
            for (int i = 1; i < nd.ChildNodes.Count; i++)
            {
                RtfTreeNode rojo = nd.ChildNodes[i];
                if (rojo.NodeType == RTF_NODE_TYPE.TEXT && rojo.NodeKey == ";")
                {
                    ret.Add(Color.FromArgb(red, green, blue));
                    red = green = blue = 0;
                    continue;
                }
                if (rojo.NodeType == RTF_NODE_TYPE.KEYWORD)
                {

                    switch (rojo.NodeKey)
                    {
                        case "red":
                            red = rojo.Parameter;
                            break;
                        case "green":
                            green = rojo.Parameter;
                            break;
                        case "blue":
                            blue = rojo.Parameter;
                            break;
                    }
                }

            }
            // An empty table gives a single black entry, so tColores[0] is always valid.
            if (ret.Count == 0)
            {
                ret.Add(Color.Black);
            }

            return ret;
        }
    }
}
