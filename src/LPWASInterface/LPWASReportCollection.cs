using System;
using System.Collections;

namespace LPWASInterface
{
	/// <summary>
	/// The reports opened in this session, by their ID (LPWebFrontend.ReportCollection).
	/// </summary>
	public class LPWASReportCollection : Hashtable
	{
		public LPWASReportCollection()
		{
		}

		/// <summary>
		/// Adds the report, or replaces the one stored under the same ID.
		/// </summary>
		public void add(LPWASReportData data)
		{
			this[data.ID] = data;
		}

		public LPWASReportData this[string id]
		{
			get { return (LPWASReportData)base[id]; }
			set { base[id] = value; }
		}
	}
}
