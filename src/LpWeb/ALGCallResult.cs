using System;

namespace LpWeb
{
	/// <summary>
	/// The answer to ALGCall: the keys the key generator made.
	/// </summary>
	[Serializable]
	public class ALGCallResult
	{
		public int Returncode = 0;
		public string Keys = "";

		public ALGCallResult()
		{
		}

		public override string ToString()
		{
			return Convert.ToString(Returncode);
		}
	}
}
