/*
 * Drives the user list, the user editor with its project popup, and the user, display, security
 * and e-mail settings over HTTP. NewUser creates a user once with an empty password, no password
 * change due and no rights except the administrator flag. Users are never deleted, so each test
 * uses its own names. Postbacks go through SiteLogin's Post and Name. Several tests save settings
 * and then read them back from a new GET, the database, or an XML file under pagecontent.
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
	// ManageUsers, ManageUser with the project popup, UserSettings, DisplayFields,
	// SecuritySettings and EmailSettings, driven as a browser would.
	[Collection("Site")]
	public class UserAdministrationTests
	{
		private readonly SiteFixture site;

		public UserAdministrationTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>
		/// Alias is set to the user name and rows becomes GridRowCount, the grid page size.
		/// </summary>
		private int NewUser(string username, bool admin, int rows = 25)
		{
			if (site.Sql("select idUser from tblUser where Username = @p0", username) == null)
				site.Sql("insert into tblUser (Username, Password, ChangePassword, Alias, Lastname, eMail, Language, IsActive, IsAdministrator, ViewAndModify, Tools, CreateKeys, Reports, GridRowCount, DateFormat) " +
					"values (@p0, '', 0, @p0, 'Doe', 'a@b.invalid', 'english', 1, @p1, 0, 0, 0, 0, @p2, 'DD/MM/YYYY')", username, admin, rows);
			return Convert.ToInt32(site.Sql("select idUser from tblUser where Username = @p0", username));
		}

		// Logs in as a user of its own (empty password, no password change due).
		private SiteClient LogIn(string username, bool admin = true, int rows = 25)
		{
			// NewUser returns the id, but creating the user is all that matters here; the id is
			// looked up again where needed.
			NewUser(username, admin, rows);
			return site.LogIn(username);
		}

		// The form name of the control with this id (inside the master page it carries a prefix).
		// The event target of a link button or grid (the name in its __doPostBack call).
		[Fact]
		public void U1_GridListsUsersWithPaging()
		{
			for (int i = 0; i < 6; i++)
				NewUser("u1_user" + i, false);
			var client = LogIn("u1_admin", true, 2);
			string html = client.Get("ManageUsers.aspx");
			Assert.Equal(2, Regex.Matches(html, "ManageUser\\.aspx\\?MKWebRF_idUser=").Count);
			var names = new List<string>();
			using (var conn = new SqlConnection(site.ConnectionString))
			{
				conn.Open();
				var reader = new SqlCommand("select Username from tblUser where Username != 'supervisor' order by Username", conn).ExecuteReader();
				while (reader.Read())
					names.Add(reader.GetString(0));
			}
			// A grid postback carries "Page$n" or "Sort$column" as __EVENTARGUMENT, with the
			// grid's name as the event target.
			var fields = new Dictionary<string, string> { { "__EVENTARGUMENT", "Page$2" } };
			html = client.PostBack("ManageUsers.aspx", html, fields, Name(html, "gvManageUsers"));
			// Page 2 with 2 rows shows names[2] and names[3], so names[2] is present and names[0]
			// is not.
			Assert.Contains(">" + names[2] + "</a>", html);
			Assert.DoesNotContain(">" + names[0] + "</a>", html);

			// sorted by name twice (descending), the next page goes on in that order
			fields["__EVENTARGUMENT"] = "Sort$Username";
			// The sort starts from a fresh GET. Sorting by Username twice turns the order
			// descending.
			html = client.PostBack("ManageUsers.aspx", client.Get("ManageUsers.aspx"), fields, Name(html, "gvManageUsers"));
			html = client.PostBack("ManageUsers.aspx", html, fields, Name(html, "gvManageUsers"));
			fields["__EVENTARGUMENT"] = "Page$2";
			html = client.PostBack("ManageUsers.aspx", html, fields, Name(html, "gvManageUsers"));
			// Descending, page 2 holds names[Count-3] and names[Count-4]. With at least seven
			// names, names[2] is not among them.
			Assert.Contains(">" + names[names.Count - 3] + "</a>", html);
			Assert.DoesNotContain(">" + names[2] + "</a>", html);
		}

		[Fact]
		public void U2_CreateUserRefusesEmptyAliasAndTakenName()
		{
			var client = LogIn("u2_admin");
			string html = client.Get("ManageUser.aspx?option=new&PI=0");
			// Every attempt posts from the same html. An empty Alias is refused first.
			string answer = Post(client, "ManageUser.aspx?option=new&PI=0", html, "lbSave", "tbUsername", "u2_new", "tbAlias", "", "tbLastName", "New", "tbEmail", "n@b.invalid");
			Assert.Contains("Please fill in 'Alias'.", answer);
			answer = Post(client, "ManageUser.aspx?option=new&PI=0", html, "lbSave", "tbUsername", "u2_admin", "tbAlias", "x", "tbLastName", "New", "tbEmail", "n@b.invalid");
			Assert.Contains("This user name is already taken.", answer);
			answer = Post(client, "ManageUser.aspx?option=new&PI=0", html, "lbSave", "tbUsername", "u2_new", "tbAlias", "nu", "tbLastName", "New", "tbEmail", "n@b.invalid", "chkReports", "on", "chkActive", "on");
			Assert.Contains("The user has been saved.", answer);
			// A new user gets 50 rows per page, and the Reports box is stored.
			Assert.Equal(true, site.Sql("select Reports from tblUser where Username = 'u2_new' and Alias = 'nu' and GridRowCount = 50"));
			// the new user has no password yet: he must choose one first
			Assert.Contains("ChangePassword.aspx", site.LogIn("u2_new").LastUrl.ToString());
		}

		[Fact]
		public void U3_EditUserDataAndRights()
		{
			int id = NewUser("u3_user", false);
			var client = LogIn("u3_admin");
			string path = "ManageUser.aspx?MKWebRF_idUser=" + id + "&PI=0";
			string html = client.Get(path);
			// The editor fills tbUsername with the chosen user's name.
			Assert.Equal("u3_user", Value(html, "tbUsername"));
			string answer = Post(client, path, html, "lbSave", "tbFirstName", "Jane", "chkCreateKeys", "on");
			Assert.Contains("The user has been saved.", answer);
			// Only the posted first name and the ticked CreateKeys box are checked.
			Assert.Equal(true, site.Sql("select CreateKeys from tblUser where idUser = @p0 and Firstname = 'Jane'", id));
		}

		[Fact]
		public void U4_DeleteUser()
		{
			int id = NewUser("u4_user", false);
			var client = LogIn("u4_admin");
			string path = "ManageUser.aspx?MKWebRF_idUser=" + id + "&PI=0";
			string html = client.Get(path);
			// hfDoDelete=true is the confirmation the page's delete link expects alongside its
			// event.
			Post(client, path, html, "lbDelete", "hfDoDelete", "true");
			Assert.Null(site.Sql("select idUser from tblUser where idUser = @p0", id));
		}

		[Fact]
		public void U5_ResetPasswordForcesChangeAtNextLogin()
		{
			int id = NewUser("u5_user", false);
			// A non-empty password, so the reset has something to clear.
			site.Sql("update tblUser set Password = 'ABC' where idUser = @p0", id);
			var client = LogIn("u5_admin");
			string path = "ManageUser.aspx?MKWebRF_idUser=" + id + "&PI=0";
			string html = client.Get(path);
			Assert.Contains("The password has been reset.", Post(client, path, html, "lbResetPassword", "hfDoReset", "true"));
			// Reset empties the password and sets a change due, so the next login goes to
			// ChangePassword.
			Assert.Equal(true, site.Sql("select ChangePassword from tblUser where idUser = @p0 and Password = ''", id));
			var user = site.LogIn("u5_user");
			Assert.Contains("ChangePassword.aspx", user.LastUrl.ToString());
		}

		[Fact]
		public void U6_AssignProjectsThroughThePopup()
		{
			int id = NewUser("u6_user", false);
			var client = LogIn("u6_admin");
			string path = "ManageUser.aspx?MKWebRF_idUser=" + id + "&PI=0";
			string html = client.Get(path);
			Assert.Contains("No projects assigned.", html);
			// PrepareMultipleSelection readies the popup for the projects field; a null error
			// means it succeeded.
			Assert.Contains("\"error\":null", Ajax(client, "ManageUser", "PrepareMultipleSelection", "{\"field\":\"projects\"}"));
			string popup = client.Get("WebForm4n.aspx");
			Assert.Contains(">DemoProject</label>", popup);
			// chk0 is the first checkbox in the popup.
			popup = client.PostBack("WebForm4n.aspx", popup, new Dictionary<string, string> { { Name(popup, "chk0"), "on" }, { "btnSelect", "OK" } });
			// tbToDo set to "close" is the popup's signal that the selection is done.
			Assert.Equal("close", Value(popup, "tbToDo"));
			string result = Ajax(client, "ManageUser", "GetMultipleSelectionResult", "{\"field\":\"projects\"}");
			Assert.Contains("\"value\":\"selected#DemoProject\"", result);
			// The "selected#<project>" string from the popup result is passed to AssignProjects,
			// which saves it and answers an empty value.
			Assert.Contains("\"value\":\"\"", Ajax(client, "ManageUser", "AssignProjects", "{\"userId\":\"" + id + "\",\"projects\":\"selected#DemoProject\"}"));
			Assert.Equal("DemoProject", site.Sql("select P.ProjectId from tblProjectUser PU inner join tblProject P on P.idProject = PU.idxProject where PU.idxUser = @p0", id));
			// hfReloadProjects makes the editor refresh its project list without saving.
			string answer = Post(client, path, html, null, "hfReloadProjects", "true");
			Assert.DoesNotContain("No projects assigned.", answer);
			Assert.Contains("<option value=\"DemoProject\">", answer);
		}

		[Fact]
		public void U7_SecuritySettingsKeepPasswordWithoutRetyping()
		{
			var client = LogIn("u7_admin");
			string html = client.Get("SecuritySettings.aspx");
			string answer = Post(client, "SecuritySettings.aspx", html, "lbSave", "tbIPAdresses", "127.0.0.1, 10.0.0.2", "tbPassword", "s3cret");
			Assert.Contains("The security settings have been saved.", answer);
			html = client.Get("SecuritySettings.aspx");
			// Separators typed as ", " are stored as ";".
			Assert.Equal("127.0.0.1;10.0.0.2", Value(html, "tbIPAdresses"));
			Assert.Equal("********", Value(html, "hfTmp")); // a mask: the password is not sent to the page
			// the page's script copies hfTmp into the password box
			Post(client, "SecuritySettings.aspx", html, "lbSave", "tbIPAdresses", "127.0.0.1", "tbPassword", Value(html, "hfTmp"));
			html = client.Get("SecuritySettings.aspx");
			Assert.Equal("127.0.0.1", Value(html, "tbIPAdresses"));
			// The XML file keeps the password set first, not the mask.
			Assert.Contains("<Password>s3cret</Password>", System.IO.File.ReadAllText(System.IO.Path.Combine(site.SiteDir, "pagecontent", "SecuritySettings.xml")));
		}

		[Fact]
		public void A5_UserSettingsRefuseRowsAbcAndSetPageSize()
		{
			for (int i = 0; i < 4; i++)
				NewUser("a5_user" + i, false);
			site.Sql("update tblUser set DateFormat = 'DD.MM.YYYY' where Username = 'a5_user0'");
			var client = LogIn("a5_admin");
			// The admin already exists from LogIn, so this only fetches its id.
			int id = NewUser("a5_admin", true);
			string path = "UserSettings.aspx?idUser=" + id;
			string html = client.Get(path);
			// Both posts start from the same html, so the refused "abc" leaves no trace in the
			// second one.
			Assert.Contains("'Rows per page' must be a valid number.", Post(client, path, html, "lbSave", "TextBoxGridItemsCount", "abc"));
			Assert.Contains("The settings have been saved.", Post(client, path, html, "lbSave", "TextBoxGridItemsCount", "3"));
			Assert.Equal(3, Convert.ToInt32(site.Sql("select GridRowCount from tblUser where idUser = @p0", id)));
			// The new page size applies at once to the user list.
			Assert.Equal(3, Regex.Matches(client.Get("ManageUsers.aspx"), "ManageUser\\.aspx\\?MKWebRF_idUser=").Count);

			// the administrator picks another user: that user's date format is shown
			path = "UserSettings.aspx?action=manage&idUser=" + id;
			// ddlUsers is both the event target and the posted value, as its auto-postback would
			// send it.
			html = Post(client, path, client.Get(path), "ddlUsers", "ddlUsers", "a5_user0");
			Assert.Contains("<option selected=\"selected\" value=\"DD.MM.YYYY\">", html);
		}

		[Fact]
		public void A6_DisplayFieldsStoreTheChosenColumns()
		{
			var client = LogIn("a6_user", false);
			int id = NewUser("a6_user", false);
			string path = "DisplayFields.aspx?idUser=" + id;
			string html = client.Get(path);
			Assert.Contains("The settings have been saved.", Post(client, path, html, "lbSave", "chkTries", "on", "chkRunNo", "on"));
			// The two ticked boxes are stored in these two columns with these values.
			Assert.Equal("70", site.Sql("select DisplayFieldsWASActivation from tblUser where idUser = @p0", id));
			Assert.Equal("99", site.Sql("select DisplayFieldsWASRequest from tblUser where idUser = @p0", id));
			// an administrator opening the page for this user gets it chosen
			Assert.Contains("<option selected=\"selected\" value=\"a6_user\">", LogIn("a6_admin").Get("DisplayFields.aspx?action=manage&idUser=" + id));
		}

		[Fact]
		public void A5_A6_OwnSettingsApplyAtOnceAfterAUserWasSaved()
		{
			// listed first by name, so the first page shows this login's date
			int other = NewUser("0a56_user", false);
			int id = NewUser("0a56_admin", true);
			// The admin is given ViewAndModify so it can open ManageActivations below.
			site.Sql("update tblUser set ViewAndModify = 1 where idUser = @p0", id);
			var client = site.LogIn("0a56_admin");
			string path = "ManageUser.aspx?MKWebRF_idUser=" + other + "&PI=0";
			// Saving another user first must not stop the admin's own settings below from
			// applying.
			Assert.Contains("The user has been saved.", Post(client, path, client.Get(path), "lbSave", "tbFirstName", "Joe"));
			path = "UserSettings.aspx?idUser=" + id;
			Assert.Contains("The settings have been saved.", Post(client, path, client.Get(path), "lbSave", "TextBoxGridItemsCount", "2", "ddlDateFormat", "DD.MM.YYYY"));
			string html = client.Get("ManageUsers.aspx");
			Assert.Equal(2, Regex.Matches(html, "ManageUser\\.aspx\\?MKWebRF_idUser=").Count);
			// The new date format shows up at once on the user list.
			Assert.Matches("\\d\\d\\.\\d\\d\\.\\d{4}", html);
			path = "DisplayFields.aspx?idUser=" + id;
			Assert.Contains("The settings have been saved.", Post(client, path, client.Get(path), "lbSave", "chkTries", "on"));
			html = client.Get("ManageActivations.aspx?showgrid=activations");
			// The activation grid shows only the columns just chosen: Tries appears and Entrykey
			// does not.
			Assert.Contains("\"Activation_Tries\"", html);
			Assert.DoesNotContain("\"Activation_Entrykey\"", html);
		}

		[Fact]
		public void T4_EmailSettingsRefuseDifferingPasswords()
		{
			var client = LogIn("t4_user", false);
			string html = client.Get("EmailSettings.aspx");
			string answer = Post(client, "EmailSettings.aspx", html, "lbSave", "tbServer", "mail.invalid", "tbPort", "25", "tbPassword", "one", "tbRepetition", "two");
			Assert.Contains("The passwords do not match.", answer);
			answer = Post(client, "EmailSettings.aspx", html, "lbSave", "tbServer", "mail.invalid", "tbPort", "25", "tbPassword", "one", "tbRepetition", "one");
			Assert.Contains("The e-mail settings have been saved.", answer);
			// An invalid port is refused and nothing is saved.
			answer = Post(client, "EmailSettings.aspx", html, "lbSave", "tbServer", "mail.invalid", "tbPort", "x25");
			Assert.Contains("must be a valid number", answer);
			Assert.DoesNotContain("The e-mail settings have been saved.", answer);
			html = client.Get("EmailSettings.aspx");
			Assert.Equal("mail.invalid", Value(html, "tbServer"));
			Assert.Equal("********", Value(html, "hfTmp")); // a mask: the password is not sent to the page
			// Posting the mask in both boxes keeps the earlier password, as the XML file then
			// shows.
			Post(client, "EmailSettings.aspx", html, "lbSave", "tbServer", "mail.invalid", "tbPort", "25", "tbPassword", "********", "tbRepetition", "********");
			Assert.Contains("<Password>one</Password>", System.IO.File.ReadAllText(System.IO.Path.Combine(site.SiteDir, "pagecontent", "EmailSettings.xml")));
		}

		[Fact]
		public void NonAdministratorIsRefusedManageUsers()
		{
			var client = LogIn("na_user", false);
			// ManageUsers.aspx refuses a user without administrator rights.
			Assert.Contains("Access denied", client.Get("ManageUsers.aspx"));
		}
	}
}
