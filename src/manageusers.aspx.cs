/*
 * Shows administrators a paged, sortable grid of every user account except the 'supervisor'
 * account. Page_Load takes the session's LPWebFrontend object and sends anyone without a valid
 * session to the login page. It sends non-administrators to Tools.aspx, and on the first request
 * it binds the grid at the page index given in the PI parameter. FillGrid sets localized columns,
 * runs the user query through IntegrateSearchNSortInSQL, fills a DataTable and binds it. The
 * paging and sorting handlers call FillGrid again, and the sort expression kept in ViewState lets
 * a page change keep the chosen sort.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Data.OleDb;

using MKLanguageCollection;

using System.Web.Profile;
using System.Reflection;

using BrimeVik;

using log4net;

public class ManageUsers : System.Web.UI.Page
{
    protected Image imgHeader;
    protected Label lblHeader;
    protected Label lblInformation;
    protected Label lblSubHeader;
    protected Label lblError;
    protected HyperLink hlNewUser;
    protected GridView gvManageUsers;
    protected HyperLink hlNewUser2;

    /// <summary>
    /// Each page instance gets its own connection from the "AS3" connection string, which is never
    /// opened explicitly. SqlDataAdapter.Fill opens and closes it when it finds it closed.
    /// </summary>
    private SqlConnection sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }

    public new ASMaster Master
    {
        get { return (ASMaster)base.Master; }
    }

    #region Global Variables
    private LPWASInterface.LPWebFrontend lpwebfrontend;
    private DataTable dtManageUsers;
    private GridViewFrame gvfManageUsers;
    private SqlDataAdapter sqlData;
    #endregion

    /// <summary>
    /// Rebuilds the grid's columns, query and data on every call, so it is safe to run on first
    /// load and after each paging or sort event alike.
    /// </summary>
    private void FillGrid(int pageIndex, string sortExpression)
    {
        log.Debug("MngUsrs.FillGrid called");

        gvfManageUsers = new GridViewFrame(this.gvManageUsers);

        gvfManageUsers.Grid.AllowPaging = true;
        // The page size comes from the logged-in user's GridRowCount setting when it is positive.
        // A value of 0 or less falls back to 25 rows.
        if (lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)
        {
            gvfManageUsers.Grid.PageSize = lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger;
        }
        else
        {
            gvfManageUsers.Grid.PageSize = 25;
        }


        // idUser is registered first as a plain Int32 data field. Username then becomes a link
        // column pointing at ManageUser.aspx.
        DataField manageusersdata = new DataField("idUser", "idUser", DataField.FieldType.Data, TypeCode.Int32, false, true);


        gvfManageUsers.DataFields.Add(manageusersdata);
        manageusersdata = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 1) /* Username*/ ,
            "Username",
            DataField.FieldType.Link,
            TypeCode.String,
            true,
            false,
            "",
            "ManageUser.aspx",
            false);

        gvfManageUsers.DataFields.Add(manageusersdata);
        manageusersdata = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 193) /* FirstName */,
            "FirstName",
            DataField.FieldType.Data,
            TypeCode.String);
        gvfManageUsers.DataFields.Add(manageusersdata);

        manageusersdata = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 194)/* LastName */, 
            "LastName",
            DataField.FieldType.Data,
            TypeCode.String);
        gvfManageUsers.DataFields.Add(manageusersdata);

        manageusersdata = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 224) /* Alias */,
            "Alias",
            DataField.FieldType.Data,
            TypeCode.String);
        gvfManageUsers.DataFields.Add(manageusersdata);

        manageusersdata = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 45) /* eMail */,
            "eMail",
            DataField.FieldType.Data,
            TypeCode.String);
        gvfManageUsers.DataFields.Add(manageusersdata);

        // The permission and status flags use the constructor that takes an image folder and the
        // YesNo manipulation. This differs from the plain text columns around them.
        manageusersdata = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 225) /* Administrator */,
            "IsAdministrator",
            "pagecontent/img/grid_column/",
            lpwebfrontend.DataManipulation.YesNo);
        gvfManageUsers.DataFields.Add(manageusersdata);

        manageusersdata = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 26) /* Modify */,
            "ViewAndModify",
            "pagecontent/img/grid_column/",
            lpwebfrontend.DataManipulation.YesNo);
        gvfManageUsers.DataFields.Add(manageusersdata);

        manageusersdata = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 28) /* tools */,
            "Tools",
            "pagecontent/img/grid_column/",
            lpwebfrontend.DataManipulation.YesNo);
        gvfManageUsers.DataFields.Add(manageusersdata);

        manageusersdata = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 336) /* Keys */,
            "CreateKeys",
            "pagecontent/img/grid_column/",
            lpwebfrontend.DataManipulation.YesNo);
        gvfManageUsers.DataFields.Add(manageusersdata);

        manageusersdata = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 343) /* Reports */,
            "Reports",
            "pagecontent/img/grid_column/",
            lpwebfrontend.DataManipulation.YesNo);
        gvfManageUsers.DataFields.Add(manageusersdata);

        manageusersdata = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 105) /* Active */,
            "IsActive",
            "pagecontent/img/grid_column/",
            lpwebfrontend.DataManipulation.YesNo);
        gvfManageUsers.DataFields.Add(manageusersdata);

        manageusersdata = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 206) /* Language*/,
            "Language",
            DataField.FieldType.Data,
            TypeCode.String);
        gvfManageUsers.DataFields.Add(manageusersdata);

        manageusersdata = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 226) /* LastLogin */,
            "LastLogin",
            DataField.FieldType.Data,
            TypeCode.String);
        // LastLogin arrives as text because the query converts it with style 120 (yyyy-mm-dd
        // hh:mi:ss). The DateTime manipulation is then attached for display.
        manageusersdata.ManipulationData = lpwebfrontend.DataManipulation.DateTime;
        gvfManageUsers.DataFields.Add(manageusersdata);


        // Only the supervisor account is filtered out, and rows are ordered by Username before any
        // user-chosen sort is merged in.
        string query = "SELECT idUser, Username, FirstName, LastName, Alias, eMail, IsAdministrator, ViewAndModify, Tools, CreateKeys, Reports, IsActive, Language, " +
            "CONVERT(varchar, LastLogin, 120) as LastLogin " +
            "FROM tblUser WHERE Username!='supervisor' ORDER BY Username";

        // The search term is empty, and the last argument is true only when the requested page
        // differs from the grid's current PageIndex. For example, paging from 0 to 2 passes true,
        // while a sort call with page 0 on a grid already at 0 passes false.
        sqlData = new SqlDataAdapter(lpwebfrontend.IntegrateSearchNSortInSQL(query, "", sortExpression, (pageIndex != this.gvManageUsers.PageIndex)), sqlConn);

        dtManageUsers = new DataTable("tblWASActivation");
        
        sqlData.Fill(dtManageUsers);

        gvfManageUsers.Grid.DataSource = dtManageUsers;
        // Columns are generated from DataFields before PageIndex is set and DataBind runs, so the
        // binding sees the full column set.
        gvfManageUsers.GenerateColumns();
        gvfManageUsers.Grid.PageIndex = pageIndex;
        gvfManageUsers.Grid.DataBind();

        // Both new-user links carry the current page index as PI, which Page_Load reads to reopen
        // this page at the same grid page.
        hlNewUser.NavigateUrl = "ManageUser.aspx?option=new&PI=" + pageIndex;
        hlNewUser2.NavigateUrl = "ManageUser.aspx?option=new&PI=" + pageIndex;

        gvfManageUsers.Grid.EditRowStyle.CssClass = "Basic_EditItem";
        gvfManageUsers.Grid.RowStyle.CssClass = "Basic_Item";
        gvfManageUsers.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
        gvfManageUsers.Grid.HeaderStyle.CssClass = "Basic_Header";
        gvfManageUsers.Grid.FooterStyle.CssClass = "Basic_Footer";
        gvfManageUsers.Grid.PagerStyle.CssClass = "Basic_Pager";
    }

    private void FillLabels()
    {
        log.Debug("MngUsrs.FillLabels called");

        lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 28); //Toolbox
        lblSubHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 221); //Manage Users
        lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 270); //Click on the items to manage username, password and rights for each user 
        hlNewUser.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 223);//NEW USER
        hlNewUser2.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 223);//NEW USER 
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // The session object may be missing. In that case lpwebfrontend stays null, the access
        // check below throws, and the generic catch sends the user to the login page.
        this.lpwebfrontend = (LPWASInterface.LPWebFrontend)HttpContext.Current.Session["LPWebFrontend"];

        lblError.Visible = false;
        lblError.Text = "";

        Boolean accessAllowed = true;
        //prüft ob der User noch eingeloggt ist
        try
        {
            // A missing Username session value makes ToString throw, which reaches the same login
            // transfer as an empty value.
            if (Session["Username"].ToString() == "")
            {
                Server.Transfer("Login.aspx?timeout=true");
            }
            else
            {
                if (!this.lpwebfrontend.userloggedin.getFieldByName("IsAdministrator").AsBoolean)
                    accessAllowed = false;
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Server.Transfer ends the request by throwing ThreadAbortException. Rethrowing it
            // keeps the generic catch below from treating a successful transfer as a failure.
            throw;
        }
        catch (Exception)
        {
            Server.Transfer("Login.aspx?timeout=true");
        }

        log.Info("ManageUsers.aspx");

		if (accessAllowed){
	        this.Master.Theme = 2;
	        
	        Session["ShowLPWASSidebar"] = "true";
	        
	        // Grid and labels are built only on the first request. Postbacks rely on view state
	        // and the paging and sorting handlers instead.
	        if (!IsPostBack)
	        {
	            int pageIndex = 0;
	            // An absent or empty PI starts the grid at page 0. Otherwise the value is parsed
	            // as a base-10 integer.
	            if (Request.Params["PI"] != null && Request.Params["PI"] != "")
	            {
	                pageIndex = System.Convert.ToInt32(Request.Params["PI"], 10);
	            }
	
	
	            FillGrid(pageIndex, "");
	            FillLabels();
	        }
	     }else{
            log.Debug("Access Denied!");
            // Users who are logged in but not administrators are moved to Tools.aspx with an
            // access=denied flag instead of seeing the list.
            Server.Transfer("Tools.aspx?access=denied");
	     }
    }

    protected void GridViewManageUsers_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        // The page change is passed with the last sort expression chosen by the user.
        FillGrid(e.NewPageIndex, ViewState["SortExpression"] as string ?? "");
    }

    /// <summary>
    /// Sorting always restarts at page 0, and the expression is saved so that later page changes
    /// can reuse it.
    /// </summary>
    protected void GridViewManageUsers_Sorting(object sender, GridViewSortEventArgs e)
    {
        ViewState["SortExpression"] = e.SortExpression;
        FillGrid(0, e.SortExpression);
    }
}
