/*
 * Holds one table field's definition. The five constructor values can't change afterwards, while
 * Order, the lock and Coded flags and FktType are public fields that callers set later.
 */
namespace PelteLin.NET
{
	/// <summary>
	/// Definition of one field of a table: name, kind (PelteLinConstants.FT_*), datatype and options.
	/// </summary>
	public class SWDataFieldDef
	{
		private string sFieldname;
		private int iFieldtype;
		private int iDatatype;
		private int iFieldsize;
		private bool bAllowedNULL;

		public SWDataFieldDef(string fieldname, int fieldtype, int datatype, int fieldsize, bool allowedNULL)
		{
			sFieldname = fieldname;
			iFieldtype = fieldtype;
			iDatatype = datatype;
			iFieldsize = fieldsize;
			bAllowedNULL = allowedNULL;
		}

		public string Fieldname { get { return sFieldname; } }
		public int Fieldtype { get { return iFieldtype; } }
		public int Datatype { get { return iDatatype; } }
		public int Fieldsize { get { return iFieldsize; } }
		public bool AllowedNULL { get { return bAllowedNULL; } }
		/// <summary>
		/// SWDataFieldDefs.addDef sets this to the list count before adding, so the third field
		/// gets 2.
		/// </summary>
		public int Order = 0;
		public bool ReadLocked = false;
		public bool WriteLocked = false;
		public bool Coded = false;
		public int FktType = PelteLinConstants.FKTOVERWRITE;
	}
}
