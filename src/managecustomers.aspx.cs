/*
 * Shows customer records from tblCustomerInfo in a paged, sortable grid with a text search, for
 * signed-in users whose CreateKeys flag is set. Page_Load reads the LPWebFrontend session object,
 * checks access, and on first load fills the grid and labels. Every later grid refresh, whether
 * from paging, sorting or search, goes back through FillGrid. FillGrid defines the columns, builds
 * the query, loads the rows and binds them. The last sort expression is kept in ViewState so that
 * paging keeps the chosen order.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.SqlClient;
using MKWebUtilities;
using MKLanguageCollection;
using BrimeVik;

using log4net;
using System.Reflection;

public partial class ManageCustomers : System.Web.UI.Page
{

    /// <summary>
    /// A new connection is made for each page instance from the AS3 connection string.
    /// SqlDataAdapter.Fill opens and closes it on its own when it is closed.
    /// </summary>
    SqlConnection sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);

    /// <summary>
    /// Set from Session at the start of Page_Load. FillGrid and FillLabels both read it, so it must
    /// be assigned before either runs.
    /// </summary>
    LPWASInterface.LPWebFrontend lpwebfrontend;
    DataTable dtManageCustomers;
    GridViewFrame gvfManageCustomers;
    SqlDataAdapter sqlData;

    /// <summary>
    /// Static, so one logger is shared by all requests to this page.
    /// </summary>
    private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    protected void Page_Load(object sender, EventArgs e)
    {
        lpwebfrontend = (LPWASInterface.LPWebFrontend)this.Session["LPWebFrontend"];
        lblError.Visible = false;
        lblError.Text = "";
        bool AccessOK = true;

        //validation rules
        try
        {
            // A missing Username or LPWebFrontend session entry throws here or on the next check,
            // and the general catch sends the user to the login page.
            if (Session["Username"].ToString() == "")
            {
                Server.Transfer("Login.aspx?timeout=true");
            }
            else if (lpwebfrontend.userloggedin.getFieldByName("CreateKeys").AsBoolean == false)
            {
                // An empty or missing CreateKeys flag does not end the request here; it leads to
                // the transfer to Tools.aspx further down.
                AccessOK = false;
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Server.Transfer ends the request by throwing ThreadAbortException. Rethrowing it
            // stops the general catch below from treating it as a failure and transferring a
            // second time.
            throw;
        }
        catch (Exception)
        {
            Server.Transfer("Login.aspx?timeout=true");
        }


        log.Info("ManageCustomers.aspx");

        if (AccessOK == true)
        {
            Master.Theme = 2;
            Session["ShowLPWASSidebar"] = "true";

            // On postbacks the grid event handlers and the search click call FillGrid themselves,
            // so this block runs only on the first request.
            if (!IsPostBack)
            {
                int PageIndex = 0;
                if ((Request.Params["PI"] != null) && (Request.Params["PI"] != ""))
                {
                    // PI is a zero-based grid page index, so PI=2 opens the third page.
                    PageIndex = Convert.ToInt32(Request.Params["PI"], 10);
                }

                FillGrid(PageIndex, "");
                FillLabels();
            }
        }
        else
        {
            log.Debug("Access Denied!");
            Server.Transfer("Tools.aspx?access=denied");
        }
    }

    /// <summary>
    /// Fills the grid with the customer records for the given page index and sort expression.
    /// </summary>
    private void FillGrid(int pageIndex, string sortExpression)
    {
        log.Debug("MngCusts.FillGrid called");

        gvfManageCustomers = new GridViewFrame(gvManageCustomers);
        gvfManageCustomers.Grid.AllowPaging = true;
        // Uses the user's GridRowCount setting when it is positive; zero or a negative value falls
        // back to 25 rows per page.
        if (lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)
        {
            gvfManageCustomers.Grid.PageSize = lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger;
        }
        else
        {
            gvfManageCustomers.Grid.PageSize = 25;
        }


        //ID
        DataField df = new DataField("idCustomerInfo", "idCustomerInfo",
                                            (int)MKWebConstants.CellType.label,
                                            TypeCode.Int32, false, true);
        // Fields are added in the order the grid columns appear. GenerateColumns later builds the
        // columns from this list, and each header text comes from the language collection by its
        // ID.
        gvfManageCustomers.DataFields.Add(df);

        //CompanyName
        df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 192), "CompanyName",
                                            (int)MKWebConstants.CellType.Link,
                                            TypeCode.String, true, false,
                                            "", "ManageCustomer.aspx", false);
        // CompanyName and LastName are link cells that point to ManageCustomer.aspx; the other
        // columns are labels.
        gvfManageCustomers.DataFields.Add(df);
        //FirstName
        df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 193), "FirstName", 
                                            (int)MKWebConstants.CellType.label, TypeCode.String);
        gvfManageCustomers.DataFields.Add(df);
        //LastName
        df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 194), "LastName",
                                            (int)MKWebConstants.CellType.Link,
                                            TypeCode.String, true, false,
                                            "", "ManageCustomer.aspx", false);
        gvfManageCustomers.DataFields.Add(df);

        //job title
        df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 197), "JobTitle",
                                            (int)MKWebConstants.CellType.label,
                                            TypeCode.String);
        gvfManageCustomers.DataFields.Add(df);
        //StreetAddress1
        df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 198), "StreetAddress1", 
                                            (int)MKWebConstants.CellType.label,
                                            TypeCode.String);
        gvfManageCustomers.DataFields.Add(df);
        //ZIP
        df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 200), "ZIP",
                                            (int)MKWebConstants.CellType.label,
                                            TypeCode.String);
        gvfManageCustomers.DataFields.Add(df);
        //City
        df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 201), "City",
                                            (int)MKWebConstants.CellType.label,
                                            TypeCode.String);
        gvfManageCustomers.DataFields.Add(df);
        //State
        df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 202), "State",
                                            (int)MKWebConstants.CellType.label,
                                            TypeCode.String);
        gvfManageCustomers.DataFields.Add(df);
        //Country
        df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 203), "Country",
                                            (int)MKWebConstants.CellType.label,
                                            TypeCode.String);
        gvfManageCustomers.DataFields.Add(df);
        //eMail
        df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 45), "eMail",
                                            (int)MKWebConstants.CellType.label,
                                            TypeCode.String);
        gvfManageCustomers.DataFields.Add(df);

        //Language
        df = new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 206), "Language", 
                                            (int)MKWebConstants.CellType.label, TypeCode.String);
        df.ManipulationData = lpwebfrontend.DataManipulation.LPLanguages;
        gvfManageCustomers.DataFields.Add(df);




        string mySQL;
        string SearchString = "";
        // Every DataField data name above must appear in this column list, or the grid has no data
        // for that column.
        mySQL = "SELECT idCustomerInfo, FirstName, LastName, CompanyName, JobTitle, StreetAddress1, ZIP,City, State, Country, eMail, Language FROM tblCustomerInfo";
        if ((tbSearch.Text != "") || (tbSearch2.Text != "")) 
        {
            SearchString = tbSearch.Text;
            if (String.IsNullOrEmpty(SearchString)) SearchString = tbSearch2.Text;
            // The one parameter is used for all three LIKE tests. If both search boxes hold text,
            // the top box wins.
            mySQL += " where CompanyName like @SearchString or LastName like @SearchString or eMail like @SearchString";
        }
        // The fixed ORDER BY and the user's sort expression are both passed to
        // IntegrateSearchNSortInSQL.
        mySQL += " ORDER BY CompanyName";
        // The last argument is true only when the requested page differs from the grid's current
        // PageIndex. For example, moving from page 0 to page 3 passes true, and a repeat request
        // for page 0 passes false.
        sqlData = new SqlDataAdapter(lpwebfrontend.IntegrateSearchNSortInSQL(mySQL, "", sortExpression,
                                                                              (pageIndex == gvManageCustomers.PageIndex) ? false : true
                                                                             ),
                                    sqlConn);
        // This test holds exactly when the where clause was appended, because SearchString is
        // non-empty only when one of the boxes has text. Wrapping the text in % matches it
        // anywhere, so "son" becomes "%son%" and matches "Johnson".
        if (!String.IsNullOrEmpty(SearchString))
        {
            sqlData.SelectCommand.Parameters.AddWithValue("@SearchString", "%" + SearchString + "%");
        }
        dtManageCustomers = new DataTable("tblCustomerInfo");
        // Every matching row is loaded into the table. The GridView then pages over it in memory.
        sqlData.Fill(dtManageCustomers);

        gvfManageCustomers.Grid.DataSource = dtManageCustomers;
        gvfManageCustomers.GenerateColumns();
        // The page index is set before DataBind so the bind renders the requested page.
        gvfManageCustomers.Grid.PageIndex = pageIndex;
        gvfManageCustomers.Grid.DataBind();

        // Both "new customer" links carry the current page index in the PI parameter.
        hlNewCustomer.NavigateUrl = "ManageCustomer.aspx?option=new&origin=mc&PI=" + pageIndex;
        hlNewCustomer2.NavigateUrl = "ManageCustomer.aspx?option=new&origin=mc&PI=" + pageIndex;


        gvfManageCustomers.Grid.EditRowStyle.CssClass = "Basic_EditItem";
        gvfManageCustomers.Grid.RowStyle.CssClass = "Basic_Item";
        gvfManageCustomers.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
        gvfManageCustomers.Grid.HeaderStyle.CssClass = "Basic_Header";
        gvfManageCustomers.Grid.FooterStyle.CssClass = "Basic_Footer";
        gvfManageCustomers.Grid.PagerStyle.CssClass = "Basic_Pager";

    }

    /// <summary>
    /// Called only on the first request; the label texts come from the language collection for the
    /// user's language.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("MngCusts.FillLabels called");
        lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
        lblSubHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 401);
        lblInformation.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 402);
        hlNewCustomer.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 403);
        hlNewCustomer2.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 403);
        lbSearch.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 50).ToLower();
        lbSearch2.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 50).ToLower();
    }

    /// <summary>
    /// The search boxes keep their text across postbacks, so paging stays within the filtered
    /// results.
    /// </summary>
    protected void gvManageCustomers_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        // A page change passes the last sort expression chosen by the user.
        FillGrid(e.NewPageIndex, ViewState["SortExpression"] as string ?? "");
    }

    protected void gvManageCustomers_Sorting(object sender, GridViewSortEventArgs e)
    {
        // Stored so that later page changes reuse it. A new sort always restarts at the first
        // page, and only the expression is kept, not a direction.
        ViewState["SortExpression"] = e.SortExpression;
        FillGrid(0, e.SortExpression);
    }

    protected void lbSearch_Click(object sender, EventArgs e)
    {
        // A search starts at page 0 with no sort expression. ViewState still holds the last sort,
        // so the next page change applies it again.
        FillGrid(0, "");
    }

}
