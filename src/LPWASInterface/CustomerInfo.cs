using PelteLin.NET;

namespace LPWASInterface
{
	/// <summary>
	/// A row of tblCustomerInfo.
	/// </summary>
	public class CustomerInfo : PelteLinObject
	{
		public CustomerInfo() : base()
		{
		}
	}
}
