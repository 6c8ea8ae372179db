using PelteLin.NET;

namespace LPWASInterface
{
	/// <summary>
	/// The row of tblCompanyInformation.
	/// </summary>
	public class CompanyInformation : PelteLinObject
	{
		public CompanyInformation() : base()
		{
		}
	}
}
