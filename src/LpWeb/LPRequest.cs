using System;
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// A client's request as the web service receives it.
	/// </summary>
	[Serializable]
	public class LPRequest
	{
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public string Ticket = "";
		public string Projectname = "";
		public string Modulename = "";
		public string EntryKey = "";
		/// <summary>
		/// Installation codes separated by ';', the code of type i at position i.
		/// </summary>
		public string InstCodes = "";
		public string Customername = "";
		public string EMailAdr = "";
		public string LPVersion = "";
		public string OEMName = "";
		public int Requesttype = 0;

		public LPRequest()
		{
		}

		/// <summary>
		/// Writes the request with its installation codes to the database at once, so that its id
		/// is known to the rows that refer to it.
		/// </summary>
		/// <returns>the stored request, null when storing failed</returns>
		public WASRequest protocolRequest(SJDBProperty dbp, string ip, WASRequests reqs)
		{
			WASRequest req = null;
			try
			{
				WASRequest r = new WASRequest();
				r.initObject(reqs);
				reqs.Add(r);
				r.getFieldByName("RequestTime").AsDate = DateTime.Now;
				r.getFieldByName("Requesttype").AsInteger = Requesttype;
				r.getFieldByName("Projectname").AsString = Projectname;
				r.getFieldByName("ModuleID").AsString = Modulename;
				r.getFieldByName("TheKey").AsString = EntryKey;
				r.getFieldByName("Customername").AsString = Customername;
				r.getFieldByName("eMail").AsString = EMailAdr;
				r.getFieldByName("OEMName").AsString = OEMName;
				r.getFieldByName("LPVersion").AsString = LPVersion;
				if (LPVersion != null && LPVersion.IndexOf(':') > 0)
				{
					r.getFieldByName("CallerType").AsString = LPVersion.Substring(0, LPVersion.IndexOf(':'));
				}
				r.getFieldByName("IPAddress").AsString = ip;
				r.getFieldByName("Ticket").AsString = Ticket;
				fillRequest(r);

				if (reqs.storeCollInDB(dbp))
				{
					string[] codes = (InstCodes == null) ? new string[0] : InstCodes.Split(';');
					for (int i = 0; i < codes.Length; i++)
					{
						if (codes[i].Trim() != "")
						{
							Instcode ic = new Instcode();
							ic.initObject(r.Instcodes);
							r.Instcodes.Add(ic);
							ic.getFieldByName("idxWASRequest").AsInteger = r.getFieldByName("idWASRequest").AsInteger;
							ic.getFieldByName("Code").AsInteger = i + 1;
							ic.getFieldByName("Instcode").AsString = codes[i].Trim();
						}
					}
					if (r.Instcodes.storeCollInDB(dbp))
					{
						req = r;
					}
					else
					{
						log.Error("Storing the installation codes of the request failed.");
					}
				}
				else
				{
					log.Error("Storing the request failed.");
				}
			}
			catch (Exception e)
			{
				log.Error("protocolRequest failed.", e);
			}
			return req;
		}

		protected virtual void fillRequest(WASRequest r)
		{
		}
	}
}
