/*
 * Shows and edits the email settings for a logged-in user, keeping one EmailSetting object in
 * session across requests. Page_Load sends requests with an empty or missing username to the login
 * page, then gets or creates the session object. On the first request it loads localized label
 * texts and reads the stored configuration into the textboxes. Save copies the form into the
 * session object, checks the port and the repeated password, and writes the configuration only if
 * both checks pass. Cancel moves on to Tools.aspx.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LPWASInterface;
using MKLanguageCollection;

public partial class EmailSettings : System.Web.UI.Page
{
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    private LPWASInterface.LPWebFrontend lpwebfrontend;
    private LPWASInterface.EmailSetting esObj;
    protected void Page_Load(object sender, EventArgs e)
    {
        // The stored frontend supplies the Language that every text lookup on this page uses.
        lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];
        this.lblError.Visible = false;
        this.lblError.ForeColor = System.Drawing.Color.Red;
        this.lblError.Text = "";
        try
        {
            // A missing Username makes ToString throw, which the general catch below treats the
            // same as an empty name.
            if (Session["Username"].ToString() == "")
            {
                Server.Transfer("Login.aspx?timeout=true");
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Server.Transfer ends the request by throwing ThreadAbortException, so it is rethrown
            // here to keep the general catch from transferring a second time.
            throw;
        }
        catch (Exception)
        {
            Server.Transfer("Login.aspx?timeout=true");
        }
        log.Info("EmailSettings.aspx");
        
        this.Master.Theme = 2;
        Session["ShowLPWASSidebar"] = "true";
        // The instance is kept in session so that the object read on the first load is the same
        // one updated and written on later Save postbacks.
        if (Session["EmailSettings"] is LPWASInterface.EmailSetting)
        {
            esObj = Session["EmailSettings"] as LPWASInterface.EmailSetting;
        }
        else
        {
            esObj = new LPWASInterface.EmailSetting();
            Session.Add("EmailSettings", esObj);
        }
        if (!IsPostBack)
        {
            FillLabels();
            // If the read fails, error text 361 is shown and the textboxes stay empty.
            if (esObj.ReadConfiguration())
            {
                FillTextboxes();
            }
            else
            {
                this.lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 361);
                this.lblError.Visible = true;
            }
        }
    }

    
    /// <summary>
    /// fills the labels with the strings in the User's language
    /// </summary>
    private void FillLabels()
    {
        log.Debug("UsrSets.FillLabels called");
        this.lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
        this.lblSubHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 349);
        this.lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 350);
        this.lbSave.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
        this.lbCancel.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
        this.lblServer.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 494) + ":";
        this.lblPort.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 358) + ":";
        this.lblAccount.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 359) + ":";
        this.lblPassword.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 2) + ":";
        this.lblRepetition.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 25) + ":";
        this.lblSender.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 360) + ":";
    }

    private void FillTextboxes()
    {
        this.tbServer.Text = esObj.Server;
        // A port of zero or less counts as unset, and -1 is the value Save stores for an empty
        // box.
        if (esObj.Port > 0)
        {
            this.tbPort.Text = esObj.Port.ToString();
        }
        else
        {
            this.tbPort.Text = "";
        }
        this.tbAccount.Text = esObj.Account;
        this.tbPassword.Text = esObj.Password;
        // hfTmp holds the mask string when a password exists and is empty otherwise.
        this.hfTmp.Value = esObj.Password == "" ? "" : LPWebFrontend.PASSWORD_MASK;
        this.tbSender.Text = esObj.Sender;
    }

    protected void lbSave_Click(object sender, EventArgs e)
    {
        log.Debug("EmailSets.Cancel called");
        bool bWrite = true;
        esObj.Server = this.tbServer.Text;
        // A non-numeric entry such as "25a" makes Convert throw, which sets Port to -1 and blocks
        // the write, while the remaining fields are still copied.
        if (this.tbPort.Text != "")
        {
            try
            {
                esObj.Port = Convert.ToInt32(this.tbPort.Text);
            }
            catch (Exception)
            {
                this.lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", this.lblPort.Text.Replace(":", ""), LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
                this.lblError.Visible = true;
                esObj.Port = -1;
                bWrite = false;
            }
        }
        else
        {
            esObj.Port = -1;
        }
        esObj.Account = this.tbAccount.Text;
        // The password changes only when the entered text is neither the mask nor the current
        // value. It must then match the repetition, so "abc" against "abd" shows text 29 and
        // blocks the write.
        if (this.tbPassword.Text != LPWebFrontend.PASSWORD_MASK && esObj.Password != this.tbPassword.Text)
        {
            if (this.tbPassword.Text == this.tbRepetition.Text)
            {
                esObj.Password = this.tbPassword.Text;
            }
            else
            {
                this.lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 29);
                this.lblError.Visible = true;
                bWrite = false;
            }
        }
        esObj.Sender = this.tbSender.Text;
        // When bWrite is false nothing is saved, but the session object already holds the edited
        // values.
        if (bWrite)
        {
            if (esObj.WriteConfiguration())
            {
                this.lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 363);
                // The success message reuses the error label in green, and Page_Load resets the
                // label to red on every request.
                this.lblError.ForeColor = System.Drawing.Color.ForestGreen;
                this.lblError.Visible = true;
            }
            else
            {
                this.lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 362);
                this.lblError.Visible = true;
            }
        }
    }

    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug("EmailSets.Cancel called");
        // Leaves without writing, so edits kept from a failed save stay in the session object.
        Server.Transfer("Tools.aspx");
    }

}
