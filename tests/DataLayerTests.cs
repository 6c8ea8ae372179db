/*
 * Opens SJDBProperty connections from PelteLin.NET and checks what the layer, the site's start-up
 * schema, the data classes and the stored procedure lpCopyLicenseFile write, by reading it back.
 * The constructor requests Login.aspx before every test, so the site is up before any table is
 * touched. Open logs in as 'tester', and the layer writes that name into CreatedBy and ModifiedBy.
 * Scalar and the SqlCommands in CopyLicenseFileCopiesTheSet go straight through SqlClient to read
 * rows without the layer.
 */
using System;
using System.Data.SqlClient;
using LPWASInterface;
using LpWeb;
using PelteLin.NET;
using Xunit;

namespace LPWAS.Tests
{
	// The PelteLin.NET layer, the schema and the data classes against the SQL Server stand-in.
	[Collection("Site")]
	public class DataLayerTests
	{
		private readonly SiteFixture site;

		public DataLayerTests(SiteFixture site)
		{
			// xunit builds a new instance for each test, so this request runs once per test.
			this.site = site;
			site.NewClient().Get("Login.aspx");
		}

		private SJDBProperty Open()
		{
			SJDBProperty dbp = new SJDBProperty("LPWAS", site.ConnectionString);
			// CurrentUser is set after open; it is the name the layer stores in CreatedBy, as the
			// asserts further down expect.
			Assert.True(dbp.open("tester", ""));
			dbp.CurrentUser = "tester";
			return dbp;
		}

		private object Scalar(string sql)
		{
			// Each call opens and disposes its own connection, so it sees only committed rows.
			using (SqlConnection con = new SqlConnection(site.ConnectionString))
			{
				con.Open();
				return new SqlCommand(sql, con).ExecuteScalar();
			}
		}

		/// <summary>
		/// Mirrors the CREATE TABLE in the first test; idTest as FT_DBKEYID is filled in by the
		/// layer after an insert.
		/// </summary>
		private static PelteLinObjects TestColl()
		{
			PelteLinObjects coll = new PelteLinObjects(typeof(PelteLinObject));
			coll.FieldDefs.Tablename = "tblPLTest";
			coll.FieldDefs.addDef("idTest", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			coll.FieldDefs.addDef("Name", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 50, PelteLinConstants.NULLOK);
			coll.FieldDefs.addDef("Notice", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 50, PelteLinConstants.NULLOK);
			coll.FieldDefs.addDef("IsLocked", PelteLinConstants.FT_DATABASE, PelteLinConstants.BOOLEAN, 0, PelteLinConstants.NOTNULL);
			coll.FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			coll.FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 50, PelteLinConstants.NULLOK);
			return coll;
		}

