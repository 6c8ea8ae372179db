/*
 * Loads the rows for a multiple-selection dialog using a query and connection name taken from
 * settings stored in session, then turns the checked boxes into a result string. On first load it
 * runs the main query and an optional check query, and stores both tables in session. On a select
 * click it walks the checkbox controls in order and matches each to the data row at the same
 * position.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Reflection;
using log4net;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

public class FormMultipleSelection : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{

    protected MultipleSelection multiSel;
    protected Button btnSelect;
    protected TextBox tbToDo;
    protected HtmlForm frmMultipleSelection;

    // get the Profile-Data
    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }

    // get application values
    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)Context.ApplicationInstance; }
    }

    private clMultipleSelection multipleSelect;

    private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private void FillForm()
    {
        SqlConnection SQLconnect = null;
        SqlCommand SQLcommand = new SqlCommand();

        // fill list of selected values
        SqlDataAdapter SQLadapter = new SqlDataAdapter();
        DataTable dtData = new DataTable();

        DataTable dtCheckData = new DataTable();

        try
        {
            // If the settings are missing from session, the exception is caught and logged, and no
            // tables are stored.
            SQLconnect = new SqlConnection(ConfigurationManager.ConnectionStrings[multipleSelect.ConnectionStringName].ConnectionString); SQLconnect.Open();
            SQLcommand.CommandText = multipleSelect.SQLStatement;
            SQLcommand.Connection = SQLconnect;

            SQLadapter = new SqlDataAdapter(SQLcommand);
            SQLadapter.Fill(dtData);

            if (!string.IsNullOrEmpty(multipleSelect.CheckSQLStatement))
            {
                // Reuses the same command and open connection; without a check statement an empty
                // table is still stored under its key.
                SQLcommand.CommandText = multipleSelect.CheckSQLStatement;
                SQLadapter = new SqlDataAdapter(SQLcommand);
                SQLadapter.Fill(dtCheckData);
            }

            Session.Add("MultipleSelection_Data", dtData);
            Session.Add("MultipleSelection_CheckData", dtCheckData);
        }
        catch (Exception error)
        {
            log.Error("Error while filling the MultipleSelection Form: ", error);
        }
        finally
        {
            if (SQLconnect != null) SQLconnect.Close();
        }


    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Cleared on every request, so "close" appears only in the response to the select click.
        tbToDo.Text = "";

        multipleSelect = Session["MultipleSelectionSettings"] as clMultipleSelection;

        // Postbacks reuse the session tables, so row positions stay as they were at first load.
        if (!IsPostBack) FillForm();

    }


    protected void btnSelect_Click(object sender, EventArgs e)
    {
        int iRowCount = -1;
        string sResults;

        DataTable dtData = Session["MultipleSelection_Data"] as DataTable;


        for (int i = 0; i < multiSel.MultiSelection.Controls.Count; i++)
        {

            if (multiSel.MultiSelection.Controls[i].GetType() == typeof(CheckBox))
            {
                // The counter starts at -1, so the first checkbox maps to row 0 and the third to
                // row 2; other control types are skipped without advancing it.
                iRowCount++;
                CheckBox cb = multiSel.MultiSelection.Controls[i] as CheckBox;

                if (cb.Checked == true)
                {
                    sResults = (dtData.Rows[iRowCount])[multipleSelect.RequestedField].ToString();
                    if (sResults != "")
                    {
                        // The separator goes only between non-empty values, so "A" and "B" give
                        // "A; B".
                        if (multipleSelect.Result != "") multipleSelect.Result += "; ";
                        multipleSelect.Result += sResults;
                    }
                }

            }
        }

        // The prefix is added once after the loop, so "A; B" becomes "selected#A; B".
        multipleSelect.Result = "selected#" + multipleSelect.Result;
        tbToDo.Text = "close";
    }
}
