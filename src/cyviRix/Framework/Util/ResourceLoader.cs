using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Drawing;

namespace cyviRix.Framework.Util
{
	public static class ResourceLoader
	{
        private static Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();
        private static object lockObject = new object();


		public static Stream GetProductResource(string resourceName)
		{
            Assembly thisAssembly = EnvironmentLib.GetAssembly("ProductResources.dll");
    
            Stream resourceStream = thisAssembly.GetManifestResourceStream("ProductResources." + resourceName);

            if (resourceStream == null)
            {
                throw new ApplicationException("The embedded resource called " + resourceName + " could not be loaded.");
            }

            return resourceStream;
		}


        /// <summary>
        /// Returns a string for a resource name in the format of name/storename, e.g. UoM/Gram, which will process the 
        /// embedded xml file for the product resources.
        /// </summary>
        public static string GetProductString(string resourceName)
        {
            Assembly thisAssembly = EnvironmentLib.GetAssembly("ProductResources.dll");

            using (Stream resourceStream = thisAssembly.GetManifestResourceStream("ProductResources.ProductStrings.xml"))
            {              
                string resourceValue = null;

                if (resourceStream == null)
                {
                    throw new ApplicationException("The embedded resource called 'ProductResources.ProductString.xml' could not be loaded.");
                }

                // if we have a compound attribute (name/description) strip off the description 
                int pos = resourceName.IndexOf(",");
                if (pos > 0)
                    resourceName = resourceName.Substring(0, pos);

                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(resourceStream);

                XmlElement xmlel = xmldoc.SelectSingleNode("Root/" + resourceName) as XmlElement;
                if (xmlel != null)
                    resourceValue = xmlel.GetAttribute("value");

                return resourceValue;
            }
        }

		/// <summary>
		/// GetEmbeddedResource
		/// </summary>
		public static Stream GetEmbeddedResource(Type type, string resourceName)
		{
			// Get the Assembly that the resource object resides in
			Assembly thisAssembly = Assembly.GetAssembly(type);

            var names = thisAssembly.GetManifestResourceNames();

            Stream resourceStream = thisAssembly.GetManifestResourceStream(resourceName);
            // special case that match just on the end
            if (resourceStream == null)
            {
                foreach (var chkName in names)
                {
                    if (chkName.Length >= resourceName.Length &&
                        chkName.Substring(chkName.Length - resourceName.Length) == resourceName)
                    {
                        resourceName = chkName;
                        break;
                    }
                }
            }

            if (resourceStream == null)
                resourceStream = thisAssembly.GetManifestResourceStream(resourceName);
			if (resourceStream == null)
			{
                throw new ApplicationException("The embedded resource called " + resourceName + " could not be loaded.");
			}

			return resourceStream;
		}

        /// <summary>
        /// GetEmbeddedResourceImage
        /// This is specifically used for images that may be png's with transparent background.  Those image types 
        /// will be transformed to true transparent colored images. The resource should be an embedded resource.
        /// </summary>
        public static Bitmap GetEmbeddedResourceImage(string resourceName, string assemblyName, bool cacheImage = true)
        {
            // compound key, just in case the same resource file is in multiple assemblies
            string compoundKey = resourceName + ", " + assemblyName;
            lock (lockObject)
            {
                if (images.ContainsKey(compoundKey))
                {
                    return images[compoundKey];
                }
            }

            // Get the embedded image first
            using (Stream normalStream = GetEmbeddedResource(resourceName, assemblyName))

            // In the case of png's, if they have transparency (the replace color is transparent), we need
            // to bring back the color into the image otherwise it will appear black.
            using (Bitmap originalBmp = new Bitmap(normalStream))
            {                
                Bitmap newBmp = new Bitmap(originalBmp.Width, originalBmp.Height);
                for (int w = 0; w < originalBmp.Width; w++)
                {
                    for (int h = 0; h < originalBmp.Height; h++)
                    {
                        int a = Convert.ToInt32(originalBmp.GetPixel(w, h).A);
                        int r = Convert.ToInt32(originalBmp.GetPixel(w, h).R);
                        int g = Convert.ToInt32(originalBmp.GetPixel(w, h).G);
                        int b = Convert.ToInt32(originalBmp.GetPixel(w, h).B);
                        newBmp.SetPixel(w, h, Color.FromArgb(a, r, g, b));
                    }
                }

                lock (lockObject)
                {
                    if (cacheImage)
                        images[compoundKey] = newBmp;
                    return newBmp;
                }
            }            
        }

        /// <summary>
        /// GetEmbeddedXmlDocument
        /// </summary>
        /// <param name="type">The assembly type in which the embedded resource is defined</param>
		public static XmlDocument GetEmbeddedXmlDocument(Type type, string resourceName)
		{
			XmlDocument xmlDocument = new XmlDocument();
			using(Stream stream = GetEmbeddedResource(type, resourceName))
			{
				xmlDocument.Load(stream);
			}
			return xmlDocument;

		}

        /// <summary>
        /// GetEmbeddedString
        /// </summary>
        /// <param name="type">The assembly type in which the embedded resource is defined</param>
		public static string GetEmbeddedString(Type type, string resourceName)
		{
			using(Stream stream = GetEmbeddedResource(type, resourceName))
			{
				byte[] bytes = new byte[stream.Length];
				stream.Read(bytes, 0, bytes.Length);
				return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
			}

		}

        public static Assembly GetLoadedAssembly(string assemblyName)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly t in assemblies)
                if (t.GetName().Name == assemblyName)
                {
                    return t;
                }
            return null;
        }

        /// <summary>
        /// Gets an embedded resource based on the assembly name.
        /// </summary>
        public static Stream GetEmbeddedResource(string resourceName, string assemblyName)
        {
            Assembly assembly = GetLoadedAssembly(assemblyName);
          
            if (assembly == null) throw new ApplicationException("Could not load the assembly " + assemblyName);
              
            Stream resourceStream = assembly.GetManifestResourceStream(resourceName);
            
            if (resourceStream == null)
                throw new ApplicationException("The embedded resource called " + resourceName + " could not be loaded from assembly" + assemblyName);
            
            return resourceStream;
        }

	}
}
