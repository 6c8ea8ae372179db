/*
 * Renders a vertical list of checkboxes from a DataTable kept in session, one per row, each
 * labelled with the configured display column. Page_Load reads the column settings from session
 * first and then calls Generate, which depends on them. A box starts checked when the text of its
 * row's check column equals that column in any row of a second session table of checked items.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public class MultipleSelection : System.Web.UI.UserControl
{
    protected System.Web.UI.HtmlControls.HtmlGenericControl divMultiSel;
    private clMultipleSelection multipleSelect;
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }

    protected new ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }

    /// <summary>
    /// Exposes the container so the hosting page can read the generated checkboxes.
    /// </summary>
    public HtmlGenericControl MultiSelection
    {
        get
        { return divMultiSel; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        multipleSelect = Session["MultipleSelectionSettings"] as clMultipleSelection;

        if (Session["MultipleSelection_Data"] != null)
        {
            Generate(Session["MultipleSelection_Data"] as DataTable);
        }
    }

    private void Generate(DataTable dtData)
    {
        DataTable dtChecked = null;
        // Clearing first keeps a repeated call from adding a second set of boxes.
        divMultiSel.Controls.Clear();
        if (Session["MultipleSelection_CheckData"] != null)
        {
            dtChecked = Session["MultipleSelection_CheckData"] as DataTable;
        }

        for (int i = 0; i < dtData.Rows.Count; i++)
        {
            CheckBox chkMultiSel = new CheckBox();
            // IDs come from row position (chk0, chk1, and so on), so a box keeps the same ID
            // between requests only while the row order stays the same.
            chkMultiSel.ID = String.Concat("chk", i);
            chkMultiSel.Text = dtData.Rows[i][multipleSelect.DisplayField].ToString();

            if (dtChecked != null)
            {
                for (int j = 0; j < dtChecked.Rows.Count; j++)
                {
                    // Values are compared as strings, so a data row whose check column is 7
                    // matches a checked row holding "7"; break stops at the first match.
                    if (dtData.Rows[i][multipleSelect.CheckField].ToString() == dtChecked.Rows[j][multipleSelect.CheckField].ToString())
                    {
                        chkMultiSel.Checked = true;
                        break;
                    }
                }
            }
            divMultiSel.Controls.Add(chkMultiSel);
            divMultiSel.Controls.Add(new HtmlGenericControl("br"));
        }
    }

    private HtmlTableCell EmptyCell()
    {
        HtmlTableCell emptyCol = new HtmlTableCell("td");
        emptyCol.InnerHtml = "&nbsp;";
        return emptyCol;
    }

    private HtmlTableRow EmptyRow(int cols)
    {
        // Each of the cols cells holds a non-breaking space; a cols of zero gives a row with no
        // cells.
        HtmlTableRow emptyRow = new HtmlTableRow();
        for (int i = 0; i < cols; i++)
        {
            emptyRow.Cells.Add(EmptyCell());
        }
        return emptyRow;
    }

   
}
