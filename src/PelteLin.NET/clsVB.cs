namespace PelteLin.NET
{
	/// <summary>
	/// VB compatible helper functions.
	/// </summary>
	public class clsVB
	{
		public static string Chr(int code)
		{
			return ((char)code).ToString();
		}
	}
}
