// Stand-in for the outside key generator program that LPWASInterface.LPWASALGInterface starts
// (WebProject.GeneratorPath + GeneratorApp). It is NOT the real generator and not its algorithm:
// it reads the order and configuration files that LPWASALGInterface writes, computes keys as a
// hash of the order's data, and answers with the exit codes LPWASALGInterface maps. Serial
// numbers (MakeSerial true) also take a running number kept in serialno.txt beside the program,
// because the serial number page orders a series with the same data.
//
// KeyGen -o <order> -c <config> -xk <keyfile> -l <log> [-xml yes] -tck <timestamp>
//   plain output: one key per line in <keyfile>
//   -xml yes:     <ALGOutput><Key type=".." module=".." comment="..">key</Key>...</ALGOutput>,
//                 the shape LpWeb.ALGkeys.readFromXML reads

using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace KeyGen
{
	public class KeyGen
	{
		// exit codes, as LPWASALGInterface maps them
		private const int EC_OK = 0;
		private const int EC_NOPRODUCTS = 1;
		private const int EC_LOADCONFIG = 2;
		private const int EC_NOMODULES = 3;
		private const int EC_LOADMODULE = 4;
		private const int EC_PRODUCTDATA = 5;
		private const int EC_MODULEDATA = 6;
		private const int EC_LOADORDER = 7;
		private const int EC_ORDERDATA = 8;
		private const int EC_PROCESSORDER = 9;
		private const int EC_WRITE = 10;
		private const int EC_ARGUMENTS = 12;

		// key types (LpWeb.LPWebConstants.KEYTYPE_STANDARD / KEYTYPE_COPYPROTECT)
		private const int KEYTYPE_STANDARD = 0;
		private const int KEYTYPE_COPYPROTECT = 1;

		private const string KEYCHARS = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";
		private const string SERIALFILE = "serialno.txt";

		private static StringBuilder sbLog = new StringBuilder();

		public static int Main(string[] args)
		{
			Hashtable htArgs = new Hashtable();
			int rc;

			// "-c  -xk" (an empty value) leaves the option without a value
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i].StartsWith("-") && args[i].Length > 1)
				{
					string sOption = args[i].ToLower();
					string sValue = "";
					if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
					{
						sValue = args[++i];
					}
					htArgs[sOption] = sValue;
				}
			}
			string sLogFile = PathArg(htArgs["-l"] as string);
			Log("KeyGen stand-in started: " + String.Join(" ", args));

			try
			{
				rc = Run(htArgs);
			}
			catch (Exception e)
			{
				Log("order process failed: " + e.Message);
				rc = EC_PROCESSORDER;
			}

			Log("exit code " + rc);
			if (sLogFile != "")
			{
				try
				{
					File.WriteAllText(sLogFile, sbLog.ToString(), Encoding.UTF8);
				}
				catch (Exception)
				{
				}
			}
			return rc;
		}

		private static int Run(Hashtable htArgs)
		{
			string sOrderFile = PathArg(htArgs["-o"] as string);
			string sConfigFile = PathArg(htArgs["-c"] as string);
			string sKeyFile = PathArg(htArgs["-xk"] as string);
			string sTimestamp = htArgs["-tck"] as string;
			bool bXml = (htArgs["-xml"] as string ?? "").ToLower() == "yes";

			// -tck carries the caller's time stamp; a call without one is refused
			if (sOrderFile == "" || sConfigFile == "" || sKeyFile == "" || String.IsNullOrEmpty(sTimestamp))
			{
				Log("wrong count of arguments: -o, -c, -xk and -tck are required");
				return EC_ARGUMENTS;
			}

			// product configuration
			XmlDocument xmlConfig = new XmlDocument();
			try
			{
				xmlConfig.Load(sConfigFile);
			}
			catch (Exception e)
			{
				Log("product configuration '" + sConfigFile + "' could not be read: " + e.Message);
				return EC_LOADCONFIG;
			}
			XmlNodeList products = xmlConfig.GetElementsByTagName("Product");
			if (products.Count == 0)
			{
				Log("no product in product configuration");
				return EC_NOPRODUCTS;
			}
			int iModules = 0;
			foreach (XmlNode product in products)
			{
				if (Text(product, "ProductID") == "")
				{
					Log("product without ProductID");
					return EC_PRODUCTDATA;
				}
				foreach (XmlNode module in product.SelectNodes("Modules/Module"))
				{
					if (ModuleID(module) == "")
					{
						Log("module without ModuleNumber or ModuleID in product " + Text(product, "ProductID"));
						return EC_MODULEDATA;
					}
					iModules++;
				}
			}
			if (iModules == 0)
			{
				Log("no modules for a project found");
				return EC_NOMODULES;
			}

			// order
			XmlDocument xmlOrder = new XmlDocument();
			try
			{
				xmlOrder.Load(sOrderFile);
			}
			catch (Exception e)
			{
				Log("order file '" + sOrderFile + "' could not be read: " + e.Message);
				return EC_LOADORDER;
			}
			XmlNode order = xmlOrder.SelectSingleNode("LP-Order");
			string sProductID = Text(order, "Product/ProductID");
			string sRegistrationName = Text(order, "Registration/RegistrationName");
			string sInstallationCode = Text(order, "Registration/InstallationCode");
			int iCopyProtection;
			int iDays;
			int iNoOfKeys;
			if (order == null || sProductID == "" || sRegistrationName == ""
				|| !Int32.TryParse(Default(Text(order, "Registration/CopyProtection"), "0"), out iCopyProtection)
				|| !Int32.TryParse(Default(Text(order, "Product/Days"), "0"), out iDays)
				|| !Int32.TryParse(Default(Text(order, "OrderInformation/NoOfKeys"), "1"), out iNoOfKeys)
				|| iNoOfKeys < 1 || (iCopyProtection > 0 && sInstallationCode == ""))
			{
				Log("inconsistent order file: ProductID '" + sProductID + "', RegistrationName '" + sRegistrationName + "', CopyProtection, Days, NoOfKeys or InstallationCode");
				return EC_ORDERDATA;
			}
			bool bSerial = Text(order, "Product/MakeSerial").ToLower() == "true";

			// the ordered module, or every module of the ordered product
			XmlNode orderedProduct = null;
			ArrayList alModules = new ArrayList();
			foreach (XmlNode product in products)
			{
				foreach (XmlNode module in product.SelectNodes("Modules/Module"))
				{
					if (ModuleID(module) == sProductID && orderedProduct == null)
					{
						orderedProduct = product;
						alModules.Add(module);
					}
				}
			}
			if (orderedProduct == null)
			{
				foreach (XmlNode product in products)
				{
					if (Text(product, "ProductID") == sProductID && orderedProduct == null)
					{
						orderedProduct = product;
						alModules.AddRange(ToList(product.SelectNodes("Modules/Module")));
					}
				}
			}
			if (orderedProduct == null)
			{
				Log("loading of module '" + sProductID + "' failed: not in the product configuration");
				return EC_LOADMODULE;
			}
			Log("order: product " + Text(orderedProduct, "ProductID") + " (" + Text(orderedProduct, "ProductName") + "), module " + sProductID
				+ ", registration '" + sRegistrationName + "', copy protection " + iCopyProtection + ", days " + iDays);

			// the data every key is computed from: the order without its time and language
			// texts, the product, and the settings of the ordered modules
			StringBuilder sbData = new StringBuilder();
			sbData.Append(bXml ? "xml" : (bSerial ? "serial" : "key"));
			AppendLeaves(sbData, order, "");
			sbData.Append("|ProductID=").Append(Text(orderedProduct, "ProductID"));
			sbData.Append("|ProductName=").Append(Text(orderedProduct, "ProductName"));
			foreach (XmlNode module in alModules)
			{
				AppendLeaves(sbData, module, "Module");
			}

			try
			{
				if (bXml)
				{
					XmlDocument xmlOut = new XmlDocument();
					xmlOut.AppendChild(xmlOut.CreateXmlDeclaration("1.0", "utf-8", null));
					XmlElement root = xmlOut.CreateElement("ALGOutput");
					xmlOut.AppendChild(root);
					foreach (XmlNode module in alModules)
					{
						string sModule = ModuleID(module);
						XmlElement key = xmlOut.CreateElement("Key");
						key.SetAttribute("type", (iCopyProtection > 0 ? KEYTYPE_COPYPROTECT : KEYTYPE_STANDARD).ToString());
						key.SetAttribute("module", sModule);
						key.SetAttribute("comment", (Text(orderedProduct, "ProductName") + " " + sModule).Trim().Replace(";", ","));
						key.InnerText = MakeKey(sbData + "|" + sModule);
						root.AppendChild(key);
						Log("key for module " + sModule + ": " + key.InnerText);
					}
					xmlOut.Save(sKeyFile);
				}
				else
				{
					// every serial number gets the generator's next running number, so that a
					// series ordered with the same data gives different serial numbers
					StringBuilder sbKeys = new StringBuilder();
					for (int i = 0; i < iNoOfKeys; i++)
					{
						string sKey = MakeKey(sbData + "|" + i + (bSerial ? "|" + NextSerialNo() : ""));
						sbKeys.Append(sKey).Append("\r\n");
						Log("key: " + sKey);
					}
					File.WriteAllText(sKeyFile, sbKeys.ToString(), Encoding.ASCII);
				}
			}
			catch (Exception e)
			{
				Log("writing of files failed: " + e.Message);
				return EC_WRITE;
			}
			return EC_OK;
		}

		/// <summary>
		/// five groups of five characters from the SHA-256 hash of the data
		/// </summary>
		private static string MakeKey(string sData)
		{
			byte[] hash;
			using (SHA256 sha = SHA256.Create())
			{
				hash = sha.ComputeHash(Encoding.UTF8.GetBytes(sData));
			}
			StringBuilder sbKey = new StringBuilder();
			for (int i = 0; i < 25; i++)
			{
				// 5 bits per character
				int iBit = i * 5;
				int iValue = ((hash[iBit / 8] << 8) | hash[iBit / 8 + 1]) >> (11 - iBit % 8) & 31;
				if (i > 0 && i % 5 == 0)
				{
					sbKey.Append('-');
				}
				sbKey.Append(KEYCHARS[iValue]);
			}
			return sbKey.ToString();
		}

		/// <summary>
		/// increments the running serial number kept beside this program
		/// </summary>
		private static long NextSerialNo()
		{
			string sFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SERIALFILE);
			for (int iTry = 0; ; iTry++)
			{
				try
				{
					using (FileStream fs = new FileStream(sFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
					{
						byte[] buffer = new byte[32];
						int iRead = fs.Read(buffer, 0, buffer.Length);
						long lSerial;
						Int64.TryParse(Encoding.ASCII.GetString(buffer, 0, iRead).Trim(), out lSerial);
						lSerial++;
						byte[] data = Encoding.ASCII.GetBytes(lSerial.ToString());
						fs.SetLength(0);
						fs.Write(data, 0, data.Length);
						return lSerial;
					}
				}
				catch (IOException)
				{
					if (iTry >= 50)
					{
						throw;
					}
					Thread.Sleep(100);
				}
			}
		}

		private static void AppendLeaves(StringBuilder sb, XmlNode node, string sPath)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.NodeType != XmlNodeType.Element || child.Name == "PurchaseDate" || child.Name == "KeyTextLanguage")
				{
					continue;
				}
				if (child.SelectSingleNode("*") != null)
				{
					AppendLeaves(sb, child, sPath + "/" + child.Name);
				}
				else
				{
					sb.Append('|').Append(sPath).Append('/').Append(child.Name).Append('=').Append(child.InnerText.Trim());
				}
			}
		}

		private static ArrayList ToList(XmlNodeList nodes)
		{
			ArrayList al = new ArrayList();
			foreach (XmlNode node in nodes)
			{
				al.Add(node);
			}
			return al;
		}

		private static string ModuleID(XmlNode module)
		{
			string sID = Text(module, "ModuleNumber");
			return (sID != "") ? sID : Text(module, "ModuleID");
		}

		private static string Text(XmlNode node, string xpath)
		{
			XmlNode found = (node != null) ? node.SelectSingleNode(xpath) : null;
			return (found != null) ? found.InnerText.Trim() : "";
		}

		private static string Default(string s, string def)
		{
			return (s == "") ? def : s;
		}

		private static string PathArg(string s)
		{
			return (s == null) ? "" : s;
		}

		private static void Log(string s)
		{
			sbLog.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append(' ').Append(s).Append("\r\n");
		}
	}
}
