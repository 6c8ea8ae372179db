/*
 * Runs a SQL query from a clLookup settings object kept in session, shows the rows in a grid, and
 * offers a form for entering a new item. On first load the page fills labels, grid and form. A
 * search postback reruns the query with the typed text as a LIKE-style pattern. Posted values
 * named "MKWebRF_" plus a field name become the lookup's Result and DisplayResult. The txtStatus
 * box carries the page state, "select" or "done", and saving a new item marks the lookup with
 * "newitem".
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Reflection;
using System.Data.SqlClient;
using LPWASInterface;
using MKLanguageCollection;
using DraveMex;
using System.Web.Configuration;
using BrimeVik;
using log4net;
using log4net.Util;

/// <summary>
/// Also implements IRequiresSessionState so the session entries read in Page_Load can be read and
/// written during the request.
/// </summary>
public class Lookup : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Typed accessor that casts the context profile to DefaultProfile.
    /// </summary>
    protected new DefaultProfile Profile
    {
        get { return (DefaultProfile)this.Context.Profile; }
    }

    protected new ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }

    /// <summary>
    /// Typed accessor over the base Master; the cast fails if the page uses a master page of
    /// another type.
    /// </summary>
    public new ASMaster Master
    {
        get { return (ASMaster)base.Master; }
    }
    protected TextBox tbSearchvalue;
    protected ImageButton imgbtnSearch;
    protected Label lblError;
    protected Image imgAdd;
    protected Label lblNewCustomer;
    protected HtmlTableRow trAdd;
    protected GridView gvLookup;
    protected HtmlTableRow trGrid;
    protected DropDownMultiBox ddmbNewFields;
    protected HtmlTableRow trNew;
    protected LinkButton lbSave;
    protected LinkButton lbCancel;
    protected HtmlTableRow trNewOkCancel;
    protected TextBox txtStatus;
    protected HtmlForm frmLookup;

    #region Member Objects
    /// <summary>
    /// A new command is created for each page instance. The "Lookup" parameter therefore exists
    /// only if a search click added it earlier in the same request.
    /// </summary>
    private SqlCommand lookupSelect = new SqlCommand();
    private clValidate validate = new clValidate();
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Taken from the session in Page_Load, so the changes made by this page go into that session
    /// object.
    /// </summary>
    private clLookup lookup;
    private GridViewFrame gvfLookup;
    private LPWebFrontend lpwebfrontend;
    #endregion

    #region Page_Load for all use cases
    /// <summary>
    /// Handles the Page_Load event of the Page control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // The "as" cast yields null when the entry is missing, and the request-field checks below
        // are then skipped.
        lookup = Session["LookupSettings"] as clLookup;
        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
        lblError.Visible = false;
        if (lookup != null)
        {
            // A posted value for the requested field means a choice was made, so the page marks
            // itself "done".
            if (!string.IsNullOrEmpty(Request.Params["MKWebRF_" + lookup.RequestedField]))
            {
                lookup.Result = Request.Params["MKWebRF_" + lookup.RequestedField].ToString();
                txtStatus.Text = "done";
            }
            if (!string.IsNullOrEmpty(Request.Params["MKWebRF_" + lookup.DisplayField]))
            {
                lookup.DisplayResult = Request.Params["MKWebRF_" + lookup.DisplayField].ToString();
            }
        }
        // The grid and form are built only on the first load, and only if no result arrived with
        // the request.
        if (!IsPostBack && txtStatus.Text != "done")
        {
            txtStatus.Text = "select";
            FillLabels();
            FillGrid();
            FillNew();
        }
        // Runs on every request, postbacks included.
        lpwebfrontend.PrepareJSWithClientIds(this.Page);
    }

    /// <summary>
    /// Fills the labels.
    /// </summary>
    private void FillLabels()
    {
        // Button captions come from the language collection for the frontend's language, looked up
        // by numeric text ID.
        lbSave.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
        lbCancel.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
        if (!string.IsNullOrEmpty(lookup.AddImageURL))
        {
            imgAdd.ImageUrl = lookup.AddImageURL;
        }
        else
        {
            // Fallback icon, used when the settings give no add image.
            imgAdd.ImageUrl = "pagecontent/img/add.png";
        }
        if (!string.IsNullOrEmpty(lookup.AddText))
        {
            lblNewCustomer.Text = lookup.AddText;
        }
        else
        {
            lblNewCustomer.Text = "";
        }
    }
    #endregion


    #region LookUp use case Methods

    /// <summary>
    /// Fills the grid.
    /// </summary>
    private void FillGrid()
    {
        string cssTheme = "";
        SqlConnection dbconnection = null;
        SqlDataAdapter dataAdapter = new SqlDataAdapter();
        DataTable dt = new DataTable();
        try
        {
            gvfLookup = new GridViewFrame(gvLookup);
            // The columns are built from SearchFields when GenerateColumns runs below, which
            // happens before DataBind.
            gvfLookup.DataFields = lookup.SearchFields;

            dbconnection = new SqlConnection(WebConfigurationManager.ConnectionStrings[lookup.ConnectionStringName].ConnectionString);
            dbconnection.Open();
            lookupSelect.CommandText = lookup.SQLStatement;
            // If a search has already set the parameter, its pattern is kept. Otherwise "%" is
            // used, which matches any non-null value wherever the statement compares with LIKE.
            if (!lookupSelect.Parameters.Contains("Lookup"))
            {
                lookupSelect.Parameters.Add("Lookup", SqlDbType.VarChar);
                lookupSelect.Parameters["Lookup"].SqlValue = "%";
            }
            lookupSelect.Connection = dbconnection;
            dataAdapter = new SqlDataAdapter(lookupSelect);
            dataAdapter.Fill(dt);
            // Paging is off, so every returned row is rendered.
            gvfLookup.Grid.AllowPaging = false;
            gvfLookup.GenerateColumns();
            gvfLookup.Grid.DataSource = dt;
            gvfLookup.Grid.DataBind();

            // Theme 1 gives "BasicGrid_Blue" and "Basic_Blue_Item", and theme 2 gives the same
            // names with "_Red". Any other value leaves the suffix empty, which gives "BasicGrid"
            // and "Basic_Item".
            switch (lookup.Theme)
            {
                case 1: cssTheme = "_Blue"; break;
                case 2: cssTheme = "_Red"; break;
            }

            gvfLookup.Grid.CssClass = "BasicGrid" + cssTheme;
            gvfLookup.Grid.EditRowStyle.CssClass = "Basic" + cssTheme + "_EditItem";
            gvfLookup.Grid.RowStyle.CssClass = "Basic" + cssTheme + "_Item";
            gvfLookup.Grid.AlternatingRowStyle.CssClass = "Basic" + cssTheme + "_AlternateItem";
            gvfLookup.Grid.HeaderStyle.CssClass = "Basic" + cssTheme + "_Header";
            gvfLookup.Grid.FooterStyle.CssClass = "Basic" + cssTheme + "_Footer";
            gvfLookup.Grid.PagerStyle.CssClass = "Basic" + cssTheme + "_Pager";
        }
        catch (Exception dbe)
        {
            log.Error("Error while filling the LookUp Grid: ", dbe);
            // After a failure the status becomes "done", the same state as a finished lookup.
            txtStatus.Text = "done";
        }
        finally
        {
            // Runs after success or failure, so the connection is released in both cases.
            if (dbconnection != null) { dbconnection.Close(); }
        }
    }

    /// <summary>
    /// Fills the new fields.
    /// </summary>
    private void FillNew()
    {
        // Without configured columns there is nothing to enter, so the add row is hidden with CSS.
        if (lookup.Columns != null)
        {
            // The box is cleared first so that the columns and rows are not added twice.
            // GenerateMultiBox must run after all columns and rows have been added.
            ddmbNewFields.Clear();
            ddmbNewFields.HeaderText = "";
            ddmbNewFields.RowStyle = "height: 18px;";
            ddmbNewFields.AlternateRowStyle = "height: 18px;";
            ddmbNewFields.TableStyle = "vertical-align: top; overflow: hidden;";
            foreach (ddmbColumn column in lookup.Columns)
            {
                ddmbNewFields.AddColumn(column);
            }
            foreach (ddmbRow row in lookup.Rows)
            {
                ddmbNewFields.AddRow(row);
            }
            ddmbNewFields.GenerateMultiBox();
        }
        else
        {
            trAdd.Style.Add("display", "none");
        }
    }

    /// <summary>
    /// Handles the Click event of the imgbtnSearch control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Web.UI.ImageClickEventArgs"/> instance containing the event data.</param>
    protected void imgbtnSearch_Click(object sender, ImageClickEventArgs e)
    {
        //do some checks
        if (validate.IsUserInputValid(tbSearchvalue.Text, "Suche", TypeCode.String))
        {

            // Invalid input leaves the parameter unset. FillGrid then adds "%", so the full list
            // is shown.
            if (!lookupSelect.Parameters.Contains("Lookup"))
            {
                lookupSelect.Parameters.Add("Lookup", SqlDbType.VarChar);
            }
            // Wraps the text for a contains-match: for example, "abc" becomes "%abc%".
            lookupSelect.Parameters["Lookup"].SqlValue = "%" + tbSearchvalue.Text + "%";
        }
        lookupSelect.CommandText = lookup.SQLStatement;
        try
        {
            FillGrid();
        }
        catch (Exception dbe)
        {
            // Errors raised inside FillGrid are caught and logged there. This handler only sees
            // failures that escape FillGrid, and it shows them with the SQL statement in the error
            // label.
            log.Error("Error while executing the search statement: " + lookup.SQLStatement);
            log.Error("", dbe);
            lblError.Text = "Fehler beim ausführen der SQL Anweisung: " + lookup.SQLStatement;
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Handles the Click event of the lbSave control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void lbSave_Click(object sender, EventArgs e)
    {
        // Copies each edited row back into the lookup's Rows by index. The "as" cast stores null
        // for any entry that is not a ddmbRow.
        for (int i = 0; i < ddmbNewFields.Rows.Count; i++)
        {
            lookup.Rows[i] = (ddmbNewFields.Rows[i]) as ddmbRow;
        }
        // The marker "newitem" replaces the requested field name, so later code can tell that a
        // new entry was saved rather than an existing row chosen.
        lookup.RequestedField = "newitem";
        txtStatus.Text = "done";
    }
    #endregion
}
