using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// A row of tblLVSActivation: links a licence value set to an activation.
	/// </summary>
	public class LVSActivation : PelteLinObject
	{
		public LVSActivation() : base()
		{
		}
	}
}
