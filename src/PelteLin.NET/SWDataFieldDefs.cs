using System;
using System.Collections;

namespace PelteLin.NET
{
	/// <summary>
	/// The field definitions of one table, in the order of the record's fields.
	/// </summary>
	public class SWDataFieldDefs : ArrayList
	{
		private string sTablename = "";

		public virtual string Tablename
		{
			get { return sTablename; }
			set { sTablename = value; }
		}

		public new virtual SWDataFieldDef this[int index]
		{
			get { return (SWDataFieldDef) base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// adds the definition of a field
		/// </summary>
		public virtual SWDataFieldDef addDef(string fieldname, int fieldtype, int datatype, int fieldsize, bool allowedNULL)
		{
			SWDataFieldDef def = new SWDataFieldDef(fieldname, fieldtype, datatype, fieldsize, allowedNULL);
			def.Order = Count;
			Add(def);
			return def;
		}

		/// <summary>
		/// index of the field with this name (case is ignored), -1 if there is none
		/// </summary>
		public virtual int getIndexByName(string name)
		{
			for (int i = 0; i < Count; i++)
			{
				if (String.Compare(this[i].Fieldname, name, true) == 0)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
