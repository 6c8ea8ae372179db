using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using log4net;
using MKLanguageCollection;

namespace LPWASInterface
{
	/// <summary>
	/// The three tabs above the page: Reports, View &amp; Modify, Tools (ASMaster.Theme 0, 1, 2).
	/// While disabled (a forced password change, the export popup) they are shown without links.
	/// </summary>
	public class LPWASTabulators : System.Web.UI.UserControl
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly string[] tabUrls = { "Reports.aspx", "ManageActivations.aspx?showgrid=requests", "Tools.aspx" };
		private static readonly int[] tabTexts = { 33, 26, 28 }; // Reports, View & Modify, Tools

		public void Initialize(int selectedTab, bool enabled)
		{
			log.Debug("LPWASTabulators.Initialize(" + selectedTab + ", " + enabled + ")");
			LPWebFrontend lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

			HtmlGenericControl divTabs = new HtmlGenericControl("div");
			divTabs.Attributes.Add("class", "tabs");
			for (int i = 0; i < tabUrls.Length; i++)
			{
				string cssClass = (i == selectedTab ? "tabselected" : "tab") + (enabled ? "" : " tabdisabled");
				WebControl tab;
				if (enabled)
				{
					HyperLink hl = new HyperLink();
					hl.NavigateUrl = tabUrls[i];
					tab = hl;
				}
				else
				{
					tab = new Label();
				}
				tab.CssClass = cssClass;
				tab.Controls.Add(new LiteralControl(System.Web.HttpUtility.HtmlEncode(LanguageCollection.getTextForID(lpwebfrontend.Language, tabTexts[i]))));
				divTabs.Controls.Add(tab);
			}
			Controls.Clear();
			Controls.Add(divTabs);
		}
	}
}
