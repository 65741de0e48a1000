// Stand-in for the Neodynamic BarcodeProfessional control, a commercial library that no registry
// serves. It keeps the members that the framework calls and hands the drawing on to the served
// ZXing.Net, which draws Code 39 (plain and extended), Code 93 and Code 128. ZXing.Net can't draw
// Code 11, Code 16K or Code 32: for those GetBarcodeImage throws NotSupportedException.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZXing;

namespace Neodynamic.WinControls.BarcodeProfessional
{
    public enum Symbology
    {
        Code11,
        Code128,
        Code16k,
        Code32,
        Code39,
        Code93
    }

    public class BarcodeProfessional : IDisposable
    {
        private const int Dpi = 96;

        public static string LicenseKey { get; set; }
        public static string LicenseOwner { get; set; }

        public Symbology Symbology { get; set; } = Symbology.Code128;
        public bool Extended { get; set; }
        public bool AddChecksum { get; set; }
        /// <summary>Bar height in inches.</summary>
        public float BarHeight { get; set; } = 1f;
        /// <summary>Quiet zone width in inches.</summary>
        public float QuietZoneWidth { get; set; } = 0.1f;
        public string Code { get; set; }

        public byte[] GetBarcodeImage(ImageFormat imageFormat)
        {
            BarcodeFormat format;
            switch (Symbology)
            {
                case Symbology.Code128: format = BarcodeFormat.CODE_128; break;
                case Symbology.Code39: format = BarcodeFormat.CODE_39; break;
                case Symbology.Code93: format = BarcodeFormat.CODE_93; break;
                default:
                    throw new NotSupportedException("The barcode stand-in (ZXing.Net) can't draw " + Symbology);
            }

            string code = Code ?? "";
            // ZXing.Net turns to Code 39 full-ASCII (extended) on its own when the code needs it.
            if (format == BarcodeFormat.CODE_39 && AddChecksum)
                code += Code39CheckCharacter(code);
            var matrix = new MultiFormatWriter().encode(code, format, 0, Math.Max(1, (int)(BarHeight * Dpi)));
            int quiet = (int)(QuietZoneWidth * Dpi);

            using (var bitmap = new Bitmap(matrix.Width + 2 * quiet, matrix.Height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                for (int x = 0; x < matrix.Width; x++)
                    if (matrix[x, 0])
                        graphics.FillRectangle(Brushes.Black, x + quiet, 0, 1, matrix.Height);
                bitmap.Save(stream, imageFormat);
                return stream.ToArray();
            }
        }

        /// <summary>The modulo 43 check character of Code 39.</summary>
        private static char Code39CheckCharacter(string code)
        {
            const string alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
            int sum = 0;
            foreach (char c in code)
                sum += Math.Max(0, alphabet.IndexOf(c));
            return alphabet[sum % 43];
        }

        public void Dispose()
        {
        }
    }
}
