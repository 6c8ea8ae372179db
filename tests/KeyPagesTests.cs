/*
 * Drives the key pages over HTTP as a user who has the CreateKeys right but is not an
 * administrator, posting forms through the helpers of SiteLogin and checking both the page labels
 * and the rows in tblWASActivation. All tests in the "Site" collection share one site and one
 * database, so rows persist between tests; each test uses an entry key of its own, and counts are
 * taken relative to a before value where other rows could interfere. LogIn creates its user and
 * the project assignment only on first use. P1 rewrites SecuritySettings.xml and deletes it again
 * in a finally block, so later tests run without a password.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using static LPWAS.Tests.SiteLogin;

namespace LPWAS.Tests
{
	// AddKey, CreateSerialnumber, CreateAdditionalKey, AddActivationRequest and keygenerator.aspx,
	// driven as a browser would, with the example project DemoProject and the key generator stand-in.
	[Collection("Site")]
	public class KeyPagesTests
	{
		private readonly SiteFixture site;

		public KeyPagesTests(SiteFixture site)
		{
			this.site = site;
		}

		private void NewKey(string key, string module, int tries, int maxTries)
		{
			site.Sql("insert into tblWASActivation (Projectname, ModuleID, Keytype, Entrykey, IsLocked, Tries, MaxTries) values ('DemoProject', @p1, 2, @p0, 0, @p2, @p3)", key, module, tries, maxTries);
		}

		// A user with the CreateKeys right (not an administrator) to whom DemoProject is assigned.
		private SiteClient LogIn()
		{
			// The user, and with it the link to the project, is inserted only once; the project
			// row is created only if it is not already there.
			if (site.Count("select count(*) from tblUser where Username = 'keys'") == 0)
			{
				site.Sql("insert into tblUser (Username, Alias, Password, ChangePassword, Language, IsActive, IsAdministrator, ViewAndModify, Tools, CreateKeys, Reports, GridRowCount, DateFormat) " +
					"values ('keys', 'keys', '', 0, 'english', 1, 0, 0, 0, 1, 0, 25, 'DD/MM/YYYY')");
				if (site.Count("select count(*) from tblProject where ProjectId = 'DemoProject'") == 0)
					site.Sql("insert into tblProject (ProjectId, Projectname) values ('DemoProject', 'Demo project')");
				site.Sql("insert into tblProjectUser (idxProject, idxUser) values ((select idProject from tblProject where ProjectId = 'DemoProject'), (select idUser from tblUser where Username = 'keys'))");
			}
			return site.LogIn("keys");
		}

		// Posts the form back with the fields given by control id (inside the master page they carry a prefix).
		private static string Label(string html, string id)
		{
			// Returns the inner text of the span whose rendered id is the control id with the
			// master page prefix, or "" when no such span exists; the lazy match stops at the
			// first closing span.
			Match m = Regex.Match(html, "id=\"ctl00_cphMainPage_" + id + "\"[^>]*>(.*?)</span>", RegexOptions.Singleline);
			return m.Success ? m.Groups[1].Value : "";
		}

		[Fact]
		public void K1_KeyStoredWithItsFields_ExistingEntryKeyRefused()
		{
			var client = LogIn();
			string html = client.Get("AddKey.aspx");
			// Changing ddlActivation to MA posts back first, so the page renders the fields of
			// that key type; its answer is the base for the later posts, so their view state
			// matches the fields.
			html = Post(client, "AddKey.aspx", html, "ddlActivation", "ddlProjects", "DemoProject", "ddlActivation", "MA");
			// Calls the page method that the module change script calls when module 102 is picked.
			Ajax(client, "AddKey", "ModuleChange", "{\"module\":\"102\"}");
			string answer = Post(client, "AddKey.aspx", html, "lbSave", "ddlProjects", "DemoProject", "ddlActivation", "MA", "tbEntrykey", "K1-KEY", "tbMaxTries", "7", "tbExternalGroup", "Group K1");
			Assert.Equal("The key has been saved.", Label(answer, "lblError"));
			// CreatedBy must be the user logged in by LogIn, and every field posted above must be
			// stored.
			Assert.Equal(1, site.Count("select count(*) from tblWASActivation where Entrykey = 'K1-KEY' and Projectname = 'DemoProject' and ModuleID = '102' and Keytype = 2 and MaxTries = 7 and ExternalGroup = 'Group K1' and CreatedBy = 'keys'"));

			// The second save reuses the same page state with the same entry key; it must be
			// refused, and the count must stay at 1.
			answer = Post(client, "AddKey.aspx", html, "lbSave", "ddlProjects", "DemoProject", "ddlActivation", "MA", "tbEntrykey", "K1-KEY");
			Assert.Equal("An entry with this key already exists.", Label(answer, "lblError"));
			Assert.Equal(1, site.Count("select count(*) from tblWASActivation where Entrykey = 'K1-KEY'"));
		}

		[Fact]
		public void K2_SerialNumbersShownAndStored_MaxTriesNotANumberRefused()
		{
			var client = LogIn();
			// Other tests add rows of this type and module to the shared database, so the check
			// afterwards is relative to this count.
			int before = site.Count("select count(*) from tblWASActivation where Keytype = 2 and ModuleID = '101'");
			string html = client.Get("CreateSerialnumber.aspx");
			string answer = Post(client, "CreateSerialnumber.aspx", html, "lbSave", "ddlProjects", "DemoProject", "ddlModules", "101", "ddlNumberOfSNs", "3", "chkStoreInDB", "on", "tbMaxTries", "4");
			// The label separates the keys with "<br/>" and ends with one, so empty entries are
			// dropped; three keys give a length of 3.
			string[] keys = Label(answer, "lblKeys").Split(new[] { "<br/>" }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal(3, keys.Length);
			foreach (string key in keys)
				Assert.Equal(1, site.Count("select count(*) from tblWASActivation where Entrykey = @p0 and Keytype = 2 and ModuleID = '101' and MaxTries = 4", key));
			Assert.Equal(before + 3, site.Count("select count(*) from tblWASActivation where Keytype = 2 and ModuleID = '101'"));

			// A max tries value of "x" is refused before anything is generated, so the keys label
			// stays empty.
			answer = Post(client, "CreateSerialnumber.aspx", html, "lbSave", "ddlProjects", "DemoProject", "ddlModules", "101", "tbMaxTries", "x");
			Assert.Equal("'Max. tries' must be a valid number.", Label(answer, "lblError"));
			Assert.Equal("", Label(answer, "lblKeys"));
		}

		[Fact]
		public void K3_AdditionalKeyForInstallationCode_NonHexCodeRefused()
		{
			var client = LogIn();
			string html = client.Get("CreateAdditionalKey.aspx");
			// The installation code type list starts with "standard" selected, and the next post
			// relies on that default.
			Assert.Contains("<option selected=\"selected\" value=\"standard\">standard</option>", html);
			string answer = Post(client, "CreateAdditionalKey.aspx", html, "lbSave", "tbInstCode", "1234ABCD", "chkStoreInDB", "on");
			string key = Label(answer, "lblKeys").Replace("<br/>", "");
			Assert.Matches("^[0-9A-Z]{5}(-[0-9A-Z]{5}){4}$", key);
			// An additional key is stored with Keytype 1.
			Assert.Equal(1, site.Count("select count(*) from tblWASActivation where Entrykey = @p0 and Keytype = 1", key));

			answer = Post(client, "CreateAdditionalKey.aspx", html, "lbSave", "tbInstCode", "GGGGGGGG");
			Assert.Equal("'Installation code (1)' must be a valid hexadecimal number.", Label(answer, "lblError"));
			Assert.Equal("", Label(answer, "lblKeys"));
		}

		[Fact]
		public void K4_RequestGivesKeys_BadCodeRefused_UsedUpTriesRaisedAndSentAgain()
		{
			// The key starts with 0 of 1 tries used, so the first request uses it up.
			NewKey("K4-KEY", "102", 0, 1);
			var client = LogIn();
			string html = client.Get("AddActivationRequest.aspx");
			Assert.Contains("(<img src=\"pagecontent/img/required.jpg\" alt=\"\" /> = required, <img src=\"pagecontent/img/required4check.jpg\" alt=\"\" /> = checked", html);
			// Field name and value pairs; index 11 is the value of the last pair, the installation
			// code field, which the test overwrites between posts.
			string[] request = { "ddlProjects", "DemoProject", "ddlModules", "102", "tbEntrykey", "K4-KEY", "tbCustomername", "Joe", "chkCopyProtection", "on", "ddmbInstCodes$r0c4", "" };

			// Only four hex digits, so it fails the rule of 8 digits.
			request[11] = "12AB";
			string answer = Post(client, "AddActivationRequest.aspx", html, "lbSave", request);
			Assert.Equal("'Installation code (1)' must be a hexadecimal number with 8 digits.", Label(answer, "lblError"));

			request[11] = "1234ABCD";
			answer = Post(client, "AddActivationRequest.aspx", html, "lbSave", request);
			string key = Label(answer, "lblKeys");
			Assert.Matches("^[0-9A-Z]{5}(-[0-9A-Z]{5}){4}$", key);
			// site.Count reads the scalar here, and Tries has gone from 0 to 1.
			Assert.Equal(1, site.Count("select Tries from tblWASActivation where Entrykey = 'K4-KEY'"));

			// the one try is used up: the page asks to raise the maximum, the script confirms and posts back
			answer = Post(client, "AddActivationRequest.aspx", html, "lbSave", request);
			// The page only sets this hidden field, asking the script to confirm; no key is shown
			// yet.
			Assert.Equal("true", SiteClient.HiddenFields(answer)["ctl00$cphMainPage$hfRaiseMaxTries"]);
			Assert.Equal("", Label(answer, "lblKeys"));
			// Appends the confirmation the script would post; the page from the refusal is the
			// base, and the post raises no event.
			var confirmed = new List<string>(request) { "hfRaiseMaxTriesConfirmResult", "create" };
			answer = Post(client, "AddActivationRequest.aspx", answer, null, confirmed.ToArray());
			// After the maximum is raised, the same request gives the same key as before.
			Assert.Equal(key, Label(answer, "lblKeys"));
			// MaxTries went from 1 to 2.
			Assert.Equal(2, site.Count("select MaxTries from tblWASActivation where Entrykey = 'K4-KEY'"));
		}

		[Fact]
		public void P1_KeysInTextAnswer_WrongPasswordRefused()
		{
			NewKey("P1-KEY", "102", 0, 5);
			string settings = Path.Combine(site.SiteDir, "pagecontent", "SecuritySettings.xml");
			// Without the settings file, keygenerator.aspx asks for no password; File.Delete does
			// not throw when the file is absent.
			File.Delete(settings);
			// A client without a login: keygenerator.aspx is requested with no session.
			var client = site.NewClient();
			string query = "keygenerator.aspx?projectname=DemoProject&entrykey=P1-KEY&instcode=1234ABCD&instcodetype=1&customername=Joe&requesttype=ma&moduleid=102";
			// The answer is plain text with the key before the first '<'.
			string key = client.Get(query).Split('<')[0];
			Assert.Matches("^[0-9A-Z]{5}(-[0-9A-Z]{5}){4}$", key);

			// From now on the page requires the password "secret".
			File.WriteAllText(settings, "<SecuritySettings><WebsiteActivation><RestrictedIPAddresses /><Password>secret</Password></WebsiteActivation></SecuritySettings>");
			try
			{
				Assert.StartsWith("Wrong password.<", client.Get(query + "&password=wrong"));
				Assert.StartsWith(key + "<", client.Get(query + "&password=secret"));
			}
			finally
			{
				// Removes the file even when an assertion failed, so other tests see no password.
				File.Delete(settings);
			}
		}

		[Fact]
		public void K5_NoticeThatLooksLikeADateStoredAsTyped()
		{
			var client = LogIn();
			string html = client.Get("AddKey.aspx");
			html = Post(client, "AddKey.aspx", html, "ddlActivation", "ddlProjects", "DemoProject", "ddlActivation", "MA");
			string answer = Post(client, "AddKey.aspx", html, "lbSave", "ddlProjects", "DemoProject", "ddlActivation", "MA", "tbEntrykey", "K5-KEY", "tbNotice", "31.12.2030");
			Assert.Equal("The key has been saved.", Label(answer, "lblError"));
			// The notice "31.12.2030" must come back as it was typed and not as a reformatted
			// date.
			Assert.Equal("31.12.2030", site.Sql("select Notice from tblWASActivation where Entrykey = 'K5-KEY'"));
		}

		// A browser posts a text area's content without the one line break after its start tag.
		private static string TextArea(string html, string id)
		{
			// Reads the content of the text area whose rendered id matches, drops one leading line
			// break (CRLF or LF) and decodes HTML entities; when nothing matches, Groups[1].Value
			// is "", so the result is "".
			Match m = Regex.Match(html, "<textarea[^>]*id=\"ctl00_cphMainPage_" + id + "\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline);
			return System.Net.WebUtility.HtmlDecode(Regex.Replace(m.Groups[1].Value, "^\r?\n", ""));
		}

		[Fact]
		public void K6_EmptyNoticeBoxesPostNothing()
		{
			var client = LogIn();
			Assert.Equal("", TextArea(client.Get("CreateSerialnumber.aspx"), "tbNotice"));
			Assert.Equal("", TextArea(client.Get("CreateAdditionalKey.aspx"), "tbNotice"));
			string html = client.Get("AddKey.aspx");
			html = Post(client, "AddKey.aspx", html, "ddlActivation", "ddlProjects", "DemoProject", "ddlActivation", "MA");
			// Posts the notice box exactly as the browser would take it from the page.
			Post(client, "AddKey.aspx", html, "lbSave", "ddlProjects", "DemoProject", "ddlActivation", "MA", "tbEntrykey", "K6-KEY", "tbNotice", TextArea(html, "tbNotice"));
			// isnull accepts both a null and an empty Notice.
			Assert.Equal(1, site.Count("select count(*) from tblWASActivation where Entrykey = 'K6-KEY' and isnull(Notice, '') = ''"));
		}
	}
}
