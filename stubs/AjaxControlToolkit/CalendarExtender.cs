// Stands in for the AjaxControlToolkit (not served by any package registry): the date picker attached to a
// text box. It renders nothing; dates are typed into the text box in the given format.
using System.Web.UI;

namespace AjaxControlToolkit
{
	public class CalendarExtender : Control
	{
		public string TargetControlID { get; set; }

		public string PopupButtonID { get; set; }

		public string Format { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
		}
	}
}
