using LpWeb;

namespace LPWASInterface
{
	/// <summary>
	/// The outer parts of the ticket key with which the site's own pages call the web service
	/// worker (the same parts LpWeb.WSWorker checks tickets with).
	/// </summary>
	public class ManualActivation
	{
		public const string sKey1 = LPWebConstants.sCallTicketKey1;
		public const string sKey3 = LPWebConstants.sCallTicketKey3;
	}
}
