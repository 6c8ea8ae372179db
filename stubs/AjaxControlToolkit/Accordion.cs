// Stands in for the AjaxControlToolkit (not served by any package registry): a list of panes. All panes are
// rendered plainly one after the other, each header above its content; SelectedIndex is only kept.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class Accordion : WebControl
	{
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
	}
}
