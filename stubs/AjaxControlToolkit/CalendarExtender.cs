// Stands in for the AjaxControlToolkit (not served by any package registry): the date picker attached to a
// text box. Clicking into the box shows a month (with previous/next month); the day picked is written into
// the box in the given format (letters yyyy, yy, MM, M, dd, d). The script is emitted once per page.
using System;
using System.Web;
using System.Web.UI;

namespace AjaxControlToolkit
{
	public class CalendarExtender : Control
	{
		private const string Script = @"var Calendar = {
	attach: function(id, format) {
		var box = document.getElementById(id);
		if (!box) return;
		box.onfocus = box.onclick = function() { if (Calendar.box != box) Calendar.show(box, format, Calendar.parse(box.value, format)); };
		box.onblur = Calendar.hide;
	},
	parse: function(text, format) {
		var order = format.match(/y+|M+|d+/g) || [], nums = text.match(/\d+/g) || [], p = {};
		for (var i = 0; i < order.length && i < nums.length; i++) p[order[i].charAt(0)] = +nums[i];
		return p.y && p.M ? new Date(p.y < 100 ? 2000 + p.y : p.y, p.M - 1, 1) : new Date();
	},
	text: function(date, format) {
		return format.replace(/yyyy|yy|MM|M|dd|d/g, function(t) {
			var n = t.charAt(0) == 'y' ? date.getFullYear() : t.charAt(0) == 'M' ? date.getMonth() + 1 : date.getDate();
			return t == 'yy' ? String(n).slice(-2) : t.length == 2 && n < 10 ? '0' + n : n;
		});
	},
	show: function(box, format, month) {
		var div = Calendar.div || document.body.appendChild(Calendar.div = document.createElement('div'));
		var r = box.getBoundingClientRect(), y = month.getFullYear(), m = month.getMonth();
		var skip = (new Date(y, m, 1).getDay() + 6) % 7, days = new Date(y, m + 1, 0).getDate();
		var html = '<table><tr><td><a href=# data-m=-1>&lt;</a></td><td colspan=5 align=center>'
			+ month.toLocaleDateString('en', { month: 'long', year: 'numeric' }) + '</td><td><a href=# data-m=1>&gt;</a></td></tr>'
			+ '<tr><th>Mo</th><th>Tu</th><th>We</th><th>Th</th><th>Fr</th><th>Sa</th><th>Su</th></tr><tr>';
		for (var i = 0; i < skip; i++) html += '<td></td>';
		for (var d = 1; d <= days; d++) html += ((d - 1 + skip) % 7 == 0 && d > 1 ? '</tr><tr>' : '') + '<td align=right><a href=# data-d=' + d + '>' + d + '</a></td>';
		div.innerHTML = html + '</tr></table>';
		div.style.cssText = 'position:absolute;z-index:100;background:#fff;border:1px solid #888;padding:2px;left:'
			+ (r.left + window.pageXOffset) + 'px;top:' + (r.bottom + window.pageYOffset) + 'px';
		Calendar.box = box;
		div.onmousedown = function() { return false; };
		div.onclick = function(e) {
			var step = e.target.getAttribute('data-m'), day = e.target.getAttribute('data-d');
			if (step) Calendar.show(box, format, new Date(y, m + +step, 1));
			if (day) { box.value = Calendar.text(new Date(y, m, +day), format); Calendar.hide(); }
			return false;
		};
	},
	hide: function() {
		if (Calendar.div) Calendar.div.style.display = 'none';
		Calendar.box = null;
	}
};
";

		public string TargetControlID { get; set; }

		public string PopupButtonID { get; set; }

		// Kept in the view state: some pages set it on their first load only.
		public string Format
		{
			get { return (string)ViewState["Format"]; }
			set { ViewState["Format"] = value; }
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Control target = NamingContainer.FindControl(TargetControlID);
			if (target == null || !target.Visible)
				return;
			Page.ClientScript.RegisterClientScriptBlock(typeof(CalendarExtender), "Calendar", Script, true);
			Page.ClientScript.RegisterStartupScript(typeof(CalendarExtender), ClientID, "Calendar.attach("
				+ HttpUtility.JavaScriptStringEncode(target.ClientID, true) + ", " + HttpUtility.JavaScriptStringEncode(Format ?? "", true) + ");\n", true);
		}
	}
}
