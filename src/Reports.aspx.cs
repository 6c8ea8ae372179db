/*
 * An ASP.NET page that lists the user's report links and offers a project drop-down. It works on a
 * per-user LPWebFrontend object kept in session state. Page_Load first makes sure the user is
 * logged in and has the "Reports" right. On the first request it then builds the link table, the
 * localized texts and the project list from that object. Client script can call SetProjectName to
 * store a new project choice on the same session object without a postback.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Reflection;
using AjaxPro;
using PelteLin.NET;
using log4net;

public partial class Reports : System.Web.UI.Page
{
    private static log4net.ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)Context.Profile;
        }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax)this.Context.ApplicationInstance;
        }
    }
    public new ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }

    /// <summary>
    /// Exposed to client script through AjaxPro, with the type registered in Page_Load. Session
    /// access must be ReadWrite because the call changes sProject on the session object. The object
    /// is re-read here because an Ajax call does not run Page_Load, so the field would otherwise be
    /// unset.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public void SetProjectName(string project)
    {
        lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];
        lpwebfrontend.sProject = project;
    }

    /// <summary>
    /// Adds one row per menu item, in menu order, with a hyperlink cell and a description cell. An
    /// empty menu adds no rows.
    /// </summary>
    private void FillTable()
    {
        {
            LPWASInterface.LPWASMenuItems lpItems = lpwebfrontend.ReportsMenu;
            for (int i = 0; i < lpItems.Count; i++)
            {
                LPWASInterface.LPWASMenuItem lpItm = lpItems.Get(i);
                HtmlTableRow rowData = new HtmlTableRow();

                HtmlTableCell colHyper = new HtmlTableCell("td");
                HyperLink hypLink = new HyperLink();
                hypLink.Text = lpItm.Text;
                hypLink.NavigateUrl = lpItm.Url;
                hypLink.Target = lpItm.Target;
                colHyper.Controls.Add(hypLink);
                rowData.Cells.Add(colHyper);

                HtmlTableCell colDesc = new HtmlTableCell("td");
                Label lblDescription = new Label();
                lblDescription.Text = lpItm.Description;
                colDesc.Controls.Add(lblDescription);
                rowData.Cells.Add(colDesc);

                tblReports.Rows.Add(rowData);


            }

        }
    }

    private void FillLabels()
    {
        log.Debug("Reports.FillLabels called");
        // Texts come from the language collection by numeric ID for the user's current language.
        lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 33);
        Label2Help.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 296);
        HyperLink2Help.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 297);
        HyperLink2Help.NavigateUrl = LPWASInterface.LPWebFrontend.HelpLink + "?reports.htm";
    }
    private void FillCombo()
    {
        log.Debug("Reports.FillCombo called");
        lpwebfrontend.FillProjectCombo(ddlProjects, false, true, false);
        // The saved project is selected only when the list contains it. Setting SelectedValue to a
        // value that is not among the items would throw.
        if (ddlProjects.Items.FindByValue(lpwebfrontend.sProject) != null)
            ddlProjects.SelectedValue = lpwebfrontend.sProject;
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        AjaxPro.Utility.RegisterTypeForAjax(typeof(Reports));
        lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];

        lblError.Visible = false;
        lblError.Text = "";
        bool flg_allow = true;
        // An empty user name, or any exception while checking (such as a missing session entry),
        // sends the user to the login page with the timeout flag.
        try
        {
            if (Session["Username"].ToString() == "") { Server.Transfer("Login.aspx?timeout=true"); }
            else if (lpwebfrontend.userloggedin.getFieldByName("Reports").AsBoolean == false)
            {
                flg_allow = false;
            }

        }
        catch (System.Threading.ThreadAbortException)
        {
            throw;
        }
        catch (Exception)
        {
            Server.Transfer("Login.aspx?timeout=true");
        }
        log.Info("Reports.aspx");
        if (flg_allow)
        {
            Master.Theme = LPWASInterface.LPWASEnumerations.DialogMasterPageThemes.LPThemeWithImages;
            Session["ShowLPWASSidebar"] = "false";


            // The table, labels and combo are filled only on the first request, not on postbacks.
            if (!IsPostBack)
            {
                FillTable();
                FillLabels();
                FillCombo();
            }
        }
        else
        {
            log.Debug("Access Denied!");
            // A logged-in user without the "Reports" right is sent to the tools page instead.
            Server.Transfer("Tools.aspx?access=denied");
        }

    }

    protected void lbLogout_Click(object sender, System.EventArgs e)
    {
        log.Debug("Reports.Logout called");
        // Abandoning the session discards the stored user name and LPWebFrontend, so later pages
        // treat the user as logged out.
        Session.Abandon();
        Server.Transfer("Login.aspx");
    }

    protected global::System.Web.UI.WebControls.Image imgHeader;

    protected global::System.Web.UI.WebControls.Label lblHeader;

    protected global::System.Web.UI.WebControls.Label lblError;

    protected global::System.Web.UI.HtmlControls.HtmlTable tblReports;

    protected global::System.Web.UI.WebControls.Label Label2Help;

    protected global::System.Web.UI.WebControls.HyperLink HyperLink2Help;

    protected global::System.Web.UI.WebControls.DropDownList ddlProjects;
    /// <summary>
    /// Set from session state at the start of each request in Page_Load, and again in
    /// SetProjectName.
    /// </summary>
    private LPWASInterface.LPWebFrontend lpwebfrontend;
}
