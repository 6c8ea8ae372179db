using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// A row of tblToAcknowledge: an answer the client still has to acknowledge.
	/// </summary>
	public class ToAcknowledge : PelteLinObject
	{
		public ToAcknowledge() : base()
		{
		}
	}
}
