/*
 * Wraps XML writing: elements, attributes, text and raw output, plus a string Value property.
 */
namespace cyviRix.Framework.Interfaces
{
    public interface IXmlWriterStream
    {
        void WriteRaw(string data);
        void WriteString(string text);
        void WriteStartElement(string localName);
        void WriteEndElement();
        void WriteAttributeString(string localName, string value);
        string Value { get; }
    }
}
