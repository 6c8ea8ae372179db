namespace LpWeb
{
	/// <summary>
	/// Helpers shared by the request classes.
	/// </summary>
	public class LPUtils
	{
		/// <summary>
		/// Whether installation codes of this type identify the local installation rather than
		/// the machine. No type the clients send is known as such, so none is.
		/// </summary>
		public static bool isInstcodeTypeLocal(int code)
		{
			return false;
		}
	}
}
