using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// A row of tblHistory: one try of a request on an activation.
	/// </summary>
	public class History : PelteLinObject
	{
		public History() : base()
		{
		}
	}
}
