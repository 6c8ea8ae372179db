using PelteLin.NET;

namespace LPWASInterface
{
	/// <summary>
	/// A row of tblProjectUser: a project a user may see, with the ProjectId of tblProject when joined.
	/// </summary>
	public class LPWASProjectUser : PelteLinObject
	{
		public LPWASProjectUser() : base()
		{
		}
	}
}
