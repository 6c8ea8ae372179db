using System;

namespace LPWASInterface
{
	/// <summary>
	/// One entry of a menu: the link text, where it leads, the frame it opens in and a line
	/// describing it (shown beside the link on Tools.aspx and Reports.aspx).
	/// </summary>
	public class LPWASMenuItem
	{
		private string sText;
		private string sUrl;
		private string sTarget;
		private string sDescription;

		public LPWASMenuItem(string text, string url, string target, string description)
		{
			sText = text;
			sUrl = url;
			sTarget = target;
			sDescription = description;
		}

		public string Text
		{
			get { return sText; }
			set { sText = value; }
		}

		public string Url
		{
			get { return sUrl; }
			set { sUrl = value; }
		}

		public string Target
		{
			get { return sTarget; }
			set { sTarget = value; }
		}

		public string Description
		{
			get { return sDescription; }
			set { sDescription = value; }
		}
	}
}
