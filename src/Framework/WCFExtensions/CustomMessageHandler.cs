/*
 * Compresses outgoing message bodies with GZip and decompresses incoming ones. The two sides agree
 * through a "GZip" header, with an empty namespace, that carries the uncompressed size in bytes.
 * Settings come from appSettings: "WCFCompression" set to true turns on custom compression, set to
 * "native" it makes SetWCFCompression switch the binary encoder to GZip, and
 * "WCFCompressionLogging" turns on trace lines. CustomMessageInspector calls RecvMessage for
 * requests and SendMessage for replies. When a process other than the app server receives a
 * compressed message, DoCompression is turned on, so its later sends are compressed.
 */
using System;
using System.Linq;

using System.Configuration;

using System.Diagnostics;

using System.IO;
using System.IO.Compression;

using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Configuration;
using System.ServiceModel;


using System.Xml;

namespace Framework.WCFExtensions
{
    public static class CustomMessageHandler
    {
        static public string CompressionType { get; private set; }
        static public bool DoCompression { get; private set; }
        /// <summary>
        /// This field initializer runs before the body of the static constructor, so the
        /// constructor can already test it. The comparison ignores case.
        /// </summary>
        static public bool doCompressLogging = (string.Compare(ConfigurationManager.AppSettings["WCFCompressionLogging"], bool.TrueString, true) == 0) ? true : false;

        static private bool iamAppServer;
        
        static CustomMessageHandler()
        {
            // Only "true", in any case, turns this on. The value "native" leaves custom
            // compression off.
            DoCompression = (string.Compare(ConfigurationManager.AppSettings["WCFCompression"], bool.TrueString, true) == 0) ? true : false;
            CompressionType = DoCompression ? "Custom On" : "Off";
            // Compares the AppDomain's friendly name with a fixed executable name, ignoring case.
            // The result is only read in RecvMessage.
            iamAppServer = (string.Compare(AppDomain.CurrentDomain.FriendlyName, "PRMAppserver.exe", true) == 0) ? true : false;

            if (doCompressLogging)
            {
                Trace.WriteLine(string.Format("{0,21} ** WCFCompression:{1} AppServer:{2}", DateTime.Now, DoCompression.ToString(), iamAppServer.ToString()));
            }
        }
        
        /// <summary>
        /// Acts only when the setting is "native". The endpoint's binding is rebuilt as a
        /// CustomBinding, and GZip is set on its binary encoder if there is one. The binding is
        /// replaced even when there is no binary encoder.
        /// </summary>
        static public void SetWCFCompression(ServiceEndpoint endpoint)
        {
            
            if (string.Compare(ConfigurationManager.AppSettings["WCFCompression"], "native", true) == 0)
            {
                // SetWCFCompressionNative
                CompressionType = "Native WCF On";

                CustomBinding customBinding = new CustomBinding(endpoint.Binding);

                BindingElementCollection bindingElements;
                bindingElements = customBinding.Elements;

                if (bindingElements != null)
                {
                    BinaryMessageEncodingBindingElement configurerElement
                        = bindingElements.Find<BinaryMessageEncodingBindingElement>();

                    if (configurerElement != null)
                    {
                        configurerElement.CompressionFormat = CompressionFormat.GZip;

                        if (doCompressLogging)
                        {
                            Trace.WriteLine(string.Format("{0,12} Setting {1} - {2}", DateTime.Now, customBinding.GetType().FullName, configurerElement.GetType().Name));
                            Trace.WriteLine(string.Format("{0,12} Setting {1} - {2}", DateTime.Now, "Compression is: ", configurerElement.CompressionFormat));
                        }
                    }
                }

                endpoint.Binding = customBinding;
            }
        }

