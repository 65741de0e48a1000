/*
 * Holds one set of character formatting (font name, size, color, bold, italic, underline, strike)
 * that TranscribeRtf changes in place while walking a note and saves for each group.
 */
using System.Drawing;

namespace cyviRix.Framework.RTF
{
    public class PrmRtf
    {
        public bool _bold;
        public bool _italic;
        public bool _underline;
        public bool _strike;
        public string _font;
        public int _size;
        public Color color;

        public PrmRtf(string font, int size,Color col, bool bold, bool italic, bool underline, bool s)
        {
            _font = font;
            _size = size;
            color = col;
            _bold = bold;
            _italic = italic;
            _underline = underline;
            _strike = s;

        }
        
    }
}
