/*
 * Drives LicenseView, ModuleView and DataView over HTTP as a user who has only the ViewAndModify
 * right, against licence files that NewLicenceFile builds directly in the database. Each test
 * builds its own key and licence file, named after the test, so rows from other tests in the
 * shared database do not interfere. A page is loaded with Get and posted back with Post, using the
 * loaded html as the base; the checks then read the returned html, the tables, and LastUrl to see
 * where a redirect ended. Script-driven actions are done by posting the hidden fields or image
 * button coordinates that the script or the browser would send.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;
using static LPWAS.Tests.SiteLogin;

namespace LPWAS.Tests
{
	// LicenseView, ModuleView and DataView over a licence file, driven as a browser would.
	[Collection("Site")]
	public class LicenceFileTests
	{
		private readonly SiteFixture site;

		public LicenceFileTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>
		/// The key is stored with Keytype 3 and module 'Licence'; its id is read back as the
		/// highest id with that entry key, using site.Count to read a scalar int.
		/// </summary>
		private int NewKey(string key)
		{
			site.Sql("insert into tblWASActivation (Projectname, ModuleID, Keytype, Entrykey) values ('DemoProject', 'Licence', 3, @p0)", key);
			return site.Count("select max(idWASActivation) from tblWASActivation where Entrykey = @p0", key);
		}

		// A licence file of a new key with the licence values copy protection 0, manufacturer "Maker" and file id hex 1A.
		private int NewLicenceFile(string key)
		{
			// Builds the chain set, then link to the key, then group (Grouptype 0), then part
			// (Parttype 0), then values; the inserts return no ids, so each parent id is read back
			// with max before its child is inserted.
			int idKey = NewKey(key);
			site.Sql("insert into tblLicValueSet (LVSName, Sourcetype) values (@p0, 1)", key + ".lic");
			int idSet = site.Count("select max(idLicValueSet) from tblLicValueSet where LVSName = @p0", key + ".lic");
			site.Sql("insert into tblLVSActivation (idxLicValueSet, idxWASActivation) values (@p0, @p1)", idSet, idKey);
			site.Sql("insert into tblLicValueGroup (idxLicValueSet, Grouptype, ModuleId) values (@p0, 0, '')", idSet);
			int idGroup = site.Count("select max(idLicValueGroup) from tblLicValueGroup where idxLicValueSet = @p0", idSet);
			site.Sql("insert into tblLicValuePart (idxLicValueGroup, Parttype) values (@p0, 0)", idGroup);
			int idPart = site.Count("select max(idLicValuePart) from tblLicValuePart where idxLicValueGroup = @p0", idGroup);
			// Three values in one part, with tokens 1, 3 and 6.
			site.Sql("insert into tblLicValue (idxLicValuePart, LVToken, LVValue, IsVisible, IsSystem) values (@p0, 1, '0', 1, 0), (@p0, 3, 'Maker', 1, 0), (@p0, 6, '1A', 1, 0)", idPart);
			return idSet;
		}

		// A user of its own with the ViewAndModify right only.
		private SiteClient LogIn()
		{
			// Created once with ViewAndModify set to 1 and every other right set to 0.
			if (site.Count("select count(*) from tblUser where Username = 'licences'") == 0)
				site.Sql("insert into tblUser (Username, Password, ChangePassword, Language, IsActive, IsAdministrator, ViewAndModify, Tools, CreateKeys, Reports, GridRowCount, DateFormat) " +
					"values ('licences', '', 0, 'english', 1, 0, 1, 0, 0, 0, 25, 'DD/MM/YYYY')");
			return site.LogIn("licences");
		}

		// Posts the page back with the fields (by control id) and, when named, a link button or image button as event.
		[Fact]
		public void L1_ValuesSavedAndCopyProtectionNeedsInstallationCode()
		{
			int idSet = NewLicenceFile("KEY-L1");
			var client = LogIn();
			string path = "LicenseView.aspx?MKWebRF_idLicValueSet=" + idSet;
			string html = client.Get(path);
			Assert.Equal("Maker", Value(html, "tbManufacturer"));
			// Copy protection 1 with an empty installation code must be refused.
			string answer = Post(client, path, html, "lbSave", "ddlCopyProtection", "1", "tbInstCode", "", "tbManufacturer", "Other");
			// Turns every plain apostrophe into the entity, so the check passes whether the page
			// encodes the quotes or not.
			Assert.Contains("Please fill in &#39;Installation code&#39;.", answer.Replace("'", "&#39;"));
			answer = Post(client, path, html, "lbSave", "ddlCopyProtection", "1", "tbInstCode", "1A2B3C4D", "tbManufacturer", "Other");
			Assert.Contains("The licence values have been saved.", answer);
			// A fresh login and Get shows what was stored, not the state of the postback.
			html = LogIn().Get(path);
			Assert.Equal("Other", Value(html, "tbManufacturer"));
			Assert.Equal("1A2B3C4D", Value(html, "tbInstCode"));
			// The file id stored as hex 1A is shown in decimal: 0x1A = 26.
			Assert.Equal("26", Value(html, "tbLicenseFileId"));
		}

		[Fact]
		public void L2_ModuleAddedShowsInGrid()
		{
			int idSet = NewLicenceFile("KEY-L2");
			var client = LogIn();
			string path = "ModuleView.aspx?MKWebRF_idLicValueGroup=-1&MKWebRF_idLicValueSet=" + idSet;
			string html = client.Get(path);
			Assert.Contains("<option value=\"102\">", html);
			// module 102 counts licences: the module change script writes its type into tbModuleType
			string answer = Post(client, path, html, "lbSave", "ddlModuleId", "102", "tbModuleType", "Module type 1 (U)", "tbNumberOfLicenses", "3", "tbValidUntilDay", "31/12/2030");
			// After saving, the page redirects to the licence view with AccIdx=2, the modules pane
			// (see L8).
			Assert.Contains("LicenseView.aspx?MKWebRF_idLicValueSet=" + idSet + "&AccIdx=2", client.LastUrl.PathAndQuery);
			// The grid row links to the new group (any id) and shows module 102, the project, 3
			// licences, the type and the date in that order.
			Assert.Matches("ModuleView\\.aspx\\?MKWebRF_idLicValueSet=" + idSet + "&amp;MKWebRF_idLicValueGroup=\\d+&amp;MKWebRF_ModuleId=102&amp;MKWebRF_Desciption=DemoProject&amp;PI=0\">102</a></td><td>DemoProject</td><td>3</td><td>Module type 1 \\(U\\)</td><td>31/12/2030</td>", answer);
			Assert.DoesNotContain("grid_column/U", answer);
			// The number of licences is stored as LVChangeValue of token 1 in the group of module
			// 102.
			Assert.Equal("3", site.Sql("select LV.LVChangeValue from tblLicValue LV inner join tblLicValuePart P on LV.idxLicValuePart = P.idLicValuePart " +
				"inner join tblLicValueGroup G on P.idxLicValueGroup = G.idLicValueGroup where G.idxLicValueSet = @p0 and G.ModuleId = '102' and LV.LVToken = 1", idSet));
		}

		[Fact]
		public void L3_DataEntryAddedAndParameterNameRequired()
		{
			int idSet = NewLicenceFile("KEY-L3");
			var client = LogIn();
			string path = "DataView.aspx?MKWebRF_idLicValuePart=-1&MKWebRF_idLicValueGroup=-1&MKWebRF_idLicValueSet=" + idSet;
			string html = client.Get(path);
			// A parameter of a single space counts as empty.
			string answer = Post(client, path, html, "lbSave", "tbParameter", " ", "tbValue", "blue");
			Assert.Contains("Please fill in &#39;Parameter&#39;.", answer.Replace("'", "&#39;"));
			answer = Post(client, path, html, "lbSave", "tbParameter", "Colour", "tbValue", "blue");
			Assert.Matches("DataView\\.aspx\\?MKWebRF_idLicValueSet=" + idSet + "&amp;MKWebRF_idLicValueGroup=\\d+&amp;MKWebRF_idLicValuePart=\\d+&amp;MKWebRF_Parameter=Colour", answer);
			Assert.Equal(1, site.Count("select count(*) from tblLicValuePart P inner join tblLicValueGroup G on P.idxLicValueGroup = G.idLicValueGroup where G.idxLicValueSet = @p0 and P.Partname = 'Colour'", idSet));
		}

		[Fact]
		public void L4_ModuleAndDataEntryDeletedInOneSession()
		{
			int idSet = NewLicenceFile("KEY-L4");
			var client = LogIn();
			string html = client.Get("ModuleView.aspx?MKWebRF_idLicValueGroup=-1&MKWebRF_idLicValueSet=" + idSet);
			// Adds module 103 (a group with Grouptype 1) and below a data entry "Size" (a group
			// with Grouptype 2).
			Post(client, "ModuleView.aspx?MKWebRF_idLicValueGroup=-1&MKWebRF_idLicValueSet=" + idSet, html, "lbSave", "ddlModuleId", "103");
			html = client.Get("DataView.aspx?MKWebRF_idLicValuePart=-1&MKWebRF_idLicValueGroup=-1&MKWebRF_idLicValueSet=" + idSet);
			Post(client, "DataView.aspx?MKWebRF_idLicValuePart=-1&MKWebRF_idLicValueGroup=-1&MKWebRF_idLicValueSet=" + idSet, html, "lbSave", "tbParameter", "Size");
			// The ids are kept as strings for the hidden fields posted below.
			string idModule = site.Sql("select idLicValueGroup from tblLicValueGroup where idxLicValueSet = @p0 and Grouptype = 1", idSet).ToString();
			string idData = site.Sql("select P.idLicValuePart from tblLicValuePart P inner join tblLicValueGroup G on P.idxLicValueGroup = G.idLicValueGroup where G.idxLicValueSet = @p0 and G.Grouptype = 2", idSet).ToString();

			string path = "LicenseView.aspx?MKWebRF_idLicValueSet=" + idSet;
			html = client.Get(path);
			// The delete script call carries the set id, the group id and the module number, with
			// HTML-encoded quotes.
			Assert.Contains("deleteModule(&#39;" + idSet + "&#39;, &#39;" + idModule + "&#39;, &#39;103&#39;", html);
			// What the delete script posts after confirmation: the id in hfIdModule and no event.
			html = Post(client, path, html, null, "hfIdModule", idModule);
			Assert.Contains("The module has been deleted.", html);
			Assert.Contains("deleteData(&#39;" + idSet + "&#39;, &#39;", html);
			// Based on the answer of the module deletion, so its view state is current.
			html = Post(client, path, html, null, "hfIdData", idData);
			Assert.Contains("The data has been deleted.", html);
			Assert.Equal(0, site.Count("select count(*) from tblLicValueGroup where idLicValueGroup = @p0", idModule));
			Assert.Equal(0, site.Count("select count(*) from tblLicValuePart where idLicValuePart = @p0", idData));
		}

		[Fact]
		public void L5_CopiedToAnotherKey()
		{
			int idSet = NewLicenceFile("KEY-L5");
			int idKey = NewKey("KEY-L5-TO");
			var client = LogIn();
			string path = "LicenseView.aspx?MKWebRF_idLicValueSet=" + idSet;
			string html = client.Get(path);
			Assert.Contains("Please fill in &#39;Key&#39;.", Post(client, path, html, "lbDoCopyLicense", "tbCopyLicenseKey", "").Replace("'", "&#39;"));
			// Taken before the failed copy, to show that the failure added no licence file.
			int files = site.Count("select count(*) from tblLicValueSet");
			string failed = Post(client, path, html, "lbDoCopyLicense", "tbCopyLicenseKey", "NO-SUCH-KEY");
			Assert.Contains("The licence file could not be copied.", failed);
			// The copy failure must show no other message.
			Assert.DoesNotContain("The module has been deleted.", failed);
			Assert.Equal(files, site.Count("select count(*) from tblLicValueSet"));
			string answer = Post(client, path, html, "lbDoCopyLicense", "tbCopyLicenseKey", "KEY-L5-TO");
			// The copy is found through its link to the target key and must be a new set.
			int idCopy = site.Count("select idxLicValueSet from tblLVSActivation where idxWASActivation = @p0", idKey);
			Assert.NotEqual(idSet, idCopy);
			// After the copy the browser lands on the view of the copy, which shows the copied
			// manufacturer.
			Assert.EndsWith("LicenseView.aspx?MKWebRF_idLicValueSet=" + idCopy, client.LastUrl.PathAndQuery);
			Assert.Equal("Maker", Value(answer, "tbManufacturer"));
		}

		[Fact]
		public void L6_LicenceFileDeleted()
		{
			int idSet = NewLicenceFile("KEY-L6");
			var client = LogIn();
			string path = "LicenseView.aspx?MKWebRF_idLicValueSet=" + idSet;
			// Deleting redirects to the licence file grid of ManageActivations.
			Post(client, path, client.Get(path), "lbDeleteLicense");
			Assert.EndsWith("ManageActivations.aspx?showgrid=licencefiles", client.LastUrl.PathAndQuery);
			// The set, its link to the key and its groups are all gone.
			Assert.Equal(0, site.Count("select count(*) from tblLicValueSet where idLicValueSet = @p0", idSet));
			Assert.Equal(0, site.Count("select count(*) from tblLVSActivation where idxLicValueSet = @p0", idSet));
			Assert.Equal(0, site.Count("select count(*) from tblLicValueGroup where idxLicValueSet = @p0", idSet));
		}

		[Fact]
		public void L7_CustomerLinkedAndUnlinked()
		{
			int idSet = NewLicenceFile("KEY-L7");
			site.Sql("insert into tblCustomerInfo (CompanyName, LastName) values ('Licensee L7', 'Smith')");
			string idCustomer = site.Sql("select max(idCustomerInfo) from tblCustomerInfo where CompanyName = 'Licensee L7'").ToString();
			var client = LogIn();
			string path = "LicenseView.aspx?MKWebRF_idLicValueSet=" + idSet;
			// what the lookup script does with the customer picked: the id into hfCustomerResult, then a postback
			string html = Post(client, path, client.Get(path), null, "hfCustomerResult", idCustomer);
			Assert.Contains(">Licensee L7</a>", html);
			// The customer is linked to the key of the licence file, not to the set itself.
			Assert.Equal(1, site.Count("select count(*) from tblCustomerInfoWASActivation CIA inner join tblLVSActivation A on A.idxWASActivation = CIA.idxWASActivation where A.idxLicValueSet = @p0", idSet));
			// An image button posts its click coordinates as name.x and name.y; any values raise
			// its click.
			html = Post(client, path, html, null, "imgbtnClearCustomer.x", "2", "imgbtnClearCustomer.y", "2");
			Assert.DoesNotContain(">Licensee L7</a>", html);
			Assert.Equal(0, site.Count("select count(*) from tblCustomerInfoWASActivation CIA inner join tblLVSActivation A on A.idxWASActivation = CIA.idxWASActivation where A.idxLicValueSet = @p0", idSet));
		}

		// The panes whose content the accordion shows (a hidden one is <div style="display:none;">).
		private static string Shown(string html)
		{
			// Concatenates the ids of panes whose header is followed directly by a content div
			// without a style, so hidden panes ("<div style=...>") do not match; with one pane
			// open the result is one id. The tempered group keeps the header match inside its own
			// div.
			string shown = "";
			foreach (Match m in Regex.Matches(html, "id=\"ctl00_cphMainPage_(ap\\w+)\">\\s*<div onclick[^>]*>\\s*<div class=\"subheader\">(?:(?!</div>).)*</div>\\s*</div><div>", RegexOptions.Singleline))
				shown += m.Groups[1].Value;
			return shown;
		}

		[Fact]
		public void L8_AccordionShowsTheSelectedPaneAcrossPostbacks()
		{
			int idSet = NewLicenceFile("KEY-L8");
			var client = LogIn();
			string path = "LicenseView.aspx?MKWebRF_idLicValueSet=" + idSet;
			// AccIdx=2 opens the modules pane on the first load.
			string html = client.Get(path + "&AccIdx=2");
			Assert.Equal("apModules", Shown(html));
			// what a click on the header "Additional information" leaves in the hidden field
			html = client.PostBack(path, html, new Dictionary<string, string> { { "ctl00_cphMainPage_accLicenseFile_SelectedIndex", "1" } });
			Assert.Equal("apAdditionalInfo", Shown(html));
			// The calendar attached to tbLicenseControlEnds uses day/month/year order, the same
			// order as the DateFormat set for the user in LogIn.
			Assert.Contains("Calendar.attach(\"ctl00_cphMainPage_tbLicenseControlEnds\", \"dd/MM/yyyy\");", html);
		}
	}
}
