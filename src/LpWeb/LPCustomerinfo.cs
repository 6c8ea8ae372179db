/*
 * Carries a client's customer data as plain public fields; every string starts as "" and every
 * flag as false, so a field the client leaves out reads as empty, not null.
 */
using System;

namespace LpWeb
{
	/// <summary>
	/// Customer data a client sends; the fields of a tblCustomerInfo row.
	/// </summary>
	[Serializable]
	public class LPCustomerinfo
	{
		public string Ticket = "";
		public string CompanyName = "";
		public string Salutation = "";
		public string AcademicTitle = "";
		public string JobTitle = "";
		public string FirstName = "";
		public string LastName = "";
		public string StreetAddress1 = "";
		public string StreetAddress2 = "";
		public string ZIP = "";
		public string City = "";
		public string State = "";
		public string Country = "";
		public string Phone1 = "";
		public string Phone2 = "";
		public string EMail = "";
		public string Language = "";
		public string WebAddress = "";
		public bool Newsletter1 = false;
		public bool Newsletter2 = false;
		public bool Newsletter3 = false;
		public bool Newsletter4 = false;
		public string Customer1 = "";
		public string Customer2 = "";
		/// <summary>
		/// EntryKey and Projectname have the same names as the fields of LPRequest.
		/// </summary>
		public string EntryKey = "";
		public string Projectname = "";

		public LPCustomerinfo()
		{
		}
	}
}
