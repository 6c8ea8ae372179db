using System;

namespace LpWeb
{
	/// <summary>
	/// A client's request for the checking, deactivating and licence data calls, also filled by
	/// the admin pages that request keys.
	/// </summary>
	[Serializable]
	public class LPAdvRequest : LPRequest
	{
		public string Reseller = "";
		public string AppVersion = "";
		/// <summary>
		/// Name of the licence value set to upload or download.
		/// </summary>
		public string LVSName = "";
		/// <summary>
		/// The licence value set as transport string.
		/// </summary>
		public string LicData = "";
		public string SecurityCode = "";
		/// <summary>
		/// LPWebConstants.DOWNLOAD_NODATA, DOWNLOAD_ALLDATA or DOWNLOAD_CHANGEDDATA
		/// </summary>
		public int DownloadMode = 0;

		public LPAdvRequest()
		{
		}

		protected override void fillRequest(WASRequest r)
		{
			r.getFieldByName("Reseller").AsString = Reseller;
			r.getFieldByName("AppVersion").AsString = AppVersion;
		}
	}
}
