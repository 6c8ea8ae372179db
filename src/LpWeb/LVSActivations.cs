/*
 * Declares tblLVSActivation, whose rows link a licence value set to an activation through
 * idxLicValueSet and idxWASActivation and hold no other data than the key and the audit columns.
 */
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// The rows of tblLVSActivation.
	/// </summary>
	public class LVSActivations : PelteLinObjects
	{
		public LVSActivations() : base(typeof(LVSActivation))
		{
			FieldDefs.Tablename = "tblLVSActivation";
			FieldDefs.addDef("idLVSActivation", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			// Both link columns are declared nullable.
			FieldDefs.addDef("idxLicValueSet", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("idxWASActivation", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}
	}
}
