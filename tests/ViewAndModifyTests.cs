/*
 * Drives the activation management pages through SiteClient as a logged-in user, after inserting
 * rows straight into the database. Each test inserts keys whose texts belong to that test alone,
 * so the shared database can hold every test's rows at once. The tests then check page output,
 * downloaded exports, and table contents after a save or delete. LogIn creates the user and its
 * project link only when they are missing, so any test may run first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using Xunit;
using static LPWAS.Tests.SiteLogin;

namespace LPWAS.Tests
{
	// ManageActivations with its .xlsx and CSV exports, EditKey with the EditKey control,
	// EditActivationRequest, driven as a browser would.
	[Collection("Site")]
	public class ViewAndModifyTests
	{
		private readonly SiteFixture site;

		public ViewAndModifyTests(SiteFixture site)
		{
			this.site = site;
		}

		// A key; a used one has a request (with an answer and an installation code) in its history.
		private int Key(string key, bool used)
		{
			// The row gets a fixed creation time, which V1's date searches rely on, and MaxTries
			// 5.
			site.Sql("insert into tblWASActivation (Projectname, ModuleID, Keytype, Entrykey, IsLocked, Tries, MaxTries, CheckLicenceDays, Created) values ('DemoProject', 'M1', 2, @p0, 0, 0, 5, 0, '2024-03-02 10:00:00')", key);
			// The new id is read back by key text, so each key text must be unique in the table.
			int id = site.Count("select idWASActivation from tblWASActivation where Entrykey = @p0", key);
			if (used)
			{
				site.Sql("insert into tblWASRequest (RequestTime, Requesttype, Result, Projectname, ModuleID, TheKey, Customername) values ('2024-03-03 10:00:00', 1, 0, 'DemoProject', 'M1', @p0, 'Customer')", key);
				int req = site.Count("select idWASRequest from tblWASRequest where TheKey = @p0", key);
				site.Sql("insert into tblHistory (idxWASRequest, idxWASActivation, [Try], Result, Active) values (@p0, @p1, 1, 1, 1)", req, id);
				site.Sql("insert into tblAnswer (idxWASRequest, SentKey, Keytype) values (@p0, @p1, 2)", req, "SENT-" + key);
				site.Sql("insert into tblInstCode (idxWASRequest, Code, InstCode) values (@p0, 1, 'ABCD1234')", req);
			}
			return id;
		}

		// A user with the ViewAndModify right and DemoProject (empty password).
		private SiteClient LogIn()
		{
			// The user has only the ViewAndModify right, 500 grid rows and the DD/MM/YYYY date
			// format, which is how V1 writes its dates.
			if (site.Count("select count(*) from tblUser where Username = 'vandm'") == 0)
				site.Sql("insert into tblUser (Username, Password, ChangePassword, Alias, Language, IsActive, IsAdministrator, ViewAndModify, Tools, CreateKeys, Reports, GridRowCount, DateFormat, DisplayFieldsWASRequest, DisplayFieldsWASActivation) " +
					"values ('vandm', '', 0, 'vandm', 'english', 1, 0, 1, 0, 0, 0, 500, 'DD/MM/YYYY', '100;39;85;69', '39;35;36;70;89')");
			// Creates the DemoProject row only if none exists, then links the user to the
			// lowest-id DemoProject row. min keeps the insert to a single row even if several
			// exist.
			if (site.Count("select count(*) from tblProjectUser where idxUser = (select idUser from tblUser where Username = 'vandm')") == 0)
				site.Sql("insert into tblProject (ProjectId, Projectname) select 'DemoProject', 'DemoProject' where not exists (select * from tblProject where ProjectId = 'DemoProject'); " +
					"insert into tblProjectUser (idxProject, idxUser) select min(idProject), (select idUser from tblUser where Username = 'vandm') from tblProject where ProjectId = 'DemoProject'");
			return site.LogIn("vandm");
		}

		// The form name of the control with this id (a link button names it only in its __doPostBack).
		private const string Activations = "ManageActivations.aspx?showgrid=activations";

		[Fact]
		public void V1_GridsListRows_SearchByKeyNarrows_StartAfterEndRefused()
		{
			int used = Key("VM1-USED", true);
			Key("VM1-FREE", false);
			site.Sql("insert into tblLicValueSet (LVSName, Created) values ('LVS-VM1', '2024-03-03 10:00:00')");
			site.Sql("insert into tblLVSActivation (idxLicValueSet, idxWASActivation) values ((select idLicValueSet from tblLicValueSet where LVSName = 'LVS-VM1'), @p0)", used);
			var client = LogIn();
			Assert.Contains("VM1-USED", client.Get("ManageActivations.aspx?showgrid=requests"));
			Assert.Contains("LVS-VM1", client.Get("ManageActivations.aspx?showgrid=licencefiles"));
			string html = client.Get(Activations);
			Assert.Contains("VM1-FREE", html);
			Assert.Contains("EditKey.aspx?MKWebRF_idWASActivation=" + used, html);

			// Each search posts back the page first fetched, so every search starts from the same
			// hidden fields and none keeps an earlier filter.
			string answer = Post(client, Activations, html, "lbSearch", "tbEntrykey", "VM1-F");
			Assert.Contains("VM1-FREE", answer);
			Assert.DoesNotContain("VM1-USED", answer);
			// Start and end on the creation day find the key, and a start one day later excludes
			// it.
			Assert.Contains("VM1-FREE", Post(client, Activations, html, "lbSearch", "tbStartDate", "02/03/2024", "tbEndDate", "02/03/2024"));
			Assert.DoesNotContain("VM1-FREE", Post(client, Activations, html, "lbSearch", "tbStartDate", "03/03/2024"));
			// "<>" a day finds the keys of other days
			Assert.Contains("VM1-FREE", Post(client, Activations, html, "lbSearch", "ddlSearchField", "Activation_Created", "ddlSearchCondition", "<>", "TextBoxSearchValue", "01/03/2024"));
			// A start after the end is refused with a message rather than an empty grid.
			answer = Post(client, Activations, html, "lbSearch", "tbStartDate", "05/03/2024", "tbEndDate", "01/03/2024");
			Assert.Contains("'From' must not be later than 'To'", answer);
		}

		[Fact]
		public void V2_ReportIsAnXlsxWithTheRows()
		{
			Key("VM2-KEY", false);
			var client = LogIn();
			string html = client.Get(Activations);
			// The report post redirects to the .xlsx file, so LastUrl holds its address, and the
			// text read from it is discarded.
			Post(client, Activations, html, "lbGenerateReport", "tbEntrykey", "VM2-");
			Assert.EndsWith(".xlsx", client.LastUrl.AbsolutePath);
			// The file is fetched again with a plain request that shares the client's cookies,
			// because Send decodes bodies as UTF-8 text and would damage the binary file.
			var req = (HttpWebRequest)WebRequest.Create(client.LastUrl);
			req.CookieContainer = client.Cookies;
			var data = new MemoryStream();
			using (var resp = req.GetResponse())
				resp.GetResponseStream().CopyTo(data);
			// After CopyTo, data is positioned at its end, so a new stream over its bytes lets
			// SpreadsheetDocument read from the start.
			using (var doc = SpreadsheetDocument.Open(new MemoryStream(data.ToArray()), false))
			{
				// Collects the Text elements inside the first worksheet; both the header "Key" and
				// the key of the row must be among them.
				var texts = doc.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Text>().Select(t => t.Text).ToList();
				Assert.Contains("VM2-KEY", texts);
				Assert.Contains("Key", texts);
			}
		}

		[Fact]
		public void V3_CsvExportHasTheRows()
		{
			Key("VM3-KEY", false);
			var client = LogIn();
			client.Get(Activations);
			Assert.Contains("BtnDownload", client.Get("GenerateExport.aspx?type=view"));
			// DoExport answers JSON whose value is a file path followed by #. The regex takes the
			// path, which is named after the user: export/Activationexport_vandm.csv.
			Match link = Regex.Match(Ajax(client, "GenerateExport", "DoExport", "{\"type\":\"view\"}"), "\"value\":\"(export/Activationexport_vandm\\.csv)#\"");
			Assert.True(link.Success);
			string csv = client.Get(link.Groups[1].Value);
			// CSV fields are separated by semicolons, with the project first and the key second.
			Assert.Contains("DemoProject;VM3-KEY;", csv);
		}

		[Fact]
		public void V4_EditKeySavesValues_MaxTriesXRefused()
		{
			int id = Key("VM4-KEY", false);
			var client = LogIn();
			string url = "EditKey.aspx?MKWebRF_idWASActivation=" + id + "&PI=0";
			string html = client.Get(url);
			Assert.Contains("'Max. tries' must be a valid number", Post(client, url, html, "lbSave", "tbMaxTries", "x"));
			// Posting chkIsLocked as "on" checks the box, as a browser sends a checked checkbox.
			Post(client, url, html, "lbSave", "tbMaxTries", "7", "chkIsLocked", "on", "tbCheckLicenceDays", "30", "tbNotice", "Note V4", "tbReseller", "Res V4");
			Assert.Equal(1, site.Count("select count(*) from tblWASActivation where idWASActivation = @p0 and IsLocked = 1 and MaxTries = 7 and CheckLicenceDays = 30 and Notice = 'Note V4' and Reseller = 'Res V4' and ModifiedBy = 'vandm'", id));
			html = client.Get(url);
			Assert.Contains("Note V4", html);
			// The value attribute comes before the id in the rendered input, so this checks that
			// the reloaded field shows 7.
			Assert.Matches("value=\"7\"[^>]*tbMaxTries", html);
		}

		[Fact]
		public void V4_HistoryShowsSuccess_SavesAnswerWithTheGridAlone()
		{
			int id = Key("VM4H-KEY", true);
			// Two clients, each with its own session, log in as the same user.
			var clients = new[] { LogIn(), LogIn() };
			string url = "EditKey.aspx?MKWebRF_idWASActivation=" + id + "&PI=0";
			string[] pages = clients.Select(c => c.Get(url)).ToArray();
			Assert.Contains("Successful", Regex.Match(pages[0], "_gvHistory\".*?</table>", RegexOptions.Singleline).Value);
			// two users save at once (as a browser's parallel requests do): no answer adds EditKey saying it failed
			var saves = Enumerable.Range(0, 2).Select(n => System.Threading.Tasks.Task.Run(() =>
				Enumerable.Range(0, 25).Count(i => Post(clients[n], url, pages[n], "lbSave", "tbNotice", "V4 " + i).Contains("could not be saved")))).ToArray();
			Assert.Equal(0, saves.Sum(t => t.Result));
		}

		[Fact]
		public void V5_UnusedKeyDeleted_UsedKeyKept()
		{
			int free = Key("VM5-FREE", false);
			int used = Key("VM5-USED", true);
			var client = LogIn();
			string url = "EditKey.aspx?MKWebRF_idWASActivation=" + used + "&PI=0";
			// The used key has history rows, so deleting it fails with a message and its row
			// stays.
			Assert.Contains("The key could not be deleted.", Post(client, url, client.Get(url), "lbDelete"));
			url = "EditKey.aspx?MKWebRF_idWASActivation=" + free + "&PI=0";
			Post(client, url, client.Get(url), "lbDelete");
			Assert.Equal(0, site.Count("select count(*) from tblWASActivation where idWASActivation = @p0", free));
			Assert.Equal(1, site.Count("select count(*) from tblWASActivation where idWASActivation = @p0", used));
		}

		[Fact]
		public void V6_LinkKeyToCustomerThroughLookup_Unlink()
		{
			int id = Key("VM6-KEY", false);
			site.Sql("insert into tblCustomerInfo (CompanyName, LastName, Newsletter1, Newsletter2, Newsletter3, Newsletter4) values ('Linked V6 Co', 'Lee', 0, 0, 0, 0)");
			int customer = site.Count("select idCustomerInfo from tblCustomerInfo where CompanyName = 'Linked V6 Co'");
			var client = LogIn();
			string url = "EditKey.aspx?MKWebRF_idWASActivation=" + id + "&PI=0";
			string html = client.Get(url);
			// The lookup runs in the same session: PrepareLookup for the customer field, the
			// popup's search sent as an image-button click, and then the result link. After that,
			// GetLookupResult answers id#company name.
			Ajax(client, "LPWASInterface.LPWASEditKey", "PrepareLookup", "{\"field\":\"customer\"}");
			string popup = client.Get("lookup.aspx");
			popup = client.PostBack("lookup.aspx", popup, new Dictionary<string, string> { { "tbSearchvalue", "Linked V6" }, { "imgbtnSearch.x", "3" }, { "imgbtnSearch.y", "3" } });
			// Follows the first lookup.aspx link in the result list, after decoding &amp; in its
			// href.
			client.Get(WebUtility.HtmlDecode(Regex.Match(popup, "href=\"(lookup\\.aspx\\?[^\"]*)\"").Groups[1].Value));
			Assert.Contains("\"value\":\"" + customer + "#Linked V6 Co\"", Ajax(client, "LPWASInterface.LPWASEditKey", "GetLookupResult", "{\"field\":\"customer\"}"));

			// A postback with hfCustomerResult set and no event target links the customer, and the
			// answer then links to ManageCustomer with origin=ek.
			string answer = Post(client, url, html, null, "hfCustomerResult", customer.ToString());
			Assert.Contains("ManageCustomer.aspx?MKWebRF_idCustomerInfo=" + customer + "&amp;origin=ek", answer);
			Assert.Equal(1, site.Count("select count(*) from tblCustomerInfoWASActivation where idxCustomerInfo = @p0 and idxWASActivation = @p1", customer, id));
			// a later save keeps what was typed after the link
			Post(client, url, answer, "lbSave", "tbNotice", "Note V6");
			Assert.Equal("Note V6", site.Sql("select Notice from tblWASActivation where idWASActivation = @p0", id));
			// Clearing sends an empty hfCustomerResult with the clear image button's coordinates,
			// which removes the link row.
			Post(client, url, answer, null, "hfCustomerResult", "", "imgbtnClearCustomer.x", "3", "imgbtnClearCustomer.y", "3");
			Assert.Equal(0, site.Count("select count(*) from tblCustomerInfoWASActivation where idxWASActivation = @p0", id));
		}

		[Fact]
		public void V7_RequestShowsAnswersCodesAndKey()
		{
			int id = Key("VM7-KEY", true);
			// Reads back the id of the request that Key created for this key.
			int req = site.Count("select idWASRequest from tblWASRequest where TheKey = 'VM7-KEY'");
			string html = LogIn().Get("EditActivationRequest.aspx?MKWebRF_idWASRequest=" + req + "&PI=0");
			Assert.Contains("SENT-VM7-KEY", html);
			Assert.Contains("ABCD1234", html);
			Assert.Contains("EditKey.aspx?MKWebRF_idWASActivation=" + id, html);
		}
	}
}
