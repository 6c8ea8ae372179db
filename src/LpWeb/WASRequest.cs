using System.Data.SqlClient;
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// A row of tblWASRequest: one call of a client or of an admin page, with its installation codes.
	/// </summary>
	public class WASRequest : PelteLinObject
	{
		private Instcodes instcodes;

		public WASRequest() : base()
		{
			instcodes = new Instcodes();
		}

		public Instcodes Instcodes
		{
			get
			{
				return instcodes;
			}
		}

		public bool readInstcodes(SJDBProperty dbp)
		{
			instcodes = new Instcodes();
			return WSWorker.readCollFromDB(dbp, instcodes, "select * from tblInstCode where idxWASRequest = @id",
			                               new SqlParameter("@id", getFieldByName("idWASRequest").AsInteger));
		}
	}
}
