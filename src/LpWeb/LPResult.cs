/*
 * A serializable data holder for the fields of one activation answer, with a default for each
 * field.
 */
using System;

namespace LpWeb
{
	/// <summary>
	/// The answer to ActivateModule.
	/// </summary>
	[Serializable]
	public class LPResult
	{
		public int Returncode = 0;
		public string Keys = "";
		public int Ack = -1;
		/// <summary>
		/// Defaults to the do-not-change constant, so the web activation state stays as it is
		/// unless a caller sets it.
		/// </summary>
		public int NewWebActivationState = LPWebConstants.WEBACTIVATION_DO_NOT_CHANGE;

		public LPResult()
		{
		}
	}
}
