/*
 * Exercises the report pages over HTTP against a shared site and database, with report tests
 * running one at a time in the "Site" collection. Key seeds a key row, one request row, a history
 * row joining the two and an optional installation code. Each test logs in through LogIn, fetches
 * a page, and reads the report grid back with Listed as a sorted, comma-joined list of key
 * suffixes. The seeded rows are never deleted, so the helpers skip rows that already exist and the
 * assertions match on the RPT-/RPU- prefixes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static LPWAS.Tests.SiteLogin;

namespace LPWAS.Tests
{
	// Reports.aspx and Report.aspx with its 13 kinds, driven as a browser would.
	[Collection("Site")]
	public class ReportTests
	{
		private readonly SiteFixture site;

		public ReportTests(SiteFixture site)
		{
			this.site = site;
		}

		// A key of the project with one request (and its installation code) in its history.
		private void Key(string key, int keytype, bool locked, int requesttype, int result, string instcode, string project = "DemoProject")
		{
			// Returns early when the activation already exists, so reruns add no duplicate rows. A
			// duplicate would make the TheKey and Entrykey subselects below return more than one
			// row and fail the scalar subqueries.
			if (Convert.ToInt32(site.Sql("select count(*) from tblWASActivation where Entrykey = @p0", key)) > 0)
				return;
			site.Sql("insert into tblWASActivation (Projectname, ModuleID, Keytype, Entrykey, IsLocked, Tries, MaxTries, Created) values (@p0, 'M1', @p1, @p2, @p3, 1, 5, '2024-02-01 10:00:00')", project, keytype, key, locked);
			site.Sql("insert into tblWASRequest (RequestTime, Requesttype, Result, Projectname, ModuleID, TheKey, Customername) values ('2024-02-01 10:00:00', @p0, @p1, @p2, 'M1', @p3, 'Customer')", requesttype, result, project, key);
			// Both ids are found by key through subselects, so the activation and request inserts
			// must come first.
			site.Sql("insert into tblHistory (idxWASRequest, idxWASActivation, Result) values ((select idWASRequest from tblWASRequest where TheKey = @p0), (select idWASActivation from tblWASActivation where Entrykey = @p0), 1)", key);
			if (instcode != null)
				site.Sql("insert into tblInstCode (idxWASRequest, Code, InstCode) values ((select idWASRequest from tblWASRequest where TheKey = @p0), 1, @p1)", key, instcode);
		}

		// A user with the Reports and ViewAndModify rights (empty password), showing the key and project of requests.
		private SiteClient LogIn(string user, bool admin)
		{
			// Creates the user only once. GridRowCount 500 keeps every seeded key on the first
			// page of the grid.
			if (Convert.ToInt32(site.Sql("select count(*) from tblUser where Username = @p0", user)) == 0)
				site.Sql("insert into tblUser (Username, Password, ChangePassword, Language, IsActive, IsAdministrator, ViewAndModify, Tools, CreateKeys, Reports, GridRowCount, DateFormat, DisplayFieldsWASRequest) " +
					"values (@p0, '', 0, 'english', 1, @p1, 1, 0, 0, 1, 500, 'DD/MM/YYYY', '100;39;85;69')", user, admin);
			return site.LogIn(user);
		}

		// The keys <prefix>* the report's grid lists.
		private static string Listed(string html, string prefix = "RPT-")
		{
			// The match is greedy and Singleline, so it runs from the gvReports table to the last
			// hfReportId on the page. Keys shown anywhere else on the page are not counted.
			Match grid = Regex.Match(html, "<table[^>]*gvReports\".*hfReportId", RegexOptions.Singleline);
			Assert.True(grid.Success, "no grid: " + html);
			// For example, "RPT-AddressCo" and "RPT-OK" become "AddressCo,OK". Distinct collapses
			// a key that occurs more than once in a row, and OrderBy makes the result independent
			// of grid order.
			return string.Join(",", Regex.Matches(grid.Value, prefix + "[A-Za-z0-9]+").Cast<Match>().Select(m => m.Value.Substring(prefix.Length)).Distinct().OrderBy(k => k));
		}

		[Fact]
		public void R1_ReportListWithHelpAndProjectPreset()
		{
			var client = LogIn("reports", true);
			string html = client.Get("Reports.aspx");
			// Counts the report links on the list page; there must be exactly 13 kinds.
			Assert.Equal(13, Regex.Matches(html, "<td><a href=\"Report\\.aspx\\?openreport=\\w+\">").Count);
			Assert.Contains("help/index.htm?reports.htm", html);
			// The AjaxPro call stores the project choice, and the next Report.aspx shows that
			// project as the selected option.
			Ajax(client, "Reports", "SetProjectName", "{\"project\":\"DemoProject\"}");
			Assert.Contains("<option selected=\"selected\" value=\"DemoProject\">", client.Get("Report.aspx?openreport=activation"));
		}

		[Fact]
		public void R2_EachKindListsWhatItsRuleSelects_AndExports()
		{
			// Each key's arguments are keytype, locked, request type, result and installation
			// code; only ERR carries a non-zero result (3005).
			Key("RPT-OK", 1, false, 1, 0, "RPT-IC-OK");
			Key("RPT-ERR", 1, false, 1, 3005, null);
			Key("RPT-LOCKED", 1, true, 1, 0, null);
			Key("RPT-CHECK", 3, false, 4, 0, null);
			Key("RPT-MOVED", 3, false, 5, 0, null);
			// REACT1/REACT2 share one installation code with keytype 2, and REUSE1/REUSE2 do the
			// same with keytype 1. Only the second key of each pair is expected in reactivations
			// and reusedactivations.
			Key("RPT-REACT1", 2, false, 1, 0, "RPT-IC-REACT");
			Key("RPT-REACT2", 2, false, 1, 0, "RPT-IC-REACT");
			Key("RPT-REUSE1", 1, false, 1, 0, "RPT-IC-REUSE");
			Key("RPT-REUSE2", 1, false, 1, 0, "RPT-IC-REUSE");
			// These rows are not guarded against reruns; each run adds another customer and
			// licence-file row with the same names.
			site.Sql("insert into tblCustomerInfo (CompanyName, LastName, EntryKey, Projectname) values ('RPT-AddressCo', 'Smith', 'RPT-OK', 'DemoProject')");
			site.Sql("insert into tblLicValueSet (LVSName, Sourcetype) values ('RPT-LicFile', 1)");
			site.Sql("insert into tblLVSActivation (idxLicValueSet, idxWASActivation) values ((select max(idLicValueSet) from tblLicValueSet where LVSName = 'RPT-LicFile'), (select idWASActivation from tblWASActivation where Entrykey = 'RPT-OK'))");

			// successful holds the keys whose request result is 0 and whose request type is 1;
			// LOCKED counts as successful.
			const string all = "CHECK,ERR,LOCKED,MOVED,OK,REACT1,REACT2,REUSE1,REUSE2", successful = "LOCKED,OK,REACT1,REACT2,REUSE1,REUSE2";
			var expected = new Dictionary<string, string> {
				{ "activation", all }, { "requests", all }, { "addresslist", "AddressCo,OK" }, { "erractivations", "ERR" }, { "errrequests", "ERR" },
				{ "lockedlicences", "LOCKED" }, { "licverchecks", "CHECK" }, { "movedlics", "CHECK,MOVED" }, { "succactivations", successful },
				{ "succrequests", successful }, { "reactivations", "REACT2" }, { "reusedactivations", "REUSE2" }, { "licensefiles", "LicFile" } };
			var client = LogIn("reports", true);
			foreach (var kind in expected)
				Assert.True(kind.Value == Listed(client.Get("Report.aspx?openreport=" + kind.Key)), kind.Key + ": " + Listed(client.Get("Report.aspx?openreport=" + kind.Key)));

			string html = client.Get("Report.aspx?openreport=requests");
			// Every search posts back from the same fetched html, so each one starts from the
			// page's first state. "RPT-REUSE" selects both REUSE keys, so the entry-key box
			// matches a part of the key.
			Assert.Equal("REUSE1,REUSE2", Listed(Post(client, "Report.aspx", html, "lbSearch", "tbEntrykey", "RPT-REUSE")));
			// Combines a field condition (Result = 3005) with the entry-key filter; only ERR
			// passes both.
			Assert.Equal("ERR", Listed(Post(client, "Report.aspx", html, "lbSearch", "ddlSearchField", "Result", "ddlSearchCondition", "=", "TextBoxSearchValue", "3005", "tbEntrykey", "RPT-")));
			Assert.Equal("LicFile", Listed(Post(client, "Report.aspx", client.Get("Report.aspx?openreport=licensefiles"), "lbSearch", "tbEntrykey", "RPT-OK")));
			html = client.Get("Report.aspx?openreport=activation"); // the keys were created on 01/02/2024
			// Searches for a day other than the creation day with "<>", so ERR is still listed.
			Assert.Equal("ERR", Listed(Post(client, "Report.aspx", html, "lbSearch", "ddlSearchField", "Created", "ddlSearchCondition", "<>", "TextBoxSearchValue", "02/02/2024", "tbEntrykey", "RPT-ERR")));
			Assert.Equal("ERR", Listed(Post(client, "Report.aspx", html, "lbSearch", "ddlSearchField", "Keytype", "ddlSearchCondition", "=", "TextBoxSearchValue", "Keytype=1,Keytype=9", "tbEntrykey", "RPT-ERR")));
			html = client.Get("Report.aspx?openreport=requests");
			// Posting the export link ends on a Requests.xlsx download that returns 200.
			Post(client, "Report.aspx", html, "lbGenerateReport");
			Assert.EndsWith("/Requests.xlsx", client.LastUrl.AbsolutePath);
			Assert.Equal(System.Net.HttpStatusCode.OK, client.LastStatus);
		}

		[Fact]
		public void R2_NonAdministratorSeesOnlyHisProjects()
		{
			// Gives one key in the user's project and one in a project the user is not assigned
			// to.
			Key("RPU-MINE", 1, false, 1, 0, null);
			Key("RPU-FOREIGN", 1, false, 1, 0, null, "ForeignProject");
			foreach (string key in new[] { "RPU-MINE", "RPU-FOREIGN" }) // a licence file of each key, named as the key
			{
				site.Sql("insert into tblLicValueSet (LVSName, Sourcetype) values (@p0, 1)", key);
				site.Sql("insert into tblLVSActivation (idxLicValueSet, idxWASActivation) values ((select max(idLicValueSet) from tblLicValueSet where LVSName = @p0), (select idWASActivation from tblWASActivation where Entrykey = @p0))", key);
			}
			// The project row is needed only so the user can be linked to it. min(idProject) picks
			// a single row if several exist.
			if (Convert.ToInt32(site.Sql("select count(*) from tblProject where ProjectId = 'DemoProject'")) == 0)
				site.Sql("insert into tblProject (ProjectId, Projectname) values ('DemoProject', 'DemoProject')");
			var client = LogIn("reportsuser", false);
			// Runs after LogIn, because the subselect needs the user row that LogIn creates.
			site.Sql("insert into tblProjectUser (idxProject, idxUser) values ((select min(idProject) from tblProject where ProjectId = 'DemoProject'), (select idUser from tblUser where Username = 'reportsuser'))");
			foreach (string kind in new[] { "activation", "requests", "licensefiles" })
			{
				string listed = Listed(client.Get("Report.aspx?openreport=" + kind), "RPU-");
				Assert.Contains("MINE", listed);
				Assert.DoesNotContain("FOREIGN", listed);
			}
			string export = Ajax(client, "GenerateExport", "DoExport", "{\"type\":\"report\"}");
			// The export answer is JSON whose value begins with the file path; the capture stops
			// at the first '#' or quote.
			string csv = client.Get(Regex.Match(export, "\"value\":\"([^\"#]+)").Groups[1].Value);
			Assert.Contains("RPU-MINE", csv);
			Assert.DoesNotContain("RPU-FOREIGN", csv);
			string files = client.Get("ManageActivations.aspx?showgrid=licencefiles"); // V1 lists the licence files as the report does
			Assert.Contains("RPU-MINE", files);
			Assert.DoesNotContain("RPU-FOREIGN", files);
			// An administrator sees the foreign key too, so the filtering above comes from the
			// project assignment.
			Assert.Contains("FOREIGN", Listed(LogIn("reports", true).Get("Report.aspx?openreport=activation"), "RPU-"));
		}

		[Fact]
		public void R2_StartDateAfterEndDateShowsItsText()
		{
			var client = LogIn("reports", true);
			string html = client.Get("Report.aspx?openreport=requests");
			string answer = Post(client, "Report.aspx", html, "lbSearch", "tbStartDate", "20/02/2024", "tbEndDate", "10/02/2024");
			// Replacing raw apostrophes with &#39; lets the text match whether or not the page
			// encodes them.
			Assert.Contains("&#39;From&#39; must not be later than &#39;To&#39;", answer.Replace("'", "&#39;"));
		}

		[Fact]
		public void R3_DateBoxesGetTheCalendarInTheUsersFormat()
		{
			string html = LogIn("reports", true).Get("Report.aspx?openreport=requests");
			// The calendar script must be emitted once even though two boxes use it.
			Assert.Single(Regex.Matches(html, "var Calendar = "));
			// The .NET format "dd/MM/yyyy" matches the user's DateFormat of DD/MM/YYYY.
			Assert.Contains("Calendar.attach(\"ctl00_cphMainPage_tbStartDate\", \"dd/MM/yyyy\");", html);
			Assert.Contains("Calendar.attach(\"ctl00_cphMainPage_tbEndDate\", \"dd/MM/yyyy\");", html);
		}
	}
}
