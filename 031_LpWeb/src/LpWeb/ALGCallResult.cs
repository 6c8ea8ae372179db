using System;

namespace LpWeb
{
	/// <summary>
	/// The answer to ALGCall: the keys and the licence the key generator made.
	/// </summary>
	[Serializable]
	public class ALGCallResult
	{
		public int Returncode = 0;
		public string Keys = "";
		public string LicData = "";

		public ALGCallResult()
		{
		}

		public override string ToString()
		{
			return Convert.ToString(Returncode);
		}
	}
}
