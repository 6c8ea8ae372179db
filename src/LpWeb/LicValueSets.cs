/*
 * Maps the rows of tblLicValueSet to LicValueSet objects; the constructor only names the table and
 * declares its columns for the PelteLinObjects base class.
 */
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// The rows of tblLicValueSet.
	/// </summary>
	public class LicValueSets : PelteLinObjects
	{
		public LicValueSets() : base(typeof(LicValueSet))
		{
			FieldDefs.Tablename = "tblLicValueSet";
			// idLicValueSet is the one key field. The length argument is 255 for VARCHAR columns
			// and 0 for the other types.
			FieldDefs.addDef("idLicValueSet", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("LVSName", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Sourcetype", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("code", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}
	}
}
