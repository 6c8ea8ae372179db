/*
 * Calls SOAP operations of lpws.asmx on the running site with hand-built envelopes and checks
 * return codes, returned fields and the rows written to the database. Call wraps a method's
 * parameters in a SOAP 1.1 body in the service namespace and returns the <method>Result element.
 * Request builds the request parameter, using a ticket from the shared key constants unless one is
 * given. Keys are fresh random texts for module 101 of DemoProject, so tests never see each
 * other's rows. Expected generated keys come from running the key generator in the copied site
 * directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using LpWeb;
using PelteLin.NET;
using Xunit;

namespace LPWAS.Tests
{
	// The SOAP web service lpws.asmx (SOAP 1.1) on the running site, with the example project DemoProject.
	[Collection("Site")]
	public class WebServiceTests
	{
		/// <summary>
		/// The service namespace prefixes each SOAPAction and qualifies the method wrapper and
		/// every result field.
		/// </summary>
		private const string NS = "http://www.licensing-vendor.example/";
		/// <summary>
		/// The installation code sent by default; deactivation uses a different code to act as
		/// another machine.
		/// </summary>
		private const string INSTCODE = "1A2B3C4D";
		private readonly SiteFixture site;

		public WebServiceTests(SiteFixture site)
		{
			this.site = site;
		}

		private static string Ticket()
		{
			return SWUtil.getTicket(LPWebConstants.sCallTicketKey1 + LPWebConstants.sTicketKey2 + LPWebConstants.sCallTicketKey3);
		}

		private XElement Call(string method, string inner)
		{
			string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
				+ "<" + method + " xmlns=\"" + NS + "\">" + inner + "</" + method + "></soap:Body></soap:Envelope>";
			// A new client per call means no cookies carry over between calls.
			string answer = site.NewClient().PostSoap("lpws.asmx", NS + method, envelope);
			// Takes the <method>Result element from anywhere in the response. If it is missing,
			// the assertion shows the whole answer, such as a SOAP fault.
			XElement result = XDocument.Parse(answer).Descendants(XName.Get(method + "Result", NS)).FirstOrDefault();
			Assert.True(result != null, answer);
			return result;
		}

		private static string Field(XElement e, string name)
		{
			// A missing field reads as empty text, for which Code's Convert.ToInt32 throws
			// FormatException.
			XElement f = e.Element(XName.Get(name, NS));
			return f == null ? "" : f.Value;
		}

		private static int Code(XElement e)
		{
			return Convert.ToInt32(Field(e, "Returncode"));
		}

		// an LPRequest/LPAdvRequest as the "request" element; more holds the LPAdvRequest fields
		private static string Request(string entryKey, int type, string instCodes = INSTCODE, string project = "DemoProject", string ticket = null, string more = "")
		{
			// Values are concatenated unescaped, so they must contain no XML markup; more is
			// appended after Requesttype.
			return "<request><Ticket>" + (ticket ?? Ticket()) + "</Ticket><Projectname>" + project + "</Projectname><Modulename>101</Modulename>"
				+ "<EntryKey>" + entryKey + "</EntryKey><InstCodes>" + instCodes + "</InstCodes><Customername>Jane Doe</Customername>"
				+ "<Requesttype>" + type + "</Requesttype>" + more + "</request>";
		}

		// the values as @p0, @p1…
		private int Count(string sql, params object[] args)
		{
			// sql starts at FROM. For example, Count("FROM tblX WHERE a = @p0", k) runs SELECT
			// COUNT(*) FROM tblX WHERE a = @p0.
			return Convert.ToInt32(site.Sql("SELECT COUNT(*) " + sql, args));
		}

		private static string NewKey()
		{
			// The prefix WS- plus the first 10 hex digits of a new Guid, e.g. WS-3f9a0c1b2d.
			return "WS-" + Guid.NewGuid().ToString("N").Substring(0, 10);
		}

		// an activation key row of DemoProject for module 101
		private string AddKey(bool locked = false, int tries = 0, object maxTries = null)
		{
			string key = NewKey();
			// A null maxTries is sent as DBNull.Value because AddWithValue does not turn a C# null
			// into SQL NULL.
			site.Sql("INSERT INTO tblWASActivation (Projectname, ModuleID, Keytype, Entrykey, IsLocked, Tries, MaxTries) VALUES ('DemoProject', '101', 2, @p0, @p1, @p2, @p3)",
				key, locked ? 1 : 0, tries, maxTries ?? DBNull.Value);
			return key;
		}

		private string GeneratedKeys(string product, string config = "config-autogenerator.xml")
		{
			ALGkeys keys = new ALGkeys();
			string info = "";
			// Runs KeyGen.exe from the copied site's keygen directory with the product, name and
			// installation code the requests send. A non-zero result fails the test.
			Assert.Equal(0, new ALGWorker().execALG(site.SiteDir + "/App_Data/keygen/", "KeyGen.exe", config, product, "Jane Doe", INSTCODE, 1, ref keys, ref info));
			return keys.getKeys();
		}

		/// <summary>
		/// Joins history rows to the key's activation row, and tests append further AND conditions.
		/// </summary>
		private const string HISTORY = "FROM tblHistory h JOIN tblWASActivation a ON h.idxWASActivation = a.idWASActivation WHERE a.Entrykey = @p0";

		[Fact]
		public void ActivateThenCheckModule()
		{
			string key = AddKey();
			XElement r = Call("ActivateModule", Request(key, LPWebConstants.REQ_ACTIVATEMODULE));
			Assert.Equal(0, Code(r));
			Assert.Equal(GeneratedKeys("101"), Field(r, "Keys"));
			Assert.True(Convert.ToInt32(Field(r, "Ack")) > 0);
			Assert.Equal(1, Count("FROM tblWASRequest WHERE TheKey = @p0 AND Requesttype = 2 AND Result = 0 AND IPAddress = '127.0.0.1'", key));
			Assert.Equal(1, Count(HISTORY + " AND h.Result = 1 AND h.Active = 1", key));
			Assert.Equal(1, Count("FROM tblAnswer n JOIN tblWASRequest q ON n.idxWASRequest = q.idWASRequest WHERE q.TheKey = @p0 AND n.IsAcknowledged = 0", key));

			r = Call("CheckModule", Request(key, LPWebConstants.REQ_CHECKMODULE));
			Assert.Equal(0, Code(r));
			// For CheckModule, Keys begins with a yyyy-MM-dd date.
			Assert.Matches("^\\d{4}-\\d\\d-\\d\\d", Field(r, "Keys"));
			Assert.Equal(1, Count(HISTORY + " AND h.Result = 2", key));
		}

		[Fact]
		public void DeactivateOnlyFromTheActivatedMachine()
		{
			string key = AddKey();
			Assert.Equal(0, Code(Call("ActivateModule", Request(key, LPWebConstants.REQ_ACTIVATEMODULE))));
			// Deactivating with the code 99999999 acts as another machine and is refused. The
			// activating code then deactivates, and no history row stays active.
			Assert.Equal(LPWebConstants.lpwDeactivationNotPossible, Code(Call("DeactivateModule", Request(key, LPWebConstants.REQ_DEACTIVATEMODULE, "99999999"))));
			Assert.Equal(0, Code(Call("DeactivateModule", Request(key, LPWebConstants.REQ_DEACTIVATEMODULE))));
			Assert.Equal(0, Count(HISTORY + " AND h.Active = 1", key));
			Assert.Equal(1, Count(HISTORY + " AND h.Result = 4", key));
		}

		[Fact]
		public void RefusedActivationsGiveTheirCodes()
		{
			Assert.Equal(LPWebConstants.lpwKeyIsLocked, Code(Call("ActivateModule", Request(AddKey(locked: true), 2))));
			Assert.Equal(LPWebConstants.lpwKeyAlreadyUsed, Code(Call("ActivateModule", Request(AddKey(tries: 1, maxTries: 1), 2))));
			Assert.Equal(LPWebConstants.lpwUnknownProject, Code(Call("ActivateModule", Request(NewKey(), 2, project: "NoSuchProject"))));
			string key = NewKey();
			Assert.Equal(LPWebConstants.lpwSecurityError, Code(Call("ActivateModule", Request(key, 2, ticket: ""))));
			// This key was never inserted, so the check shows that the refused call created no
			// activation row.
			Assert.Equal(0, Count("FROM tblWASActivation WHERE Entrykey = @p0", key));
		}

		[Fact]
		public void UploadThenDownloadLicence()
		{
			string key = AddKey();
			// In the licence string, NUL characters separate the transport flags and the values.
			string z = "\0";
			// Encoded and encrypted with the upload key; the downloaded data is decrypted with the
			// download key.
			string lic = PelteLin64.encryptBase64(PelteLin64.encode64(LPWebConstants.TRANSPORTFLAG_LICENCE + z + "1-+##.#Jane Licence" + z + LPWebConstants.TRANSPORTFLAG_MODULES
				+ z + "MID" + z + "101" + z + "1-+##.#5" + z + LPWebConstants.TRANSPORTFLAG_END), LPWebConstants.ENCODEKEY_TRANSPORTSTRING_UP);
			// The security code stored on upload must match the one sent with each download.
			string code = PelteLin64.encryptBase64(PelteLin64.encode64("secret"), LPWebConstants.DOWNLOAD_CODE);
			string more = "<LVSName>main</LVSName><LicData>" + lic + "</LicData><SecurityCode>" + code + "</SecurityCode><DownloadMode>1</DownloadMode>";
			// UploadLic's result is a bare code as text, not a structure with a Returncode field.
			Assert.Equal("0", Call("UploadLic", Request(key, LPWebConstants.REQ_UPLOADLIC, more: more)).Value);

			XElement r = Call("DownloadLic", Request(key, LPWebConstants.REQ_DOWNLOADLIC, more: more));
			Assert.Equal(0, Code(r));
			string down = PelteLin64.decode64(PelteLin64.decryptBase64(Field(r, "LicData"), LPWebConstants.ENCODEKEY_TRANSPORTSTRING_DOWN));
			Assert.Contains(z + "1-+##.#Jane Licence" + z, down);
			Assert.Contains(z + "MID" + z + "101" + z + "1-+##.#5" + z, down);

			// Only the security code differs, and the download is refused with the security error.
			string wrong = more.Replace(code, PelteLin64.encryptBase64(PelteLin64.encode64("other!"), LPWebConstants.DOWNLOAD_CODE));
			Assert.Equal(LPWebConstants.lpwSecurityError, Code(Call("DownloadLic", Request(key, LPWebConstants.REQ_DOWNLOADLIC, more: wrong))));
		}

		[Fact]
		public void AcknowledgeConfirmsOrRevokesTheAnswer()
		{
			string key = AddKey();
			int ack = Convert.ToInt32(Field(Call("ActivateModule", Request(key, 2)), "Ack"));
			// ok=true deletes the tblToAcknowledge row and marks the answer acknowledged. A second
			// acknowledge of the same id then reports lpwKeyDoesNotExist.
			Assert.Equal("0", Call("Acknowledge", "<ticket>" + Ticket() + "</ticket><ackID>" + ack + "</ackID><ok>true</ok>").Value);
			Assert.Equal(0, Count("FROM tblToAcknowledge WHERE idToAcknowledge = @p0", ack));
			Assert.Equal(1, Count("FROM tblAnswer n JOIN tblWASRequest q ON n.idxWASRequest = q.idWASRequest WHERE q.TheKey = @p0 AND n.IsAcknowledged = 1", key));
			Assert.Equal(LPWebConstants.lpwKeyDoesNotExist.ToString(), Call("Acknowledge", "<ticket>" + Ticket() + "</ticket><ackID>" + ack + "</ackID><ok>true</ok>").Value);

			ack = Convert.ToInt32(Field(Call("ActivateModule", Request(key, 2)), "Ack"));
			// ok=false on the second activation's acknowledgement sets its history row to Active =
			// 2.
			Assert.Equal("0", Call("Acknowledge", "<ticket>" + Ticket() + "</ticket><ackID>" + ack + "</ackID><ok>false</ok>").Value);
			Assert.Equal(1, Count(HISTORY + " AND h.Active = 2", key));
		}

		[Fact]
		public void TestConfigurationOfAGoodAndABadModule()
		{
			string s = Call("TestConfiguration", "<project>DemoProject</project><moduleID>101</moduleID>").Value;
			Assert.Contains("Module '101' ok.", s);
			Assert.Contains("Database ok.", s);
			// Error lines start with >>>, so the report for a good module contains none.
			Assert.DoesNotContain(">>>", s);
			Assert.Contains(">>> Module '999' not found.", Call("TestConfiguration", "<project>DemoProject</project><moduleID>999</moduleID>").Value);
		}

		[Fact]
		public void Version()
		{
			Assert.Matches("^\\d+\\.\\d+\\.\\d+\\.\\d+$", Call("Version", "<fullInfo>false</fullInfo>").Value);
			// fullInfo=false gives a four-part version number, while true gives a load report with
			// the project count.
			Assert.Contains("loaded with result 0, 1 project(s)", Call("Version", "<fullInfo>true</fullInfo>").Value);
		}

		[Fact]
		public void SendCustomerinfoStoresTheCustomerOfTheKey()
		{
			string key = AddKey();
			// string.Format puts the key in place of {0}, so any other braces in this text would
			// need doubling.
			string cust = "<cust><Ticket>" + Ticket() + "</Ticket><CompanyName>WS Customer Ltd</CompanyName><City>Bern</City><EntryKey>{0}</EntryKey><Projectname>DemoProject</Projectname></cust>";
			Assert.Equal("0", Call("SendCustomerinfo", string.Format(cust, key)).Value);
			Assert.Equal(1, Count("FROM tblCustomerInfo c JOIN tblCustomerInfoWASActivation l ON l.idxCustomerInfo = c.idCustomerInfo JOIN tblWASActivation a ON a.idWASActivation = l.idxWASActivation"
				+ " WHERE a.Entrykey = @p0 AND c.CompanyName = 'WS Customer Ltd' AND c.City = 'Bern' AND c.EntryKey = @p0", key));
			Assert.Equal(LPWebConstants.lpwKeyDoesNotExist.ToString(), Call("SendCustomerinfo", string.Format(cust, NewKey())).Value);
		}

		[Fact]
		public void AlgCallWithItsConfigOnlyFromAllowedAddressesAfterRefresh()
		{
			// The order XML is escaped because it travels as text inside the order element; it
			// names product 101 and the default installation code.
			string order = SecurityElement.Escape("<LP-Order><Product><ProductID>101</ProductID></Product><Registration><RegistrationName>Jane Doe</RegistrationName>"
				+ "<CopyProtection>1</CopyProtection><InstallationCode>" + INSTCODE + "</InstallationCode></Registration></LP-Order>");
			string keygen = site.SiteDir + "/App_Data/keygen/";
			string generatorConfig = File.ReadAllText(keygen + "config-autogenerator.xml");
			string call = "<projectname>DemoProject</projectname><order>" + order + "</order><config>" + SecurityElement.Escape(generatorConfig) + "</config>";
			XElement r = Call("ALGCall", call);
			Assert.Equal(0, Code(r));
			Assert.Equal(GeneratedKeys("101"), Field(r, "Keys"));
			Assert.Equal(LPWebConstants.lpwALGCallXMLOrderError, Code(Call("ALGCall", call.Replace(order, "no order"))));
			// Removing the escaped closing Products tag makes the config malformed, which gives
			// the config error.
			Assert.Equal(LPWebConstants.lpwALGCallXMLConfigError, Code(Call("ALGCall", call.Replace("&lt;/Products&gt;", ""))));

			// a config of the call that differs from the project's file gives the generator's keys for that config
			File.WriteAllText(keygen + "config-other.xml", generatorConfig.Replace(">DemoProject</ProductName>", ">Other</ProductName>"));
			r = Call("ALGCall", call.Replace("&gt;DemoProject&lt;/ProductName", "&gt;Other&lt;/ProductName"));
			Assert.Equal(0, Code(r));
			Assert.Equal(GeneratedKeys("101", "config-other.xml"), Field(r, "Keys"));

			// the configuration changed on disk counts after Refresh
			string config = Path.Combine(site.SiteDir, "licprotectorws.config");
			string shipped = File.ReadAllText(config);
			try
			{
				File.WriteAllText(config, shipped.Replace(">127.0.0.1</ALGCallAllowedFrom>", ">10.1.*</ALGCallAllowedFrom>"));
				Assert.Equal("0", Call("Refresh", "<ticket>" + Ticket() + "</ticket>").Value);
				Assert.Equal(LPWebConstants.lpwClientIPNotAllowed, Code(Call("ALGCall", call)));
			}
			finally
			{
				File.WriteAllText(config, shipped);
				Call("Refresh", "<ticket>" + Ticket() + "</ticket>");
			}
		}
	}
}
