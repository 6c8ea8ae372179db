/*
 * Runs the key generation interface in-process against the DemoProject configuration of the test
 * site, and checks the keys it returns and the files it leaves in its output directory. The
 * constructor reads the language file and the project configuration before it builds the
 * interface, because the interface is given the project and the language when it is created. Each
 * test instance gets a fresh output directory, so a file check sees only the files of that test.
 * The tests compare keys made from different installation codes to show that the code changes the
 * key.
 */
using System;
using System.IO;
using LPWASInterface;
using LpWeb;
using MKLanguageCollection;
using Xunit;

namespace LPWAS.Tests
{
	// LPWASALGInterface in-process, with the site's project configuration and the key generator stand-in.
	[Collection("Site")]
	public class KeyGeneratorTests
	{
		/// <summary>
		/// Five groups of five characters from 2-9 and A-Z, joined by four hyphens: 29 characters
		/// in all.
		/// </summary>
		private const string KEY = "[2-9A-Z]{5}(-[2-9A-Z]{5}){4}";
		private readonly string outDir;
		private readonly LPWASALGInterface alg;

		public KeyGeneratorTests(SiteFixture site)
		{
			LanguageCollection.ReadLanguageFile(site.SiteDir + "/languages/langConfig.xml");
			WebProjects projects = new WebProjects();
			// A return of 0 from readFromXML counts as success; asserting it stops the tests from
			// running against a project list that is empty.
			Assert.Equal(0, projects.readFromXML(site.SiteDir + "/licprotectorws.config"));
			// a space in the output directory: its paths still reach the generator as one argument each
			outDir = Path.Combine(site.WorkDir, "alg " + Guid.NewGuid().ToString("N")) + "/";
			Directory.CreateDirectory(outDir);
			alg = new LPWASALGInterface(projects.getProject("DemoProject"), outDir, "english");
		}

		/// <summary>
		/// outDir already ends in "/", so each name is appended directly; the name is also the
		/// assertion message, so a failure says which file is missing.
		/// </summary>
		private void AssertFiles(params string[] names)
		{
			foreach (string name in names)
				Assert.True(File.Exists(outDir + name), name);
		}

		/// <summary>
		/// The order data is fixed and only the installation code varies, so any difference between
		/// two returned keys comes from the code alone; a non-zero return fails the test before the
		/// keys are used.
		/// </summary>
		private string AdditionalKey(string instCode)
		{
			string keys = "", error = "";
			Assert.Equal(0, alg.GenerateAdditionalKey("102", "Jane Doe", "order-2", 3, "30", "", false, 1, instCode, "", ref keys, ref error, "1", false, false));
			return keys;
		}

		[Fact]
		public void SerialNumberAndAdditionalKeyAreWrittenAsPlainKeys()
		{
			string keys = "", error = "";
			Assert.Equal(0, alg.GenerateSerialNumber("101", "Jane Doe", "order-1", 1, "", ref keys, ref error));
			// One key was requested, so the answer is exactly one key followed by a single
			// "<br/>".
			Assert.Matches("^" + KEY + "<br/>$", keys);
			AssertFiles("lpwasorder.xml", "config-autogen.xml", "lpwassn.txt", "lpwassn.log");

			string first = AdditionalKey("1A2B3C4D");
			Assert.Matches("^" + KEY + "<br/>$", first);
			// The same installation code and the same order data give the same key again, so
			// generation is repeatable for equal input.
			Assert.Equal(first, AdditionalKey("1A2B3C4D"));
			Assert.NotEqual(first, AdditionalKey("5E6F7A8B"));
			Assert.NotEqual(keys, first);
		}

		[Fact]
		public void ServiceKeyAndKeyWithoutCopyProtectionAreReadFromXml()
		{
			ALGkeys algkeys = new ALGkeys();
			string error = "";
			Assert.Equal(0, alg.GenerateKey4Service("103", "Jane Doe", 1, "1A2B3C4D", ref algkeys, ref error));
			string service = algkeys.getKeys();
			// getKeys returns the key, a semicolon, then the project name and the module number.
			Assert.Matches("^" + KEY + ";DemoProject 103$", service);
			AssertFiles("lpwasorder.xml", "algoutput.xml", "lpwassn.log");

			Assert.Equal(0, alg.GenerateKey4Service("103", "Jane Doe", 1, "5E6F7A8B", ref algkeys, ref error));
			Assert.NotEqual(service, algkeys.getKeys());
			// No installation code goes in here, and the resulting key must still differ from the
			// service key.
			Assert.Equal(0, alg.GenerateActivationKeyWithoutCopyProtection("103", "Jane Doe", ref algkeys, ref error, "Demo Manufacturer"));
			Assert.Matches("^" + KEY + ";DemoProject 103$", algkeys.getKeys());
			Assert.NotEqual(service, algkeys.getKeys());
		}

		[Fact]
		public void RefusedOrdersGiveTheMappedError()
		{
			string keys = "", error = "";
			Assert.Equal(LPWebConstants.lpwALGfailed, alg.GenerateSerialNumber("999", "Jane Doe", "order-3", 1, "", ref keys, ref error));
			// The exact message text is asserted, so a change to that text makes this check fail.
			Assert.Equal("The serial number could not be generated: loading of module failed", error);

			// copy protection without an installation code
			Assert.Equal(LPWebConstants.lpwALGfailed, alg.GenerateAdditionalKey("102", "Jane Doe", "order-4", 1, "", "", false, 1, "", "", ref keys, ref error, "1", false, false));
			Assert.Equal("The key could not be generated: inconsistent order file", error);
		}
	}
}
