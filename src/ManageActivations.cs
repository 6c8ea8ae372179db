/*
 * Serves a page where a user with the ViewAndModify right browses one of three record sets
 * (requests, activations or license files) in a paged, sortable GridView, filtered by a search
 * form. Page_Load checks the session and the user's rights, maps the "showgrid" parameter to a
 * view code stored in lpwebfrontend.iViewAndModify, then fills labels, drop-downs and remembered
 * search entries and calls DoSearch. Search turns the form into a SQL condition fragment in
 * sSearchCondition, and FillGrid merges that fragment and a sort into the view's base SQL, fills a
 * DataTable and binds the matching grid. The paging, sorting, search and report handlers all
 * rebuild the fragment before refilling, because page fields start empty on every request. The
 * per-session lpwebfrontend object carries the view mode, remembered entries and the last query
 * between requests.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;

public class ManageActivations : System.Web.UI.Page
{
    /// <summary>
    /// View codes kept in lpwebfrontend.iViewAndModify. Page_Load sets them from the showgrid
    /// parameter, and FillGrid, FillCombos, Search and prepareSearchCondition switch on them to
    /// choose grid, SQL template, search fields and column aliases.
    /// </summary>
    private const int VIEW_REQUESTS = 0;
    private const int VIEW_ACTIVATIONS = 1;
    private const int VIEW_LICENSEFILES = 2;

    /// <summary>
    /// imgHeader control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Image imgHeader;

    /// <summary>
    /// lblHeader control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblHeader;

    /// <summary>
    /// lblError control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblError;

    /// <summary>
    /// lblSearchCreteriaHead control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblSearchCreteriaHead;

    /// <summary>
    /// lblProjectname control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblProjectname;

    /// <summary>
    /// lblEntrykey control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblEntrykey;

    /// <summary>
    /// lblCustomername control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblCustomername;

    /// <summary>
    /// lblStartDate control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblStartDate;

    /// <summary>
    /// lblEndDate control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblEndDate;

    /// <summary>
    /// ddlProjects control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList ddlProjects;

    /// <summary>
    /// tbEntrykey control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox tbEntrykey;

    /// <summary>
    /// tbCustomername control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox tbCustomername;

    /// <summary>
    /// tbStartDate control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox tbStartDate;

    /// <summary>
    /// calStartDate control.
    /// </summary>
    protected global::AjaxControlToolkit.CalendarExtender calStartDate;

    /// <summary>
    /// tbEndDate control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox tbEndDate;

    /// <summary>
    /// calEndDate control.
    /// </summary>
    protected global::AjaxControlToolkit.CalendarExtender calEndDate;

    /// <summary>
    /// lblSearchField control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblSearchField;

    /// <summary>
    /// lblSearchCreteria control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblSearchCreteria;

    /// <summary>
    /// lblSearchValue control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblSearchValue;

    /// <summary>
    /// ddlSearchField control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList ddlSearchField;

    /// <summary>
    /// ddlSearchCondition control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList ddlSearchCondition;

    /// <summary>
    /// TextBoxSearchValue control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox TextBoxSearchValue;

    /// <summary>
    /// lbSearch control.
    /// </summary>
    protected global::System.Web.UI.WebControls.LinkButton lbSearch;

    /// <summary>
    /// hlGenExport control.
    /// </summary>
    protected global::System.Web.UI.WebControls.HyperLink hlGenExport;

    /// <summary>
    /// lbGenerateReport control.
    /// </summary>
    protected global::System.Web.UI.WebControls.LinkButton lbGenerateReport;

    /// <summary>
    /// chkPreView control.
    /// </summary>
    protected global::System.Web.UI.WebControls.CheckBox chkPreView;

    /// <summary>
    /// lblGridHeader control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblGridHeader;

    /// <summary>
    /// gvActivations control.
    /// </summary>
    protected global::System.Web.UI.WebControls.GridView gvActivations;

    /// <summary>
    /// TRActivations control.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlTableRow TRActivations;

    /// <summary>
    /// gvRequests control.
    /// </summary>
    protected global::System.Web.UI.WebControls.GridView gvRequests;

    /// <summary>
    /// TRRequests control.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlTableRow TRRequests;

    /// <summary>
    /// SQL condition fragment built by Search and passed by FillGrid to IntegrateSearchNSortInSQL.
    /// It begins with " WHERE " for requests or " AND " for the other views (see
    /// prepareSearchCondition). Search resets it to empty before appending, so it has to run before
    /// FillGrid in each request.
    /// </summary>
    private string sSearchCondition;
    /// <summary>
    /// Per-session object loaded from Session["LPWebFrontend"] in Page_Load and GetCalendarDate. It
    /// holds the logged-in user record, the current view code, the remembered search entries, the
    /// SQL templates and the last query and fields stored for export.
    /// </summary>
    private LPWASInterface.LPWebFrontend lpwebfrontend;
    /// <summary>
    /// Grid frames are rebuilt by FillGrid on every fill. License files reuse gvfActivations, and
    /// lbGenerateReport_Click passes the frame of the visible grid to the report generator.
    /// </summary>
    private BrimeVik.GridViewFrame gvfActivations;
    private BrimeVik.GridViewFrame gvfRequests;
    private SqlDataAdapter sqlData;
    private DataTable dtActivations;
    private DataTable dtRequests;
    /// <summary>
    /// Fill guard. FillGrid does its work only while this is 0 and then increments it, so at most
    /// one fill happens per page instance, which means per request.
    /// </summary>
    private int iReqCount;
    /// <summary>
    /// Row count of the table filled last, shown in the grid header. This is the full query result,
    /// not only the current page.
    /// </summary>
    private int iRecordCount;
    /// <summary>
    /// Database property object cached in Session["dbp"]. Page_Load creates it when it is absent,
    /// and lbGenerateReport_Click hands it to the report generator.
    /// </summary>
    private PelteLin.NET.SJDBProperty dbp;
    /// <summary>
    /// Connection from the "AS3" connection string, created with each page instance and used by
    /// FillGrid's adapters. SqlDataAdapter.Fill opens a closed connection itself and closes it
    /// again.
    /// </summary>
    private SqlConnection sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);

    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public ManageActivations()
    {
    }

    /// <summary>
    /// Title-cases lpwebfrontend.sCurrentViewAndModifyName for the grid header by upper-casing the
    /// first character of each word and leaving the rest unchanged. An empty name gives "".
    /// </summary>
    private string ViewAndModifyName
    {
        get
        {
            string sName = "";
            string sCurrent = lpwebfrontend.sCurrentViewAndModifyName;
            if (sCurrent.Length > 0)
            {
                // Single-word case: only the first character changes, so "requests" becomes
                // "Requests".
                if (sCurrent.IndexOf(" ") == -1)
                {
                    sName = sCurrent.Substring(0, 1).ToUpper() + sCurrent.Substring(1);
                }
                else
                {
                    // Multi-word case: the words come from String2ArrayList with a space separator
                    // and are rejoined with single spaces, each with its first character
                    // upper-cased.
                    ArrayList words = LPWASInterface.LPWebFrontend.String2ArrayList(sCurrent, " ");
                    for (int i = 0; i < words.Count; i++)
                    {
                        if (sName != "")
                            sName += " ";
                        string sWord = words[i].ToString();
                        sName = sName + sWord.Substring(0, 1).ToUpper() + sWord.Substring(1);
                    }
                }
            }
            return sName;
        }
    }

    /// <summary>
    /// Looks up the ViewAndModify column of tblUser for the session's Username and returns true
    /// when isStrYes accepts its value. It uses its own connection, opened and closed here,
    /// separate from sqlConn.
    /// </summary>
    private bool CanViewAndModify()
    {
        bool bCanViewAndModify = false;
        SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
        SqlDataAdapter adapter = new SqlDataAdapter("SELECT ViewAndModify FROM tblUser WHERE Username=@Username", conn);
        adapter.SelectCommand.Parameters.AddWithValue("@Username", Session["Username"].ToString());
        DataSet ds = new DataSet();
        conn.Open();
        adapter.Fill(ds);
        // Finds the column by caption and reads it from the first result row. The loop stops at
        // the first match, and if no column matches the method returns false.
        for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
        {
            if (ds.Tables[0].Columns[i].Caption == "ViewAndModify")
            {
                if (PelteLin.NET.SWUtil.isStrYes(ds.Tables[0].Rows[0].ItemArray.GetValue(i).ToString()))
                    bCanViewAndModify = true;
                break;
            }
        }
        conn.Close();
        return bCanViewAndModify;
    }

    /// <summary>
    /// Delegates to lpwebfrontend to merge the condition fragment and the sort expression into a
    /// base SQL statement. FillGrid supplies pageIndexChanged as "requested page differs from the
    /// grid's current page".
    /// </summary>
    private string IntegrateSearchNSortInSQL(string sql, string search, string expression, bool pageIndexChanged)
    {
        log.Debug("ManageActivations.IntegrateSearchNSortInSQL called");
        string sResult = lpwebfrontend.IntegrateSearchNSortInSQL(sql, search, expression, pageIndexChanged);
        return sResult;
    }

    private void SetSelectedItemID(int iIndex)
    {
    }

    /// <summary>
    /// Turns the user's DateFormat into a .NET format string for both calendar extenders. 'D'
    /// becomes 'd' and 'Y' becomes 'y'. Lower-case 'm' becomes 'M' because in .NET 'm' means
    /// minutes and 'M' means month. For example, "DD.mm.YYYY" becomes "dd.MM.yyyy".
    /// </summary>
    private void InitAjaxCalendar()
    {
        calStartDate.Format = lpwebfrontend.userloggedin.getFieldByName("DateFormat").AsString.Replace('D', 'd').Replace('Y', 'y').Replace('m', 'M');
        calEndDate.Format = lpwebfrontend.userloggedin.getFieldByName("DateFormat").AsString.Replace('D', 'd').Replace('Y', 'y').Replace('m', 'M');
    }

    /// <summary>
    /// Restores the remembered search entries from lpwebfrontend into the controls. It mirrors
    /// SaveSearchEntries, and the start and end dates are not part of it. An index of -1, which
    /// Page_Load stores when the view changes, clears the drop-down selection.
    /// </summary>
    private void FillSearchFields()
    {
        tbCustomername.Text = lpwebfrontend.sShowCustomername;
        tbEntrykey.Text = lpwebfrontend.sShowEntrkey;
        ddlProjects.SelectedIndex = lpwebfrontend.iShowProject;
        ddlSearchField.SelectedIndex = lpwebfrontend.iShowSearchfield;
        ddlSearchCondition.SelectedIndex = lpwebfrontend.iShowCondition;
        TextBoxSearchValue.Text = lpwebfrontend.sShowSearchvalue;
    }

    /// <summary>
    /// Copies the current form entries into lpwebfrontend so a later first load can restore them
    /// through FillSearchFields. DoSearch calls it before Search.
    /// </summary>
    private void SaveSearchEntries()
    {
        lpwebfrontend.iShowCondition = ddlSearchCondition.SelectedIndex;
        lpwebfrontend.sShowCustomername = tbCustomername.Text;
        lpwebfrontend.sShowEntrkey = tbEntrykey.Text;
        lpwebfrontend.iShowProject = ddlProjects.SelectedIndex;
        lpwebfrontend.iShowSearchfield = ddlSearchField.SelectedIndex;
        lpwebfrontend.sShowSearchvalue = TextBoxSearchValue.Text;
    }

    /// <summary>
    /// Empties the form and the remembered entries, including the stored sort order and direction,
    /// and then selects the user's DefaultProject when one is configured. The remembered project
    /// index is reset to 0 even when a default project gets selected.
    /// </summary>
    private void ClearSearchFields()
    {
        tbCustomername.Text = "";
        tbEntrykey.Text = "";
        ddlProjects.SelectedIndex = 0;
        if (lpwebfrontend.userloggedin.getFieldByName("DefaultProject").AsString != "")
        {
            // Any failure to resolve the default project, or to find its ID among the list values,
            // is ignored, and the first project stays selected.
            try
            {
                ddlProjects.SelectedValue = lpwebfrontend.projects.getProjectByIdOrDesc(lpwebfrontend.userloggedin.getFieldByName("DefaultProject").AsString).ProjectID;
            }
            catch (Exception)
            {
            }
        }
        ddlSearchField.SelectedIndex = 0;
        TextBoxSearchValue.Text = "";
        lpwebfrontend.iShowCondition = 0;
        lpwebfrontend.sShowCustomername = "";
        lpwebfrontend.iShowDirection = 0;
        lpwebfrontend.sShowEntrkey = "";
        lpwebfrontend.iShowOrder = 0;
        lpwebfrontend.iShowProject = 0;
        lpwebfrontend.iShowSearchfield = 0;
        lpwebfrontend.sShowSearchvalue = "";
    }

    /// <summary>
    /// AjaxPro entry point called from client script. It runs in a separate page instance without
    /// Page_Load, so it fetches lpwebfrontend from Session itself. It returns sAjaxDate minus its
    /// last 9 characters and then clears the value. A value 19 characters long returns its first
    /// 10.
    /// </summary>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public string GetCalendarDate()
    {
        try
        {
            lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];
            // A value shorter than 9 characters, including the cleared empty one on a repeated
            // call, makes Substring throw. The catch below then logs the error and returns "".
            string sDate = lpwebfrontend.sAjaxDate.Substring(0, lpwebfrontend.sAjaxDate.Length - 9);
            lpwebfrontend.sAjaxDate = "";
            return sDate;
        }
        catch (Exception ex)
        {
            log.Error("Error in GetCalendarDate (Ajax): ", ex);
            return "";
        }
    }

    /// <summary>
    /// AjaxPro entry point that stores the preview check-box state in the session. Page_Load reads
    /// it back on the first load to set chkPreView.
    /// </summary>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public void EnablePreView(bool enable)
    {
        Session["EnablePreView"] = enable;
    }

    /// <summary>
    /// Fills one grid for the current view: it wraps the grid in a frame, sets paging and styles,
    /// builds the SQL from the view template, sSearchCondition and the sort, fills a DataTable and
    /// binds it. Activations and license files share gvActivations and dtActivations, while
    /// requests use gvRequests. If the view code matches no case, nothing is bound but the guard is
    /// still consumed.
    /// </summary>
    private void FillGrid(int pageIndex, string sortExpression)
    {
        string sSQL = "";
        if (iReqCount == 0)
        {
            // This runs for every view, not only for requests. The request branch rebuilds the
            // columns through GenerateColumns.
            gvRequests.Columns.Clear();
            switch (lpwebfrontend.iViewAndModify)
            {
                case VIEW_ACTIVATIONS:
                    log.Debug("ManageActivations.FillGrid VIEW_ACTIVATIONS");
                    gvfActivations = new BrimeVik.GridViewFrame(gvActivations);
                    gvfActivations.Grid.AllowPaging = true;
                    // Page size comes from the user's GridRowCount when it is positive; 0 or a
                    // negative value gives 25.
                    if (lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)
                        gvfActivations.Grid.PageSize = lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger;
                    else
                        gvfActivations.Grid.PageSize = 25;
                    gvfActivations.Grid.EditRowStyle.CssClass = "Basic_EditItem";
                    gvfActivations.Grid.RowStyle.CssClass = "Basic_Item";
                    gvfActivations.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
                    gvfActivations.Grid.HeaderStyle.CssClass = "Basic_Header";
                    gvfActivations.Grid.FooterStyle.CssClass = "Basic_Footer";
                    gvfActivations.Grid.PagerStyle.CssClass = "Basic_Pager";
                    gvfActivations.DataFields = lpwebfrontend.ActivationFields;
                    // The flag is computed before PageIndex is reassigned further down. Requesting
                    // page 3 while the grid shows page 0 gives true; requesting the current page
                    // gives false.
                    sSQL = IntegrateSearchNSortInSQL(lpwebfrontend.ActivationsSQL, sSearchCondition, sortExpression, pageIndex != gvActivations.PageIndex);
                    sqlData = new SqlDataAdapter(sSQL, sqlConn);
                    // Stores the final SQL and the field set on lpwebfrontend, replacing whatever
                    // an earlier fill stored, so the export data always matches what this grid
                    // shows.
                    lpwebfrontend.SQL4Export = sSQL;
                    lpwebfrontend.DataFields4Export = gvfActivations.DataFields;
                    dtActivations = new DataTable("tblWASActivation");
                    sqlData.Fill(dtActivations);
                    lpwebfrontend.UpdateMaxTries(dtActivations);
                    // The whole result is loaded and the GridView pages it in memory. The added
                    // image column receives the page index and page size so it can relate to the
                    // visible rows.
                    lpwebfrontend.AddImageColumn(dtActivations, pageIndex, gvfActivations.Grid.PageSize);
                    iRecordCount = dtActivations.Rows.Count;
                    // "%" is the all-projects entry of ddlProjects. The project column is shown
                    // only then, because a single selected project makes it the same in every row.
                    gvfActivations.DataFields["Projectname"].VisibleInGrid = ddlProjects.SelectedValue == "%";
                    gvfActivations.Grid.DataSource = dtActivations;
                    gvfActivations.GenerateColumns();
                    // The page index is set after the columns are generated and before DataBind,
                    // so the requested page is the one rendered.
                    gvfActivations.Grid.PageIndex = pageIndex;
                    gvfActivations.Grid.DataBind();
                    // The header reads the title-cased view name followed by the total row count
                    // in parentheses, for example "Requests (42)".
                    lblGridHeader.Text = ViewAndModifyName + " (" + iRecordCount + ")";
                    break;
                case VIEW_REQUESTS:
                    log.Debug("ManageActivations.FillGrid VIEW_REQUESTS");
                    gvfRequests = new BrimeVik.GridViewFrame(gvRequests);
                    gvfRequests.Grid.AllowPaging = true;
                    if (lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)
                        gvfRequests.Grid.PageSize = lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger;
                    else
                        gvfRequests.Grid.PageSize = 25;
                    gvfRequests.Grid.EditRowStyle.CssClass = "Basic_EditItem";
                    gvfRequests.Grid.RowStyle.CssClass = "Basic_Item";
                    gvfRequests.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
                    gvfRequests.Grid.HeaderStyle.CssClass = "Basic_Header";
                    gvfRequests.Grid.FooterStyle.CssClass = "Basic_Footer";
                    gvfRequests.Grid.PagerStyle.CssClass = "Basic_Pager";
                    gvfRequests.DataFields = lpwebfrontend.RequestFields;
                    // Requests use their own field set and SQL template, and unlike the other two
                    // views they skip UpdateMaxTries.
                    sSQL = IntegrateSearchNSortInSQL(lpwebfrontend.RequestsSQL4VnM, sSearchCondition, sortExpression, pageIndex != gvRequests.PageIndex);
                    sqlData = new SqlDataAdapter(sSQL, sqlConn);
                    lpwebfrontend.SQL4Export = sSQL;
                    lpwebfrontend.DataFields4Export = gvfRequests.DataFields;
                    dtRequests = new DataTable("tblWASRequests");
                    sqlData.Fill(dtRequests);
                    lpwebfrontend.AddImageColumn(dtRequests, pageIndex, gvfRequests.Grid.PageSize);
                    iRecordCount = dtRequests.Rows.Count;
                    gvfRequests.DataFields["Projectname"].VisibleInGrid = ddlProjects.SelectedValue == "%";
                    gvfRequests.Grid.DataSource = dtRequests;
                    gvfRequests.GenerateColumns();
                    gvfRequests.Grid.PageIndex = pageIndex;
                    gvfRequests.Grid.DataBind();
                    lblGridHeader.Text = ViewAndModifyName + " (" + iRecordCount + ")";
                    break;
                case VIEW_LICENSEFILES:
                    log.Debug("ManageActivations.FillGrid VIEW_LICENSEFILES");
                    // License files are shown in the activations grid and table, with their own
                    // field set and SQL template.
                    gvfActivations = new BrimeVik.GridViewFrame(gvActivations);
                    gvfActivations.Grid.AllowPaging = true;
                    if (lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)
                        gvfActivations.Grid.PageSize = lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger;
                    else
                        gvfActivations.Grid.PageSize = 25;
                    gvfActivations.Grid.EditRowStyle.CssClass = "Basic_EditItem";
                    gvfActivations.Grid.RowStyle.CssClass = "Basic_Item";
                    gvfActivations.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
                    gvfActivations.Grid.HeaderStyle.CssClass = "Basic_Header";
                    gvfActivations.Grid.FooterStyle.CssClass = "Basic_Footer";
                    gvfActivations.Grid.PagerStyle.CssClass = "Basic_Pager";
                    gvfActivations.DataFields = lpwebfrontend.LicenseFileFields;
                    sSQL = IntegrateSearchNSortInSQL(lpwebfrontend.LicenseFileSQL, sSearchCondition, sortExpression, pageIndex != gvActivations.PageIndex);
                    sqlData = new SqlDataAdapter(sSQL, sqlConn);
                    lpwebfrontend.SQL4Export = sSQL;
                    lpwebfrontend.DataFields4Export = gvfActivations.DataFields;
                    dtActivations = new DataTable("tblWASActivation");
                    sqlData.Fill(dtActivations);
                    lpwebfrontend.UpdateMaxTries(dtActivations);
                    lpwebfrontend.AddImageColumn(dtActivations, pageIndex, gvfActivations.Grid.PageSize);
                    iRecordCount = dtActivations.Rows.Count;
                    gvfActivations.DataFields["Projectname"].VisibleInGrid = ddlProjects.SelectedValue == "%";
                    gvfActivations.Grid.DataSource = dtActivations;
                    gvfActivations.GenerateColumns();
                    gvfActivations.Grid.PageIndex = pageIndex;
                    gvfActivations.Grid.DataBind();
                    lblGridHeader.Text = ViewAndModifyName + " (" + iRecordCount + ")";
                    break;
            }
            iReqCount++;
        }
    }

    /// <summary>
    /// Sets the label, heading, check-box and link texts from the language collection by numeric
    /// text ID for the user's language. Field labels get a trailing colon; headings and buttons do
    /// not.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("ManageActivations.FillLabels called");
        lblStartDate.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 51) + ":";
        lblEndDate.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 52) + ":";
        lblSearchField.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 113) + ":";
        lblSearchCreteria.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 48) + ":";
        lblSearchValue.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 115) + ":";
        lblProjectname.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 40) + ":";
        lblCustomername.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 38) + ":";
        lblEntrykey.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 39) + ":";
        lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 26);
        lblSearchCreteriaHead.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 114);
        chkPreView.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 333);
        lbSearch.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 50);
        hlGenExport.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 56);
        lbGenerateReport.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 397);
    }

    /// <summary>
    /// Rebuilds the search-field and condition drop-downs for the current view and refills the
    /// project list. Any exception is logged and leaves the lists as far as they were filled.
    /// </summary>
    private void FillCombos()
    {
        log.Debug("ManageActivations.FillCombos called");
        try
        {
            ListItem item;
            // The user's display-field settings are semicolon-separated entries. Each entry is
            // parsed as a base-10 text ID, so a non-numeric entry throws into the outer catch.
            ArrayList activationFields = LPWASInterface.LPWebFrontend.String2ArrayList(lpwebfrontend.userloggedin.getFieldByName("DisplayFieldsWASActivation").AsString, ";");
            ArrayList requestFields = LPWASInterface.LPWebFrontend.String2ArrayList(lpwebfrontend.userloggedin.getFieldByName("DisplayFieldsWASRequest").AsString, ";");
            ddlSearchField.Items.Clear();
            // The blank first item and the heading item both have an empty value, which Search
            // reads as "no field chosen".
            item = new ListItem();
            item.Value = "";
            item.Text = "";
            ddlSearchField.Items.Add(item);
            if (lpwebfrontend.iViewAndModify != VIEW_REQUESTS)
            {
                item = new ListItem();
                item.Value = "";
                item.Text = "---- " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 76) + "/" + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 399) + " ----";
                ddlSearchField.Items.Add(item);
                for (int i = 0; i < activationFields.Count; i++)
                {
                    item = new ListItem();
                    // The value is a prefix plus the database field name. Search strips
                    // "Activation_" (11 characters) to pick alias A, or CI for customer name and
                    // email.
                    item.Value = "Activation_" + lpwebfrontend.GetDBFieldName(activationFields[i].ToString(), "tblWASActivation");
                    item.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(activationFields[i].ToString(), 10));
                    ddlSearchField.Items.Add(item);
                }
                // This item has no prefix, so Search uses "RequestTime" unchanged as the column,
                // and it goes through the date branch.
                item = new ListItem();
                item.Value = "RequestTime";
                item.Text = "Request Date/Time";
                ddlSearchField.Items.Add(item);
            }
            else
            {
                item = new ListItem();
                item.Value = "";
                item.Text = "---- " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 116) + " ----";
                ddlSearchField.Items.Add(item);
                for (int i = 0; i < requestFields.Count; i++)
                {
                    item = new ListItem();
                    // "Request_" (8 characters) is stripped by Search to give alias R.
                    item.Value = "Request_" + lpwebfrontend.GetDBFieldName(requestFields[i].ToString(), "tblWASRequest");
                    item.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(requestFields[i].ToString(), 10));
                    ddlSearchField.Items.Add(item);
                }
                item = new ListItem();
                // Search strips "tblHistory_" to give column H.Result, which is handled in the
                // coded-value branch.
                item.Value = "tblHistory_Result";
                item.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 365);
                ddlSearchField.Items.Add(item);
            }
            // The order of these six operators defines the indexes saved in
            // lpwebfrontend.iShowCondition, so reordering them changes what remembered indexes
            // mean.
            ddlSearchCondition.Items.Clear();
            ddlSearchCondition.Items.Add("like");
            ddlSearchCondition.Items.Add("not like");
            ddlSearchCondition.Items.Add("=");
            ddlSearchCondition.Items.Add("<>");
            ddlSearchCondition.Items.Add("<");
            ddlSearchCondition.Items.Add(">");
            lpwebfrontend.FillProjectCombo(ddlProjects, false, true, true);
            try
            {
                // Records the project selection left by FillProjectCombo, and a failure here is
                // ignored.
                lpwebfrontend.iShowProject = ddlProjects.SelectedIndex;
            }
            catch (Exception)
            {
            }
        }
        catch (Exception ex)
        {
            log.Error("Error while filling DropDownLists: ", ex);
        }
    }

    /// <summary>
    /// Builds sSearchCondition from the date range, the chosen field with its condition and value,
    /// the project, the customer name and the entry key, joining the clauses through
    /// prepareSearchCondition. It only builds text and runs no SQL. Invalid input shows a message
    /// in lblError: date errors stop before any clause is added, while a bad field value only skips
    /// that clause.
    /// </summary>
    private void Search()
    {
        sSearchCondition = "";
        // The default DateTime is the minimum value, so when only an end date is given the
        // start-after-end check below is false.
        DateTime dtStart = new DateTime();
        DateTime dtEnd = new DateTime();
        string sStartDate = tbStartDate.Text.Trim();
        string sEndDate = tbEndDate.Text.Trim();

        if (sStartDate != "")
        {
            try
            {
                dtStart = lpwebfrontend.GetDateFromFormated(sStartDate);
            }
            catch (Exception ex)
            {
                log.Error("Error converting " + sStartDate + " to date: ", ex);
                lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 51), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 59));
                lblError.Visible = true;
            }
        }

        if (sEndDate != "")
        {
            try
            {
                dtEnd = lpwebfrontend.GetDateFromFormated(sEndDate);
                // A start date later than the end date produces an error built from the same text
                // IDs as the start and end labels.
                if (dtStart > dtEnd)
                {
                    lblError.Text = "'" + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 51) + "' "
                        + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 53) + " '"
                        + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 52) + "'";
                    lblError.Visible = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error converting " + sEndDate + " to date: ", ex);
                lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 52), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 59));
                lblError.Visible = true;
            }
        }

        // Page_Load clears lblError on every request, so non-empty text here can only come from
        // the date checks above.
        if (lblError.Text != "")
            return;

        if (sStartDate != "")
        {
            // The status line is rebuilt from sOrgStatus each time, so repeated searches do not
            // pile up date text. It becomes the original status followed by the start label and
            // raw start text, then the end label and end text.
            lpwebfrontend.sStatus = lpwebfrontend.sOrgStatus + " " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 51) + " " + sStartDate;
        }
        if (sEndDate != "")
        {
            if (sStartDate != "")
                lpwebfrontend.sStatus = lpwebfrontend.sStatus + " " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 52) + " " + sEndDate;
            else
                lpwebfrontend.sStatus = lpwebfrontend.sOrgStatus + " " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 52) + " " + sEndDate;
        }

        // Requests filter on R.RequestTime and the other views on A.Created.
        if (sStartDate != "")
        {
            prepareSearchCondition();
            if (lpwebfrontend.iViewAndModify == VIEW_REQUESTS)
                sSearchCondition = sSearchCondition + "R.RequestTime >= " + lpwebfrontend.GetSQLDate(dtStart);
            else
                sSearchCondition = sSearchCondition + "A.Created >= " + lpwebfrontend.GetSQLDate(dtStart);
        }
        if (sEndDate != "")
        {
            prepareSearchCondition();
            if (lpwebfrontend.iViewAndModify == VIEW_REQUESTS)
                sSearchCondition = sSearchCondition + "R.RequestTime <= " + lpwebfrontend.GetSQLDate(dtEnd.AddDays(1d));
            else
                sSearchCondition = sSearchCondition + "A.Created <= " + lpwebfrontend.GetSQLDate(dtEnd.AddDays(1d));
        }

        // Decodes the field prefix into an aliased column. For example, "Request_Hostname" becomes
        // column "R.Hostname", and "Activation_Customername" becomes "CI.CompanyName".
        string sField = ddlSearchField.SelectedValue.Trim();
        log.Debug("ManageActivations.Search for Field " + sField);
        if (sField != "")
        {
            string sValue = TextBoxSearchValue.Text.Trim();
            string sCondition = ddlSearchCondition.SelectedValue;
            string sColumn;
            if (sField.StartsWith("Activation_"))
            {
                sField = sField.Substring(11);
                if (sField.ToLower() == "customername")
                {
                    sField = "CompanyName";
                    sColumn = "CI." + sField;
                }
                else if (sField.ToLower() == "email")
                {
                    sColumn = "CI." + sField;
                }
                else
                {
                    sColumn = "A." + sField;
                }
            }
            else if (sField.StartsWith("Request_"))
            {
                sField = sField.Substring(8);
                sColumn = "R." + sField;
            }
            else if (sField.StartsWith("tblHistory_"))
            {
                sField = sField.Substring(11);
                sColumn = "H." + sField;
            }
            else
            {
                sColumn = sField;
            }

            // For numeric and date fields, "like" is treated as "=" and "not like" as "<>". Only
            // "<" and ">" are passed through as typed.
            bool bNegated = sCondition == "<>" || sCondition == "not like";
            bool bEquals = sCondition == "=" || sCondition == "like";

            if (sField == "IsLocked")
            {
                // An empty value searches for blank fields. With "=", column R.X gives "(R.X = ''
                // OR R.X is null)", and a negated condition gives "(R.X!='' OR R.X is not null)".
                // The same pattern recurs in the branches below.
                if (sValue == "")
                {
                    prepareSearchCondition();
                    if (bNegated)
                        sSearchCondition = sSearchCondition + "(" + sColumn + "!='' OR " + sColumn + " is not null)";
                    else
                        sSearchCondition = sSearchCondition + "(" + sColumn + " " + sCondition + " '' OR " + sColumn + " is null)";
                }
                else
                {
                    // The value must read as yes or no, which maps to 1 or 0. Any other text sets
                    // the error, and no IsLocked clause is added.
                    if (PelteLin.NET.SWUtil.isStrYes(sValue))
                    {
                        sValue = "1";
                    }
                    else if (PelteLin.NET.SWUtil.isStrNo(sValue))
                    {
                        sValue = "0";
                    }
                    else
                    {
                        lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 35), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 60));
                        lblError.Visible = true;
                    }
                    if (!lblError.Visible)
                    {
                        prepareSearchCondition();
                        if (bEquals)
                            sSearchCondition = sSearchCondition + sColumn + "=" + sValue;
                        else if (bNegated)
                            sSearchCondition = sSearchCondition + sColumn + "!=" + sValue;
                        else
                            sSearchCondition = sSearchCondition + sColumn + sCondition + sValue;
                    }
                }
            }
            else if (sField == "Keytype" || sField == "Requesttype" || sField == "Result" || sField == "tblHistory_Result")
            {
                // A value that fails integer parsing here, whether a list item or a single value,
                // lands in the catch below, which adds an error and no clause.
                try
                {
                    if (sField == "Result")
                        sField = "tblWASRequest_" + sField;
                    if (sValue == "")
                    {
                        prepareSearchCondition();
                        if (bNegated)
                            sSearchCondition = sSearchCondition + "(" + sColumn + "!='' OR " + sColumn + " is not null)";
                        else
                            sSearchCondition = sSearchCondition + "(" + sColumn + " " + sCondition + " '' OR " + sColumn + " is null)";
                    }
                    else
                    {
                        // The typed text is mapped through GetSearchValueForUpdatedField, passing
                        // "tblWASRequest_Result" for Result. The mapped value may be one integer
                        // or a comma-separated list.
                        sValue = lpwebfrontend.GetSearchValueForUpdatedField(sField, sValue);
                        string sPlainConditions = "";
                        string sFieldConditions = "";
                        // Each list item is either a plain integer compared with this column or a
                        // "Field=integer" pair compared with that field. The pair's field name
                        // gets the alias that GetFieldPrefix finds in the current view's SQL.
                        if (sValue.IndexOf(',') != -1)
                        {
                            string[] values = sValue.Split(',');
                            for (int i = 0; i < values.Length; i++)
                            {
                                string sPart = values[i];
                                string sItemColumn = "";
                                int iItemValue;
                                if (sPart.IndexOf("=") != -1)
                                {
                                    string sItemField = sPart.Split('=')[0].Trim();
                                    switch (lpwebfrontend.iViewAndModify)
                                    {
                                        case VIEW_ACTIVATIONS:
                                            sItemColumn = lpwebfrontend.GetFieldPrefix(lpwebfrontend.ActivationsSQL, sItemField);
                                            break;
                                        case VIEW_REQUESTS:
                                            sItemColumn = lpwebfrontend.GetFieldPrefix(lpwebfrontend.RequestsSQL4VnM, sItemField);
                                            break;
                                        case VIEW_LICENSEFILES:
                                            sItemColumn = lpwebfrontend.GetFieldPrefix(lpwebfrontend.LicenseFileSQL, sItemField);
                                            break;
                                    }
                                    sItemColumn = sItemColumn + sItemField;
                                    iItemValue = Convert.ToInt32(sPart.Split('=')[1].Trim());
                                    // Items in each group are joined with OR, or with AND when the
                                    // condition is negated, so "<>" excludes every listed value.
                                    if (sFieldConditions != "")
                                        sFieldConditions += bNegated ? " AND " : " OR ";
                                    if (bEquals)
                                    {
                                        prepareSearchCondition();
                                        sFieldConditions = sFieldConditions + sItemColumn + "=" + iItemValue.ToString();
                                    }
                                    else if (bNegated)
                                    {
                                        prepareSearchCondition();
                                        sFieldConditions = sFieldConditions + sItemColumn + "!=" + iItemValue.ToString();
                                    }
                                    else
                                    {
                                        sFieldConditions = sFieldConditions + sItemColumn + sCondition + iItemValue.ToString();
                                    }
                                }
                                else
                                {
                                    sItemColumn = sColumn;
                                    iItemValue = Convert.ToInt32(sPart);
                                    if (sPlainConditions != "")
                                        sPlainConditions += bNegated ? " AND " : " OR ";
                                    if (bEquals)
                                    {
                                        prepareSearchCondition();
                                        sPlainConditions = sPlainConditions + sItemColumn + "=" + iItemValue.ToString();
                                    }
                                    else if (bNegated)
                                    {
                                        prepareSearchCondition();
                                        sPlainConditions = sPlainConditions + sItemColumn + "!=" + iItemValue.ToString();
                                    }
                                    else
                                    {
                                        sPlainConditions = sPlainConditions + sItemColumn + sCondition + iItemValue.ToString();
                                    }
                                }
                            }
                            // Plain and pair groups are combined as "(plain) OR (pairs)". With
                            // "=", a mapped "3,5" on R.Result gives "(R.Result=3 OR R.Result=5)".
                            if (sPlainConditions != "" && sFieldConditions != "")
                                sPlainConditions = "(" + sPlainConditions + ") OR (" + sFieldConditions + ")";
                            else if (sPlainConditions == "")
                                sPlainConditions = sFieldConditions;
                            prepareSearchCondition();
                            sSearchCondition = sSearchCondition + "(" + sPlainConditions + ")";
                        }
                        else
                        {
                            // A single mapped value must parse as an integer, and with "=" it
                            // becomes "column=value".
                            int iValue = Convert.ToInt32(sValue);
                            prepareSearchCondition();
                            if (bEquals)
                                sSearchCondition = sSearchCondition + sColumn + "=" + iValue.ToString();
                            else if (bNegated)
                                sSearchCondition = sSearchCondition + sColumn + "!=" + iValue.ToString();
                            else
                                sSearchCondition = sSearchCondition + sColumn + sCondition + iValue.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Error while searching for field " + sField + ": ", ex);
                    lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type.extended", sField, MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
                    lblError.Visible = true;
                }
            }
            else if (sField == "Tries" || sField == "MaxTries" || sField == "Try" || sField == "RunNo" || sField == "FileVersion" || sField == "CheckLicenceDays" || sField == "Active")
            {
                try
                {
                    if (sValue == "")
                    {
                        prepareSearchCondition();
                        if (bNegated)
                            sSearchCondition = sSearchCondition + "(" + sColumn + "!='' OR " + sColumn + " is not null)";
                        else
                            sSearchCondition = sSearchCondition + "(" + sColumn + " " + sCondition + " '' OR " + sColumn + " is null)";
                    }
                    else
                    {
                        int iValue = Convert.ToInt32(sValue);
                        prepareSearchCondition();
                        if (bEquals)
                            sSearchCondition = sSearchCondition + sColumn + "=" + iValue.ToString();
                        else if (bNegated)
                            sSearchCondition = sSearchCondition + sColumn + "!=" + iValue.ToString();
                        else
                            sSearchCondition = sSearchCondition + sColumn + sCondition + iValue.ToString();
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Error while searching for field " + sField + ": ", ex);
                    if (sField == "Keytype" || sField == "Requesttype" || sField == "Result")
                        lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type.extended", sField, MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
                    else
                        lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", sField, MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
                    lblError.Visible = true;
                }
            }
            else if (sField == "ModuleID" || sField == "Entrykey" || sField == "LicenceID" || sField == "eMail" || sField == "TheKey" || sField == "Customername" || sField == "ExternalGroup" || sField == "ExternalID" || sField == "LPVersion" || sField == "OEMname" || sField == "Ticket" || sField == "Hostname" || sField == "IPAddress" || sField == "Reseller" || sField == "AppVersion" || sField == "CompanyName")
            {
                // A decimal licence ID is converted to upper-case hex before matching, so "255"
                // becomes "FF". Text that is not decimal is logged and searched as typed.
                if (sField == "LicenceID")
                {
                    try
                    {
                        int iLicenceID = Convert.ToInt32(sValue, 10);
                        sValue = Convert.ToString(iLicenceID, 16).ToUpper();
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error while searching for field " + sField + ": ", ex);
                    }
                }
                if (sValue == "")
                {
                    prepareSearchCondition();
                    if (bNegated)
                        sSearchCondition = sSearchCondition + "(" + sColumn + "!='' OR " + sColumn + " is not null)";
                    else
                        sSearchCondition = sSearchCondition + "(" + sColumn + " " + sCondition + " '' OR " + sColumn + " is null)";
                }
                else if (sCondition == "=" || sCondition == "<>")
                {
                    prepareSearchCondition();
                    if (sCondition == "<>")
                        sSearchCondition = sSearchCondition + sColumn + " != '" + sValue.Replace("'", "''") + "'";
                    else
                        sSearchCondition = sSearchCondition + sColumn + " = '" + sValue.Replace("'", "''") + "'";
                }
                else if (sCondition == "like" || sCondition == "not like")
                {
                    // '*' works as a wildcard and the value is wrapped in '%' on both sides, so
                    // "ab*c" becomes "%ab%c%" and "abc" becomes "%abc%".
                    sValue = sValue.Replace("*", "%");
                    if (!sValue.EndsWith("%"))
                        sValue += "%";
                    if (!sValue.StartsWith("%"))
                        sValue = "%" + sValue;
                    prepareSearchCondition();
                    sSearchCondition = sSearchCondition + sColumn + " " + sCondition + "('" + sValue.Replace("'", "''") + "')";
                }
                else
                {
                    // "<" and ">" compare the quoted text directly.
                    prepareSearchCondition();
                    sSearchCondition = sSearchCondition + sColumn + sCondition + "'" + sValue.Replace("'", "''") + "'";
                }
            }
            else if (sField == "FileDate" || sField == "RequestTime" || sField == "Created" || sField == "NextCheckLicence")
            {
                try
                {
                    if (sValue == "")
                    {
                        prepareSearchCondition();
                        if (bNegated)
                            sSearchCondition = sSearchCondition + "(" + sColumn + "!='' OR " + sColumn + " is not null)";
                        else
                            sSearchCondition = sSearchCondition + "(" + sColumn + "='' OR " + sColumn + " is null)";
                    }
                    else
                    {
                        DateTime dtDay = lpwebfrontend.GetDateFromFormated(sValue);
                        DateTime dtNextDay = dtDay.AddDays(1d);
                        prepareSearchCondition();
                        if (bEquals)
                            sSearchCondition = sSearchCondition + sColumn + " >= " + lpwebfrontend.GetSQLDate(dtDay) + " AND " + sColumn + " < " + lpwebfrontend.GetSQLDate(dtNextDay);
                        else if (bNegated)
                            sSearchCondition = sSearchCondition + "(" + sColumn + " < " + lpwebfrontend.GetSQLDate(dtDay) + " OR " + sColumn + " >= " + lpwebfrontend.GetSQLDate(dtNextDay) + ")";
                        else
                            sSearchCondition = sSearchCondition + sColumn + sCondition + lpwebfrontend.GetSQLDate(dtDay);
                    }
                }
                catch
                {
                    lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", sField, MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 59));
                    lblError.Visible = true;
                }
            }
            else if (sField == "Projectname")
            {
                if (sValue == "")
                {
                    prepareSearchCondition();
                    if (bNegated)
                        sSearchCondition = sSearchCondition + "(" + sColumn + "!='' OR " + sColumn + " is not null)";
                    else
                        sSearchCondition = sSearchCondition + "(" + sColumn + " " + sCondition + " '' OR " + sColumn + " is null)";
                }
                else
                {
                    // Project names are resolved through findProjects with the typed value and
                    // condition, and any failure of that lookup is logged.
                    LpWeb.WebProjects projects = null;
                    try
                    {
                        projects = lpwebfrontend.findProjects(sValue, sCondition);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error while searching for field " + sField + ": ", ex);
                    }
                    // The column is compared with the ID of each matching project, joined with OR.
                    // Two matches give "(A.Projectname = 'id1' OR A.Projectname = 'id2')". With no
                    // match, the typed value is compared with the column directly.
                    if (projects.Count > 0)
                    {
                        prepareSearchCondition();
                        sSearchCondition += "(";
                        for (int i = 0; i < projects.Count; i++)
                        {
                            if (i > 0)
                                sSearchCondition += " OR ";
                            sSearchCondition = sSearchCondition + sColumn + " = '" + (projects[i] as LpWeb.WebProject).ProjectID + "'";
                        }
                        sSearchCondition += ")";
                    }
                    else
                    {
                        prepareSearchCondition();
                        sSearchCondition = sSearchCondition + sColumn + " " + sCondition + " '" + sValue.Replace("'", "''") + "'";
                    }
                }
            }
        }

        // "" and "%" mean no project filter. Otherwise the selected project value is matched
        // exactly on the view's alias.
        string sProject = ddlProjects.SelectedValue.Trim();
        if (sProject != "" && sProject != "%")
        {
            log.Debug("ManageActivations.Search for Project");
            prepareSearchCondition();
            if (lpwebfrontend.iViewAndModify == VIEW_ACTIVATIONS || lpwebfrontend.iViewAndModify == VIEW_LICENSEFILES)
                sSearchCondition = sSearchCondition + "A.Projectname = '" + sProject.Replace("'", "''") + "'";
            else
                sSearchCondition = sSearchCondition + "R.Projectname = '" + sProject.Replace("'", "''") + "'";
        }

        string sCustomername = tbCustomername.Text.Trim();
        if (sCustomername != "")
        {
            log.Debug("ManageActivations.Search for Customername");
            prepareSearchCondition();
            // A contains-match on R.Customername whatever the view. Page_Load hides and empties
            // this box for activations and license files on every load.
            sSearchCondition = sSearchCondition + "R.Customername like '%" + sCustomername.Replace("'", "''") + "%'";
        }

        string sEntrykey = tbEntrykey.Text.Trim();
        if (sEntrykey != "")
        {
            log.Debug("ManageActivations.Search for Entrykey");
            prepareSearchCondition();
            // Entry keys use a contains-match on A.Entrykey for activations and license files and
            // on R.TheKey for requests.
            if (lpwebfrontend.iViewAndModify == VIEW_ACTIVATIONS || lpwebfrontend.iViewAndModify == VIEW_LICENSEFILES)
                sSearchCondition = sSearchCondition + "A.Entrykey like '%" + sEntrykey.Replace("'", "''") + "%'";
            else
                sSearchCondition = sSearchCondition + "R.TheKey like '%" + sEntrykey.Replace("'", "''") + "%'";
        }
    }

    /// <summary>
    /// Adds the joiner before the next clause. An empty fragment starts with " AND " for
    /// activations and license files and with " WHERE " for requests. Otherwise " AND " is appended
    /// unless the fragment already ends in "AND " or "WHERE ", so repeated calls add only one
    /// joiner. For example, "" becomes " WHERE ", then after a clause and another call it becomes "
    /// WHERE R.X=1 AND ".
    /// </summary>
    private void prepareSearchCondition()
    {
        log.Debug("ManageActivations.Search for prepareSearchCondition");
        if (sSearchCondition != null && sSearchCondition == "")
        {
            switch (lpwebfrontend.iViewAndModify)
            {
                case VIEW_ACTIVATIONS:
                case VIEW_LICENSEFILES:
                    sSearchCondition += " AND ";
                    return;
                default:
                    sSearchCondition += " WHERE ";
                    return;
            }
        }
        if (sSearchCondition.Substring(sSearchCondition.Length - 4, 4) != "AND " && sSearchCondition.Substring(sSearchCondition.Length - 6, 6) != "WHERE ")
        {
            sSearchCondition += " AND ";
        }
    }

    /// <summary>
    /// Saves the form entries, rebuilds the condition and fills the grid at page iPI with no sort.
    /// The order matters: FillGrid reads the sSearchCondition that Search just built.
    /// </summary>
    private void DoSearch(int iPI)
    {
        SaveSearchEntries();
        Search();
        FillGrid(iPI, "");
    }

    /// <summary>
    /// Runs on every request. It loads session state, checks access and resets the error label. On
    /// the first load only, it picks the view, fills labels and drop-downs, restores the remembered
    /// entries and searches. After that it sets which search boxes are visible for the current
    /// view.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Registers this page type with AjaxPro so client script can call GetCalendarDate and
        // EnablePreView.
        AjaxPro.Utility.RegisterTypeForAjax(typeof(ManageActivations));
        lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];
        bool bShowGrid = false;
        bool bAccess = true;
        try
        {
            // An empty username sends the user to the login page. A missing session value throws
            // and is caught below, with the same result. A user without the ViewAndModify right is
            // sent to the tools page at the end.
            if (Session["Username"].ToString() == "")
                Server.Transfer("Login.aspx?timeout=true");
            else if (!lpwebfrontend.userloggedin.getFieldByName("ViewAndModify").AsBoolean)
                bAccess = false;
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Server.Transfer ends the request by throwing ThreadAbortException, so it is rethrown
            // here rather than being caught as a generic failure.
            throw;
        }
        catch (Exception)
        {
            Server.Transfer("Login.aspx?timeout=true");
        }
        log.Info("ManageActivations.aspx");
        if (bAccess)
        {
            dbp = Session["dbp"] as PelteLin.NET.SJDBProperty;
            if (dbp == null)
            {
                dbp = new PelteLin.NET.SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                Session["dbp"] = dbp;
            }
            ((ASMaster)Master).Theme = 1;
            InitAjaxCalendar();
            // The error label is cleared on every request. Search relies on this when it treats
            // non-empty text as an error raised during the current request.
            lblError.Visible = false;
            lblError.Text = "";
            if (!IsPostBack)
            {
                Session["ShowLPWASSidebar"] = "true";
                if (Session["EnablePreView"] == null)
                    Session.Add("EnablePreView", false);
                chkPreView.Checked = Convert.ToBoolean(Session["EnablePreView"]);
                sSearchCondition = "";
                FillLabels();
                int iPageIndex = 0;
                // An optional "PI" parameter, parsed in base 10, selects the starting page of the
                // grid.
                if (Request.Params["PI"] != null && Request.Params["PI"] != "")
                    iPageIndex = Convert.ToInt32(Request.Params["PI"], 10);
                // When the requested view differs from the stored sShowGrid value, the remembered
                // entries are reset. Index -1 makes FillSearchFields clear the drop-down
                // selections.
                if (Request.Params["showgrid"] != lpwebfrontend.sShowGrid)
                {
                    lpwebfrontend.sShowCustomername = "";
                    lpwebfrontend.sShowEntrkey = "";
                    lpwebfrontend.iShowProject = -1;
                    lpwebfrontend.iShowSearchfield = -1;
                    lpwebfrontend.iShowCondition = -1;
                    lpwebfrontend.sShowSearchvalue = "";
                }
                // A missing or unknown showgrid value selects the requests view. Every case shows
                // the grid and sets the view code, the view name and which grid row is visible.
                switch (Request.Params["showgrid"])
                {
                    case "activations":
                        bShowGrid = true;
                        lpwebfrontend.sShowGrid = "activation";
                        lpwebfrontend.sCurrentViewAndModifyName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 76);
                        lpwebfrontend.iViewAndModify = VIEW_ACTIVATIONS;
                        TRActivations.Visible = true;
                        TRRequests.Visible = false;
                        break;
                    case "licencefiles":
                        bShowGrid = true;
                        lpwebfrontend.sShowGrid = "licencefiles";
                        lpwebfrontend.sCurrentViewAndModifyName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 399);
                        lpwebfrontend.iViewAndModify = VIEW_LICENSEFILES;
                        TRActivations.Visible = true;
                        TRRequests.Visible = false;
                        break;
                    default:
                        bShowGrid = true;
                        lpwebfrontend.sShowGrid = "request";
                        lpwebfrontend.sCurrentViewAndModifyName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 116);
                        lpwebfrontend.iViewAndModify = VIEW_REQUESTS;
                        TRActivations.Visible = false;
                        TRRequests.Visible = true;
                        break;
                }
                // This must run after the view code is set and before FillSearchFields, because
                // the restored indexes refer to the items built here.
                FillCombos();
                if (bShowGrid)
                {
                    FillSearchFields();
                    DoSearch(iPageIndex);
                }
            }
            // On every request, including postbacks, the customer-name box is hidden and emptied
            // for activations and license files and shown for requests. The date boxes are always
            // shown.
            if (lpwebfrontend.iViewAndModify == VIEW_ACTIVATIONS || lpwebfrontend.iViewAndModify == VIEW_LICENSEFILES)
            {
                lblCustomername.Visible = false;
                tbCustomername.Visible = false;
                tbCustomername.Text = "";
            }
            else
            {
                lblCustomername.Visible = true;
                tbCustomername.Visible = true;
            }
            lblStartDate.Visible = true;
            tbStartDate.Visible = true;
            lblEndDate.Visible = true;
            tbEndDate.Visible = true;
        }
        else
        {
            log.Debug("Access Denied!");
            Server.Transfer("Tools.aspx?access=denied");
        }
    }

    /// <summary>
    /// Paging posts back with empty page fields, so the condition is rebuilt from the current form
    /// before filling. The sort saved in ViewState is kept while paging.
    /// </summary>
    protected void gvActivations_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        Search();
        FillGrid(e.NewPageIndex, ViewState["SortExpression"] as string ?? "");
    }

    protected void gvRequests_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        Search();
        FillGrid(e.NewPageIndex, ViewState["SortExpression"] as string ?? "");
    }

    /// <summary>
    /// ValidateString is applied to the three free-text boxes and written back to them before the
    /// search. The search restarts at page 0 without a sort.
    /// </summary>
    protected void lbSearch_Click(object sender, EventArgs e)
    {
        log.Debug("ManageActivations.Search called");
        tbCustomername.Text = LPWASInterface.LPWebFrontend.ValidateString(tbCustomername.Text);
        tbEntrykey.Text = LPWASInterface.LPWebFrontend.ValidateString(tbEntrykey.Text);
        TextBoxSearchValue.Text = LPWASInterface.LPWebFrontend.ValidateString(TextBoxSearchValue.Text);
        DoSearch(0);
    }

    /// <summary>
    /// Stores the sort expression in ViewState for later paging and returns to page 0. The rebuilt
    /// condition comes from the current form.
    /// </summary>
    protected void gvActivations_Sorting(object sender, GridViewSortEventArgs e)
    {
        Search();
        ViewState["SortExpression"] = e.SortExpression;
        FillGrid(0, e.SortExpression);
    }

    protected void gvRequests_Sorting(object sender, GridViewSortEventArgs e)
    {
        Search();
        ViewState["SortExpression"] = e.SortExpression;
        FillGrid(0, e.SortExpression);
    }

    /// <summary>
    /// Refreshes the visible grid at its current page so the grid frame field is populated in this
    /// request. It then asks the report generator for an .xlsx file named after the header text
    /// with spaces removed, inside the session's UserDirectory. On success it redirects to the file
    /// under pagecontent/UserDirectories/&lt;SessionID&gt;/, and otherwise it shows an error text.
    /// </summary>
    protected void lbGenerateReport_Click(object sender, EventArgs e)
    {
        LPWASInterface.ASReportGenerator reportGenerator = new LPWASInterface.ASReportGenerator();
        BrimeVik.GridViewFrame gridFrame;
        if (TRActivations.Visible)
        {
            DoSearch(gvActivations.PageIndex);
            gridFrame = gvfActivations;
        }
        else
        {
            DoSearch(gvRequests.PageIndex);
            gridFrame = gvfRequests;
        }
        string sFileName = Session["UserDirectory"].ToString() + lblHeader.Text.Replace(" ", "") + ".xlsx";
        if (reportGenerator.GenerateReport(sFileName, lblHeader.Text, gridFrame, lpwebfrontend, dbp, ddlProjects.SelectedItem.Text, tbEntrykey.Text, tbStartDate.Text, tbEndDate.Text, ddlSearchField.SelectedValue, ddlSearchCondition.SelectedValue, TextBoxSearchValue.Text, tbCustomername.Text))
        {
            string sUrl = "pagecontent/UserDirectories/" + Session.SessionID + "/" + lblHeader.Text.Replace(" ", "") + ".xlsx";
            Response.Redirect(sUrl);
            return;
        }
        lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 398);
        lblError.Visible = true;
    }
}
