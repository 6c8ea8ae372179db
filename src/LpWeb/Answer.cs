using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// A row of tblAnswer: a key sent back to a request.
	/// </summary>
	public class Answer : PelteLinObject
	{
		public Answer() : base()
		{
		}
	}
}