		[Fact]
		public void PelteLinInsertUpdateDeleteAndTransactions()
		{
			SJDBProperty dbp = Open();
			// Creates the test table through the layer itself, so execQuery also carries DDL.
			dbp.execQuery("CREATE TABLE tblPLTest (idTest int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(50) NULL, Notice nvarchar(50) NULL, IsLocked bit NOT NULL, Created datetime NULL, CreatedBy nvarchar(50) NULL)");

			PelteLinObjects coll = TestColl();
			PelteLinObject obj = new PelteLinObject();
			obj.initObject(coll);
			coll.Add(obj);
			// The apostrophe has to survive the layer's quoting on insert.
			obj.getFieldByName("Name").AsString = "O'Neil";
			obj.getFieldByName("Notice").AsString = "first";
			obj.getFieldByName("IsLocked").AsBoolean = true;
			Assert.True(coll.storeCollInDB(dbp));
			// The insert writes the new identity back into the object.
			int id = obj.getFieldByName("idTest").AsInteger;
			Assert.True(id > 0);
			Assert.Equal("tester", dbp.getStr("SELECT CreatedBy FROM tblPLTest WHERE idTest=" + id, "CreatedBy"));

			// a change made behind the object's back stays: only changed fields are written
			dbp.execQuery("UPDATE tblPLTest SET Notice='other' WHERE idTest=" + id);
			obj.getFieldByName("Name").AsString = "Smith";
			Assert.True(coll.storeCollInDB(dbp));
			PelteLinObjects read = TestColl();
			Assert.True(read.readCollFromDB(dbp, "SELECT * FROM tblPLTest"));
			Assert.Single(read);
			PelteLinObject back = (PelteLinObject) read[0];
			Assert.Equal("Smith", back.getFieldByName("Name").AsString);
			Assert.Equal("other", back.getFieldByName("Notice").AsString);
			Assert.True(back.getFieldByName("IsLocked").AsBoolean);
			// Lower-case 'smith' finds "Smith", so this lookup relies on case-insensitive
			// comparison.
			Assert.True(dbp.existsRecord("SELECT * FROM tblPLTest WHERE Name='smith'"));
			// The table holds one row at this point, so the first idTest must be id.
			Assert.Equal(id, dbp.getInt("SELECT idTest FROM tblPLTest", "idTest"));
			dbp.execQuery("UPDATE tblPLTest SET Created='2020-12-31 13:45:00' WHERE idTest=" + id);
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			// getDate is checked under en-US; the old culture is restored in finally so later code
			// on this thread keeps it, even if the assert fails.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
			try { Assert.Equal(new DateTime(2020, 12, 31, 13, 45, 0), dbp.getDate("SELECT Created FROM tblPLTest WHERE idTest=" + id, "Created")); }
			finally { System.Globalization.CultureInfo.CurrentCulture = culture; }

			// rollback must drop 'gone' and commit must keep 'kept'; each call reports success as
			// true.
			Assert.True(dbp.startTransaction());
			dbp.execQuery("INSERT INTO tblPLTest (Name, IsLocked) VALUES ('gone', 0)");
			Assert.True(dbp.rollback());
			Assert.False(dbp.existsRecord("SELECT * FROM tblPLTest WHERE Name='gone'"));
			Assert.True(dbp.startTransaction());
			dbp.execQuery("INSERT INTO tblPLTest (Name, IsLocked) VALUES ('kept', 0)");
			Assert.True(dbp.commit());
			Assert.True(dbp.existsRecord("SELECT * FROM tblPLTest WHERE Name='kept'"));

			// Deletion is marked on the object and happens only when its collection is stored.
			back.deleteMe();
			Assert.True(read.storeCollInDB(dbp));
			Assert.False(dbp.existsRecord("SELECT * FROM tblPLTest WHERE idTest=" + id));
			// Errors from execQuery surface as exceptions rather than a false result.
			Assert.ThrowsAny<Exception>(() => dbp.execQuery("SELECT * FROM tblNoSuchTable"));
			dbp.close();
		}

		[Fact]
		public void OpenAddsTheLoginAsWholeValues()
		{
			// No credentials in the connection string: open adds them.
			SJDBProperty dbp = new SJDBProperty("LPWAS", "Data Source=127.0.0.1," + site.DbPort + ";Initial Catalog=LPWAS");
			Assert.True(dbp.open("tester", "pass;word"));
			// A password with ';' still parses back whole, so open quotes the value rather than
			// splitting it.
			Assert.Equal("pass;word", new SqlConnectionStringBuilder(dbp.ConnectionString).Password);
			Assert.Equal(1, dbp.getInt("SELECT COUNT(*) AS n FROM tblUser WHERE Username='admin'", "n"));
		}

		[Fact]
		public void StartCreatesSchemaAndAdmin()
		{
			// The start-up schema holds one admin who is an administrator and must change the
			// password, and tblLVSCtrl is seeded.
			Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM tblUser WHERE Username='admin' AND ChangePassword=1 AND IsAdministrator=1")));
			Assert.True(Convert.ToInt32(Scalar("SELECT COUNT(*) FROM tblLVSCtrl")) > 0);
			// a second start leaves the data alone
			Scalar("INSERT INTO tblCustomerInfo (CompanyName) VALUES ('kept at restart')");
			// Touching web.config makes ASP.NET restart the application, which runs the start-up
			// code again.
			System.IO.File.SetLastWriteTime(System.IO.Path.Combine(site.SiteDir, "web.config"), DateTime.Now);
			System.Threading.Thread.Sleep(3000);
			// Polls Login.aspx up to 60 times, one second apart; a WebException means the site is
			// not back yet.
			for (int i = 0; i < 60; i++)
			{
				try { site.NewClient().Get("Login.aspx"); break; }
				catch (System.Net.WebException) { System.Threading.Thread.Sleep(1000); }
			}
			// After the restart there is still one admin and the row inserted before it, so
			// start-up adds nothing twice and deletes nothing.
			Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM tblUser WHERE Username='admin'")));
			Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM tblCustomerInfo WHERE CompanyName='kept at restart'")));
		}

