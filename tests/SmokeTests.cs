/*
 * Checks that the running site answers a GET of its root with an X-AspNet-Version header.
 */
using Xunit;

namespace LPWAS.Tests
{
	[Collection("Site")]
	public class SmokeTests
	{
		private readonly SiteFixture site;

		public SmokeTests(SiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void SiteAnswers()
		{
			var client = site.NewClient();
			client.Get("");
			Assert.NotNull(client.LastHeaders["X-AspNet-Version"]);
		}
	}
}
