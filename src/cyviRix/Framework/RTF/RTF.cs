/*
 * Handles notes that may be RTF with pen ink in them. The ink sits after an RTF \v (hidden text)
 * keyword, starting with the marker InkStream: and followed by a wmetafile8 placeholder picture.
 * GetInkFromRtf and the GetRtf helpers find that marker, cut out the hidden run and the picture,
 * and read the ink characters; FactorInk, Rtf2Text and Rtf2html build on them to show only the
 * text. The append and merge methods load passages into a Windows Forms RichTextBox and read its
 * Rtf back; the merges also use the clipboard, which needs an STA thread.
 */
using System; 
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Net; // WebUtility: under Mono, System.Web swaps the process configuration for a web one

namespace cyviRix.Framework.RTF
{
    public static class RTF
    {
        /// <summary>
        /// Gets the iceinkdata (pen stroke data) from RTF, if the rich text has an image
        /// </summary>
        /// <param name="rtf">rtf string as input</param>
        /// <param name="inkdata">output in ASCII encoding</param>
        /// <param name="graphicNoteUid">out parameter to determine whether the RTF is a Graphic Note rather than an inkdata</param>
        /// <param name="rtfWithoutImage">output rtetch text without image</param>
        /// <returns>true if there is RTF inkdata, false if there is not</returns>
        public static bool GetInkFromRtf(string rtf, out byte[] inkdata, out Guid graphicNoteUid,
            out string rtfWithoutImage)
        {
            // Discards the bitmap size from the fuller overload.
            Size bitmapSize;
            return GetInkFromRtf(rtf, out inkdata, out graphicNoteUid, out bitmapSize, out rtfWithoutImage);
        }

        /// <summary>
        /// Gets the ink data (pen stroke data) from RTF, if the rich text has an image as an output parameter
        /// </summary>
        /// <param name="rtf">rtf string as input</param>
        /// <param name="inkdata">output in ASCII encoding</param>
        /// <param name="graphicNoteUid">out parameter to determine whether the RTF is a Graphic Note rather than an inkdata</param>
        /// <param name="bitmapSize">bitmap  size</param>
        /// <param name="rtfWithoutImage">output rtetch text without image</param>
        /// <returns></returns>
        public static bool GetInkFromRtf(string rtf, out byte[] inkdata, out Guid graphicNoteUid,
            out Size bitmapSize,
            out string rtfWithoutImage)
        {
            // The outputs are set first, so every false return leaves inkdata null, the uid empty,
            // the size zero and rtfWithoutImage equal to the input.
            inkdata = null;
            graphicNoteUid = Guid.Empty;
            rtfWithoutImage = rtf;
            bitmapSize = new Size(0, 0);

            int inkStart = rtf.IndexOf("InkStream:");
            if (inkStart == -1)
                return false;

            // The hidden-text keyword must come before the marker; everything from it onward is
            // dropped from the text-only result.
            int backslashv = rtf.Substring(0, inkStart).LastIndexOf("\\v");
            if (backslashv == -1)
                return false;

            // remove the existing image
            int imagePlaceholder = rtf.IndexOf("{\\pict\\wmetafile8", inkStart);
            // When a placeholder picture follows the marker, the text resumes at that picture's
            // first closing brace, which is kept; otherwise all text after \v is dropped.
            if (imagePlaceholder != -1)
            {
                int endImagePlaceholder = rtf.IndexOf("}", imagePlaceholder);
                if (endImagePlaceholder == -1)
                    return false;

                rtfWithoutImage = rtf.Substring(0, backslashv);
                rtfWithoutImage += rtf.Substring(endImagePlaceholder, rtf.Length - endImagePlaceholder);
            }
            else
            {
                rtfWithoutImage = rtf.Substring(0, backslashv);
            }

            // remove all remaining images
            int prevLength;
            // RemoveMetaFile8 strips one picture per call, so this repeats until a pass leaves the
            // length unchanged.
            do
            {
                prevLength = rtfWithoutImage.Length;
                rtfWithoutImage = RemoveMetaFile8(rtfWithoutImage);
            } while (prevLength != rtfWithoutImage.Length);



            // check whether it's graphicnote defined by GraphicNoteUid:{00010203-0405-1011-1213-222324252627}
            int guidIndex = rtf.IndexOf("GraphicNoteUid:", inkStart);
            // The uid is read at a fixed offset of 25, the combined length of InkStream: and
            // GraphicNoteUid:, so it must follow the marker directly. Thirty-six characters is a
            // GUID in hyphenated form; any other content makes the Guid constructor throw.
            if (guidIndex >= 0)
                graphicNoteUid = new Guid(rtf.Substring(inkStart + 25, 36));

            int bitmapSizeIndicatorLength = 0;
            // Only notes without a uid carry a bitmap size: two nine-character numbers at 11 and
            // 21 characters past BitmapSize:, each falling back to 0 if it does not parse. The 31
            // characters of this block are skipped before the ink starts.
            if (graphicNoteUid == Guid.Empty)
            {
                // just bitmap without description
                // get the bitmap size "BitmapSize:000047590000498400\0\"

                int bitmapWidth = 0;
                int bitmapHeight = 0;
                int bitmapSizeIndex = rtf.IndexOf("BitmapSize:", inkStart);
                if (bitmapSizeIndex != -1)
                {
                    bitmapSizeIndicatorLength = 31;
                    string s = rtf.Substring(bitmapSizeIndex + 11, 9);

                    if (!Int32.TryParse(s, out bitmapWidth))
                        bitmapWidth = 0;

                    s = rtf.Substring(bitmapSizeIndex + 21, 9);
                    if (!Int32.TryParse(s, out bitmapHeight))
                        bitmapHeight = 0;

                    bitmapSize = new Size(bitmapWidth, bitmapHeight);
                }
            }
            int inkdata_start = inkStart + (graphicNoteUid == Guid.Empty ? 10 : 10 + 20 * 2 + 12) +
                                //10 (InkStream) + 20(Guid) * 2(asii encoding) + 12 ("GraphicNote:) 
                                bitmapSizeIndicatorLength;
            // The ink runs to the next backslash after the marker; a NUL is appended before ASCII
            // encoding, so inkdata is one byte longer than the ink text.
            int inkdata_length = rtf.IndexOf('\\', inkStart) - inkdata_start;
            string s2 = rtf.Substring(inkdata_start, inkdata_length) + "\0";

            inkdata = Encoding.ASCII.GetBytes(s2);
            return true;
        }

