/*
 * Holds rows of tblWASRequest and decides whether requests come from the same machine. readAllData
 * loads each request's installation codes, which filterForThisWASRequest needs. That method uses
 * countIdentical to count the eligible codes a request shares with a reference request, and it
 * drops the requests below a threshold. WSWorker uses the filter to find, among the requests with
 * histories on one activation, those from the caller's machine. deactivateHistories switches off
 * the histories read along with these requests.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// The rows of tblWASRequest; a history id is read along when the query joins tblHistory.
	/// </summary>
	public class WASRequests : PelteLinObjects
	{
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public WASRequests() : base(typeof(WASRequest))
		{
			FieldDefs.Tablename = "tblWASRequest";
			FieldDefs.addDef("idWASRequest", PelteLinConstants.FT_DBKEYID, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("RequestTime", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Requesttype", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("Result", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NOTNULL);
			FieldDefs.addDef("Projectname", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModuleID", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("TheKey", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Customername", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("eMail", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("LicenceID", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 50, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Hostname", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("IPAddress", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 50, PelteLinConstants.NULLOK);
			FieldDefs.addDef("OEMName", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("LPVersion", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 100, PelteLinConstants.NULLOK);
			FieldDefs.addDef("FileVersion", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("FileDate", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("RunNo", PelteLinConstants.FT_DATABASE, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Ticket", PelteLinConstants.FT_DATABASE, PelteLinConstants.LONGVARCHAR, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Reseller", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("AppVersion", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 100, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CallerType", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 20, PelteLinConstants.NULLOK);
			// Because of FT_DBIFEXISTS, idHistory is filled only when the result set has such a
			// column. The ACK_DEACTIVATELIC query in WSWorker.Acknowledge selects h.idHistory for
			// this purpose.
			FieldDefs.addDef("idHistory", PelteLinConstants.FT_DBIFEXISTS, PelteLinConstants.INTEGER, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Created", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("CreatedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
			FieldDefs.addDef("Modified", PelteLinConstants.FT_DATABASE, PelteLinConstants.TIMESTAMP, 0, PelteLinConstants.NULLOK);
			FieldDefs.addDef("ModifiedBy", PelteLinConstants.FT_DATABASE, PelteLinConstants.VARCHAR, 255, PelteLinConstants.NULLOK);
		}

		/// <summary>
		/// Reads the installation codes of every request.
		/// </summary>
		public bool readAllData(SJDBProperty dbp)
		{
			// An empty collection returns true.
			bool retVal = true;
			// The loop stops at the first request whose codes cannot be read. Later requests then
			// keep the Instcodes they had before, and false is returned.
			for (int i = 0; i < Count && retVal; i++)
			{
				retVal = ((WASRequest)this[i]).readInstcodes(dbp);
			}
			return retVal;
		}

		/// <summary>
		/// Keeps only the requests made from the machine of req: those sharing at least
		/// minIdenticalInstcodes installation codes (type and value) with it, but never more codes
		/// than req carries. Only the types in alCheckInstCodeTypes count (all when it is empty),
		/// local ones not when bIgnoreLocalInstCodes. With bNoLocalhost a request without such
		/// codes matches none.
		/// </summary>
		public void filterForThisWASRequest(WASRequest req, ArrayList alCheckInstCodeTypes, int minIdenticalInstcodes, bool bNoLocalhost, bool bIgnoreLocalInstCodes)
		{
			// Comparing req with itself gives the number of its own codes that pass the type
			// filters. Each such code matches itself, so if req has three eligible codes the
			// result is 3.
			int needed = countIdentical(req, req, alCheckInstCodeTypes, bIgnoreLocalInstCodes);
			// The threshold is the smaller of req's eligible count and minIdenticalInstcodes. With
			// 3 eligible codes and a minimum of 2 it is 2; with 1 eligible code and a minimum of 2
			// it is 1. A request with few codes therefore still matches itself on another call.
			if (minIdenticalInstcodes < needed)
			{
				needed = minIdenticalInstcodes;
			}
			// Without bNoLocalhost a threshold of 0 keeps every request.
			if (needed < 1 && bNoLocalhost)
			{
				needed = 1;
			}
			// Walking backwards lets RemoveAt drop rows without shifting the indexes still to be
			// visited.
			for (int i = Count - 1; i >= 0; i--)
			{
				if (countIdentical((WASRequest)this[i], req, alCheckInstCodeTypes, bIgnoreLocalInstCodes) < needed)
				{
					RemoveAt(i);
				}
			}
			log.Debug("filterForThisWASRequest: " + Count + " requests of this machine (" + needed + " identical codes needed)");
		}

		/// <summary>
		/// Counts the codes of a that pass the filters and have a partner in b with the same Code
		/// and the same Instcode, compared case-insensitively. For example, "ab12" of type 1 in a
		/// matches "AB12" of type 1 in b. Only a's codes are filtered by type and locality; b's
		/// codes are all candidates.
		/// </summary>
		private static int countIdentical(WASRequest a, WASRequest b, ArrayList alCheckInstCodeTypes, bool bIgnoreLocalInstCodes)
		{
			int n = 0;
			foreach (Instcode ic in a.Instcodes)
			{
				// If alCheckInstCodeTypes is empty, every type counts. Local codes are skipped
				// only when bIgnoreLocalInstCodes is set.
				if ((alCheckInstCodeTypes.Count > 0 && !ic.isCodeInArrayList(alCheckInstCodeTypes)) || (bIgnoreLocalInstCodes && ic.isLocal()))
				{
					continue;
				}
				foreach (Instcode ic2 in b.Instcodes)
				{
					if (ic2.getFieldByName("Code").AsInteger == ic.getFieldByName("Code").AsInteger
						&& String.Compare(ic2.getFieldByName("Instcode").AsString, ic.getFieldByName("Instcode").AsString, true) == 0)
					{
						n++;
						// The break counts each code of a at most once, even when b holds
						// duplicates of it.
						break;
					}
				}
			}
			return n;
		}

		/// <summary>
		/// Sets the histories (read along as idHistory) of these requests inactive.
		/// </summary>
		/// <returns>0, or 3009 when the update fails</returns>
		public int deactivateHistories(SJDBProperty dbp, ToAcknowledge ack)
		{
			// An empty collection returns 0 without touching the database.
			int nRetVal = 0;
			try
			{
				for (int i = 0; i < Count && nRetVal == 0; i++)
				{
					// This needs idHistory to have been read along, as it is with the tblHistory
					// join. ack is used only for the log line.
					int idHistory = ((WASRequest)this[i]).getFieldByName("idHistory").AsInteger;
					log.Debug("Deactivating history " + idHistory + " for request " + ack.getFieldByName("idxWASRequest").AsInteger);
					WSWorker.execSQL(dbp, "update tblHistory set Active = " + LPWebConstants.HIST_ACTIVE_NO + " where idHistory = @id", new SqlParameter("@id", idHistory));
				}
			}
			catch (Exception e)
			{
				log.Error("deactivateHistories failed.", e);
				// The first failing update ends the loop. Histories updated before it stay
				// inactive, and 3009 is returned.
				nRetVal = 3009;
			}
			return nRetVal;
		}
	}
}
