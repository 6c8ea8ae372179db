using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using log4net;

namespace LPWASInterface
{
	/// <summary>
	/// The menu of the current tab at the left of the page. While disabled its entries are shown
	/// without links; while hidden it is folded in (the master's resize bar folds it out again).
	/// </summary>
	public class LPWASSidebar : System.Web.UI.UserControl
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public void Initialize(LPWASMenuItems items, bool enabled, bool hidden)
		{
			log.Debug("LPWASSidebar.Initialize(" + items.Count + ", " + enabled + ", " + hidden + ")");

			HtmlGenericControl divMenu = new HtmlGenericControl("div");
			divMenu.ID = "sidebarmenu";
			divMenu.Attributes.Add("class", "sidebar");
			if (hidden)
				divMenu.Style.Add(HtmlTextWriterStyle.Display, "none");

			for (int i = 0; i < items.Count; i++)
			{
				LPWASMenuItem item = items.Get(i);
				WebControl entry;
				if (enabled)
				{
					HyperLink hl = new HyperLink();
					hl.NavigateUrl = item.Url;
					hl.Target = item.Target;
					hl.ToolTip = item.Description;
					entry = hl;
				}
				else
				{
					entry = new Label();
				}
				entry.CssClass = enabled ? "menuitem" : "menuitem menuitemdisabled";
				entry.Controls.Add(new LiteralControl(System.Web.HttpUtility.HtmlEncode(item.Text)));
				divMenu.Controls.Add(entry);
			}
			Controls.Clear();
			Controls.Add(divMenu);
		}
	}
}
