/*
 * Declares the table name and columns of tblAnswer for a collection whose rows are Answer objects,
 * one addDef call per column, in the same pattern as the other tables in these files.
 */
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// The rows of tblAnswer.
	/// </summary>
	public class Answers : PelteLinObjects
	{
		public Answers() : base(typeof(Answer))
		{
			FieldDefs.Tablename = "tblAnswer";
			// idAnswer is the one column declared with FT_DBKEYID, the rest with FT_DATABASE;
			// idxWASRequest refers to the request the key was sent to and may be null.
			FieldDefs.addDef("idAnswer", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("idxWASRequest", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			// SentKey is LONGVARCHAR, so a key is not held to the 255 characters of the VARCHAR
			// columns.
			FieldDefs.addDef("SentKey", PelteLinConstants.FT_DATABASE, PelteLinConstants.LONGVARCHAR, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Keytype", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("IsAcknowledged", PelteLinConstants.FT_DATABASE, PelteLinConstants.BOOLEAN, 0, PelteLinConstants.NOTNULL);
			// Created, CreatedBy, Modified and ModifiedBy are the audit columns every table in
			// these files ends with.
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}
	}
}
