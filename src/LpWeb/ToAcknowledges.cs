/*
 * Maps the rows of tblToAcknowledge to ToAcknowledge objects. WSWorker.Acknowledge reads one row
 * by idToAcknowledge, acts on it and then deletes it.
 */
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// The rows of tblToAcknowledge.
	/// </summary>
	public class ToAcknowledges : PelteLinObjects
	{
		public ToAcknowledges() : base(typeof(ToAcknowledge))
		{
			FieldDefs.Tablename = "tblToAcknowledge";
			FieldDefs.addDef("idToAcknowledge", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			// Acknowledge switches on AckType to choose what to undo when the client answers not
			// ok. It compares the value against the ACK_* constants.
			FieldDefs.addDef("AckType", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			// Acknowledge uses these three links to find the request, the activation and the
			// history that an acknowledgement concerns.
			FieldDefs.addDef("idxWASRequest", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("idxWASActivation", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("idxHistory", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}
	}
}
