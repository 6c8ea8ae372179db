namespace ASP
{
	/// <summary>
	/// The application class named by Global.asax (Inherits="ASP.global_asax"); the pages'
	/// ApplicationInstance properties return it.
	/// </summary>
	public class global_asax : LPWASInterface.GlobalClass
	{
	}
}
