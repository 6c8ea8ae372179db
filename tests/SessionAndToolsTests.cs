/*
 * Drives login, logout, password changes, the tool list, the log file download and the backup
 * redirect over HTTP. Most tests create their own users with NewUser. A1 and A3 use the shared
 * admin account, and A3's finally block puts admin back to an empty password with a change due. T3
 * rewrites web.config, which restarts the application and ends every session, so WaitForRestart
 * polls until the login form is served again before and after the original file is restored.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static LPWAS.Tests.SiteLogin;

namespace LPWAS.Tests
{
	// Log in, log out, change password and the tool list, driven as a browser would.
	// admin keeps its first state (empty password, change due) for the other tests: A3 puts it back.
	[Collection("Site")]
	public class SessionAndToolsTests
	{
		private readonly SiteFixture site;

		public SessionAndToolsTests(SiteFixture site)
		{
			this.site = site;
		}

		// A user of its own with an empty password, no change due, all rights or none.
		private int NewUser(string username, bool rights, bool active = true)
		{
			// ExecuteScalar gives null when no row matches, so the user is created only once. The
			// rights flag sets IsAdministrator and all four rights together.
			if (site.Sql("select idUser from tblUser where Username = @p0", username) == null)
				site.Sql("insert into tblUser (Username, Password, ChangePassword, eMail, Language, IsActive, IsAdministrator, ViewAndModify, Tools, CreateKeys, Reports, GridRowCount, DateFormat) " +
					"values (@p0, '', 0, 'u@b.invalid', 'english', @p1, @p2, @p2, @p2, @p2, @p2, 25, 'DD/MM/YYYY')", username, active, rights);
			return Convert.ToInt32(site.Sql("select idUser from tblUser where Username = @p0", username));
		}

		[Fact]
		public void A1_LoginRefusesWrongPassword_SendsFirstLoginToChangePassword()
		{
			var client = site.NewClient();
			// A new client has no session, so a protected page shows the session-ended text.
			Assert.Contains("Your session has ended. Please log in again.", client.Get("Tools.aspx"));
			string html = client.Get("Login.aspx");
			string answer = client.PostBack("Login.aspx", html, new Dictionary<string, string> { { "tbUsername", "admin" }, { "tbPassword", "wrong" }, { "btnLogin", "Log in" } });
			Assert.Contains("Wrong user name or password.", answer);
			Assert.Equal("/Login.aspx", client.LastUrl.AbsolutePath);

			client = site.LogIn("admin");
			// admin has an empty password and a change due, so login redirects to
			// ChangePassword.aspx with admin's own id.
			Assert.Equal("/ChangePassword.aspx?idUser=" + site.Sql("select idUser from tblUser where Username = 'admin'"), client.LastUrl.PathAndQuery);
			Assert.NotEqual(DBNull.Value, site.Sql("select LastLogin from tblUser where Username = 'admin'"));
			string session = client.Cookies.GetCookies(client.LastUrl)["ASP.NET_SessionId"].Value;
			// Login creates a directory under pagecontent/UserDirectories named after the ASP.NET
			// session cookie.
			Assert.True(Directory.Exists(Path.Combine(site.SiteDir, "pagecontent", "UserDirectories", session)));
			html = client.Get(client.LastUrl.PathAndQuery);
			// While the change is due, the tabs are disabled and the Reports link is absent.
			Assert.Contains("tabdisabled", html);
			Assert.DoesNotContain("href=\"Reports.aspx\"", html);
		}

		[Fact]
		public void LoginRefusesInactiveUserAndEmptyPasswordOfASetOne()
		{
			NewUser("inactive7", true, false);
			Assert.Equal("/Login.aspx", site.LogIn("inactive7").LastUrl.AbsolutePath);
			NewUser("haspw7", true);
			site.Sql("update tblUser set Password = 'E5937D08C6B48E1212D1437483308CBA6F117DF9' where Username = 'haspw7'"); // SHA-1 of "secret"
			// A stored non-empty password refuses a login with an empty password.
			Assert.Equal("/Login.aspx", site.LogIn("haspw7").LastUrl.AbsolutePath);
		}

		[Fact]
		public void A3_ForcedChangeRefusesBadPasswords_ThenTheNewOneLogsIn()
		{
			try
			{
				var client = site.LogIn("admin");
				string path = client.LastUrl.PathAndQuery, html = client.Get(path);
				// All refusals post from the same html, so none of them changes the page state the
				// next one starts from.
				Assert.Contains("The passwords do not match.", Post(client, path, html, "lbSave", "tbNewPassword", "secret1", "tbRepetition", "secret2", "tbEmail", "a@b.invalid"));
				Assert.Contains("The password is too short", Post(client, path, html, "lbSave", "tbNewPassword", "abc", "tbRepetition", "abc", "tbEmail", "a@b.invalid"));
				// The password contains the user name with a different case, so the refusal shows
				// that the check ignores case.
				Assert.Contains("The password must not contain the user name.", Post(client, path, html, "lbSave", "tbNewPassword", "xAdmin1", "tbRepetition", "xAdmin1", "tbEmail", "a@b.invalid"));
				Assert.Contains("Please enter a valid e-mail address.", Post(client, path, html, "lbSave", "tbNewPassword", "secret1", "tbRepetition", "secret1", "tbEmail", "none"));
				Post(client, path, html, "lbSave", "tbNewPassword", "secret1", "tbRepetition", "secret1", "tbEmail", "a@b.invalid");
				Assert.Equal("/Tools.aspx", client.LastUrl.AbsolutePath);
				Assert.Equal("a@b.invalid", site.Sql("select eMail from tblUser where Username = 'admin' and ChangePassword = 0"));
				// The stored password must not be a bare 40-digit hex string.
				Assert.DoesNotMatch("^[0-9A-Fa-f]{40}$", (string)site.Sql("select Password from tblUser where Username = 'admin'")); // salted, not plain SHA-1
				// The empty password no longer works once a new one is set.
				Assert.Equal("/Login.aspx", site.LogIn("admin").LastUrl.AbsolutePath);
				Assert.Equal("/Tools.aspx", site.LogIn("admin", "secret1").LastUrl.AbsolutePath);
			}
			finally
			{
				// Runs even when an assertion fails, so A1 and the other tests find admin in its
				// first state.
				site.Sql("update tblUser set Password = '', ChangePassword = 1, eMail = '' where Username = 'admin'");
			}
		}

		[Fact]
		public void A4_AdministratorChangesAnotherUsersPassword()
		{
			int id = NewUser("a4_user7", false);
			NewUser("a4_admin7", true);
			var client = site.LogIn("a4_admin7");
			// action=manage with another user's id lets an administrator set that user's password;
			// no e-mail field is posted.
			string path = "ChangePassword.aspx?action=manage&idUser=" + id, html = client.Get(path);
			Post(client, path, html, "lbSave", "tbNewPassword", "other77", "tbRepetition", "other77");
			Assert.Equal("/Tools.aspx", site.LogIn("a4_user7", "other77").LastUrl.AbsolutePath);
			// The administrator's own empty password is unchanged.
			Assert.Equal("/Tools.aspx", site.LogIn("a4_admin7").LastUrl.AbsolutePath);
		}

		[Fact]
		public void A2_LogoutFromHeaderEndsSession()
		{
			NewUser("a2_user7", false);
			var client = site.LogIn("a2_user7");
			string html = client.Get("Tools.aspx");
			Assert.Contains("You have been logged out.", Post(client, "Tools.aspx", html, "lbLogout"));
			// Logout redirects to the login page with fromLogout=true, and the old session is no
			// longer valid.
			Assert.Equal("/Login.aspx?fromLogout=true", client.LastUrl.PathAndQuery);
			Assert.Contains("Your session has ended. Please log in again.", client.Get("Tools.aspx"));
		}

		[Fact]
		public void T1_ToolListFollowsRights_DeniedMessage_InfoBox()
		{
			int id = NewUser("t1_plain7", false);
			var client = site.LogIn("t1_plain7");
			// access=denied adds the refusal text to the tool list.
			string html = client.Get("Tools.aspx?access=denied");
			Assert.Contains("Access denied: you do not have the rights for this page.", html);
			var links = new List<string>();
			// Reads links only inside the tblTools table. HtmlDecode turns encoded ampersands back
			// into the characters the expected list uses.
			foreach (Match m in Regex.Matches(Regex.Match(html, "<table[^>]*tblTools.*?</table>", RegexOptions.Singleline).Value, "href=\"([^\"]*)\""))
				links.Add(WebUtility.HtmlDecode(m.Groups[1].Value));
			// A user with no rights gets exactly these four links, in this order, each carrying
			// the user's id.
			Assert.Equal(new[] { "UserSettings.aspx?idUser=" + id, "ChangePassword.aspx?idUser=" + id, "DisplayFields.aspx?idUser=" + id, "EmailSettings.aspx" }, links);

			NewUser("t1_admin7", true);
			client = site.LogIn("t1_admin7");
			html = client.Get("Tools.aspx");
			Assert.DoesNotContain("Access denied", html);
			foreach (string link in new[] { "ManageUsers.aspx", "SecuritySettings.aspx", "AddKey.aspx", "Import.aspx", "RestartService.aspx" })
				Assert.Contains("href=\"" + link + "\"", html);
			// Accepts either attribute order of the log file link, which opens in a new window.
			Assert.Matches("href=\"Tools.aspx\\?action=logfile\" target=\"_blank\"|target=\"_blank\" href=\"Tools.aspx\\?action=logfile\"", html);

			// XML4Link writes an info box file named <user>_<link>.xml and returns its path.
			Assert.Contains("\"value\":\"pagecontent/InfoBox/t1_admin7_Import.xml\"", Ajax(client, "Tools", "XML4Link", "{\"link\":\"Import\"}"));
			string box = client.Get("pagecontent/InfoBox/t1_admin7_Import.xml");
			Assert.Contains("<td id='InfoBoxHeader'>Import</td>", box);
			Assert.Contains("<td colspan='2' id='InfoBoxDetail'>Import keys or module activations from a CSV file.</td>", box);
			// An empty value means the AddKey link has no info box.
			Assert.Contains("\"value\":\"\"", Ajax(client, "Tools", "XML4Link", "{\"link\":\"AddKey\"}"));
		}

		[Fact]
		public void T2_LogfileDownloadThenCleanup()
		{
			NewUser("t2_admin7", true);
			var client = site.LogIn("t2_admin7");
			// Tools.aspx is fetched first, so the cleanup postback below has a page to post back
			// from.
			string html = client.Get("Tools.aspx");
			Assert.Contains("INFO  Tools - Tools.aspx", client.Get("Tools.aspx?action=logfile"));
			// The log file is served by redirecting to a copy at the site root.
			Assert.Equal("/lpwslfdwn.txt", client.LastUrl.AbsolutePath);
			// A null target posts with no event target; hfAction=cleanup alone makes the page
			// delete the copy.
			Post(client, "Tools.aspx", html, null, "hfAction", "cleanup");
			Assert.False(File.Exists(Path.Combine(site.SiteDir, "lpwslfdwn.txt")));
		}

		// Waits until the application has started again after a change to web.config (the client's session is gone).
		private static void WaitForRestart(SiteClient client)
		{
			// Allows 120 s, polling every 500 ms. WebException is swallowed because requests fail
			// while the application restarts.
			DateTime end = DateTime.Now.AddSeconds(120);
			string page = "";
			while (!page.Contains("tbUsername") && DateTime.Now < end)
			{
				Thread.Sleep(500);
				try { page = client.Get("Tools.aspx"); }
				catch (WebException) { }
			}
			// The login form shows both that the site is up again and that the old session has
			// ended.
			Assert.Contains("tbUsername", page);
		}

		[Fact]
		public void T3_BackupRedirectsToTheNewestBak()
		{
			string config = Path.Combine(site.SiteDir, "web.config"), original = File.ReadAllText(config);
			string dir = Path.Combine(site.SiteDir, "backup7");
			Directory.CreateDirectory(dir);
			NewUser("t3_admin7", true);
			var client = site.LogIn("t3_admin7");
			// Filling in the empty BackupPath and BackupURL settings changes web.config, which
			// restarts the application.
			File.WriteAllText(config, original.Replace("\"BackupPath\" value=\"\"", "\"BackupPath\" value=\"" + dir + "/\"").Replace("\"BackupURL\" value=\"\"", "\"BackupURL\" value=\"backup7/\""));
			try
			{
				WaitForRestart(client);
				// The restart ended the previous session, so the test logs in again.
				client = site.LogIn("t3_admin7");
				Assert.Contains("href=\"Tools.aspx?action=backup\"", client.Get("Tools.aspx?action=backup"));
				// With no .bak file in the folder yet, the request stays on Tools.aspx, which
				// shows the backup link.
				Assert.Equal("/Tools.aspx", client.LastUrl.AbsolutePath);
				File.WriteAllText(Path.Combine(dir, "new.bak"), "new");
				File.WriteAllText(Path.Combine(dir, "old.bak"), "old");
				// old.bak is made a day older, and newest.txt is not a .bak file. The redirect to
				// new.bak shows that the newest .bak by write time is chosen.
				File.SetLastWriteTime(Path.Combine(dir, "old.bak"), DateTime.Now.AddDays(-1));
				File.WriteAllText(Path.Combine(dir, "newest.txt"), "not a backup");
				client.Get("Tools.aspx?action=backup");
				Assert.Equal("/backup7/new.bak", client.LastUrl.AbsolutePath);
			}
			finally
			{
				File.WriteAllText(config, original);
				// Restoring the file restarts the application again, so the wait keeps later tests
				// from hitting a restarting site.
				WaitForRestart(client);
			}
		}
	}
}
