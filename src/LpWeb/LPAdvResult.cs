using System;

namespace LpWeb
{
	/// <summary>
	/// The answer to the checking, deactivating and licence data calls.
	/// </summary>
	[Serializable]
	public class LPAdvResult
	{
		public int Returncode = 0;
		public string Keys = "";
		/// <summary>
		/// Id of the tblToAcknowledge row the client acknowledges, -1 for none.
		/// </summary>
		public int Ack = -1;
		public int NewWebActivationState = LPWebConstants.WEBACTIVATION_DO_NOT_CHANGE;
		/// <summary>
		/// The downloaded licence value set as transport string.
		/// </summary>
		public string LicData = "";

		public LPAdvResult()
		{
		}

		public LPResult ToLPResult()
		{
			LPResult res = new LPResult();
			res.Returncode = Returncode;
			res.Keys = Keys;
			res.Ack = Ack;
			res.NewWebActivationState = NewWebActivationState;
			return res;
		}
	}
}