        /// <summary>
        /// Returns the input unchanged when no ink is found, and otherwise the text with ink and
        /// pictures removed; the uid is passed through to the caller.
        /// </summary>
        public static string FactorInk(string s, out Guid graphicNoteUid)
        {
            byte[] inkdata;
            string rtfWithoutImage;
            if (!GetInkFromRtf(s, out inkdata, out graphicNoteUid, out rtfWithoutImage))
            {
                return s;
            }
            return rtfWithoutImage;
        }

        public static string Rtf2Text(string s)
        {
            Guid guid;
            // Null gives an empty string, and text that does not start with the RTF header is
            // returned as it is; only RTF goes through the RichTextBox.
            if (s != null)
            {
                if (s.StartsWith(@"{\rtf1\"))
                {
                    using (RichTextBox rtb = new RichTextBox())
                    {
                        // if there are ink from Bamboo, get text other than ink
                        rtb.Rtf = FactorInk(s, out guid);

                        return rtb.Text;
                    }
                }

                return s;
            }

            return string.Empty;
        }

        public static string Rtf2html(string s)
        {
            if (s == null)
            {
                return string.Empty;
            }
            if (s.StartsWith(@"{\rtf1\"))
            {

                // avoid error with non-empty string yet only with spaces 
                if (RTF.Rtf2Text(s).Trim() != "")
                {
                    // Ink is stripped only when the marker is present, which keeps the ink
                    // characters out of the HTML.
                    bool containsInk = ((s).IndexOf("InkStream:") == -1) ? false : true;
                    TranscribeRtf rtfToHtml = new TranscribeRtf(s, containsInk);
                    return rtfToHtml.transcribe();
                }

                return string.Empty;
            }
            else
            {
                // Plain text is encoded so its characters show literally in HTML.
                return WebUtility.HtmlEncode(s);
            }
        }

        public static string HtmlEncode(string s)
        {
            // If string contains Ink, its entirety will be encoded
            return WebUtility.HtmlEncode(s);
        }

        public static string GetRtfText(string s)
        {
            if ((s == null) || (s == ""))
                return "";

            int ink = s.IndexOf("InkStream:");
            if (ink == -1)
                return s;

            // Scans back from the marker for \v; reaching index 0 counts as not found and returns
            // the input unchanged, even when \v is at the very start.
            int pos = ink;
            for (; pos > 0; pos--)
            {
                if (s.Substring(pos, 2) == "\\v")
                    break;
            }

            if (pos == 0)
                return s;

            int pensStart = s.IndexOf("{\\pict\\wmetafile8", ink);
            int pensEnd = pensStart == -1 ? s.Length : s.IndexOf("}", pensStart);

            // Keeps the text before \v and resumes at the closing brace of the first picture after
            // the marker.
            string sText = s.Substring(0, pos);
            sText += s.Substring(pensEnd, s.Length - pensEnd);

            return sText;
        }


        public static string GetRtfInk(string s)
        {
            // Returns only the characters between InkStream: and the next backslash, without
            // skipping a uid or bitmap-size block and without the NUL that GetInkFromRtf adds.
            int ink = s.IndexOf("InkStream:");
            if (ink == -1)
                return "";

            int pos = ink;
            for (; pos > 0; pos--)
            {
                if (s.Substring(pos, 2) == "\\v")
                    break;
            }

            if (pos == 0)
                return "";

            int endStroke = s.IndexOf('\\', ink);
            int inkLength = endStroke - ink - 10;
            string sInk = s.Substring(ink + 10, inkLength);

            return sInk;
        }

        public static string RtfInk2Text(string strRtf)
        {
            string strText = string.Empty;
            int ink = strRtf.IndexOf("InkStream:");
            if (ink == -1)
            {
                strText = strRtf;
            }
            else
            {
                // Cuts the ink the same way as GetRtfText, but without its index-0 check, then
                // converts what is left to plain text.
                int pos = ink;
                for (; pos > 0; pos--)
                {
                    if (strRtf.Substring(pos, 2) == "\\v")
                        break;
                }
                int pensStart = strRtf.IndexOf("{\\pict\\wmetafile8", ink);
                int pensEnd = pensStart == -1 ? strRtf.Length : strRtf.IndexOf("}", pensStart);

                strText = strRtf.Substring(0, pos);
                strText += strRtf.Substring(pensEnd, strRtf.Length - pensEnd);
            }

            return RTF.Rtf2Text(strText);
        }

        public static string Text2Rtf(string s)
        {
            // Round-trips plain text through the control to get the RTF it generates for that
            // text.
            using (RichTextBox rtb = new RichTextBox())
            {
                rtb.Text = s;
                return rtb.Rtf;
            }
        }

        public static string AppendRtfOrText(string s1, string s2)
        {
            string rettmp = string.Empty;
            // If either side is empty the other is returned as it is, and two plain strings are
            // joined with CRLF. When either side is RTF, any plain side is converted with Text2Rtf
            // and the second is merged in as a new paragraph.
            if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2))
            {
                rettmp = string.Empty;
            }
            else if (!string.IsNullOrEmpty(s1) && !string.IsNullOrEmpty(s2))
            {

                if (s1.StartsWith(@"{\rtf1\") && s2.StartsWith(@"{\rtf1\"))
                {
                    rettmp = MergeRtf2ndStringNewParagraph(s1, s2);
                }
                else if (s1.StartsWith(@"{\rtf1\"))
                {
                    string s = RTF.Text2Rtf(s2);
                    rettmp = MergeRtf2ndStringNewParagraph(s1, s);
                }
                else if (s2.StartsWith(@"{\rtf1\"))
                {
                    string s = RTF.Text2Rtf(s1);
                    rettmp = MergeRtf2ndStringNewParagraph(s, s2);
                }
                else
                {
                    rettmp = s1 + "\r\n" + s2;
                }
            }
            else if (string.IsNullOrEmpty(s1))
            {
                rettmp = s2;
            }
            else if (string.IsNullOrEmpty(s2))
            {
                rettmp = s1;
            }
            return rettmp;
        }

        public static string AppendTextToRtf(string s1, string s2)
        {
            // s2 is appended as plain text to the end of s1, which is loaded as RTF or as plain
            // text depending on its header; an empty s1 gives s2 alone as RTF, and no separator is
            // added in either case.
            using (RichTextBox rtb = new RichTextBox())
            {
                if (string.IsNullOrEmpty(s1))
                {
                    rtb.Text = s2;
                    return rtb.Rtf;
                }
                else
                {
                    if (s1.StartsWith(@"{\rtf1\"))
                        rtb.Rtf = s1;
                    else
                        rtb.Text = s1;

                    rtb.SelectionStart = rtb.Text.Length + 1;
                    rtb.SelectionLength = 0;
                    rtb.AppendText(s2);
                    return rtb.Rtf;
                }
            }
        }

        public static string MergeRtf(string s1, string s2)
        {
            // Copies all of s2 through the clipboard and pastes it at the end of s1, so s2 keeps
            // its formatting; whatever the clipboard held before is replaced.
            using (RichTextBox rtb = new RichTextBox())
            {
                // to add s2 to s1, store rtf s2 in rtb using the rtf property
                rtb.Rtf = s2;

                // select all text and store them in the clipboard
                rtb.SelectionStart = 0;
                rtb.SelectionLength = rtb.Text.Length;
                rtb.Copy();


                // retrieve s1 using the rtf property
                rtb.Rtf = s1;

                // select end of text and paste rtf text from clipboard
                rtb.SelectionStart = rtb.Text.Length + 1;
                rtb.SelectionLength = 0;
                rtb.Paste();

                return rtb.Rtf;
            }
        }

        // this method appends new text, which will be inserted as a new paragraph unless the rtf is an empty string
        public static string AppendNewParagraph(string rtf, string newParagraph)
        {
            // The line break is added even when rtf is null or empty, so the result then begins
            // with an empty line.
            using (RichTextBox rtb = new RichTextBox())
            {
                if (!string.IsNullOrEmpty(rtf))
                {
                    rtb.Rtf = rtf;
                    rtb.SelectionStart = rtb.Text.Length + 1;
                    rtb.SelectionLength = rtb.Text.Length;
                }
                rtb.AppendText(Environment.NewLine);
                rtb.AppendText(newParagraph);

                return rtb.Rtf;
            }
        }

        public static string AppendNewParagraphWithoutNewLineAtBeginning(string rtf, string newParagraph)
        {
            using (RichTextBox rtb = new RichTextBox())
            {
                if (!string.IsNullOrEmpty(rtf))
                {
                    rtb.Rtf = rtf;
                    rtb.SelectionStart = rtb.Text.Length + 1;
                    rtb.SelectionLength = rtb.Text.Length;
                }
                // Only existing non-empty text gets a line break first, so an empty rtf yields
                // just the new paragraph.
                if (rtb.Text.Length > 0)
                {
                    rtb.AppendText(Environment.NewLine);
                }
                rtb.AppendText(newParagraph);

                return rtb.Rtf;
            }
        }

        public static string MergeRtf2ndStringNewParagraph(string s1, string s2)
        {
            using (RichTextBox rtb = new RichTextBox())
            {
                // to add s2 to s1, store rtf s2 in rtb using the rtf property
                rtb.Rtf = s2;

                // select all text and store them in the clipboard
                rtb.SelectionStart = 0;
                rtb.SelectionLength = rtb.Text.Length;
                rtb.Copy();


                // retrieve s1 using the rtf property
                rtb.Rtf = s1;

                // select end of text and paste rtf text from clipboard
                rtb.SelectionStart = rtb.Text.Length + 1;
                rtb.SelectionLength = 0;
                // Unlike MergeRtf, a line break goes in before the paste, so s2 starts a new
                // paragraph.
                rtb.AppendText(Environment.NewLine);
                rtb.SelectionStart = rtb.Text.Length + 1;
                rtb.SelectionLength = 0;
                rtb.Paste();

                return rtb.Rtf;
            }
        }

        public static bool isRtfInk(string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;

            // A marker at index 0 is not counted, because the check is greater than zero.
            return s.IndexOf("InkStream:") > 0;
        }

        public static bool IsRtf(string s)
        {
            // Unlike isRtfInk, there is no null check here.
            return (s.StartsWith(@"{\rtf1\"));
        }


        public static string RemoveMetaFile8(string rtf)
        {
            if (string.IsNullOrEmpty(rtf)) return rtf;

            string rettmp = rtf;
            // Removes only the first picture, from its opening brace up to but not including the
            // next closing brace; callers loop to remove them all.
            int imagePlaceholder = rtf.IndexOf("{\\pict\\wmetafile8", 0);

            if (imagePlaceholder != -1)
            {
                int endImagePlaceholder = rtf.IndexOf("}", imagePlaceholder);

                rettmp = rtf.Substring(0, imagePlaceholder);
                rettmp += rtf.Substring(endImagePlaceholder, rtf.Length - endImagePlaceholder);
            }
            return rettmp;
        }
    }
}