		[Fact]
		public void DataClassesStoreAndLoad()
		{
			SJDBProperty dbp = Open();
			CustomerInfos customers = new CustomerInfos();
			CustomerInfo customer = new CustomerInfo();
			customer.initObject(customers);
			customers.Add(customer);
			customer.getFieldByName("CompanyName").AsString = "Data Ltd";
			Assert.True(customers.storeCollInDB(dbp));
			customer.getFieldByName("City").AsString = "Bern";
			// The second store updates the same row; ModifiedBy is asserted as 'tester' after
			// reading it back.
			Assert.True(customers.storeCollInDB(dbp));
			CustomerInfos read = new CustomerInfos();
			Assert.True(read.readCollFromDB(dbp, "SELECT * FROM tblCustomerInfo WHERE CompanyName='Data Ltd'"));
			PelteLinObject back = (PelteLinObject) read[0];
			Assert.Equal("Bern", back.getFieldByName("City").AsString);
			Assert.Equal("tester", back.getFieldByName("CreatedBy").AsString);
			Assert.Equal("tester", back.getFieldByName("ModifiedBy").AsString);
			back.deleteMe();
			Assert.True(read.storeCollInDB(dbp));
			Assert.False(dbp.existsRecord("SELECT * FROM tblCustomerInfo WHERE CompanyName='Data Ltd'"));

			// Each data class must read its whole table; the table name is the failure message, to
			// point at the one that failed.
			PelteLinObjects[] all = { new WASActivations(), new WASRequests(), new Histories(), new Answers(), new ToAcknowledges(),
				new LVSActivations(), new LicValueSets(), new LicValueGroups(), new LicValueParts(), new LicValues(),
				new CompanyInformations(), new LPWASUsers(), new LPWASProjectUsers(), new Instcodes() };
			foreach (PelteLinObjects coll in all)
				Assert.True(coll.readCollFromDB(dbp, "SELECT * FROM " + coll.FieldDefs.Tablename), coll.FieldDefs.Tablename);
			// all[11] is LPWASUsers, which holds at least the admin.
			Assert.NotEmpty(all[11]);
			dbp.close();
		}

		[Fact]
		public void CopyLicenseFileCopiesTheSet()
		{
			using (SqlConnection con = new SqlConnection(site.ConnectionString))
			{
				con.Open();
				// Appending SELECT @@IDENTITY returns the id just inserted in the same batch.
				Func<string, int> id = sql => Convert.ToInt32(new SqlCommand(sql + ";SELECT @@IDENTITY", con).ExecuteScalar());
				id("INSERT INTO tblWASActivation (Projectname, Entrykey, IsLocked, Tries) VALUES ('DemoProject', 'COPY-TARGET', 0, 0)");
				int set = id("INSERT INTO tblLicValueSet (LVSName) VALUES ('copyme')");
				// Builds the chain set → group → part → value that the procedure has to copy.
				int group = id("INSERT INTO tblLicValueGroup (idxLicValueSet, Grouptype) VALUES (" + set + ", 1)");
				int part = id("INSERT INTO tblLicValuePart (idxLicValueGroup, Parttype) VALUES (" + group + ", 1)");
				id("INSERT INTO tblLicValue (idxLicValuePart, LVToken, LVValue) VALUES (" + part + ", 1, 'v1')");

				SqlCommand copy = new SqlCommand("lpCopyLicenseFile", con);
				copy.CommandType = System.Data.CommandType.StoredProcedure;
				copy.Parameters.AddWithValue("idLicValueSet", set);
				// Lower-case 'copy-target' must still find 'COPY-TARGET'.
				copy.Parameters.AddWithValue("Entrykey", "copy-target");
				// The procedure returns the new set's id, which has to differ from the source set.
				int copied = Convert.ToInt32(copy.ExecuteScalar());
				Assert.NotEqual(0, copied);
				Assert.NotEqual(set, copied);
				// Follows the copied set through group and part to the value 'v1'.
				Assert.Equal("v1", Scalar("SELECT V.LVValue FROM tblLicValue V JOIN tblLicValuePart P ON V.idxLicValuePart=P.idLicValuePart JOIN tblLicValueGroup G ON P.idxLicValueGroup=G.idLicValueGroup WHERE G.idxLicValueSet=" + copied));
				// The copied set is also linked to the key through tblLVSActivation.
				Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM tblLVSActivation L JOIN tblWASActivation A ON L.idxWASActivation=A.idWASActivation WHERE A.Entrykey='COPY-TARGET' AND L.idxLicValueSet=" + copied)));

				copy.Parameters["Entrykey"].Value = "NO-SUCH-KEY";
				// An unknown key gives 0 instead of a new set.
				Assert.Equal(0, Convert.ToInt32(copy.ExecuteScalar()));
			}
		}
	}
}
