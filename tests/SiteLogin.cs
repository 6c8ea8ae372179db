using System.Collections.Generic;
using System.Data.SqlClient;

namespace LPWAS.Tests
{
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
	}
}
