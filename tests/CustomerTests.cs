/*
 * Drives the customer pages of the running site over HTTP as a logged-in user and checks both the
 * HTML answers and the rows left behind. Each test seeds its own rows through site.Sql, tagging
 * company names and keys with its code (C1, C4, ...), so searches such as C1's do not match rows
 * of other tests sharing the database. It then logs in as 'customers' and sends forms and page
 * methods through Post and Ajax. The lookup tests follow the popup round trip: PrepareLookup on
 * the calling page, a search in lookup.aspx, the chosen result link, then GetLookupResult on the
 * calling page.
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
	// ManageCustomers, ManageCustomer, the lookup popup and SendCustomerInfo, driven as a browser would.
	[Collection("Site")]
	public class CustomerTests
	{
		/// <summary>
		/// xunit gives every test instance of the Site collection this same fixture, so all of them
		/// share one site and one database.
		/// </summary>
		private readonly SiteFixture site;

		public CustomerTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>
		/// Returns the newest id for the name: max() picks the last insert if the same company was
		/// stored by an earlier run.
		/// </summary>
		private int NewCustomer(string company)
		{
			// The four newsletter flags and the last name are written explicitly, since
			// ManageCustomer and the lookup list are loaded from these rows.
			site.Sql("insert into tblCustomerInfo (CompanyName, LastName, Newsletter1, Newsletter2, Newsletter3, Newsletter4) values (@p0, 'Smith', 0, 0, 0, 0)", company);
			return Convert.ToInt32(site.Sql("select max(idCustomerInfo) from tblCustomerInfo where CompanyName = @p0", company));
		}

		/// <summary>
		/// Takes the id by exact Entrykey without max(), so each key string here is inserted once
		/// per database.
		/// </summary>
		private int NewKey(string key)
		{
			site.Sql("insert into tblWASActivation (Projectname, ModuleID, Keytype, Entrykey, IsLocked, Tries, MaxTries) values ('DemoProject', '', 1, @p0, 0, 0, 5)", key);
			return Convert.ToInt32(site.Sql("select idWASActivation from tblWASActivation where Entrykey = @p0", key));
		}

		// A user of its own with the CreateKeys right (empty password, no password change due).
		private SiteClient LogIn()
		{
			// Check-then-insert creates the user only on the first call; later tests reuse it.
			if (site.Count("select count(*) from tblUser where Username = 'customers'") == 0)
				site.Sql("insert into tblUser (Username, Password, ChangePassword, Language, IsActive, IsAdministrator, ViewAndModify, Tools, CreateKeys, Reports, GridRowCount, DateFormat) " +
					"values ('customers', '', 0, 'english', 1, 0, 1, 1, 1, 1, 25, 'DD/MM/YYYY')");
			return site.LogIn("customers");
		}

		// The form name of the control with this id (inside the master page it carries a prefix).
		// The event target of the link button with this id.
		[Fact]
		public void C1_SearchFindsByPartOfCompanyName()
		{
			NewCustomer("Zebrawidgets C1");
			NewCustomer("Othercorp C1");
			var client = LogIn();
			string html = client.Get("ManageCustomers.aspx");
			// The new-customer link appears twice on the list page; the count catches a missing or
			// duplicated one.
			Assert.Equal(2, Regex.Matches(html, "ManageCustomer\\.aspx\\?option=new&amp;origin=mc").Count);
			// "ebrawidg" sits inside the name, so only a contains-style search finds Zebrawidgets
			// C1; a prefix search would fail here.
			html = Post(client, "ManageCustomers.aspx", html, "lbSearch", "tbSearch", "ebrawidg");
			Assert.Contains("Zebrawidgets C1", html);
			Assert.DoesNotContain("Othercorp C1", html);
		}

		[Fact]
		public void C2_CreateAndEditCustomer_EmptyCompanyRefused()
		{
			var client = LogIn();
			string html = client.Get("ManageCustomer.aspx?option=new&origin=mc&PI=0");
			// Posting from the page's own html keeps its hidden state; only the named fields
			// change.
			string answer = Post(client, "ManageCustomer.aspx", html, "lbSave", "tbCompanyname", "", "tbLastname", "Doe");
			Assert.Contains("Please fill in 'Company name'.", answer);
			// Reposts the first page rather than the refused answer, so the same new-customer form
			// is saved this time.
			answer = Post(client, "ManageCustomer.aspx", html, "lbSave", "tbCompanyname", "Acme C2", "tbLastname", "Doe");
			Assert.Contains("The customer has been saved.", answer);
			int id = Convert.ToInt32(site.Sql("select idCustomerInfo from tblCustomerInfo where CompanyName = 'Acme C2'"));

			html = client.Get("ManageCustomer.aspx?MKWebRF_idCustomerInfo=" + id + "&PI=0");
			Assert.Contains("Acme C2", html);
			// Only tbCity is given; every other field keeps the value from the edit page, and the
			// DB check below confirms City alone.
			answer = Post(client, "ManageCustomer.aspx", html, "lbSave", "tbCity", "Berlin");
			Assert.Contains("The customer has been saved.", answer);
			Assert.Equal("Berlin", site.Sql("select City from tblCustomerInfo where idCustomerInfo = @p0", id));
		}

		[Fact]
		public void C3_DeleteCustomerWithItsKeyLinks()
		{
			int id = NewCustomer("Gone C3");
			// The key link is what DeleteCustomer also has to remove; the check further down
			// expects no link rows left.
			site.Sql("insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (@p0, @p1)", id, NewKey("KEY-C3"));
			var client = LogIn();
			string html = client.Get("ManageCustomer.aspx?MKWebRF_idCustomerInfo=" + id + "&PI=0");
			// hfDoDelete set to true stands for the confirmation; lbDelete is the event target.
			Post(client, "ManageCustomer.aspx", html, "lbDelete", "hfDoDelete", "true");
			// After the delete, the client ends on the customer list, so the delete ends in a
			// redirect to it.
			Assert.EndsWith("ManageCustomers.aspx", client.LastUrl.AbsolutePath);
			Assert.Equal(0, site.Count("select count(*) from tblCustomerInfo where idCustomerInfo = @p0", id));
			Assert.Equal(0, site.Count("select count(*) from tblCustomerInfoWASActivation where idxCustomerInfo = @p0", id));
			// The page's log, read through Tools.aspx, must hold no exception from the delete.
			Assert.DoesNotContain("DeleteCustomer causes an exception", client.Get("Tools.aspx?action=logfile"));
		}

		[Fact]
		public void C4_AssignKeyThroughLookupAndRemoveIt()
		{
			int id = NewCustomer("Keyholder C4");
			int keyId = NewKey("KEY-C4-7788");
			NewKey("KEY-OTHER-C4");
			int other = NewCustomer("Otherholder C4"); // holds the same key, and keeps it
			site.Sql("insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (@p0, @p1)", other, keyId);
			var client = LogIn();
			string html = client.Get("ManageCustomer.aspx?MKWebRF_idCustomerInfo=" + id + "&PI=0");

			// PrepareLookup has to run before lookup.aspx is opened, because it tells the popup
			// which field the lookup is for.
			Assert.Contains("\"error\":null", Ajax(client, "ManageCustomer", "PrepareLookup", "{\"field\":\"key\"}"));
			string popup = client.Get("lookup.aspx");
			// The .x and .y pair is how a browser submits an image button; "C4-77" matches only
			// KEY-C4-7788, so KEY-OTHER-C4 must be absent.
			popup = Post(client, "lookup.aspx", popup, null, "tbSearchvalue", "C4-77", "imgbtnSearch.x", "3", "imgbtnSearch.y", "3");
			Assert.DoesNotContain("KEY-OTHER-C4", popup);
			// Takes the first result link from the popup and undoes HTML entities such as &amp;
			// before requesting it.
			string link = WebUtility.HtmlDecode(Regex.Match(popup, "href=\"(lookup\\.aspx\\?[^\"]*)\"").Groups[1].Value);
			// The popup marks the pick as done in txtStatus; the pattern allows either attribute
			// order.
			Assert.Matches("id=\"txtStatus\"[^>]*value=\"done\"|value=\"done\"[^>]*id=\"txtStatus\"", client.Get(link));
			Assert.Contains("\"value\":\"KEY-C4-7788\"", Ajax(client, "ManageCustomer", "GetLookupResult", "{\"field\":\"key\"}"));

			// A null event target posts the form with only tbKey changed, which assigns the key to
			// the customer shown.
			string answer = Post(client, "ManageCustomer.aspx", html, null, "tbKey", "KEY-C4-7788");
			Assert.Contains("The key has been saved and assigned to the customer, if one was given.", answer);
			Assert.Contains("KEY-C4-7788", answer);
			Assert.Equal(1, site.Count("select count(*) from tblCustomerInfoWASActivation where idxCustomerInfo = @p0 and idxWASActivation = @p1", id, keyId));

			// Requesting the page with both ids removes exactly that customer-key pair.
			answer = client.Get("ManageCustomer.aspx?MKWebRF_idWASActivation=" + keyId + "&MKWebRF_idCustomerInfo=" + id + "&PI=0");
			Assert.Contains("The key assignment has been removed.", answer);
			Assert.Equal(0, site.Count("select count(*) from tblCustomerInfoWASActivation where idxCustomerInfo = @p0", id));
			// The same key stays linked to the other customer, so removal is scoped to the pair,
			// not to the key.
			Assert.Equal(1, site.Count("select count(*) from tblCustomerInfoWASActivation where idxCustomerInfo = @p0", other));
		}

		[Fact]
		public void C4_KeyAssignedRightAfterSavingANewCustomerIsHis()
		{
			int keyId = NewKey("KEY-C4-NEW");
			var client = LogIn();
			string html = client.Get("ManageCustomer.aspx?option=new&origin=mc&PI=0");
			// html is replaced by the page returned after saving, so the next post is made from
			// the saved customer's page.
			html = Post(client, "ManageCustomer.aspx", html, "lbSave", "tbCompanyname", "Newborn C4", "tbLastname", "Doe");
			string answer = Post(client, "ManageCustomer.aspx", html, null, "tbKey", "KEY-C4-NEW");
			Assert.Contains("KEY-C4-NEW", answer);
			// The subquery finds the new customer by name, since the test never learns its id.
			Assert.Equal(1, site.Count("select count(*) from tblCustomerInfoWASActivation where idxWASActivation = @p0 and idxCustomerInfo = (select idCustomerInfo from tblCustomerInfo where CompanyName = 'Newborn C4')", keyId));
		}

		[Fact]
		public void C5_LookupPicksCustomerAndAddsNewOne()
		{
			int id = NewCustomer("Findme C5");
			var client = LogIn();
			// The page is opened first so the PrepareLookup call below has a page to belong to.
			client.Get("ManageCustomer.aspx?option=new&PI=0");
			Ajax(client, "ManageCustomer", "PrepareLookup", "{\"field\":\"customer\"}");
			string popup = client.Get("lookup.aspx");
			popup = Post(client, "lookup.aspx", popup, null, "tbSearchvalue", "ndme C", "imgbtnSearch.x", "3", "imgbtnSearch.y", "3");
			string link = WebUtility.HtmlDecode(Regex.Match(popup, "href=\"(lookup\\.aspx\\?[^\"]*)\"").Groups[1].Value);
			// The result link carries the customer id, so picking it hands exactly this id back to
			// ManageCustomer.
			Assert.Contains("MKWebRF_idCustomerInfo=" + id, link);
			client.Get(link);
			Assert.Contains("\"value\":\"" + id + "\"", Ajax(client, "ManageCustomer", "GetLookupResult", "{\"field\":\"customer\"}"));

			// a page whose GetLookupResult is LPWebFrontend.HandleCustomerLookupResult
			Ajax(client, "LicenseView", "PrepareLookup", "{\"field\":\"customer\"}");
			popup = client.Get("lookup.aspx");
			// This caller's popup offers the grid for entering a new customer; r0c1 is its first
			// row.
			Assert.Contains("name=\"ddmbNewFields$r0c1\"", popup);
			// As the DB query below shows, r0c1 becomes CompanyName and r2c1 LastName.
			popup = client.PostBack("lookup.aspx", popup, new Dictionary<string, string> { { "ddmbNewFields$r0c1", "Newco C5" }, { "ddmbNewFields$r2c1", "Neu" } }, "lbSave");
			Assert.Contains("value=\"done\"", popup);
			string result = Ajax(client, "LicenseView", "GetLookupResult", "{\"field\":\"customer\"}");
			int newId = Convert.ToInt32(site.Sql("select idCustomerInfo from tblCustomerInfo where CompanyName = 'Newco C5' and LastName = 'Neu'"));
			// The result joins id and company with '#': a new id of 17 gives "17#Newco C5".
			Assert.Contains("\"value\":\"" + newId + "#Newco C5\"", result);
		}

		[Fact]
		public void P2_SendCustomerInfoStoresCustomer()
		{
			// A throwaway request gets the site running before NewKey writes to its tables.
			site.NewClient().Get("Login.aspx");
			NewKey("KEY-P2");
			// A fresh client that never logs in: SendCustomerInfo answers without a session.
			var client = site.NewClient();
			string answer = client.Get("SendCustomerInfo.aspx?companyname=Sender%20P2&firstname=Ann&lastname=Lee&projectname=DemoProject&entrykey=KEY-P2&newsletter1=yes");
			// newsletter1=yes is stored as Newsletter1 = 1, as the count below checks.
			Assert.StartsWith("SendCustomerInfo ends with: ", answer);
			Assert.Equal(1, site.Count("select count(*) from tblCustomerInfo where CompanyName = 'Sender P2' and FirstName = 'Ann' and Newsletter1 = 1"));
			// Both refusals come back as plain text at the start of the answer.
			Assert.StartsWith("Please fill in 'Companyname'.", client.Get("SendCustomerInfo.aspx?firstname=Ann&lastname=Lee&projectname=DemoProject"));
			Assert.StartsWith("The project you specified doesn't exist!", client.Get("SendCustomerInfo.aspx?companyname=X&firstname=Ann&lastname=Lee&projectname=NoSuchProject"));
		}
	}
}
