using System;
using System.Reflection;
using System.Web;
using AjaxPro;
using log4net;

namespace LPWASInterface
{
	/// <summary>
	/// Called from the master page's script when the user folds the sidebar in or out, so the
	/// next page is shown the same way.
	/// </summary>
	public class LPWASAjaxHandler
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public void ShowSidebar(bool show)
		{
			log.Debug("LPWASAjaxHandler.ShowSidebar(" + show + ")");
			HttpContext.Current.Session["ShowLPWASSidebar"] = show ? "true" : "false";
		}
	}
}
