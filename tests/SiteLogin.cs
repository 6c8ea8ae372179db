using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace LPWAS.Tests
{
	/// <summary>what the site tests share: logging in, the database, and posting pages back as a browser does</summary>
	public static class SiteLogin
	{
		/// <summary>a new client that has sent Login.aspx's form with this user name and password</summary>
		public static SiteClient LogIn(this SiteFixture site, string username, string password = "")
		{
			var client = site.NewClient();
			string html = client.Get("Login.aspx");
			client.PostBack("Login.aspx", html, new Dictionary<string, string> { { "tbUsername", username }, { "tbPassword", password }, { "btnLogin", "Log in" } });
			return client;
		}

		/// <summary>runs a statement on the site's database with the values as @p0, @p1…; the first column of the first row</summary>
		public static object Sql(this SiteFixture site, string sql, params object[] args)
		{
			using (var conn = new SqlConnection(site.ConnectionString))
			{
				conn.Open();
				var cmd = new SqlCommand(sql, conn);
				for (int i = 0; i < args.Length; i++)
					cmd.Parameters.AddWithValue("@p" + i, args[i]);
				return cmd.ExecuteScalar();
			}
		}

		/// <summary>the number the statement answers, as Sql runs it</summary>
		public static int Count(this SiteFixture site, string sql, params object[] args)
		{
			return System.Convert.ToInt32(site.Sql(sql, args));
		}

		/// <summary>the form name of the control with this id, as its field or its postback link names it; an image button's ".x"/".y" stays</summary>
		public static string Name(string html, string id)
		{
			string xy = Regex.IsMatch(id, "\\.[xy]$") ? id.Substring(id.Length - 2) : "";
			id = id.Substring(0, id.Length - xy.Length);
			Match m = Regex.Match(html, "(?:name=\"|__doPostBack\\((?:'|&#39;))((?:[^\"'&]*\\$)?" + Regex.Escape(id) + ")(?:\"|'|&#39;)");
			Assert.True(m.Success, id + " not on the page");
			return m.Groups[1].Value + xy;
		}

		/// <summary>posts the page back with the controls of these ids set (id, value, id, value…), raising target's event</summary>
		public static string Post(SiteClient client, string path, string html, string target, params string[] idValues)
		{
			var fields = new Dictionary<string, string>();
			for (int i = 0; i < idValues.Length; i += 2)
				fields[Name(html, idValues[i])] = idValues[i + 1];
			return client.PostBack(path, html, fields, target == null ? null : Name(html, target));
		}

		/// <summary>the value of the input with this id</summary>
		public static string Value(string html, string id)
		{
			Match tag = Regex.Match(html, "<input[^>]*id=\"[^\"]*" + id + "\"[^>]*>");
			Match m = Regex.Match(tag.Value, "value=\"([^\"]*)\"");
			return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : "";
		}

		/// <summary>calls a page's [AjaxMethod] as its script does</summary>
		public static string Ajax(SiteClient client, string type, string method, string body)
		{
			return client.Send("POST", "ajaxpro/" + type + ",LPWAS.ashx", "application/json", body, new Dictionary<string, string> { { "X-AjaxPro-Method", method } });
		}
	}
}
