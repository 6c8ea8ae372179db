/*
 * Renders a table of editable rows and carries it across postbacks on its own. Pages add columns
 * and rows and then call GenerateMultiBox; until then Render writes nothing. SaveViewState
 * flattens each column to five strings and each row to its value strings, and LoadViewState
 * rebuilds both lists from that. OnLoad then copies the posted form fields, named by row and
 * column index, into the row values, so the page reads the user's edits through Rows.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace LPWASInterface
{
	/// <summary>
	/// A box of rows (<see cref="ddmbRow"/>) under a header, laid out in <see cref="ddmbColumn"/>s:
	/// labels, images, text boxes and check boxes. Columns and rows are kept in the view state; the
	/// values typed into text boxes and check boxes are taken over into Rows before Load is raised.
	/// </summary>
	public class DropDownMultiBox : WebControl
	{
		/// <summary>
		/// Both lists hold ddmbColumn and ddmbRow objects. Value c of a row belongs to column c.
		/// </summary>
		private ArrayList alColumns = new ArrayList();
		private ArrayList alRows = new ArrayList();
		/// <summary>
		/// bGenerated gates both the copying of posted values in OnLoad and all output of Render.
		/// It is saved in the view state so that it survives postbacks.
		/// </summary>
		private bool bGenerated = false;

		public string HeaderText
		{
			get { return ViewState["HeaderText"] as string ?? ""; }
			set { ViewState["HeaderText"] = value; }
		}

		public string HeaderStyle
		{
			get { return ViewState["HeaderStyle"] as string ?? ""; }
			set { ViewState["HeaderStyle"] = value; }
		}

		public string RowStyle
		{
			get { return ViewState["RowStyle"] as string ?? ""; }
			set { ViewState["RowStyle"] = value; }
		}

		public string AlternateRowStyle
		{
			get { return ViewState["AlternateRowStyle"] as string ?? ""; }
			set { ViewState["AlternateRowStyle"] = value; }
		}

		public string TableStyle
		{
			get { return ViewState["TableStyle"] as string ?? ""; }
			set { ViewState["TableStyle"] = value; }
		}

		/// <summary>
		/// The rows, as ddmbRow objects.
		/// </summary>
		public ArrayList Rows
		{
			get { return alRows; }
		}

		/// <summary>
		/// LoadViewState calls Clear before it rebuilds the lists, so columns and rows added before
		/// the state is loaded are dropped.
		/// </summary>
		public void Clear()
		{
			alColumns.Clear();
			alRows.Clear();
			bGenerated = false;
		}

		public void AddColumn(ddmbColumn column)
		{
			alColumns.Add(column);
		}

		public void AddColumn(string name, string width, int type, string style, string taginfo)
		{
			AddColumn(new ddmbColumn(name, width, type, style, taginfo));
		}

		public void AddRow(ddmbRow row)
		{
			alRows.Add(row);
		}

		public void AddRow(string[] values)
		{
			AddRow(new ddmbRow(values));
		}

		/// <summary>
		/// Makes the box from the columns and rows added so far: rows shorter than the columns get
		/// empty values, and the box is shown from now on.
		/// </summary>
		public void GenerateMultiBox()
		{
			// Only rows shorter than the column list are changed. With 3 columns, a row holding
			// {"a"} becomes {"a", "", ""}, while longer rows keep their extra values.
			for (int r = 0; r < alRows.Count; r++)
			{
				ddmbRow row = alRows[r] as ddmbRow;
				if (row.Values.Length < alColumns.Count)
				{
					ddmbValue[] values = new ddmbValue[alColumns.Count];
					for (int c = 0; c < values.Length; c++)
					{
						values[c] = c < row.Values.Length ? row.Values[c] : new ddmbValue("");
					}
					row.Values = values;
				}
			}
			bGenerated = true;
		}

		/// <summary>
		/// The form field name is the control's UniqueID followed by the row and column, for
		/// example "$r2c1" for the third row's second column. Render writes this name and OnLoad
		/// reads it back, so both must stay in step.
		/// </summary>
		private string InputName(int row, int column)
		{
			return UniqueID + "$r" + row + "c" + column;
		}

		protected override void OnLoad(EventArgs e)
		{
			if (Page.IsPostBack && bGenerated)
			{
				for (int r = 0; r < alRows.Count; r++)
				{
					ddmbRow row = alRows[r] as ddmbRow;
					for (int c = 0; c < alColumns.Count; c++)
					{
						string posted = Page.Request.Form[InputName(r, c)];
						switch ((alColumns[c] as ddmbColumn).Type)
						{
							case ddmbColumn.Type_TextBox:
								// A text box missing from the post keeps its old value. An
								// unchecked check box is not posted at all, so for check boxes a
								// missing field means False and a present one means True.
								if (posted != null)
								{
									row.Values[c].Value = posted;
								}
								break;
							case ddmbColumn.Type_CheckBox:
								row.Values[c].Value = (posted != null).ToString();
								break;
						}
					}
				}
			}
			base.OnLoad(e);
		}

		protected override object SaveViewState()
		{
			ArrayList columns = new ArrayList();
			foreach (ddmbColumn column in alColumns)
			{
				// Type is stored as a decimal string and parsed back with Convert.ToInt32. The
				// five strings must stay in the order that LoadViewState passes to AddColumn.
				columns.Add(new string[] { column.Name, column.HtmlWidth, column.Type.ToString(), column.Style, column.TagInfo });
			}
			ArrayList rows = new ArrayList();
			foreach (ddmbRow row in alRows)
			{
				string[] values = new string[row.Values.Length];
				for (int c = 0; c < values.Length; c++)
				{
					values[c] = row.Values[c].Value;
				}
				rows.Add(values);
			}
			// LoadViewState reads this array by index: base state, columns, rows, generated flag.
			return new object[] { base.SaveViewState(), columns, rows, bGenerated };
		}

		protected override void LoadViewState(object savedState)
		{
			object[] state = savedState as object[];
			// State that is not this control's object[] goes only to the base class and leaves the
			// lists untouched.
			if (state == null)
			{
				base.LoadViewState(savedState);
				return;
			}
			base.LoadViewState(state[0]);
			Clear();
			foreach (string[] column in (ArrayList)state[1])
			{
				AddColumn(column[0], column[1], Convert.ToInt32(column[2]), column[3], column[4]);
			}
			foreach (string[] values in (ArrayList)state[2])
			{
				AddRow(values);
			}
			bGenerated = (bool)state[3];
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (!bGenerated)
			{
				return;
			}
			writer.Write("<table id=\"" + ClientID + "\" cellspacing=\"0\" cellpadding=\"0\" style=\"" + HttpUtility.HtmlAttributeEncode(TableStyle) + "\">");
			if (HeaderText != "")
			{
				// the markers {*} and {**} are drawn as the images of the rows' required and checked-on-reactivation columns
				writer.Write("<tr><td colspan=\"" + alColumns.Count + "\" style=\"" + HttpUtility.HtmlAttributeEncode(HeaderStyle) + "\">" + HeaderText.Replace("{**}", "<img src=\"pagecontent/img/required4check.jpg\" alt=\"\" />").Replace("{*}", "<img src=\"pagecontent/img/required.jpg\" alt=\"\" />") + "</td></tr>");
			}
			for (int r = 0; r < alRows.Count; r++)
			{
				ddmbRow row = alRows[r] as ddmbRow;
				// Rows alternate by index: rows 0, 2 and 4 use RowStyle, and rows 1 and 3 use
				// AlternateRowStyle.
				writer.Write("<tr style=\"" + HttpUtility.HtmlAttributeEncode(r % 2 == 0 ? RowStyle : AlternateRowStyle) + "\">");
				for (int c = 0; c < alColumns.Count; c++)
				{
					ddmbColumn column = alColumns[c] as ddmbColumn;
					string value = HttpUtility.HtmlAttributeEncode(row.Values[c].Value ?? "");
					string style = HttpUtility.HtmlAttributeEncode(column.Style ?? "");
					// The id is built from ClientID with underscores so that script can find the
					// input. The name comes from InputName, so the post carries the field under
					// the key OnLoad looks up.
					string tag = " id=\"" + ClientID + "_r" + r + "c" + c + "\" name=\"" + InputName(r, c) + "\" style=\"" + style + "\" " + column.TagInfo;
					writer.Write("<td style=\"width: " + HttpUtility.HtmlAttributeEncode(column.HtmlWidth) + ";\">");
					switch (column.Type)
					{
						case ddmbColumn.Type_TextBox:
							writer.Write("<input type=\"text\" value=\"" + value + "\"" + tag + " />");
							break;
						case ddmbColumn.Type_Image:
							writer.Write("<img src=\"" + value + "\" alt=\"\" style=\"" + style + "\" " + column.TagInfo + " />");
							break;
						case ddmbColumn.Type_CheckBox:
							// The checked state is taken from the row's value through isStrYes.
							// After a postback, that value is the bool text that OnLoad wrote.
							writer.Write("<input type=\"checkbox\"" + (PelteLin.NET.SWUtil.isStrYes(row.Values[c].Value) ? " checked=\"checked\"" : "") + tag + " />");
							break;
						default:
							// Columns of any other type show the value as HTML-encoded text in a
							// span.
							writer.Write("<span style=\"" + style + "\" " + column.TagInfo + ">" + HttpUtility.HtmlEncode(row.Values[c].Value ?? "") + "</span>");
							break;
					}
					writer.Write("</td>");
				}
				writer.Write("</tr>");
			}
			writer.Write("</table>");
		}
	}
}
