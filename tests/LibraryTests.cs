/*
 * Checks the library classes in-process, with no site and no database: SQL literals and field
 * conversions of PelteLinObject, the PelteLin64 and SWsecurity round trips, the display mappings
 * of MKDataManipulation, clValidate and the language file lookup. The class belongs to no
 * collection, so xunit may run it in parallel with the site tests. The culture changes are made on
 * the test's own thread and undone in finally.
 */
using System;
using System.IO;
using BrimeVik;
using DraveMex;
using MKDataManipulation;
using MKLanguageCollection;
using PelteLin.NET;
using Xunit;

namespace LPWAS.Tests
{
	// Rules of the library parts, in-process.
	public class LibraryTests
	{
		/// <summary>
		/// Name allows 5 characters and is NOT NULL; Notice has length 0 and allows NULL.
		/// </summary>
		private static PelteLinObject NewRecord()
		{
			PelteLinObjects coll = new PelteLinObjects(typeof(PelteLinObject));
			coll.FieldDefs.Tablename = "tblTest";
			coll.FieldDefs.addDef("idTest", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			coll.FieldDefs.addDef("Name", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 5, PelteLinConstants.NOTNULL);
			coll.FieldDefs.addDef("Notice", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 0, PelteLinConstants.NULLOK);
			coll.FieldDefs.addDef("IsLocked", PelteLinConstants.FT_DATABASE, PelteLinConstants.BOOLEAN, 0, PelteLinConstants.NOTNULL);
			coll.FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			PelteLinObject obj = new PelteLinObject();
			obj.initObject(coll);
			return obj;
		}

		[Fact]
		public void SqlLiteralsQuoteCutAndNull()
		{
			// The connection is never opened: getQueryString builds literals without a database.
			SJDBProperty dbp = new SJDBProperty("LPWAS", "");
			PelteLinObject obj = NewRecord();
			obj.getFieldByName("Name").AsString = "O'Neil";
			// "O'Neil" is cut to the 5 characters "O'Nei", then its quote is doubled: 'O''Nei'.
			Assert.Equal("'O''Nei'", obj.getFieldByName("Name").getQueryString(dbp));
			obj.getFieldByName("Notice").AsString = "";
			// An empty string in a nullable field becomes NULL, not ''.
			Assert.Equal("NULL", obj.getFieldByName("Notice").getQueryString(dbp));
			obj.getFieldByName("IsLocked").AsBoolean = true;
			Assert.Equal("1", obj.getFieldByName("IsLocked").getQueryString(dbp));
			Assert.Equal("NULL", obj.getFieldByName("Created").getQueryString(dbp));
			obj.getFieldByName("Created").AsDate = new DateTime(2026, 12, 14, 9, 5, 3);
			Assert.Equal("'2026-12-14 09:05:03'", obj.getFieldByName("Created").getQueryString(dbp));
			Assert.Equal("1.5", dbp.getSQLDouble(1.5));
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE"); // a decimal comma
			// Even with a decimal comma in the culture, the SQL literal keeps the point.
			try { Assert.Equal("1.5", dbp.getSQLFloat(1.5f)); }
			finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
		}

		[Fact]
		public void DataFieldConversions()
		{
			PelteLinObject obj = NewRecord();
			obj.getFieldByName("idTest").AsString = "42";
			Assert.Equal(42, obj.getFieldByName("idTest").AsInteger);
			obj.getFieldByName("idTest").AsInteger = 7;
			Assert.Equal("7", obj.getFieldByName("idTest").AsString);
			obj.getFieldByName("IsLocked").AsBoolean = true;
			// Field names match case-insensitively.
			Assert.True(obj.getFieldByName("islocked").AsBoolean);
			obj.getFieldByName("IsLocked").AsInteger = 0;
			Assert.False(obj.getFieldByName("IsLocked").AsBoolean);
			DateTime dt = new DateTime(2026, 1, 2, 3, 4, 5);
			obj.getFieldByName("Created").AsDate = dt;
			Assert.Equal(dt, obj.getFieldByName("Created").AsDate);
			// An unknown field gives null rather than throwing.
			Assert.Null(obj.getFieldByName("NoSuchField"));
		}

		[Fact]
		public void Base64EncryptionRoundTrip()
		{
			string sPlain = "ABCxyz0123+/";
			string sEncrypted = PelteLin64.encryptBase64(sPlain, "Key4Test");
			Assert.NotEqual(sPlain, sEncrypted);
			Assert.Equal(sPlain, PelteLin64.decryptBase64(sEncrypted, "Key4Test"));
			// A wrong key must not give back the plain text.
			Assert.NotEqual(sPlain, PelteLin64.decryptBase64(sEncrypted, "OtherKey"));
			// 12345 written with 6 as the width argument reads back as 12345.
			Assert.Equal(12345L, PelteLin64.getBase64AsLongInt(PelteLin64.getLongIntAsBase64(12345L, 6)));
			Assert.Equal("hello", PelteLin64.decode64(PelteLin64.encode64("hello")));
		}

		[Fact]
		public void ScrambleRoundTrip()
		{
			string sScrambled = SWsecurity.scramble("secret text");
			Assert.NotEqual("secret text", sScrambled);
			Assert.Equal("secret text", SWsecurity.unscramble(sScrambled));
		}

		[Fact]
		public void DataManipulationReplacements()
		{
			ManipulationItem date = new ManipulationItem("x", "", "{DATE}", "DD.MM.YYYY");
			// The value is read as yyyy-MM-dd and written in DD.MM.YYYY: 2021-03-07 becomes
			// 07.03.2021.
			Assert.Equal("07.03.2021", date.GetDisplayValue("2021-03-07 10:00:00", ""));
			ManipulationItem hex = new ManipulationItem("x", "", "{HEX2INTEGER}");
			// Hex 1F is 1×16+15 = 31; text that is not hex, such as "zz", passes through
			// unchanged.
			Assert.Equal("31", hex.GetDisplayValue("1F", ""));
			Assert.Equal("zz", hex.GetDisplayValue("zz", ""));
			Assert.Equal("2021-03-07", ManipulationItem.DecodeDate("07.03.2021", "DD.MM.YYYY", "yyyy-MM-dd"));
			ManipulationField field = new ManipulationField("IsLocked", "Locked");
			field.Add(new ManipulationItem("1", "", "yes"));
			field.Add(new ManipulationItem("0", "", "no"));
			Assert.Equal("yes", field.DB2DisplayValue("1", ""));
			// The mapping also runs backwards: display "no" gives DB value "0".
			Assert.Equal("0", field.Display2DBValue("no"));
		}

		[Fact]
		public void ValidateChecks()
		{
			clValidate v = new clValidate();
			Assert.True(v.IsUserInputValid("12", "Tries", TypeCode.Int32));
			// An empty value passes the Int32 check.
			Assert.True(v.IsUserInputValid("", "Tries", TypeCode.Int32));
			Assert.False(v.IsUserInputValid("x", "Tries", TypeCode.Int32));
			Assert.False(v.IsUserInputValid("ok", "Name", TypeCode.String));
			// Errors pile up on the instance: "Tries" stems from the earlier "x".
			Assert.Contains("Tries", v.GetErrors(true));
			Assert.False(v.IsUserInputValid("a'b", "Name", TypeCode.String));
			// The body is URL-escaped: a space becomes %20 and '!' becomes %21.
			Assert.Equal("Hallo%20Welt%21", clValidate.ValidateEmailBody("Hallo Welt!"));
		}

		[Fact]
		public void LanguageFileLookup()
		{
			// A GUID in the name keeps parallel runs from sharing the file; finally deletes it.
			string sPath = Path.Combine(Path.GetTempPath(), "lang" + Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(sPath, "<languages><language><name>English</name><tagname>English</tagname><code>en</code></language>"
				+ "<reference><id>1</id><English>\tHello </English></reference></languages>");
			try
			{
				LanguageCollection.ReadLanguageFile(sPath);
				// Lookup by "english" finds the English tag, and the stored "\tHello " comes back
				// trimmed.
				Assert.Equal("Hello", LanguageCollection.getTextForID("english", 1));
				// An unknown id gives an empty string, not null.
				Assert.Equal("", LanguageCollection.getTextForID("English", 999));
			}
			finally
			{
				File.Delete(sPath);
			}
		}
	}
}
