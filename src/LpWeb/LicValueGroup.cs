/*
 * Holds one group of a licence value set together with its parts, and finds or appends parts by
 * type, name and position; readAllData and storeAllData pass the work down to each part's values.
 */
using System.Data.SqlClient;
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// A row of tblLicValueGroup (Grouptype LPWebConstants.LVS_GROUP_*), with its parts.
	/// </summary>
	public class LicValueGroup : PelteLinObject
	{
		/// <summary>
		/// Replaced on every readAllData, so a reference taken from Parts before a read points to
		/// the old collection.
		/// </summary>
		private LicValueParts parts;

		public LicValueGroup() : base()
		{
			parts = new LicValueParts();
		}

		public LicValueParts Parts
		{
			get
			{
				return parts;
			}
		}

		public bool readAllData(SJDBProperty dbp)
		{
			parts = new LicValueParts();
			// Parts are read in id order; with && a part's values are not read once an earlier
			// read failed, and the result stays false.
			bool retVal = WSWorker.readCollFromDB(dbp, parts, "select * from tblLicValuePart where idxLicValueGroup = @id order by idLicValuePart",
			                                     new SqlParameter("@id", getFieldByName("idLicValueGroup").AsInteger));
			foreach (LicValuePart part in parts)
			{
				retVal = retVal && part.readAllData(dbp);
			}
			return retVal;
		}

		public bool storeAllData(SJDBProperty dbp)
		{
			// Parts are linked to this group's id before they are stored, and each part stores its
			// values after its own row.
			parts.integrateToFamily("idxLicValueGroup", this.IDString);
			bool retVal = parts.storeCollInDB(dbp);
			foreach (LicValuePart part in parts)
			{
				retVal = retVal && part.storeAllData(dbp);
			}
			return retVal;
		}

		/// <summary>
		/// The nth part of this type (and name, when one is given); a new one when there is none.
		/// </summary>
		public LicValuePart getPart(int parttype, string partname, int nth)
		{
			foreach (LicValuePart part in parts)
			{
				// nth-- runs only for a live part that matches, so it counts matches down: with
				// nth 1, the first match leaves nth 0 and the second is returned. An empty
				// partname matches any name.
				if (part.State != PelteLinObject.ST_DEL && part.State != PelteLinObject.ST_DELNC
					&& part.getFieldByName("Parttype").AsInteger == parttype
					&& (partname.Equals("") || part.getFieldByName("Partname").AsString.Equals(partname))
					&& nth-- == 0)
				{
					return part;
				}
			}
			// In applyTransportData nth rises by one per KEY, so a call that finds no match
			// appends exactly the next part.
			LicValuePart newPart = new LicValuePart();
			newPart.initObject(parts);
			newPart.getFieldByName("Parttype").AsInteger = parttype;
			newPart.getFieldByName("Partname").AsString = partname;
			parts.Add(newPart);
			return newPart;
		}
	}
}
