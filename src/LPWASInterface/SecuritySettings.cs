/*
 * Loads and saves the key endpoint's allowed addresses and password as XML in the site's
 * pagecontent folder. ReadConfiguration fills the one WebsiteActivationSettings instance that
 * WebsiteActivation exposes, and leaves it unchanged when no file exists. WriteConfiguration saves
 * that instance back. Both log failures and return false instead of throwing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Xml.Linq;
using log4net;

namespace LPWASInterface
{
	/// <summary>
	/// Settings of the public key endpoint (keygenerator.aspx): the addresses allowed to call it
	/// and its password, kept in pagecontent/SecuritySettings.xml under the site.
	/// </summary>
	public class SecuritySettings
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public class WebsiteActivationSettings
		{
			public string RestrictedIPAddresses = "";
			public string Password = "";
		}

		private WebsiteActivationSettings wasWebsiteActivation = new WebsiteActivationSettings();

		public WebsiteActivationSettings WebsiteActivation
		{
			get { return wasWebsiteActivation; }
		}

		private static string FilePath
		{
			get { return Path.Combine(Path.Combine(HttpRuntime.AppDomainAppPath, "pagecontent"), "SecuritySettings.xml"); }
		}

		/// <summary>
		/// Reads the settings; without a file nothing is restricted yet.
		/// </summary>
		public bool ReadConfiguration()
		{
			try
			{
				if (File.Exists(FilePath))
				{
					// A file without a WebsiteActivation element makes wa null, so the next line
					// throws and the method returns false.
					XElement wa = XDocument.Load(FilePath).Root.Element("WebsiteActivation");
					// A missing child element casts to null, which becomes an empty string.
					wasWebsiteActivation.RestrictedIPAddresses = (string)wa.Element("RestrictedIPAddresses") ?? "";
					wasWebsiteActivation.Password = (string)wa.Element("Password") ?? "";
				}
				return true;
			}
			catch (Exception ex)
			{
				log.Error("SecuritySettings.ReadConfiguration: ", ex);
				return false;
			}
		}

		public bool WriteConfiguration()
		{
			try
			{
				// Creates pagecontent if it is missing, so Save has a folder to write into.
				Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
				new XDocument(new XElement("SecuritySettings",
					new XElement("WebsiteActivation",
						new XElement("RestrictedIPAddresses", wasWebsiteActivation.RestrictedIPAddresses),
						new XElement("Password", wasWebsiteActivation.Password)))).Save(FilePath);
				return true;
			}
			catch (Exception ex)
			{
				log.Error("SecuritySettings.WriteConfiguration: ", ex);
				return false;
			}
		}
	}
}
