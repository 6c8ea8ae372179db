using System;
using System.Collections;
using System.Xml;

namespace LpWeb
{
	/// <summary>
	/// Keys the key generator wrote as XML:
	/// &lt;ALGOutput&gt;&lt;Key type="0" module="101" comment="..."&gt;KEY&lt;/Key&gt;...&lt;/ALGOutput&gt;
	/// with type one of LPWebConstants.KEYTYPE_*.
	/// </summary>
	public class ALGkeys
	{
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private ArrayList alKeys     = new ArrayList();
		private ArrayList alKeyTypes = new ArrayList();
		private ArrayList alComments = new ArrayList();

		public ALGkeys()
		{
		}

		/// <summary>
		/// Reads the keys from the generator's output file. Returns 0, lpwLoadOutputFailed when
		/// the file cannot be read, or lpwNoOutput when it holds no key.
		/// </summary>
		public int readFromXML(string keyFile)
		{
			alKeys.Clear();
			alKeyTypes.Clear();
			alComments.Clear();
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(keyFile);
				foreach (XmlNode node in doc.SelectNodes("/ALGOutput/Key"))
				{
					if (node.InnerText.Trim() == "")
					{
						continue;
					}
					int keyType = LPWebConstants.KEYTYPE_STANDARD;
					XmlAttribute attr = node.Attributes["type"];
					if (attr != null && !Int32.TryParse(attr.Value, out keyType))
					{
						keyType = LPWebConstants.KEYTYPE_STANDARD;
					}
					alKeys.Add(node.InnerText.Trim());
					alKeyTypes.Add(keyType);
					alComments.Add(node.Attributes["comment"] != null ? node.Attributes["comment"].Value : "");
				}
			}
			catch (Exception e)
			{
				log.Error("ALGkeys.readFromXML: reading '" + keyFile + "' failed", e);
				return LPWebConstants.lpwLoadOutputFailed;
			}
			if (alKeys.Count == 0)
			{
				log.Error("ALGkeys.readFromXML: no keys in '" + keyFile + "'");
				return LPWebConstants.lpwNoOutput;
			}
			return 0;
		}

		/// <summary>
		/// the keys as "key;comment;key;comment..."
		/// </summary>
		public string getKeys()
		{
			string sKeys = "";
			for (int i = 0; i < alKeys.Count; i++)
			{
				if (i > 0)
				{
					sKeys += ";";
				}
				sKeys += (string)alKeys[i] + ";" + (string)alComments[i];
			}
			return sKeys;
		}

		/// <summary>
		/// Enters every key as an unacknowledged answer of the request and returns the keys as
		/// getKeys does.
		/// </summary>
		public int returnAndProtocollAnswerKeys(PelteLin.NET.SJDBProperty dbp, DataWorker dw, ref string keys)
		{
			for (int i = 0; i < alKeys.Count; i++)
			{
				dw.addUnacknowledgedAnswerKey((string)alKeys[i], (int)alKeyTypes[i]);
			}
			keys = getKeys();
			return 0;
		}
	}
}
