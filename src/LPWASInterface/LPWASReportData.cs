/*
 * Holds the state of one opened report between requests: an ID fixed at construction, the report
 * name, the SQL last run and the filter values it ran with. Every text field except the ID starts
 * as "", so pages can read and compare them without a null check. The ID is null only when the
 * constructor is given null.
 */
using System;

namespace LPWASInterface
{
	/// <summary>
	/// One report opened on Report.aspx (kept in LPWebFrontend.ReportCollection under its ID, which
	/// the page keeps in hfReportId): its name, the SQL last run and the filter it was run with.
	/// </summary>
	public class LPWASReportData
	{
		private string sID;
		private string sReportName = "";
		private string sSQL4Report = "";
		private string sRepFilterProject = "";
		private string sRepFilterEntryKey = "";
		private string sRepFilterFrom = "";
		private string sRepFilterTo = "";
		private string sRepFilterField = "";
		private string sRepFilterCondition = "";
		private string sRepFilterValue = "";
		private string sRepFilterCustomername = "";

		/// <summary>
		/// The ID is the key in LPWASReportCollection. It has no setter, so a report always keeps
		/// the key it is stored under.
		/// </summary>
		public LPWASReportData(string id)
		{
			sID = id;
		}

		public string ID
		{
			get { return sID; }
		}

		public string ReportName
		{
			get { return sReportName; }
			set { sReportName = value; }
		}

		public string SQL4Report
		{
			get { return sSQL4Report; }
			set { sSQL4Report = value; }
		}

		public string RepFilterProject
		{
			get { return sRepFilterProject; }
			set { sRepFilterProject = value; }
		}

		public string RepFilterEntryKey
		{
			get { return sRepFilterEntryKey; }
			set { sRepFilterEntryKey = value; }
		}

		/// <summary>
		/// From and To are kept as plain text; nothing here parses them or checks that From comes
		/// before To.
		/// </summary>
		public string RepFilterFrom
		{
			get { return sRepFilterFrom; }
			set { sRepFilterFrom = value; }
		}

		public string RepFilterTo
		{
			get { return sRepFilterTo; }
			set { sRepFilterTo = value; }
		}

		public string RepFilterField
		{
			get { return sRepFilterField; }
			set { sRepFilterField = value; }
		}

		public string RepFilterCondition
		{
			get { return sRepFilterCondition; }
			set { sRepFilterCondition = value; }
		}

		public string RepFilterValue
		{
			get { return sRepFilterValue; }
			set { sRepFilterValue = value; }
		}

		public string RepFilterCustomername
		{
			get { return sRepFilterCustomername; }
			set { sRepFilterCustomername = value; }
		}
	}
}
