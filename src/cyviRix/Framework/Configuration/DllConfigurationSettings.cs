using System.Collections.Specialized;
using System.IO;
using System.Xml;

namespace cyviRix.Framework.Configuration
{
    /// <summary>
    /// Reads settings of a library from its own configuration file rather than the application's.
    /// </summary>
    public static class DllConfigurationSettings
    {
        /// <summary>
        /// The &lt;add key="" value=""/&gt; entries of the named section of the given configuration file;
        /// empty when the file or the section is missing.
        /// </summary>
        public static NameValueCollection MyAppSettings(string file, string section)
        {
            NameValueCollection values = new NameValueCollection();
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return values;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlNode sectionNode = doc.DocumentElement.SelectSingleNode(section) ?? doc.SelectSingleNode("//" + section);
            if (sectionNode == null)
            {
                return values;
            }
            foreach (XmlNode node in sectionNode.SelectNodes("add"))
            {
                XmlElement add = (XmlElement)node;
                values[add.GetAttribute("key")] = add.GetAttribute("value");
            }
            return values;
        }
    }
}
