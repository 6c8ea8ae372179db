/*
 * Maps the rows of tblLicValue to LicValue objects. getValue finds the value with a given token,
 * skipping rows marked as deleted, and can create a missing one.
 */
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// The rows of tblLicValue, mostly the values of one part.
	/// </summary>
	public class LicValues : PelteLinObjects
	{
		public LicValues() : base(typeof(LicValue))
		{
			FieldDefs.Tablename = "tblLicValue";
			FieldDefs.addDef("idLicValue", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			// A value's part is linked through idxLicValuePart, and that column may be NULL.
			FieldDefs.addDef("idxLicValuePart", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("LVToken", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("LVName", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("LVValue", PelteLinConstants.FT_DATABASE, PelteLinConstants.LONGVARCHAR, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("LVChangeValue", PelteLinConstants.FT_DATABASE, PelteLinConstants.LONGVARCHAR, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("IsVisible", PelteLinConstants.FT_DATABASE, PelteLinConstants.BOOLEAN, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("IsSystem", PelteLinConstants.FT_DATABASE, PelteLinConstants.BOOLEAN, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}

		/// <summary>
		/// The value with this token; a new one when there is none and create is set, else null.
		/// </summary>
		public LicValue getValue(int token, bool create)
		{
			// This is a linear search. If several live rows share the token, the first one in
			// collection order wins.
			foreach (LicValue lv in this)
			{
				// Rows in state ST_DEL or ST_DELNC are passed over. A token whose row is being
				// deleted therefore counts as absent, and with create set it gets a fresh row.
				if (lv.State != PelteLinObject.ST_DEL && lv.State != PelteLinObject.ST_DELNC
					&& lv.getFieldByName("LVToken").AsInteger == token)
				{
					return lv;
				}
			}
			LicValue newValue = null;
			if (create)
			{
				// The new value is initialised against this collection and added to it. Only
				// LVToken is set here; the caller fills the other fields before the collection is
				// stored.
				newValue = new LicValue();
				newValue.initObject(this);
				newValue.getFieldByName("LVToken").AsInteger = token;
				Add(newValue);
			}
			return newValue;
		}
	}
}
