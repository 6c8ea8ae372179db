/*
 * Shows the tools menu to a logged-in user, writes per-user info-box XML files for an AJAX client,
 * and sends the log or the newest backup as a download. Page_Load loads the session's
 * LPWebFrontend into a field that the helpers read for language, user and menu, and sends the user
 * to the login page when Session["Username"] is empty or missing. On the first request it runs the
 * "action" query parameter through LogFile or Backup, then fills the menu table and header.
 * XML4Link sets the same field itself before it calls CreateXML.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using PelteLin.NET;
using BrimeVik;
using MKLanguageCollection;
using LPWASInterface;
using AjaxPro;



public partial class Tools : System.Web.UI.Page
{
    
    /// <summary>
    /// Logger named after the declaring type, Tools.
    /// </summary>
    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Taken from Session["LPWebFrontend"]; it must be set before any helper runs, because every
    /// helper dereferences it.
    /// </summary>
    private LPWebFrontend lpwebfrontend;

    /// <summary>
    /// Counts FillTable calls on this page instance; menu rows are added only while it is still 0.
    /// </summary>
    private Int32 iReqCount;


    /// <summary>
    /// Maps the link name to a header text ID and a detail text ID, writes them into
    /// Username_link.xml under pagecontent/InfoBox, and returns that file's relative path. For
    /// example, "RestartService" for user u1 writes texts 298 and 299 and returns
    /// "pagecontent/InfoBox/u1_RestartService.xml".
    /// </summary>
    private String CreateXML(String link)
    {
        log.Debug("Tools.CreateXML called");

        Int32 iLine1 = 0, iLine2 = 0;

        switch (link)
        {
            case "UserSettings":
                iLine1 = 82; 
                iLine2 = 151;
                break;
            case "ManuallyRequests":
                iLine1 = 257;
                iLine2 = 259;
                break;
            case "ManuallyActivation":
                iLine1 = 276;
                iLine2 = 278;
                break;
            case "Import":
                iLine1 = 9;
                iLine2 = 263;
                break;
            case "ManageUsers":
                iLine1 = 221;
                iLine2 = 270;
                break;
            case "RestartService":
                iLine1 = 298;
                iLine2 = 299;
                break;
            case "Logfile":
                iLine1 = 302;
                iLine2 = 270;
                break;
            // Unknown names write no file; XML4Link also returns "" on any exception, so an empty
            // result covers both cases.
            default:
                return "";
        }
        

        String strPath = lpwebfrontend.ApplicationPath + "/pagecontent/InfoBox/";

        String returnPath = "pagecontent/InfoBox/";

        // Same file name twice: the mapped physical path is used for writing, and the relative
        // path is handed back to the client.
        strPath = Server.MapPath(strPath) + lpwebfrontend.userloggedin.getFieldByName("Username").AsString + "_" + link + ".xml";
        returnPath = returnPath + lpwebfrontend.userloggedin.getFieldByName("Username").AsString + "_" + link + ".xml";

        // Passing false overwrites any earlier file for this user and link.
        System.IO.StreamWriter f = new System.IO.StreamWriter(strPath, false);
        f.Write("<?xml version='1.0' encoding='utf-8' ?>");
        f.WriteLine("<InfoBoxes>");
        f.WriteLine("<InfoBox>");
        f.WriteLine("<table id='InfoBoxTable'>");
        f.WriteLine("<tbody>");

        f.WriteLine("<tr><td id='InfoBoxHeader'>" + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, iLine1) 
            + "</td><td><img id='closex' src='pagecontent/InfoBox/InfoBoxClose.gif'/></td></tr>");
        f.WriteLine("<tr><td colspan='2' id='InfoBoxDetail'>" + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, iLine2) + "</td></tr>");
        f.WriteLine("<tr><td> </td></tr>");


        f.WriteLine("</tbody>");
        f.WriteLine("</table>");
        f.WriteLine("</InfoBox>");
        f.WriteLine("</InfoBoxes>");
        f.Close();

        return returnPath;
    }

    /// <summary>
    /// AjaxPro exposes this to client script; ReadWrite session access is requested so Session can
    /// be read here.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public String XML4Link(String link)
    {
        try
        {
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

            return CreateXML(link);
        }
        catch (Exception e)
        {
            log.Error("Error while creating the xml file: ", e);
            return "";
        }
    }

    private void FillLabels()
    {
        log.Debug("Tools.FillLabels called");
        lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
    }

    private void FillTable()
    {
        // A second call on the same instance adds no rows, so the menu is not duplicated.
        if (iReqCount == 0)
        {
            LPWASMenuItems items = lpwebfrontend.ToolsMenu;
            for (int i = 0; i < items.Count; i++)
            {
                LPWASMenuItem menuitem = items.Get(i);
                HtmlTableRow tr = new HtmlTableRow();
                HtmlTableCell td0 = new HtmlTableCell("td");
                td0.InnerHtml = "&nbsp;";
                tr.Cells.Add(td0);

                HtmlTableCell td1 = new HtmlTableCell("td");
                HyperLink hl = new HyperLink();
                hl.Text = menuitem.Text;
                hl.NavigateUrl = menuitem.Url;
                hl.Target = menuitem.Target;
                td1.Controls.Add(hl);
                tr.Cells.Add(td1);

                HtmlTableCell td2 = new HtmlTableCell("td");
                Label lbl = new Label();
                lbl.Text = menuitem.Description;
                td2.Controls.Add(lbl);
                tr.Cells.Add(td2);

                tblTools.Rows.Add(tr);
            }
        }
        iReqCount++;
    }

    #region Events


    protected void Page_Load(object sender, EventArgs e)
    {
        // Registers this type so AjaxPro emits the client proxy for XML4Link.
        AjaxPro.Utility.RegisterTypeForAjax(typeof(Tools));

        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

        lblError.Visible = false; lblError.Text = "";
        // A missing session key throws, and that is also treated as a timeout.
        // ThreadAbortException is rethrown because Server.Transfer ends the request that way, and
        // the general handler would otherwise transfer a second time.
        try { if (Session["Username"].ToString() == "") { Server.Transfer("Login.aspx?timeout=true"); } }
        catch (System.Threading.ThreadAbortException) { throw; }
        catch (Exception) { Server.Transfer("Login.aspx?timeout=true"); }

        log.Info("Tools.aspx");
        // access=denied shows language text 228 as the error.
        if (Request.Params["access"] == "denied")
        {
            lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 228);
            lblError.Visible = true;
        }

        Master.Theme = 2;
        Session["ShowLPWASSidebar"] = "false";

        if (!IsPostBack)
        {
            if (Request.Params["action"] != null) // this happens, when someone clicks on "Download Log" in Tools.aspx
            {
                if (Request.Params["action"] == "logfile") { LogFile(); }

                else if (Request.Params["action"] == "backup") { Backup(); }
            }

            FillTable();
            FillLabels();
        }
        else
        {
            // Set to "cleanup" by the client after a download and posted back; it is cleared first
            // so the delete runs only once.
            if (hfAction.Value == "cleanup") // this happens, when the a file download has been completed (user clicked save or open on the file)
            {
                hfAction.Value = "";

                try { if (System.IO.File.Exists(Server.MapPath("") + "\\lpwslfdwn.txt")) { System.IO.File.Delete(Server.MapPath("") + "\\lpwslfdwn.txt"); } }
                catch (Exception ex) { log.Error("Tools: ", ex); }
            }
        }
    }

    protected void lbLogout_Click(object sender, System.EventArgs e)
    {
        log.Debug("Tools.Logout called");
        Session.Abandon();
        Response.Redirect("Login.aspx");
    }

    #endregion

    /// <summary>
    /// Copies logs/lpws.log over the fixed file lpwslfdwn.txt in the application root, then
    /// redirects the browser to it. A failed copy is only logged, and the redirect still happens.
    /// Without a source log nothing is sent and the page renders normally.
    /// </summary>
    private void LogFile()
    {
        // create logfilecopy
        String src = Server.MapPath("logs") + "\\lpws.log";
        String file = Server.MapPath("") + "\\lpwslfdwn.txt";

        if (System.IO.File.Exists(src))
        {
            try { System.IO.File.Copy(src, file, true); }
            catch (Exception ex) { log.Error("Tools: ", ex); }

            Response.ContentType = "download";
            Response.Redirect("lpwslfdwn.txt");
        }
    }

    /// <summary>
    /// Picks the .bak file with the latest LastWriteTime in the BackupPath folder and redirects to
    /// the BackupURL setting plus its name, with backslashes turned into slashes. For example,
    /// a.bak (older) and b.bak (newer) redirect to BackupURL + "b.bak". With no .bak files nothing
    /// happens.
    /// </summary>
    private void Backup()
    {
        string source = SWUtil.fitPath(System.Configuration.ConfigurationManager.AppSettings["BackupPath"]);
        string downloadPath = SWUtil.fitPath(System.Configuration.ConfigurationManager.AppSettings["BackupURL"]);
        downloadPath = downloadPath.Replace("\\", "/");   
        
        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(source);

        System.IO.FileInfo[] fileList = di.GetFiles("*.bak");


        System.IO.FileInfo newestFile = null;
        foreach (System.IO.FileInfo fileInfo in fileList)
        {
            // The first file seeds the comparison. Only a strictly later time replaces it, so ties
            // keep the earlier-listed file.
            if (newestFile == null)
            {
                newestFile = fileInfo;
            }

            if (fileInfo.LastWriteTime > newestFile.LastWriteTime)
            {
                newestFile = fileInfo;
            }

        }
        if (newestFile != null)
        {
            log.Debug("Download the latest backup file: " + downloadPath + newestFile.Name);
            Response.ContentType = "application/bak";
            Response.Redirect(downloadPath + newestFile.Name);
        }
    }



}
