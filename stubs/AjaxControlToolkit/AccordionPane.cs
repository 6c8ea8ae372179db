// Stands in for the AjaxControlToolkit (not served by any package registry): one pane of an Accordion,
// rendered as its header followed by its content. The controls in both templates are the page's own fields.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class AccordionPane : WebControl
	{
		public AccordionPane() : base(HtmlTextWriterTag.Div)
		{
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[TemplateInstance(TemplateInstance.Single)]
		public ITemplate Header { get; set; }

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[TemplateInstance(TemplateInstance.Single)]
		public ITemplate Content { get; set; }

		protected override void OnInit(System.EventArgs e)
		{
			base.OnInit(e);
			AddPart(Header);
			AddPart(Content);
		}

		private void AddPart(ITemplate template)
		{
			Panel part = new Panel();
			if (template != null)
				template.InstantiateIn(part);
			Controls.Add(part);
		}
	}
}
