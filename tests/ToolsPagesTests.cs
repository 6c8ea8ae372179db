/*
 * Drives the company information page, the service restart and the CSV import over HTTP. All tests
 * log in as one user, tools9, with every right. The local Post builds a multipart/form-data body
 * from the page's hidden fields, the given controls and an optional file part, because these pages
 * post a file input. Postbacks often start from the previous response rather than a fresh GET, so
 * page state carries from one step to the next.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static LPWAS.Tests.SiteLogin;

namespace LPWAS.Tests
{
	// CompanyInformationView, RestartService and Import, driven as a browser would.
	[Collection("Site")]
	public class ToolsPagesTests
	{
		private readonly SiteFixture site;

		public ToolsPagesTests(SiteFixture site)
		{
			this.site = site;
		}

		// A user of its own with the Tools and CreateKeys rights (empty password, no password change due).
		private SiteClient LogIn()
		{
			// tools9 is created once and reused; it is also an administrator.
			if (Convert.ToInt32(site.Sql("select count(*) from tblUser where Username = 'tools9'")) == 0)
				site.Sql("insert into tblUser (Username, Password, ChangePassword, Language, IsActive, IsAdministrator, ViewAndModify, Tools, CreateKeys, Reports, GridRowCount, DateFormat) " +
					"values ('tools9', '', 0, 'english', 1, 1, 1, 1, 1, 1, 25, 'DD/MM/YYYY')");
			return site.LogIn("tools9");
		}

		// Posts the page's form back as multipart/form-data, as a browser does for a form with a file
		// input: hidden fields, the given id/value pairs, the file (name "" = none chosen; no fileId = no file input).
		private static string Post(SiteClient client, string path, string html, string target, string fileId, string fileName, string content, params string[] idValues)
		{
			// Starts from the page's hidden fields, such as the view state, as a browser would
			// send them.
			var fields = SiteClient.HiddenFields(html);
			// Image buttons are raised through their ".x"/".y" coordinate fields instead, so those
			// calls pass a null target.
			if (target != null)
				fields["__EVENTTARGET"] = Name(html, target);
			for (int i = 0; i < idValues.Length; i += 2)
				fields[Name(html, idValues[i])] = idValues[i + 1];
			// A fresh GUID boundary cannot clash with the field values.
			string b = "----t9" + Guid.NewGuid().ToString("N");
			var sb = new StringBuilder();
			foreach (var kv in fields)
				sb.Append("--" + b + "\r\nContent-Disposition: form-data; name=\"" + kv.Key + "\"\r\n\r\n" + kv.Value + "\r\n");
			// An empty fileName sends an empty file part, which is how a browser sends a file
			// input with nothing chosen. The content is written as text, so only text files can be
			// sent.
			if (fileId != null)
				sb.Append("--" + b + "\r\nContent-Disposition: form-data; name=\"" + Name(html, fileId) + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n" + content + "\r\n");
			sb.Append("--" + b + "--\r\n");
			return client.Send("POST", path, "multipart/form-data; boundary=" + b, sb.ToString(), null);
		}

		[Fact]
		public void T5_CompanyNameAndLogo()
		{
			var client = LogIn();
			string html = client.Get("CompanyInformationView.aspx");
			// An empty file part is sent with the save, so the name is stored without a logo.
			string answer = Post(client, "CompanyInformationView.aspx", html, "lbSave", "uploadLogo", "", "", "tbCompanyName", "Acme T5");
			Assert.Contains("The company information has been saved.", answer);
			Assert.Equal("Acme T5", site.Sql("select CompanyName from tblCompanyInformation"));
			Assert.Contains("value=\"Acme T5\"", client.Get("CompanyInformationView.aspx"));

			// The image button is raised through its coordinates with no file, and the page asks
			// for a logo.
			Assert.Contains("Please fill in &#39;Logo&#39;.", Post(client, "CompanyInformationView.aspx", answer, null, "uploadLogo", "", "", "imgbtnUpload.x", "2", "imgbtnUpload.y", "2").Replace("'", "&#39;"));
			html = Post(client, "CompanyInformationView.aspx", answer, null, "uploadLogo", "t5logo.png", "PNGDATA-T5", "imgbtnUpload.x", "2", "imgbtnUpload.y", "2");
			string logo = Convert.ToString(site.Sql("select Logo from tblCompanyInformation"));
			// The stored logo name is 32 lowercase hex digits plus .png, not the uploaded name.
			Assert.Matches("^[0-9a-f]{32}\\.png$", logo);
			Assert.Equal("PNGDATA-T5", File.ReadAllText(Path.Combine(site.SiteDir, "pagecontent", "img", logo)));
			// Accepts either attribute order of the img tag on Tools.aspx.
			Assert.Matches("<img[^>]*src=\"[^\"]*pagecontent/img/" + logo + "\"[^>]*class=\"companylogo\"|class=\"companylogo\"[^>]*src=\"[^\"]*pagecontent/img/" + logo + "\"", client.Get("Tools.aspx"));
			Assert.Equal("PNGDATA-T5", client.Get("pagecontent/img/" + logo));

			// fileId is null, so the body has no file part at all; the delete button alone removes
			// the database value and the file.
			Post(client, "CompanyInformationView.aspx", html, null, null, null, null, "imgbtnDelete.x", "2", "imgbtnDelete.y", "2");
			Assert.Equal("", Convert.ToString(site.Sql("select Logo from tblCompanyInformation")));
			Assert.False(File.Exists(Path.Combine(site.SiteDir, "pagecontent", "img", logo)));
			Assert.DoesNotContain(logo, client.Get("Tools.aspx"));
		}

		[Fact]
		public void T6_RestartEndsSessions()
		{
			var client = LogIn();
			string html = client.Get("RestartService.aspx");
			try
			{
				// The restart button is sent as a form field, not through __doPostBack. The
				// WebException is tolerated because the answer may fail while the service stops.
				client.PostBack("RestartService.aspx", html, new Dictionary<string, string> { { Name(html, "btnRestart"), "Restart service" } });
			}
			catch (WebException) { }
			// The restart leaves this marker file in bin.
			Assert.True(File.Exists(Path.Combine(site.SiteDir, "bin", "lpwas.rs")));
			DateTime end = DateTime.Now.AddSeconds(120);
			string page = "";
			while (!page.Contains("tbUsername") && DateTime.Now < end)
			{
				try { page = client.Get("Tools.aspx"); }
				catch (WebException) { }
				Thread.Sleep(500);
			}
			Assert.Contains("tbUsername", page);
			// A new login reaches the tool list once the restart is over.
			Assert.Contains("tblTools", LogIn().Get("Tools.aspx"));
		}

		[Fact]
		public void T7_ImportKeysFromCsv()
		{
			// Gives the import an existing key to refuse as a duplicate; this insert has no rerun
			// guard.
			site.Sql("insert into tblWASActivation (Projectname, ModuleID, Keytype, Entrykey, IsLocked, Tries, MaxTries) values ('DemoProject', '', 1, 'T7-DUP', 0, 0, 5)");
			var client = LogIn();
			string html = client.Get("Import.aspx");
			// Four data rows: KEY-1 is valid, KEY-2 leaves MaxTries empty, DUP already exists and
			// KEY-3 has an invalid IsLocked. That gives 2 imported rows and 2 errors.
			string csv = "EntryKey;IsLocked;MaxTries;Notice\r\nT7-KEY-1;no;3;first\r\nT7-KEY-2;yes;;second\r\nT7-DUP;no;1;dup\r\nT7-KEY-3;maybe;2;bad\r\n";
			string answer = Post(client, "Import.aspx", html, null, "uploadCSV", "keys.csv", csv, "ddlProjects", "DemoProject", "ddlImporttype", "key", "ButtonStartImport", " Start import ");
			Assert.Contains("2 rows imported&nbsp;&nbsp;2 errors", answer);
			// The imported row takes the chosen project, keytype 1 and the logged-in user as
			// CreatedBy.
			Assert.Equal(1, Convert.ToInt32(site.Sql("select count(*) from tblWASActivation where Entrykey = 'T7-KEY-1' and Projectname = 'DemoProject' and Keytype = 1 and IsLocked = 0 and MaxTries = 3 and CreatedBy = 'tools9'")));
			// An empty MaxTries is stored as 1.
			Assert.Equal(1, Convert.ToInt32(site.Sql("select count(*) from tblWASActivation where Entrykey = 'T7-KEY-2' and IsLocked = 1 and MaxTries = 1")));
			Assert.Equal(0, Convert.ToInt32(site.Sql("select count(*) from tblWASActivation where Entrykey = 'T7-KEY-3'")));
			string link = WebUtility.HtmlDecode(Regex.Match(answer, "href=\"([^\"]*errors\\.csv)\"").Groups[1].Value);
			Assert.Equal("export/errors.csv", link);
			// The error file repeats the header with an Errors column and uses \n line endings.
			// The invalid-value row comes before the duplicate.
			Assert.Equal("EntryKey;IsLocked;MaxTries;Notice;Errors\nT7-KEY-3;maybe;2;bad;'IsLocked' must be a valid yes/no value. \nT7-DUP;no;1;dup;An activation with this entry key already exists.\n", client.Get(link));

			// Posting back from the result page with an empty file part is refused before any
			// import.
			answer = Post(client, "Import.aspx", answer, null, "uploadCSV", "", "", "ddlProjects", "DemoProject", "ddlImporttype", "key", "ButtonStartImport", " Start import ");
			Assert.Contains("Please choose a file to import.", answer);

			// the file's own ProjectName column is passed over; the next columns keep their values
			csv = "EntryKey;ProjectName;MaxTries\r\nT7-KEY-4;DemoProject;4\r\n";
			Post(client, "Import.aspx", client.Get("Import.aspx"), null, "uploadCSV", "keys.csv", csv, "ddlProjects", "DemoProject", "ddlImporttype", "key", "ButtonStartImport", " Start import ");
			// MaxTries is still read from its own column after the skipped ProjectName column.
			Assert.Equal(1, site.Count("select count(*) from tblWASActivation where Entrykey = 'T7-KEY-4' and MaxTries = 4"));
		}
	}
}
