/*
 * Settings for the security provider: port, provider type name, timeout and domain. The XML
 * constructor reads each setting from an attribute of the config node and substitutes a default
 * when the attribute is missing or empty.
 */
using System;
using System.Xml;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Context
{
	public class SecurityContext : IContext
	{
		public SecurityContext()
		{
		}
		public SecurityContext(XmlNode config)
		{
			// The node must be an XmlElement; otherwise element is null and the first GetAttribute
			// call throws NullReferenceException.
			XmlElement element = config as XmlElement;
			string value = element.GetAttribute("Port");
			// A non-numeric attribute makes Convert.ToInt32 throw FormatException; only a missing
			// or empty value falls back to the default.
			this.Port = string.IsNullOrEmpty(value) ? 2520 : Convert.ToInt32(value);
			value = element.GetAttribute("ProviderAQN");
			this.SecurityProviderAQN = string.IsNullOrEmpty(value) ? "cyviRix.Framework.Security.cyviRixSecurityProviderAD" : value;
			value = element.GetAttribute("Timeout");
			this.Timeout = string.IsNullOrEmpty(value) ? 240 : Convert.ToInt32(value);
			value = element.GetAttribute("Domain");
			this.Domain = string.IsNullOrEmpty(value) ? "" : value;
		}

		protected int _port;
		protected string _SecurityProviderAQN;
		protected int _timeout;
		protected string _domain;

		public int Port
		{
			get { return _port; }
			set { _port = value; }
		}
		public string SecurityProviderAQN
		{
			get { return _SecurityProviderAQN; }
			set { _SecurityProviderAQN = value; }
		}
		public int Timeout
		{
			get { return _timeout; }
			set { _timeout = value; }
		}
		public string Domain
		{
			get { return _domain; }
			set { _domain = value; }
		}
	}
}
