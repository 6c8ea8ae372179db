/*
 * Loads and saves the SMTP settings as an XML file under the application, with one child element
 * per public field. Failures to read or write are logged and reported as false. The fields keep
 * their defaults (empty strings, port -1) when the file or one of its elements is missing.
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
	/// The mail (SMTP) server settings, kept in pagecontent/EmailSettings.xml under the site.
	/// </summary>
	public class EmailSetting
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public string Server = "";
		public int Port = -1;
		public string Account = "";
		public string Password = "";
		public string Sender = "";

		private static string FilePath
		{
			get { return Path.Combine(Path.Combine(HttpRuntime.AppDomainAppPath, "pagecontent"), "EmailSettings.xml"); }
		}

		/// <summary>
		/// Reads the settings; without a file none are set yet.
		/// </summary>
		public bool ReadConfiguration()
		{
			try
			{
				if (File.Exists(FilePath))
				{
					XElement root = XDocument.Load(FilePath).Root;
					Server = (string)root.Element("Server") ?? "";
					// A missing Port element leaves -1. Port text that is not an integer throws,
					// and the method then returns false with Server already set from the file.
					Port = (int?)root.Element("Port") ?? -1;
					Account = (string)root.Element("Account") ?? "";
					Password = (string)root.Element("Password") ?? "";
					Sender = (string)root.Element("Sender") ?? "";
				}
				return true;
			}
			catch (Exception ex)
			{
				log.Error("EmailSetting.ReadConfiguration: ", ex);
				return false;
			}
		}

		public bool WriteConfiguration()
		{
			try
			{
				// The pagecontent folder is created first so the save also works on a new site; an
				// existing file is overwritten.
				Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
				new XDocument(new XElement("EmailSettings",
					new XElement("Server", Server),
					new XElement("Port", Port),
					new XElement("Account", Account),
					new XElement("Password", Password),
					new XElement("Sender", Sender))).Save(FilePath);
				return true;
			}
			catch (Exception ex)
			{
				log.Error("EmailSetting.WriteConfiguration: ", ex);
				return false;
			}
		}
	}
}
