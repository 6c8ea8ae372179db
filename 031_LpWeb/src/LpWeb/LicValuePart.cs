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
			values = new LicValues();
			return values.readCollFromDB(dbp, "select * from tblLicValue where idxLicValuePart = " + this.IDString + " order by idLicValue");
		}

		public bool storeAllData(SJDBProperty dbp)
		{
			values.integrateToFamily("idxLicValuePart", this.IDString);
			return values.storeCollInDB(dbp);
		}
	}
}
