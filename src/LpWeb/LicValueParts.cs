/*
 * Declares tblLicValuePart, whose rows belong to a group through idxLicValueGroup and are told
 * apart by Parttype and Partname.
 */
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// The rows of tblLicValuePart.
	/// </summary>
	public class LicValueParts : PelteLinObjects
	{
		public LicValueParts() : base(typeof(LicValuePart))
		{
			FieldDefs.Tablename = "tblLicValuePart";
			FieldDefs.addDef("idLicValuePart", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("idxLicValueGroup", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			// One of LPWebConstants.LVS_PART_*.
			FieldDefs.addDef("Parttype", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			// The config name for config parts; "" for the others, as LicValueSet passes it to
			// getPart.
			FieldDefs.addDef("Partname", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}
	}
}
