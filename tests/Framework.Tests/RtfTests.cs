/*
 * Checks the RTF helpers: plain text to RTF and back, appending text, cutting embedded ink out of
 * a note, converting RTF to HTML, and the token stream that RtfReader feeds to an SARParser
 * subclass.
 */
using System;
using System.Collections.Generic;
using System.Text;
using cyviRix.Framework.RTF;
using Xunit;

namespace Framework.Tests
{
    public class RtfTests
    {
        // A note with pen ink: hidden text with the ink after InkStream:, then its placeholder picture.
        const string InkNote = @"{\rtf1\ansi\deff0{\fonttbl{\f0\fnil Arial;}}\pard Note text{\v InkStream:QUJD\v0}{\pict\wmetafile8\picw100\pich100 0100}\par}";

        [Fact]
        public void J20_TextRoundTripAppendAndInkCut()
        {
            string rtf = RTF.Text2Rtf("Hello world");
            Assert.True(RTF.IsRtf(rtf));
            // TrimEnd ignores any trailing whitespace the round trip adds.
            Assert.Equal("Hello world", RTF.Rtf2Text(rtf).TrimEnd());

            string both = RTF.AppendRtfOrText(rtf, "second line");
            // Appended text becomes a new line. Splitting on both CR and LF and dropping empty
            // entries makes the check independent of the line-end form.
            Assert.Equal(new[] { "Hello world", "second line" },
                RTF.Rtf2Text(both).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

            // Returns true when ink is found and gives the ink bytes, a uid and the RTF without
            // the ink; here the uid is empty.
            Assert.True(RTF.GetInkFromRtf(InkNote, out byte[] ink, out Guid uid, out string withoutInk));
            // The ink bytes end with a zero byte, which the expected string includes.
            Assert.Equal("QUJD\0", Encoding.ASCII.GetString(ink));
            Assert.Equal(Guid.Empty, uid);
            Assert.Equal("Note text", RTF.Rtf2Text(withoutInk).TrimEnd());
        }

        [Fact]
        public void J21_Rtf2htmlGivesFormattedHtml()
        {
            // font numbers as word processors write them, with gaps: \f2 is the table's second entry
            string rtf = @"{\rtf1\ansi\deff0{\fonttbl{\f0\fnil Arial;}{\f2\fswiss Courier;}}{\colortbl ;\red255\green0\blue0;}" +
                         @"\viewkind4\pard\f2\fs24\cf1\b\i\ul Hi\ulnone\b0\i0  there\par}";
            Assert.Equal("<font face='Arial' size='10' color='#000000'>" +
                         "<font face='Courier' size='3' color='#FF0000'><b><i><u>Hi</u></i></b></font>" +
                         "<font face='Courier' size='3' color='#FF0000'> there</font><br/></font>",
                RTF.Rtf2html(rtf));
        }

        [Fact]
        public void J21_Rtf2htmlLeavesInkOut()
        {
            // The hidden ink text and its placeholder picture are left out of the HTML, while the
            // visible text stays.
            string html = RTF.Rtf2html(InkNote);
            Assert.Contains(">Note text<", html);
            Assert.DoesNotContain("QUJD", html);
        }

        /// <summary>
        /// Records each parser callback as a short string: braces for groups, then "k:" for
        /// keywords, "c:" for controls and "t:" for text, with the parameter appended when there is
        /// one.
        /// </summary>
        class TokenList : SARParser
        {
            public readonly List<string> Tokens = new List<string>();
            public override void StartRtfDocument() { }
            public override void EndRtfDocument() { }
            public override void StartRtfGroup() { Tokens.Add("{"); }
            public override void EndRtfGroup() { Tokens.Add("}"); }
            public override void RtfKeyword(string key, bool hasParam, int param) { Tokens.Add("k:" + key + (hasParam ? param.ToString() : "")); }
            public override void RtfControl(string key, bool hasParam, int param) { Tokens.Add("c:" + key + (hasParam ? param.ToString() : "")); }
            public override void RtfText(string text) { Tokens.Add("t:" + text); }
        }

        [Fact]
        public void J21_RtfReaderTokens()
        {
            var parser = new TokenList();
            var reader = new RtfReader(parser);
            reader.LoadRtfText("{\\rtf1\\b Caf\\'e9\\li-360\r\n\\par  x\\{}");
            Assert.Equal(0, reader.Parse());
            // \'e9 arrives as control ' with parameter 233, and a negative parameter stays -360.
            // CR and LF are skipped. The single space after \par ends the keyword, so "  x"
            // becomes " x", and \{ is a control, not a group. Parse returns 0.
            Assert.Equal(new[] { "{", "k:rtf1", "k:b", "t:Caf", "c:'233", "k:li-360", "k:par", "t: x", "c:{", "}" }, parser.Tokens);
        }
    }
}
