/*
 * Lays out the master page's tabs and sidebar from per-session flags. On load it registers an Ajax
 * handler type, takes the front-end object from session, defaults three string flags to "true",
 * and sizes and styles the sidebar and main panel. It then loads the sidebar with the menu chosen
 * by Theme, so Theme must be set before Page_Load runs.
 */
using System;
using System.Web.UI;

public partial class ASMaster : System.Web.UI.MasterPage {

    // values of Theme: the selected tab and the sidebar's menu
    public enum ASTheme { reports = 0, manage = 1, tools = 2 }

    private LPWASInterface.LPWebFrontend lpwebfrontend;

    private int iTheme;

    private bool bSidebar = true;

    public ASMaster() {
    }

    public int Theme {
        get {
            return iTheme;
        }
        set {
            iTheme = value;
        }
    }

    public bool Sidebar {
        get {
            return bSidebar;
        }
        set {
            bSidebar = value;
        }
    }

    protected void Page_Load(object sender, EventArgs e) {
        AjaxPro.Utility.RegisterTypeForAjax(typeof(LPWASInterface.LPWASAjaxHandler));

        // The session must already hold this object, because its menus and script setup are used
        // below.
        lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];

        // Each flag is stored as the string "true" or "false", and a default is needed because
        // ToString is called on each flag later.
        if (Session["ShowLPWASSidebar"] == null)
            Session.Add("ShowLPWASSidebar", "true");
        if (Session["EnableLPWASSidebar"] == null)
            Session.Add("EnableLPWASSidebar", "true");
        if (Session["EnableLPWASTabs"] == null)
            Session.Add("EnableLPWASTabs", "true");

        tabs.Initialize(Theme, Session["EnableLPWASTabs"].ToString() == "true");

        // Any value other than "false" shows the sidebar at 15% with the main panel at 83%;
        // hidden, they become 0px and 98%.
        if (Session["ShowLPWASSidebar"].ToString() == "false") {
            sb.Style.Add(HtmlTextWriterStyle.Width, "0px");
            mp.Style.Add(HtmlTextWriterStyle.Width, "98%");
            sb.Attributes.Add("class", "menuhidden");
            ResizeBarImgCell.Attributes.Add("class", "ResizeBarImgEnlarge");
        } else {
            sb.Style.Add(HtmlTextWriterStyle.Width, "15%");
            mp.Style.Add(HtmlTextWriterStyle.Width, "83%");
            sb.Attributes.Add("class", "menu");
            ResizeBarImgCell.Attributes.Add("class", "ResizeBarImgReduce");
        }

        bool enableSidebar = Session["EnableLPWASSidebar"].ToString() == "true";
        bool hideSidebar = Session["ShowLPWASSidebar"].ToString() == "false";

        // Cases follow ASTheme, so 0 is reports, 1 is manage and 2 is tools; any other value
        // leaves the sidebar uninitialized.
        switch (Theme) {
            case 0:
                sidebar.Initialize(lpwebfrontend.ReportsMenu, enableSidebar, hideSidebar);
                break;
            case 2:
                sidebar.Initialize(lpwebfrontend.ToolsMenu, enableSidebar, hideSidebar);
                break;
            case 1:
                sidebar.Initialize(lpwebfrontend.ManageMenu, enableSidebar, hideSidebar);
                break;
        }

        lpwebfrontend.PrepareJSWithClientIds(Page);
    }
}
