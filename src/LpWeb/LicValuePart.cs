/*
 * Holds one part of a group with its values, which are read from and stored to tblLicValue through
 * idxLicValuePart.
 */
using System.Data.SqlClient;
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// A row of tblLicValuePart (Parttype LPWebConstants.LVS_PART_*), with its values.
	/// </summary>
	public class LicValuePart : PelteLinObject
	{
		private LicValues values;

		public LicValuePart() : base()
		{
			values = new LicValues();
		}

		public LicValues Values
		{
			get
			{
				return values;
			}
		}

		public bool readAllData(SJDBProperty dbp)
		{
			// A fresh collection, then the rows in id order.
			values = new LicValues();
			return WSWorker.readCollFromDB(dbp, values, "select * from tblLicValue where idxLicValuePart = @id order by idLicValue",
			                               new SqlParameter("@id", getFieldByName("idLicValuePart").AsInteger));
		}

		public bool storeAllData(SJDBProperty dbp)
		{
			// Values are linked to this part's id, so the part's own row is stored first.
			values.integrateToFamily("idxLicValuePart", this.IDString);
			return values.storeCollInDB(dbp);
		}
	}
}
