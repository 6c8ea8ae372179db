/*
 * Declares the columns of tblHistory, one row per try of a request on an activation; both links,
 * idxWASRequest and idxWASActivation, may be null, so a row can point to either one or to both.
 */
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// The rows of tblHistory.
	/// </summary>
	public class Histories : PelteLinObjects
	{
		public Histories() : base(typeof(History))
		{
			FieldDefs.Tablename = "tblHistory";
			FieldDefs.addDef("idHistory", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("idxWASRequest", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("idxWASActivation", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			// Try, Result and Active are declared NOT NULL integers, so each of them needs a value
			// on every row.
			FieldDefs.addDef("Try", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("Result", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("Active", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			// NextCheckLicence is a nullable timestamp, so a row can carry no next check at all.
			FieldDefs.addDef("NextCheckLicence", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}
	}
}
