/*
 * Describes the columns of tblCompanyInformation to the PelteLinObjects base and gives it
 * CompanyInformation as the row type. The constructor sets the table name, then adds one
 * definition per column: name, field kind, data type, length and whether null is allowed.
 */
using PelteLin.NET;

namespace LPWASInterface
{
	/// <summary>
	/// The rows of tblCompanyInformation.
	/// </summary>
	public class CompanyInformations : PelteLinObjects
	{
		public CompanyInformations() : base(typeof(CompanyInformation))
		{
			FieldDefs.Tablename = "tblCompanyInformation";
			// idCompanyInformation is the only column declared with FT_DBKEYID; the other seven
			// are FT_DATABASE, and HostingPackage is the only one of them that is NOTNULL.
			FieldDefs.addDef("idCompanyInformation", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("CompanyName", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Logo", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("HostingPackage", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}
	}
}
