/*
 * Defines the tblUser columns for a collection of LPWASUser rows and adds typed lookups over it.
 * Reading the collection also reads each user's project assignments, one query per user, so every
 * user returned has Projects filled.
 */
using PelteLin.NET;

namespace LPWASInterface
{
	/// <summary>
	/// The rows of tblUser; each user is read with his projects.
	/// </summary>
	public class LPWASUsers : PelteLinObjects
	{
		public LPWASUsers() : base(typeof(LPWASUser))
		{
			FieldDefs.Tablename = "tblUser";
			FieldDefs.addDef("idUser", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("Username", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			// Password holds HashPassword's "salt:hash" text or an older hex hash that
			// CheckPassword still accepts. A 16-byte salt gives 24 base64 characters and a 32-byte
			// hash gives 44, so 24 + 1 + 44 = 69 characters, well within 255.
			FieldDefs.addDef("Password", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ChangePassword", PelteLinConstants.FT_DATABASE, PelteLinConstants.BOOLEAN, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("Alias", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Firstname", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Lastname", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("eMail", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Language", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 50, PelteLinConstants.NULLOK);
			FieldDefs.addDef("IsActive", PelteLinConstants.FT_DATABASE, PelteLinConstants.BOOLEAN, 0, PelteLinConstants.NOTNULL);
			// IsAdministrator, ViewAndModify, Tools, CreateKeys and Reports are the rights
			// AddMenuItem reads by name. IsAdministrator also shows all projects in
			// FillProjectCombo and LicenseFileSQL.
			FieldDefs.addDef("IsAdministrator", PelteLinConstants.FT_DATABASE, PelteLinConstants.BOOLEAN, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("ViewAndModify", PelteLinConstants.FT_DATABASE, PelteLinConstants.BOOLEAN, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("Tools", PelteLinConstants.FT_DATABASE, PelteLinConstants.BOOLEAN, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("CreateKeys", PelteLinConstants.FT_DATABASE, PelteLinConstants.BOOLEAN, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("Reports", PelteLinConstants.FT_DATABASE, PelteLinConstants.BOOLEAN, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("DefaultProject", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("GridFontSize", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 20, PelteLinConstants.NULLOK);
			FieldDefs.addDef("GridRowCount", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			// Both DisplayFields columns hold ';'-separated text ids that GetDBFieldName maps to
			// column names. For example, "39;85" gives Entrykey and Projectname in the activation
			// grid.
			FieldDefs.addDef("DisplayFieldsWASRequest", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 1000, PelteLinConstants.NULLOK);
			FieldDefs.addDef("DisplayFieldsWASActivation", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 1000, PelteLinConstants.NULLOK);
			// GetDateFromFormated turns D, Y and m into d, y and M, so "DD/MM/YYYY" becomes
			// "dd/MM/yyyy".
			FieldDefs.addDef("DateFormat", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 20, PelteLinConstants.NULLOK);
			FieldDefs.addDef("LastLogin", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}

		public new LPWASUser this[int index]
		{
			get
			{
				return (LPWASUser)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		public override bool readCollFromDB(SJDBProperty dbp, string sDoSQL)
		{
			// The user rows are read first, because readProjects needs each user's idUser.
			bool retVal = base.readCollFromDB(dbp, sDoSQL);
			for (int i = 0; i < Count; i++)
			{
				// readProjects stands before the && so that it runs for every user even after an
				// earlier failure. One failed read makes the result false without stopping the
				// loop.
				retVal = this[i].readProjects(dbp) && retVal;
			}
			return retVal;
		}

		public LPWASUser GetByID(string id)
		{
			return (LPWASUser)findObjectByID(id);
		}

		public LPWASUser GetByUsername(string username)
		{
			return (LPWASUser)findObjectByVal("Username", username);
		}

		public LPWASUser GetByAlias(string alias)
		{
			return (LPWASUser)findObjectByVal("Alias", alias);
		}
	}
}
