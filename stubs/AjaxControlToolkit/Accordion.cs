// Stands in for the AjaxControlToolkit (not served by any package registry): a list of panes, each header above
// its content. Only the content of the pane SelectedIndex names is shown; clicking a header shows that pane
// instead, and a hidden field brings the pane shown back with a postback.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class Accordion : WebControl
	{
		private const string Script = @"function accordionShow(id, index) {
	var panes = document.getElementById(id).children;
	for (var i = 0; i < panes.length; i++) panes[i].children[1].style.display = i == index ? '' : 'none';
	document.getElementById(id + '_SelectedIndex').value = index;
}
";

		public Accordion() : base(HtmlTextWriterTag.Div)
		{
		}

		public int SelectedIndex
		{
			get { object index = ViewState["SelectedIndex"]; return index == null ? 0 : (int)index; }
			set { ViewState["SelectedIndex"] = value; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ControlCollection Panes
		{
			get { return Controls; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			string index = Page.Request.Form[ClientID + "_SelectedIndex"];
			if (index != null)
				SelectedIndex = Convert.ToInt32(index);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Page.ClientScript.RegisterClientScriptBlock(typeof(Accordion), "Accordion", Script, true);
			Page.ClientScript.RegisterHiddenField(ClientID + "_SelectedIndex", SelectedIndex.ToString());
		}

		// Set while rendering, so that neither goes into the view state
		protected override void RenderContents(HtmlTextWriter writer)
		{
			int i = 0;
			foreach (Control pane in Panes)
			{
				if (!(pane is AccordionPane) || !pane.Visible)
					continue;
				WebControl header = (WebControl)pane.Controls[0], content = (WebControl)pane.Controls[1];
				header.Attributes["onclick"] = "accordionShow('" + ClientID + "', " + i + ")";
				header.Style[HtmlTextWriterStyle.Cursor] = "pointer";
				if (i++ != SelectedIndex)
					content.Style[HtmlTextWriterStyle.Display] = "none";
			}
			base.RenderContents(writer);
		}
	}
}
