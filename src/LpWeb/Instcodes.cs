/*
 * Declares the columns of tblInstCode, each row one installation code of a request, linked to it
 * through idxWASRequest.
 */
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// The rows of tblInstCode: the installation codes of a request.
	/// </summary>
	public class Instcodes : PelteLinObjects
	{
		public Instcodes() : base(typeof(Instcode))
		{
			FieldDefs.Tablename = "tblInstCode";
			FieldDefs.addDef("idInstCode", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("idxWASRequest", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			// Code is the 1-based position of the code in the request's ';' list as
			// LPRequest.protocolRequest sets it: "A;;B" gives rows with Code 1 and 3, and the
			// empty entry gets none.
			FieldDefs.addDef("Code", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			// Holds the trimmed code text, declared up to 255 characters.
			FieldDefs.addDef("InstCode", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}
	}
}
