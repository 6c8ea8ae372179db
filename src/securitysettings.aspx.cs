/*
 * Shows and saves, for administrators only, the website activation settings: a list of restricted
 * IP addresses and a password. Page_Load takes the frontend object from session. It sends users
 * with no session username to the login page and non-administrators to Tools.aspx. On first load
 * it reads the configuration into the form through FillForm. The save button re-reads the
 * configuration, applies the edited IP list and any changed password, writes it back, and shows a
 * localized success or error message.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class frmSecuritySettings : System.Web.UI.Page
{
    private LPWASInterface.LPWebFrontend lpwebfrontend;
    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Created anew with each page instance, so it holds configuration only after ReadConfiguration
    /// has run in the current request.
    /// </summary>
    private LPWASInterface.SecuritySettings ssObj = new LPWASInterface.SecuritySettings();

    protected void Page_Load(object sender, EventArgs e)
    {
        lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];
        lblError.Visible = false;
        lblError.Text = "";
        lblInfo.Visible = false;
        lblInfo.Text = "";

        bool Login = true;
        try
        {
            // A missing Username session value throws here and lands in the generic catch below,
            // which also sends the user to the login page.
            if (Session["Username"].ToString() == "")
            {
                Server.Transfer("Login.aspx?timeout=true");
            }
            else if (!lpwebfrontend.userloggedin.getFieldByName("IsAdministrator").AsBoolean)
            {
                Login = false;
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Server.Transfer ends the request by throwing ThreadAbortException; rethrowing it
            // keeps the generic catch from treating that as a failure and transferring a second
            // time.
            throw;
        }
        catch (Exception)
        {
            Server.Transfer("Login.aspx?timeout=true");
        }

        log.Info("SecuritySettings.aspx");
        if (Login)
        {
            Master.Theme = 2;
            Session["ShowLPWASSidebar"] = "true";

            if (!IsPostBack)
            {
                if (ssObj.ReadConfiguration())
                {
                    FillForm();
                }
                else
                {
                    lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 426);
                    lblError.Visible = true;
                }
            }
        }
        else
        {
            log.Debug("Access Denied!");
            Server.Transfer("Tools.aspx?access=denied");
        }
    }

    private void FillForm()
    {
        FillLabels();
        FillTextBoxes();
    }

    private void FillLabels()
    {
        log.Debug("SecuSett.FillLabels called");

        lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
        lblSubHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 391);
        lblInformation.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 393);
   
        lbSave.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
        lbCancel.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);

        lblIPAdresses.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 392) + ":";
        lblPassword.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2) + ":";
    }

    private void FillTextBoxes()
    {
        log.Debug("SecuSett.FillTextBoxes called");

        tbIPAdresses.Text = ssObj.WebsiteActivation.RestrictedIPAddresses;
        // The stored password itself is never sent to the page: the hidden field holds the mask
        // when a password is stored and stays empty otherwise.
        hfTmp.Value = ssObj.WebsiteActivation.Password == "" ? "" : LPWASInterface.LPWebFrontend.PASSWORD_MASK;
    }

    private void Save()
    {
        log.Debug("SecuSett.Save called");

        // The stored password stays while its box shows the mask.
        ssObj.ReadConfiguration();
        string strIPs = tbIPAdresses.Text.Trim().Replace(" ", "").Replace(',', ';');
        ssObj.WebsiteActivation.RestrictedIPAddresses = strIPs;
        // Any other text, including an empty box, replaces the stored password.
        if (tbPassword.Text != LPWASInterface.LPWebFrontend.PASSWORD_MASK)
            ssObj.WebsiteActivation.Password = tbPassword.Text;

        if (ssObj.WriteConfiguration())
        {
            lblInfo.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 428);
            lblInfo.Visible = true;
            // Refilling shows the normalized IP list and sets the mask to match the password just
            // saved.
            FillTextBoxes();
        }
        else
        {
            lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 427);
            lblError.Visible = true;
        }
    }

    protected void lbSave_Click(object sender, EventArgs e)
    {
        log.Debug("SecuSett.Save called");
        Save();
    }

    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug("SecuSett.Cancel called");
        // Leaves without writing, so any edits on the form are dropped.
        Server.Transfer("Tools.aspx");
    }
}
