/*
 * Lets a user whose logged-in record has the Tools field set restart the web application.
 * Page_Load reads the frontend object and user name from session state. It transfers users without
 * a session to Login.aspx and users without Tools to Tools.aspx, and otherwise applies the tools
 * theme and localized texts. The restart button toggles a marker file in bin, queues an
 * application-domain unload and redirects to the login page.
 */
using log4net;
using LPWASInterface;
using MKLanguageCollection;
using PelteLin.NET;
using System;
using System.IO;
using System.Reflection;

public partial class RestartService : System.Web.UI.Page
{
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #region fields
    
    
    protected global::System.Web.UI.WebControls.Image imgHeader;
    
    protected global::System.Web.UI.WebControls.Label lblHeader;
    
    protected global::System.Web.UI.WebControls.Label lblInformation;
    
    protected global::System.Web.UI.WebControls.Button btnRestart;
    
    #endregion

    private LPWebFrontend lpwebfrontend;

    protected new System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    protected ASP.global_asax ApplicationInstance => ((ASP.global_asax)(this.Context.ApplicationInstance));
    public ASMaster Master
    {
        get
        { 
            return ((ASMaster)(base.Master));
        }
    }
    private void FillLabels()
    {
        log.Debug("RestartService.FillLabels called");
        this.lblHeader.Text = LanguageCollection.getTextForID(this.lpwebfrontend.Language,28); //(the number is the internal id of the label)
        this.lblInformation.Text = LanguageCollection.getTextForID(this.lpwebfrontend.Language, 299);
        this.btnRestart.Text = LanguageCollection.getTextForID(this.lpwebfrontend.Language, 298);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        this.lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
        // Only an explicit false Tools field denies access; a missing session leaves through the
        // transfer to Login.aspx instead.
        bool isAdmin = true;
        try {
            // A missing Username entry makes ToString throw, and the general catch below sends
            // that case to the login page too.
            if(Session["Username"].ToString() == "")
            {
                this.Server.Transfer("Login.aspx?timeout=true");
            }
            //Check the current user`s permission
            else if (((PelteLinObject)this.lpwebfrontend.userloggedin).getFieldByName("Tools").AsBoolean == false) {
                isAdmin = false;
            }
        } catch (System.Threading.ThreadAbortException) {
            // Server.Transfer ends the request by aborting the thread, so the abort is rethrown
            // rather than handled as a failure.
            throw;
        } catch (Exception) {
            this.Server.Transfer("Login.aspx?timeout=true");
        }
        
        log.Info("RestartService.aspx");
        if (isAdmin)
        {
            Master.Theme = (int)ASMaster.ASTheme.tools;
            Session["ShowLPWASSidebar"] = "true";
            // Texts are set on the first request only; postbacks restore them from view state.
            if (!IsPostBack) {
                FillLabels();
            }
        }
        else {
            log.Debug("Access Denied!");
            this.Server.Transfer("Tools.aspx?access=denied");
        }
    }

    protected void btnRestart_Click(object sender, EventArgs e)
    {
        log.Debug("RestartService.Restart called");
        string filepath = Server.MapPath(Request.ApplicationPath) + "\\bin\\lpwas.rs";
        // Toggling means every click changes the bin folder, even if a marker is left from an
        // earlier restart.
        if (File.Exists(filepath))
        {
            File.Delete(filepath);
        }else
        {
            // Disposing the returned stream at once releases the file handle.
            File.Create(filepath).Dispose();
        }
        // Mono's host watches only the *.dll files in bin, so the marker alone does not restart it:
        // the application is unloaded a second later, once this answer has gone out.
        System.Threading.ThreadPool.QueueUserWorkItem(state => { System.Threading.Thread.Sleep(1000); System.Web.HttpRuntime.UnloadAppDomain(); });

        Response.Redirect("Login.aspx");
    }

    protected void lbLogout_Click(object sender, EventArgs e)
    {
        log.Debug("RestartService.Logout called");
        // The session is abandoned before the transfer, so the old user's state is dropped when
        // this request ends.
        Session.Abandon();
        this.Server.Transfer("Login.aspx");
    }

}
