using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// A row of tblLicValue: one token of a licence value part. LVValue holds what the client
	/// uploaded, LVChangeValue a change made on the server.
	/// </summary>
	public class LicValue : PelteLinObject
	{
		private bool bTagged = false;

		public LicValue() : base()
		{
		}

		/// <summary>
		/// The value as it is now: the server's change if there is one, else the uploaded one.
		/// </summary>
		public string getValue()
		{
			string s = getFieldByName("LVChangeValue").AsString;
			if (s.Equals(""))
			{
				s = getFieldByName("LVValue").AsString;
			}
			return s;
		}

		/// <summary>
		/// Sets a change made on the server.
		/// </summary>
		public void setValue(string value)
		{
			if (!getValue().Equals(value))
			{
				getFieldByName("LVChangeValue").AsString = value;
			}
		}

		/// <summary>
		/// Marks a value that an upload did not (yet) deliver.
		/// </summary>
		public bool Tagged
		{
			get
			{
				return bTagged;
			}
			set
			{
				bTagged = value;
			}
		}
	}
}
