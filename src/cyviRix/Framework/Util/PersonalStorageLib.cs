/*
 * Stores and loads per-user files in one folder under the roaming application data directory,
 * named by the product's short company string. Each public method first calls CheckcyviRixExists,
 * which reads BaseFolder and so fills the cached cyviRixDir. It then builds its path by plain
 * concatenation of that folder and the given file name. The read methods create a missing file
 * empty, so reading an absent file yields an empty result rather than an exception.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using cyviRix.Framework.Xml;

namespace cyviRix.Framework.Util
{
	public static class PersonalStorageLib
	{
        private static string cyviRixDir;
        public static string BaseFolder
        {
            get
            {
                // The folder is resolved once and cached; empty as well as null triggers
                // resolution, and the trailing separator lets callers append a file name directly.
                if (String.IsNullOrEmpty(cyviRixDir))
                {
                    cyviRixDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + ResourceLoader.GetProductString("CompanyNameShort") + Path.DirectorySeparatorChar;
                }
                return cyviRixDir;
            }
        }
		private static void CheckcyviRixExists()
		{
			// Reading BaseFolder here is what fills cyviRixDir, so this call has to come before
			// any method uses that field.
			if (Directory.Exists(BaseFolder))
				return;
			Directory.CreateDirectory(cyviRixDir); //recursively checks for parents
		}

		public static FileStream CreateFile(string fileName)
		{
			CheckcyviRixExists();
			// FileMode.Create truncates an existing file to zero length before it is handed back.
			return new FileStream(cyviRixDir + fileName, FileMode.Create, FileAccess.ReadWrite);
		}

		public static FileStream OpenFile(string fileName)
		{
			CheckcyviRixExists();
			return new FileStream(cyviRixDir + fileName, FileMode.OpenOrCreate, FileAccess.Read);
		}

		public static void SaveFile(string fileName, string content)
		{
			CheckcyviRixExists();
			using(FileStream fs = new FileStream(cyviRixDir + fileName, FileMode.Create, FileAccess.Write))
			{
                Byte[] e = Encoding.UTF8.GetBytes(content);
                fs.Write(e, 0, e.Length); 
			}
		}

		public static XmlDoc OpenXml(string fileName)
		{
			CheckcyviRixExists();
			XmlDocument doc = new XmlDocument();
			// OpenOrCreate creates an absent file; an empty file is not loaded, and the result
			// then wraps an XmlDocument with no root element.
			using(FileStream fs = new FileStream(cyviRixDir + fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
			{
				if(fs.Length > 0)
					doc.Load(fs);
				return new XmlDoc(doc);
			}
		}

		public static void SaveXml(string fileName, XmlDoc xml)
		{
			CheckcyviRixExists();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "    ";
			// Output uses four-space indentation with each attribute on its own line, and
			// XmlWriter.Create with a path overwrites any existing file.
			settings.NewLineOnAttributes = true;
            using (XmlWriter w = XmlWriter.Create(cyviRixDir + fileName, settings))
			    xml.XmlDocument.Save(w);
		}

        /// <summary>
        /// Reads a UTF-8 file into a string;
        /// </summary>
        public static string ReadFile(string fileName)
        {
            byte[] fileBytes = null;
            CheckcyviRixExists();
            using (FileStream fs = new FileStream(cyviRixDir + fileName, FileMode.OpenOrCreate, FileAccess.Read))
            {
                int total = (Int32)fs.Length;
                fileBytes = new Byte[total];
                int fullCount = 0;
                while (fullCount < total)
                {
                    // Read may return fewer bytes than asked, so the loop continues from fullCount
                    // until the full length is read or the stream reports no more data.
                    int byteCount = fs.Read(fileBytes, fullCount, total - fullCount);
                    if (byteCount == 0)
                        break;
                    fullCount += byteCount;
                }
            }
            if (fileBytes != null)
                return Encoding.UTF8.GetString(fileBytes);
            return null;
        }

	    public static void Delete(string fileName)
		{
			CheckcyviRixExists();

			//If the filename ends with *, we're dealing with wildcard delete
			if (fileName.EndsWith("*"))
			{
				// The name is used as the search pattern, so "log*" deletes every file in the
				// folder whose name starts with "log".
				string[] files = Directory.GetFiles(cyviRixDir, fileName);
				foreach (string file in files)
				{
					File.Delete(file);
				}
			}
			else //Filename doesn't end with wild card
				File.Delete(cyviRixDir + fileName);
		}
	}
}
