/*
 * Maps the rows of tblWASActivation to WASActivation objects; the constructor declares the table
 * and its columns for the PelteLinObjects base class. WSWorker reads these rows by
 * idWASActivation, or by Projectname together with Entrykey. It checks IsLocked before it hands
 * out keys, and it changes Tries when a try is counted or given back.
 */
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// The rows of tblWASActivation.
	/// </summary>
	public class WASActivations : PelteLinObjects
	{
		public WASActivations() : base(typeof(WASActivation))
		{
			FieldDefs.Tablename = "tblWASActivation";
			FieldDefs.addDef("idWASActivation", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("Projectname", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModuleID", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 50, PelteLinConstants.NULLOK);
			// Keytype is NOT NULL. WSWorker.SendCustomerinfo selects activations by Projectname
			// and Entrykey only, so it picks up every key type.
			FieldDefs.addDef("Keytype", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("Entrykey", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			// WSWorker.activate and WSWorker.checkModule refuse a locked activation with
			// lpwKeyIsLocked before any try is counted.
			FieldDefs.addDef("IsLocked", PelteLinConstants.FT_DATABASE, PelteLinConstants.BOOLEAN, 0, PelteLinConstants.NOTNULL);
			// Tries is NOT NULL. WSWorker raises it for a module check on another machine and for
			// an acknowledged licence deactivation that was refused. After removeTry it writes the
			// value back with an update of its own.
			FieldDefs.addDef("Tries", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("MaxTries", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CheckLicenceDays", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ExternalGroup", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 50, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ExternalID", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 50, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Notice", PelteLinConstants.FT_DATABASE, PelteLinConstants.LONGVARCHAR, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Reseller", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			// Acknowledge sets this link to the acknowledged request before it calls removeTry on
			// the activation.
			FieldDefs.addDef("idxWASRequest", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}
	}
}