        static public void SendMessage(ref Message message)
        {
            try
            {
                // Faults, empty bodies and null messages pass through unchanged.
                if (message == null || message.IsFault || message.IsEmpty) return;
                
                bool dontUse = false;

                if (!DoCompression)
                    dontUse = true;

                // A message body can be read only once, so the logging path buffers a copy and
                // sends a new message made from that buffer. It logs the buffer size with "0" for
                // the compressed size.
                if (dontUse)
                {
                    if (doCompressLogging)
                    {
                        Stopwatch dont = Stopwatch.StartNew();
                        MessageBuffer mBuffer = message.CreateBufferedCopy(int.MaxValue);
                        message = mBuffer.CreateMessage();
                        Trace.WriteLine(string.Format("{0,21} {1,7} > {2,-7} {3,3}% {4,2} {5}", DateTime.Now, mBuffer.BufferSize.ToString("0"), "0", "00", dont.ElapsedMilliseconds.ToString("00"), message.Headers.Action.Substring(message.Headers.Action.LastIndexOf('/') + 1)));
                    }
                    return;
                }

                Stopwatch batch = Stopwatch.StartNew();
                
                byte[] bytesToCompress = null;
                // Only the body is written, as text XML. The headers are carried over separately
                // further down.
                using (MemoryStream mSource = new MemoryStream())
                {
                    XmlDictionaryWriter dWriter = XmlDictionaryWriter.CreateTextWriter(mSource);
                    message.WriteBodyContents(dWriter);
                    dWriter.Flush();
                   
                    bytesToCompress = mSource.ToArray();
                }

                BufferedStream bStream = null;
                XmlDictionaryReader xReaderAtGzipBodyContents = null;
                byte[] uByte = new byte[0];

                // Bodies of 500 bytes or less are not compressed at all. For example, a 400-byte
                // body leaves uByte empty and falls through to the else branch.
                if (bytesToCompress.Length > 500)
                {
                    using (MemoryStream cStream = new MemoryStream())
                    {
                        using (GZipStream gZipStream = new GZipStream(cStream, CompressionMode.Compress))
                        {
                            gZipStream.Write(bytesToCompress, 0, bytesToCompress.Length);
                            gZipStream.Flush();
                            gZipStream.Close();
                            uByte = cStream.ToArray();
                        }
                    }

                    // The compressed bytes become the base64 content of a single Binary element in
                    // the binary XML encoding. RecvMessage reads back this same element.
                    bStream = new BufferedStream(new MemoryStream());

                    XmlDictionaryWriter gZipContentWriter = XmlDictionaryWriter.CreateBinaryWriter(bStream);
                    gZipContentWriter.WriteStartElement("Binary");
                    gZipContentWriter.WriteBase64(uByte, 0, uByte.Length);
                    gZipContentWriter.WriteEndElement();
                    gZipContentWriter.Flush();

                    bStream.Position = 0;
                }

                // Compression is used only when it actually shrinks the body. For example, 2000
                // bytes compressed to 600 adds the header "GZip" = "2000" and logs a ratio of 30%.
                if (uByte.Length != 0 && uByte.Length < bytesToCompress.Length)
                {
                    message.Headers.Add(MessageHeader.CreateHeader("GZip", "", bytesToCompress.Length.ToString()));
                    xReaderAtGzipBodyContents = System.Xml.XmlDictionaryReader.CreateBinaryReader(bStream, XmlDictionaryReaderQuotas.Max);
                }
                else
                {
                    // uByte is reset so the log shows 0. The original text bytes become the new
                    // body, and no GZip header is added.
                    uByte = new byte[0];
                    // dumping Gzip compression.
                    bStream = new BufferedStream(new MemoryStream(bytesToCompress));
                    bStream.Position = 0;
                    xReaderAtGzipBodyContents = System.Xml.XmlDictionaryReader.CreateTextReader(bStream, XmlDictionaryReaderQuotas.Max);
                }

                // The action argument is null, but copying the headers carries the original Action
                // header over.
                Message compressMessage = Message.CreateMessage(message.Version, null, xReaderAtGzipBodyContents);
                compressMessage.Headers.CopyHeadersFrom(message.Headers);
                compressMessage.Properties.CopyProperties(message.Properties);

                message = compressMessage;

                if (doCompressLogging)
                {
                    Trace.WriteLine(string.Format("{0,21} {1,7} > {2,-7} {3,3}% {4,2} {5}", DateTime.Now, bytesToCompress.Length.ToString("0"), uByte.Length.ToString("0"), ((Double)uByte.Length / (Double)bytesToCompress.Length * 100d).ToString("00"), batch.ElapsedMilliseconds.ToString("00"), message.Headers.Action.Substring(message.Headers.Action.LastIndexOf('/') + 1)));
                }
            }
            catch (Exception ex)
            {
                // The failure is traced and then rethrown, so WCF still sees it.
                Trace.WriteLine(string.Format("{0}: {1}", DateTime.Now.ToString(), ex.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Decompresses a body only when the GZip header is present and its value parses as an
        /// integer. Any other message passes through as it is.
        /// </summary>
        static public void RecvMessage(ref Message message)
        {
            try
            {
                if (message == null || message.IsFault || message.IsEmpty) return;

                bool dontUse = false;
                int sizeUncompressed = 0;
                if (message.Headers.FindHeader("GZip", "") == -1)
                {
                    dontUse = true;
                }
                else if (!Int32.TryParse(message.Headers.GetHeader<string>(message.Headers.FindHeader("GZip", "")), out sizeUncompressed))
                {
                    dontUse = true;
                }

                if (dontUse)
                {
                    if (doCompressLogging)
                    {
                        Stopwatch dont = Stopwatch.StartNew();
                        MessageBuffer mBuffer = message.CreateBufferedCopy(int.MaxValue);
                        message = mBuffer.CreateMessage();
                        Trace.WriteLine(string.Format("{0,21} {1,7} < {2,-7} {3,3}% {4,2} {5}", DateTime.Now, mBuffer.BufferSize.ToString("0"), "0", "00", dont.ElapsedMilliseconds.ToString("00"), message.Headers.Action.Substring(message.Headers.Action.LastIndexOf('/') + 1)));
                    }
                    return;
                }

                // Once this is set to true it is never reset here, so all later SendMessage calls
                // in this process compress.
                if (!iamAppServer) // discovery / verifyMug
                    DoCompression = true;
                
                Stopwatch batch = Stopwatch.StartNew();
                
                XmlDictionaryReader xReaderAtGzipBodyContents = message.GetReaderAtBodyContents();

                // The body must be the Binary element written by SendMessage. If it isn't, the
                // reader throws, and the catch below traces the error and rethrows it.
                xReaderAtGzipBodyContents.ReadStartElement("Binary");

                byte[] gZipBytes = xReaderAtGzipBodyContents.ReadContentAsBase64();
                
                using (BufferedStream readStream = new BufferedStream(new MemoryStream(gZipBytes)))
                {
                    using (GZipStream gZipStream = new GZipStream(readStream, CompressionMode.Decompress))
                    {
                        BufferedStream bufferedStream = new BufferedStream(new MemoryStream());

                        int count = 0;
                        int bufferSize = 1024 * 4;
                        byte[] readBuffer = new byte[bufferSize];

                        // Reads in blocks of 4096 bytes. The header size caps the output: with a
                        // header of 1000, a first read of 1200 bytes throws. A header of 0 rejects
                        // any output, and a negative header rejects the first byte.
                        while (true)
                        {
                            int nbytes = gZipStream.Read(readBuffer, 0, bufferSize);
                            if (nbytes == 0) break;
                            if (nbytes > sizeUncompressed - count)
                            {
                                throw new InvalidDataException("Decompressed message body exceeds the size given in the GZip header.");
                            }
                            bufferedStream.Write(readBuffer, 0, nbytes);
                            count += nbytes;
                        }

                        gZipStream.Close();

                        // The stream is rewound so the parser starts at the first decompressed
                        // byte.
                        bufferedStream.Position = 0;

                        // Parsed as text XML, which matches the text writer SendMessage used
                        // before compressing.
                        var uncompressedReader = XmlReader.Create(bufferedStream);
                        Message uncompressedMessage = Message.CreateMessage(message.Version, null, uncompressedReader);
                        uncompressedMessage.Headers.CopyHeadersFrom(message.Headers);
                        uncompressedMessage.Properties.CopyProperties(message.Properties);

                        message = uncompressedMessage;

                        if (doCompressLogging)
                        {
                            Trace.WriteLine(string.Format("{0,21} {1,7} < {2,-7} {3,3}% {4,2} {5}", DateTime.Now, count.ToString("0"), gZipBytes.Length.ToString("0"), ((Double)gZipBytes.Length / (Double)count * 100d).ToString("00"), batch.ElapsedMilliseconds.ToString("00"), message.Headers.Action.Substring(message.Headers.Action.LastIndexOf('/') + 1)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("{0}: {1}", DateTime.Now.ToString(), ex.ToString()));
                throw;
            }
        }
    }
}
