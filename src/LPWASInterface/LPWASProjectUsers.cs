/*
 * Declares the columns of tblProjectUser for the collection of LPWASProjectUser rows that each
 * LPWASUser keeps as its Projects: readProjects fills it from a join, and AddProject appends rows
 * to it.
 */
using PelteLin.NET;

namespace LPWASInterface
{
	/// <summary>
	/// The rows of tblProjectUser; ProjectId comes from tblProject when the query joins it.
	/// </summary>
	public class LPWASProjectUsers : PelteLinObjects
	{
		/// <summary>
		/// The element type given here must match the casts in LPWASUser, whose loops treat every
		/// item of this collection as an LPWASProjectUser.
		/// </summary>
		public LPWASProjectUsers() : base(typeof(LPWASProjectUser))
		{
			FieldDefs.Tablename = "tblProjectUser";
			FieldDefs.addDef("idProjectUser", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("idxProject", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("idxUser", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			// ProjectId is filled from the joined tblProject in readProjects; AddProject sets it
			// by hand, so GetProjectByProjectId also finds rows that were not read back.
			FieldDefs.addDef("ProjectId", PelteLinConstants.FT_DBIFEXISTS, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}
	}
}
