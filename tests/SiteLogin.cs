using System.Collections.Generic;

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
	}
}
