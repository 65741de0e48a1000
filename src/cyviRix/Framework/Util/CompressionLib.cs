using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Util {
    /// <summary>
    /// This class contains routines to aid in data compression.
    /// </summary>
    public abstract class CompressionLib {
        public static byte[] CompressObject(object obj) {
            return CompressObject(obj, 9);
        }

        public static byte[] CompressObject(object obj, int compressionRatio) {
            return Compress(SerializationLib.Serialize(obj), compressionRatio);
        }

        public static object DecompressObject(byte[] objData) {
            return (objData != null) ? SerializationLib.Deserialize(Decompress(objData)) : null;
        }

        /// <summary>
        /// This function takes a byte array and compresses it using the SharpZipLib.Zip
        /// library.
        /// </summary>
        /// <param name="data" type="System.byte[]">An array of bytes to compress.</param>
        /// <returns type="System.byte[]">The compressed array of bytes.</returns>
        public static byte[] Compress(byte[] data) {
            using (var ms = new MemoryStream()) {
                Deflater compress = new Deflater(9, false);
                using (Stream strmZipStream = new DeflaterOutputStream(ms, compress)) {
                    strmZipStream.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        public static byte[] Compress(string strInput) {
            return Compress(Encoding.UTF8.GetBytes(strInput));
        }

        /// <summary>
        /// This function takes a byte array and compresses it using the SharpZipLib.Zip
        /// library using a custom compression ratio.
        /// </summary>
        /// <param name="bytData" type="System.byte[]">An array of bytes to compress.</param>
        /// <param name="ratio" type="System.int">The magnitude of the actual compression.</param>
        /// <returns type="System.byte[]">The compressed array of bytes.</returns>
        public static byte[] Compress(byte[] bytData, int ratio) {
            int compressionRatio = 9;
            if (ratio > 0) {
                compressionRatio = ratio;
            }
            using (MemoryStream ms = new MemoryStream()) {
                Deflater compress = new Deflater(compressionRatio, false);
                Stream s = new DeflaterOutputStream(ms, compress);
                s.Write(bytData, 0, bytData.Length);
                s.Close();
                byte[] compBytes = ms.ToArray();
                return compBytes;
            }
        }

        /// <summary>
        /// This function takes a byte array and decompresses it using the SharpZipLib.Zip
        /// library.  This function returns the decompressed array.
        /// </summary>
        /// <param name="bytInput" type="System.byte[]">An array of bytes to decompress.</param>
        /// <returns type="System.byte[]">The decompressed array of bytes.</returns>
        public static byte[] Decompress(byte[] bytInput) {
            using (MemoryStream ms = new MemoryStream(bytInput, 0, bytInput.Length)) {
                byte[] outBytes = null;
                using (Stream s = new InflaterInputStream(ms)) {
                    outBytes = ReadFullStream(s);
                }
                return outBytes;
            }
        }

        /// <summary>
        /// Reads the full stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        protected static byte[] ReadFullStream(Stream stream) {
            byte[] writeData = new byte[32768];
            using (MemoryStream mems = new MemoryStream()) {
                while (true) {
                    int len = stream.Read(writeData, 0, writeData.Length);
                    if (len <= 0) {
                        return mems.ToArray();
                    }
                    mems.Write(writeData, 0, len);
                }
            }
        }

        /// <summary>
        /// Compresses the streams.
        /// </summary>
        /// <param name="streams">The streams.</param>
        /// <returns></returns>
        public static byte[] CompressStreams(Stream[] streams) {
            ArrayList aryBufs = new ArrayList();
            foreach (Stream stream in streams) {
                if (stream != null) {
                    byte[] outBuffer = new byte[stream.Length];
                    stream.Position = 0;
                    stream.Read(outBuffer, 0, outBuffer.Length);
                    aryBufs.Add(outBuffer);
                }
            }
            return CompressStreams((byte[][])aryBufs.ToArray(typeof(byte[])));
        }

        /// <summary>
        /// Compresses the streams.
        /// </summary>
        /// <param name="buffers">The buffers.</param>
        /// <returns></returns>
        public static byte[] CompressStreams(byte[][] buffers) {
            Crc32 crc32 = new Crc32();
            using (MemoryStream ms = new MemoryStream()) {
                using (ZipOutputStream outputStream = new ZipOutputStream(ms)) {
                    outputStream.SetLevel(6);
                    byte[] zipBytes;
                    for (int i = 0; i < buffers.Length; ++i) {
                        byte[] currentBuffer = buffers[i];
                        ZipEntry entry = new ZipEntry("stream " + i);
                        entry.DateTime = DateTime.Now;
                        entry.Size = currentBuffer.Length;
                        crc32.Reset();
                        crc32.Update(currentBuffer);
                        entry.Crc = crc32.Value;
                        outputStream.PutNextEntry(entry);
                        outputStream.Write(currentBuffer, 0, currentBuffer.Length);
                        outputStream.CloseEntry();
                    }
                    outputStream.Finish();
                    zipBytes = new byte[(int)ms.Length];
                    ms.Position = 0;
                    ms.Read(zipBytes, 0, (int)ms.Length);
                    return zipBytes;
                }
            }
        }

        /// <summary>
        /// Decompresses the stream.
        /// </summary>
        /// <param name="zipbuffer">The zipbuffer.</param>
        /// <returns></returns>
        public static byte[][] DecompressStream(byte[] zipbuffer) {
            using (MemoryStream memStream = new MemoryStream(zipbuffer, 0, zipbuffer.Length)) {
                memStream.Position = 0;
                ZipInputStream zi = new ZipInputStream(memStream);
                ArrayList aryBuffs = new ArrayList();
                ZipEntry theEntry = zi.GetNextEntry();
                while (theEntry != null) {
                    byte[] data = new byte[theEntry.Size];
                    int size = 0;
                    while (true) {
                        int read = zi.Read(data, size, Math.Min(4096, data.Length - size));
                        if (read == 0) {
                            break;
                        }
                        size += read;
                    }
                    aryBuffs.Add(data);
                    theEntry = zi.GetNextEntry();
                }
                return (byte[][])aryBuffs.ToArray(typeof(byte[]));
            }
        }
    }

    /// <summary>
    /// Zip Compression Class
    /// </summary>
    /// <seealso cref="cyviRix.Framework.Interfaces.ICompression" />
    public class ZipCompression : ICompression {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZipCompression" /> class.
        /// </summary>
        public ZipCompression() {
        }

        /// <summary>
        /// Compresses the specified byte array
        /// </summary>
        /// <param name="data">
        /// The byte array to compress.
        /// </param>
        /// <returns>
        /// The compressed byte array.
        /// </returns>
        public byte[] Compress(byte[] data) {
            return CompressionLib.Compress(data);
        }

        /// <summary>
        /// Decompresses the specified byte array.
        /// </summary>
        /// <param name="data">
        /// The byte array to decompress.
        /// </param>
        /// <returns>
        /// The decompressed byte array.
        /// </returns>
        public byte[] Decompress(byte[] data) {
            return CompressionLib.Decompress(data);
        }
    }

    /// <summary>
    /// This class contains routines to aid in JPEG compression.
    /// </summary>
    public abstract class JEPGCompressionLib {
        /// <summary>
        /// Compresses the specified byte array using the default compression ratio.
        /// </summary>
        /// <param name="data">
        /// The byte array to compress.
        /// </param>
        /// <returns>
        /// The compressed byte array.
        /// </returns>
        public byte[] Compress(byte[] data) {
            return Compress(data, 0);
        }

        /// <summary>
        /// Decompresses the specified byte array.
        /// </summary>
        /// <param name="data">
        /// The byte array to decompress.
        /// </param>
        /// <returns>
        /// The decompressed byte array.
        /// </returns>
        public byte[] Decompress(byte[] data) {
            return data;
        }

        /// <summary>
        /// Compresses the specified byte array.
        /// </summary>
        /// <param name="bytData">
        /// The byte array to compress.
        /// </param>
        /// <param name="ratio">
        /// The ratio.
        /// </param>
        /// <returns>
        /// The compressed byte array.
        /// </returns>
        public static byte[] Compress(byte[] bytData, int ratio) {
            byte[] outBytes;
            using (var ms = new MemoryStream()) {
                using (var os = new MemoryStream()) {
                    ms.Write(bytData, 0, bytData.Length);
                    Bitmap map = new Bitmap(ms);
                    bool updatedHeight = false;
                    double maxWidth = 844;
                    double maxHeight = 1098;
                    double resizedWidth = 0.0;
                    double resizedHeight = 0.0;
                    // these come from the fact that we really want an 8.5 x 11
                    // image and we can shrink at most the longer side (11/1098)
                    double ratioMax = maxWidth / maxHeight;
                    double ratioReal = map.Width / (double)map.Height;
                    if (ratioMax <= ratioReal && map.Width > maxWidth) {
                        resizedWidth = maxWidth;
                        resizedHeight = maxWidth / ratioReal;
                        updatedHeight = true;
                    }
                    else if (ratioMax > ratioReal && map.Height > maxHeight) {
                        resizedHeight = maxHeight;
                        resizedWidth = maxHeight * ratioReal;
                        updatedHeight = true;
                    }
                    Bitmap resized;
                    if (updatedHeight) {
                        int newWidth = Convert.ToInt32(resizedWidth);
                        int newHeight = Convert.ToInt32(resizedHeight);
                        resized = ResizeImage(map, newWidth, newHeight);
                    }
                    else {
                        resized = ResizeImage(map, map.Width, map.Height);
                    }
                    map.Dispose();
                    for (int width = 0; width < resized.Width; width++) {
                        for (int height = 0; height < resized.Height; height++) {
                            Color pix = resized.GetPixel(width, height);
                            int c = (int)(pix.R * .30 + pix.G * .59 + pix.B * .11);
                            resized.SetPixel(width, height, Color.FromArgb(c, c, c));
                        }
                    }
                    resized.Save(os, ImageFormat.Jpeg);
                    resized.Dispose();
                    outBytes = os.ToArray();
                }
            }
            return outBytes;
        }

        /// <summary>
        /// Resizes the image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        private static Bitmap ResizeImage(Bitmap image, int width, int height) {
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap)) {
                g.DrawImage(image,
                            new Rectangle(0, 0, width, height),
                            new Rectangle(0, 0, image.Width, image.Height),
                            GraphicsUnit.Pixel);
            }
            return bitmap;
        }
    }

    /// <summary>
    /// JPEG Compression Class
    /// </summary>
    /// <seealso cref="cyviRix.Framework.Interfaces.ICompression" />
    public class JPEGCompression : ICompression {
        /// <summary>
        /// Initializes a new instance of the <see cref="JPEGCompression" /> class.
        /// </summary>
        public JPEGCompression() {
        }

        /// <summary>
        /// Compresses the specified byte array.
        /// </summary>
        /// <param name="data">
        /// The byte array to compress.
        /// </param>
        /// <returns>
        /// The compressed byte array.
        /// </returns>
        public byte[] Compress(byte[] data) {
            return JEPGCompressionLib.Compress(data, 0);
        }

        /// <summary>
        /// Decompresses the specified byte array.
        /// </summary>
        /// <param name="data">
        /// The byte array to decompress.
        /// </param>
        /// <returns>
        /// The decompressed byte array.
        /// </returns>
        public byte[] Decompress(byte[] data) {
            return data;
        }
    }
}
