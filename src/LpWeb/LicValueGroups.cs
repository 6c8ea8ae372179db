/*
 * Declares tblLicValueGroup, whose rows belong to a licence value set through idxLicValueSet and
 * are told apart by Grouptype and ModuleId.
 */
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// The rows of tblLicValueGroup.
	/// </summary>
	public class LicValueGroups : PelteLinObjects
	{
		public LicValueGroups() : base(typeof(LicValueGroup))
		{
			FieldDefs.Tablename = "tblLicValueGroup";
			FieldDefs.addDef("idLicValueGroup", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("idxLicValueSet", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			// One of LPWebConstants.LVS_GROUP_*: licence, module or config.
			FieldDefs.addDef("Grouptype", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			// Up to 50 characters; LicValueSet.getGroup matches groups on it and stores "" for
			// licence and config groups.
			FieldDefs.addDef("ModuleId", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 50, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}
	}
}
