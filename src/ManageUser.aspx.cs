/*
 * Creates or edits one user record, resets its password, deletes it and assigns it projects, for
 * callers whose logged-in user has the IsAdministrator flag. Page_Load checks the session,
 * resolves the edited user into lpwebfrontend.user4settings through the UserId setter, fills
 * labels, inputs and dropdowns on the first request, and then acts on hidden-field flags for
 * delete, reset and project reload. SaveUser writes the inputs either into a new LPWASUser or into
 * user4settings, and runs only when CheckRequired and CheckUsername both pass. The session-held
 * LPWebFrontend and SJDBProperty are the state all of this shares. The AjaxPro methods load both
 * from Session themselves rather than relying on Page_Load.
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
using System.Reflection;
using PelteLin.NET;

public partial class ManageUser : System.Web.UI.Page
{
    /// <summary>
    /// GetCurrentMethod().DeclaringType resolves to ManageUser, so the logger is named after this
    /// class.
    /// </summary>
    private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Backing field for UserId. "-1" marks a new user. The initial "" makes FillTextBoxes do
    /// nothing until an id has been set.
    /// </summary>
    private string sUserID = "";

    /// <summary>
    /// Per-session front-end object taken from Session on each request. user4settings on it holds
    /// the user being edited, and userloggedin holds the caller.
    /// </summary>
    private LPWASInterface.LPWebFrontend lpwebfrontend;
    /// <summary>
    /// Database handle kept in Session["dbp"] and built once per session from the AS3 connection
    /// string, so the page and the Ajax methods use the same instance.
    /// </summary>
    private SJDBProperty dbp;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Registers this class with AjaxPro so client script can call the methods marked
        // AjaxMethod below.
        AjaxPro.Utility.RegisterTypeForAjax(typeof(ManageUser));
        lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];
        lblError.Visible = false;
        lblInfo.Visible = false;
        lblError.Text = "";
        bool acessGranted = true;
        try
        {
            // A missing Username entry makes ToString throw a NullReferenceException, which the
            // general catch below also sends to the login page.
            if (Session["Username"].ToString() == "")
            {
                Server.Transfer("Login.aspx?timeout=true");
            }
            else
            {
                // Only the logged-in user's own IsAdministrator flag decides access. The denial
                // itself is handled further down, outside the try.
                if (!lpwebfrontend.userloggedin.getFieldByName("IsAdministrator").AsBoolean)
                {
                    acessGranted = false;
                 }
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Server.Transfer ends the request by throwing ThreadAbortException. It is rethrown
            // here so the general catch does not treat a successful transfer as an error and
            // transfer a second time.
            throw;
        }
        catch (Exception)
        {
            Server.Transfer("Login.aspx?timeout=true");
        }

        log.Info("ManageUser.aspx");
        if (acessGranted)
        {
            Master.Theme = 2;
            Session["ShowLPWASSidebar"] = "true";

            dbp = Session["dbp"] as SJDBProperty;
            if (dbp == null)
            {
                dbp = new SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                Session["dbp"] = dbp;
            }

            // The inputs are filled only on the first request. Postbacks keep what the user typed,
            // and only the user id is restored from the hidden field.
            if (!IsPostBack)
            {
                if (Request.Params["option"] == "new")
                {
                    // The field is assigned directly, not through the setter, so no lookup runs
                    // for the new-user marker. user4settings is cleared so later code sees no
                    // edited user.
                    sUserID = "-1";
                    lblProjects.Visible = false;
                    lbProjects.Visible = false;
                    lpwebfrontend.user4settings = null;
                }
                else
                {
                    this.UserId = Request.Params["MKWebRF_idUser"];
                }
                // hfUserId must be set before FillLabels, which reads it to choose the sub-header
                // text. Its value carries the id across postbacks.
                hfUserId.Value = this.UserId;
                hfPageCount.Value = Request.Params["PI"];

                this.FillLabels();
                this.FillTextBoxes();
                this.FillCombos();
            }
            else
            {
                // Goes through the setter, so user4settings is looked up again from Users on every
                // postback and the link URLs are rebuilt.
                this.UserId = hfUserId.Value;
            }

            // The project list controls stay hidden for a new user and for an administrator, and
            // are shown only for an existing non-administrator.
            if (lpwebfrontend.user4settings == null || lpwebfrontend.user4settings.getFieldByName("IsAdministrator").AsBoolean)
            {
                lblProjects.Visible = false;
                lbProjects.Visible = false;
            }
            else
            {
                lblProjects.Visible = true;
                lbProjects.Visible = true;
            }

            if (UserId == "-1")
            {
                chkActive.Checked = true;
                lbResetPassword.Visible = false;
                imgResetPassword.Visible = false;
                TableLinks.Visible = false;
            }
            else
            {
                TableLinks.Visible = true;
            }


            // The hidden flags are cleared before the action runs, so a later postback does not
            // repeat a delete or reset.
            if (hfDoDelete.Value == "true")
            {
                hfDoDelete.Value = "";
                DeleteUser();
            }

            if (hfDoReset.Value == "true")
            {
                hfDoReset.Value = "";
                this.ResetPassword();
            }

            // Unlike the two flags above, this one is not cleared here, so the dropdowns are
            // refilled on each request while it stays "true".
            if (hfReloadProjects.Value == "true")
            {
                this.FillCombos();
            }

            // The "no projects assigned" label is hidden when the edited user has at least one
            // project or is an administrator. It is shown when there is no edited user, for
            // example a new one.
            if (lpwebfrontend.user4settings != null &&
                (lpwebfrontend.user4settings.Projects.Count > 0 || lpwebfrontend.user4settings.getFieldByName("IsAdministrator").AsBoolean))
            {
                lblNoProjectsAssigned.Visible = false;
            }
            else
            {
                lblNoProjectsAssigned.Visible = true;
            }
        }
        else
        {
            log.Debug("Access Denied!");
            Server.Transfer("Tools.aspx?access=denied");
        }
    }

    /// <summary>
    /// Uses the edited user from user4settings, or looks the user up by the hidden id when there is
    /// none. All project assignments are marked deleted and stored first, then State is set to 2
    /// and the user record is stored. If storing the projects fails, the user record is never
    /// written. Any failure puts a delete error naming the user from the text boxes in lblError.
    /// </summary>
    private void DeleteUser()
    {
        try
        {
            dbp.open("", "");
            LPWASInterface.LPWASUser b;
            if (lpwebfrontend.user4settings == null)
            {
                b = lpwebfrontend.Users.GetByID(hfUserId.Value);
            }
            else
            {
                b = lpwebfrontend.user4settings;
            }
            b.Projects.setAllDel();
            if (!b.Projects.storeCollInDB(dbp)) { throw new Exception("Store in db failed!");}
            
            b.State = 2;

            if (!b.storeInRecord(dbp)) { throw new Exception("Store in db failed!");}
        }
        catch (Exception e)
        {
            log.Error("Error while deleting user: ", e);
            lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "delete.failed",
                this.tbFirstName.Text, this.tbLastName.Text, this.tbUsername.Text);
            lblError.Visible = true;
        }
        finally
        {
            // Closes the handle only if open() succeeded, so a failure while opening does not
            // cause a second error here.
            if (dbp.Open)
            {
                dbp.close();
            }
        }

        // The transfer sits outside the try, so its ThreadAbortException is not caught as a delete
        // failure. On failure the page stays with lblError shown.
        if (!lblError.Visible)
        {
            Server.Transfer("ManageUsers.aspx");
        }
    }

    /// <summary>
    /// The &amp;&amp; means CheckUsername, which queries the database, runs only when every
    /// required field is filled. A new user ("-1") gets a fresh LPWASUser with fixed display
    /// defaults. An existing user is updated in place through user4settings. Both paths then refill
    /// the combos.
    /// </summary>
    private void SaveUser()
    {
        bool b;
        bool b2;

        if (this.CheckRequired() && this.CheckUsername())
        {
            if (this.UserId == "-1")
            {
                log.Debug("MngUsr.Save new LPWASUser");
                LPWASInterface.LPWASUser usr = new LPWASInterface.LPWASUser();
                // initObject ties the new record to the Users collection before any field is set.
                usr.initObject(lpwebfrontend.Users);

                usr.getFieldByName("Alias").AsString = this.tbAlias.Text;
                usr.getFieldByName("Email").AsString = this.tbEmail.Text;
                usr.getFieldByName("Firstname").AsString = this.tbFirstName.Text;
                usr.getFieldByName("Lastname").AsString = this.tbLastName.Text;
                usr.getFieldByName("Username").AsString = this.tbUsername.Text;
                usr.getFieldByName("Language").AsString = this.ddlLanguages.SelectedValue;
                usr.getFieldByName("IsActive").AsBoolean = this.chkActive.Checked;
                usr.getFieldByName("IsAdministrator").AsBoolean = this.chkAdminUser.Checked;
                usr.getFieldByName("ViewAndModify").AsBoolean = this.chkViewAndModify.Checked;
                usr.getFieldByName("Tools").AsBoolean = this.chkCanTools.Checked;
                usr.getFieldByName("CreateKeys").AsBoolean = this.chkCreateKeys.Checked;
                usr.getFieldByName("Reports").AsBoolean = this.chkReports.Checked;
                usr.getFieldByName("DefaultProject").AsString = this.ddlDefaultProject.SelectedValue;
                usr.getFieldByName("GridFontSize").AsString = "10pt";
                usr.getFieldByName("GridRowCount").AsInteger = 50;
                usr.getFieldByName("DisplayFieldsWASRequest").AsString = "100;38;45;47;97;46;85;68;69;39;493;496";
                usr.getFieldByName("DisplayFieldsWASActivation").AsString = "39;35;37;36;46;85;70;89";
                usr.getFieldByName("DateFormat").AsString = "DD/MM/YYYY";

                if (usr.storeInRecord(dbp))
                {
                    this.lblInfo.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 241);
                    this.lblInfo.Visible = true;
                    // After a successful store the Users collection on the front end is set to
                    // null.
                    lpwebfrontend.Users = null;
                }
                else
                {
                    this.lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
                    this.lblError.Visible = true;
                }
                // This assignment runs whether or not the store succeeded. The UserId setter on
                // the next line then replaces user4settings with the result of Users.GetByID for
                // the new idUser.
                lpwebfrontend.user4settings = usr;
                this.UserId = usr.getFieldByName("idUser").AsString;
                hfUserId.Value = this.UserId;

                // The saved user now has an id, so the project controls and the links table are
                // shown, and the text boxes are refilled from user4settings.
                lblProjects.Visible = true;
                lbProjects.Visible = true;

                this.FillTextBoxes();
                this.TableLinks.Visible = true;
            }
            else
            {
                b = false;
                b2  = false;
                log.Debug("MngUsr.Save existing LPWASUser");

                lpwebfrontend.user4settings.getFieldByName("Alias").AsString = this.tbAlias.Text;
                lpwebfrontend.user4settings.getFieldByName("Email").AsString = this.tbEmail.Text;
                lpwebfrontend.user4settings.getFieldByName("Firstname").AsString = this.tbFirstName.Text;
                lpwebfrontend.user4settings.getFieldByName("Lastname").AsString = this.tbLastName.Text;
                lpwebfrontend.user4settings.getFieldByName("Username").AsString = this.tbUsername.Text;

                // Both change flags must be computed before the assignments below overwrite the
                // stored values. b records a language change, and b2 records a change in any of
                // the six permission checkboxes.
                b = lpwebfrontend.user4settings.getFieldByName("Language").AsString != this.ddlLanguages.SelectedValue;
                lpwebfrontend.user4settings.getFieldByName("Language").AsString = this.ddlLanguages.SelectedValue;
                b2 = lpwebfrontend.user4settings.getFieldByName("IsActive").AsBoolean != this.chkActive.Checked
                    || lpwebfrontend.user4settings.getFieldByName("IsAdministrator").AsBoolean != this.chkAdminUser.Checked
                    || lpwebfrontend.user4settings.getFieldByName("ViewAndModify").AsBoolean != this.chkViewAndModify.Checked
                    || lpwebfrontend.user4settings.getFieldByName("Tools").AsBoolean != this.chkCanTools.Checked
                    || lpwebfrontend.user4settings.getFieldByName("CreateKeys").AsBoolean != this.chkCreateKeys.Checked
                    || lpwebfrontend.user4settings.getFieldByName("Reports").AsBoolean != this.chkReports.Checked;

                lpwebfrontend.user4settings.getFieldByName("IsActive").AsBoolean = this.chkActive.Checked;
                lpwebfrontend.user4settings.getFieldByName("IsAdministrator").AsBoolean = this.chkAdminUser.Checked;
                lpwebfrontend.user4settings.getFieldByName("ViewAndModify").AsBoolean = this.chkViewAndModify.Checked;
                lpwebfrontend.user4settings.getFieldByName("Tools").AsBoolean = this.chkCanTools.Checked;
                lpwebfrontend.user4settings.getFieldByName("CreateKeys").AsBoolean = this.chkCreateKeys.Checked;
                lpwebfrontend.user4settings.getFieldByName("Reports").AsBoolean = this.chkReports.Checked;
                lpwebfrontend.user4settings.getFieldByName("DefaultProject").AsString = this.ddlDefaultProject.SelectedValue;

                // DateFormat is defaulted only when it is empty, so an existing user's choice is
                // kept.
                if (string.IsNullOrEmpty(lpwebfrontend.user4settings.getFieldByName("DateFormat").AsString))
                {
                    lpwebfrontend.user4settings.getFieldByName("DateFormat").AsString = "DD/MM/YYYY";
                }

                if (lpwebfrontend.user4settings.storeInRecord(dbp))
                {
                    this.lblInfo.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 241);
                    this.lblInfo.Visible = true;
                    lpwebfrontend.Users = null;
                }
                else
                {
                    this.lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
                    this.lblError.Visible = true;
                }

                if (b || b2 )
                {
                    // The menus, labels and text boxes are rebuilt only when administrators edit
                    // their own record and the language or a permission changed. For example,
                    // unticking Reports on one's own account reloads the menus.
                    if (lpwebfrontend.user4settings.getFieldByName("idUser").AsString ==
                        lpwebfrontend.userloggedin.getFieldByName("idUser").AsString)
                    {
                        lpwebfrontend.ReloadMenues();
                        this.FillLabels();
                        this.FillTextBoxes();
                    }
                }
            }

            this.FillCombos();  
        }
    }

    /// <summary>
    /// Checks all four fields without stopping at the first failure. Each failure overwrites
    /// lblError.Text, so only the last failing field's message is shown. If alias and email are
    /// both empty, the email message (text 45) wins.
    /// </summary>
    private bool CheckRequired()
    {
        log.Debug("MngUsr.CheckRequired called");

        bool bReturnValue = true;

        if (LPWASInterface.LPWebFrontend.ValidateString(this.tbAlias.Text) == "")
        {
            this.lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field",
                MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 224));
            this.lblError.Visible = true;
            bReturnValue = false;
        }

        if (LPWASInterface.LPWebFrontend.ValidateString(this.tbLastName.Text) == "")
        {
            this.lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field",
                MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 194));
            this.lblError.Visible = true;
            bReturnValue = false;
        }

        if (LPWASInterface.LPWebFrontend.ValidateString(this.tbUsername.Text) == "")
        {
            this.lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field",
                MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 1));
            this.lblError.Visible = true;
            bReturnValue = false;
        }

        if (LPWASInterface.LPWebFrontend.ValidateString(this.tbEmail.Text) == "")
        {
            this.lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field",
                MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 45));
            this.lblError.Visible = true;
            bReturnValue = false;
        }

        return bReturnValue;
    }

    /// <summary>
    /// Excluding the edited id lets an existing user keep their own name. A new user passes "-1",
    /// so any row with the same name counts as a clash. The username is passed through
    /// ValidateString first, as in CheckRequired.
    /// </summary>
    private bool CheckUsername()
    {
        log.Debug("MngUsr.CheckUsername called");

        bool bReturnValue = true;
        SqlConnection as3conn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);

        SqlDataAdapter accountAdapter = new SqlDataAdapter("SELECT * FROM tblUser WHERE Username=@Username"
             + " AND idUser!=@idUser", as3conn);
        accountAdapter.SelectCommand.Parameters.AddWithValue("@Username", LPWASInterface.LPWebFrontend.ValidateString(this.tbUsername.Text));
        accountAdapter.SelectCommand.Parameters.AddWithValue("@idUser", this.UserId);
        DataSet ds = new DataSet();

        accountAdapter.Fill(ds);

        // Only the existence of a matching row matters. Any row count above zero rejects the save
        // with text 237.
        if (ds.Tables[0].Rows.Count > 0)
        {
            this.lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 237);
            this.lblError.Visible = true;
            bReturnValue = false;
        }

        return bReturnValue;
    }

    /// <summary>
    /// Sets ChangePassword to 1 and empties Password for the edited id in one parameterised UPDATE.
    /// The result goes to lblInfo (text 67) on success and lblError (text 229) on an exception.
    /// </summary>
    private void ResetPassword()
    {
        log.Debug("MngUsr.ResetPassword called");

        string conString = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
        SqlConnection as3conn = new SqlConnection(conString);

        try
        {
            string query = "UPDATE tblUser set ChangePassword = 1, Password='' WHERE idUser=@idUser";

            SqlCommand accountCommand = new SqlCommand(query, as3conn);
            accountCommand.Parameters.AddWithValue("@idUser", this.UserId);

            as3conn.Open();
            accountCommand.ExecuteNonQuery();
            this.lblInfo.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 67);
            this.lblInfo.Visible = true;
        }
        catch (Exception ex)
        {
            log.Error("Error while reseting password: ", ex);
            this.lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 229);
            this.lblError.Visible = true;
        }
        finally 
        {
            // Runs on both paths. Close on a connection that never opened does not throw, so an
            // Open failure is still reported only through the catch.
            as3conn.Close();         
        }
    }

    private void FillLabels()
    {
        log.Debug("MngUsr.FillLabels called");

        this.lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
        this.hlChangePassword.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 10);
        this.hlCustomizeViewAndModifyScreen.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 84);
        this.hlUserSettings2.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 82);
        this.lblActive.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 105) + ":";
        this.lblAdminUser.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 225) + ":";
        this.lblAlias.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 224) + ":";
        this.lblCanTools.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 28) + ":";
        this.lblEMail.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 45) + ":";
        this.lblFirstName.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 193) + ":";
        this.lblLanguage.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 206) + ":";
        this.lblLastLogin.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 226) + ":";
        this.lblLastName.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 194) + ":";
        this.lblUsername.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 1) + ":";
        this.lblViewAndModify.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 26) + ":";
        this.lblCreateKeys.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 336) + ":";
        this.lblReports.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 343) + ":";

        this.lblInformation.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 227) + ":";
        // hfUserId has to be set before this call. "-1" selects the new-user sub-header (223), and
        // any other value selects 272.
        if (this.hfUserId.Value == "-1")
        {
            this.lblSubHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 223);
        }
        else
        {
            this.lblSubHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 272);
        }
        this.lblReqInfo.Text = " = " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 11);
        this.lbSave.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
        this.lbDelete.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 236);
        this.lbCancel.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
        this.lbResetPassword.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 230);

        lblDefaultProject.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 364);
        lblProjects.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 469);
        lbProjects.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 470);
        hfProjectError.Value = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 471);
        lblNoProjectsAssigned.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 482);
    }

    private void FillTextBoxes()
    {
        log.Debug("MngUsr.FillTextBoxes called");

        // An empty UserId skips everything. "-1" resets the inputs to new-user defaults, and any
        // other id copies the fields of user4settings into them.
        if (UserId != "")
        {
            string sAnswer;
            if (UserId == "-1")
            {
                this.tbAlias.Text = "";
                this.tbEmail.Text = "";
                this.tbFirstName.Text = "";
                this.lblLastLoginTxt.Text = "";
                this.tbLastName.Text = "";
                this.tbUsername.Text = "";
                ddlLanguages.SelectedIndex = 0;
                chkActive.Checked = true;
                chkAdminUser.Checked = false;
                chkViewAndModify.Checked = false;
                chkCanTools.Checked = false;
                chkCreateKeys.Checked = false;
                chkReports.Checked = false;


                // For a new user, "(1)" becomes a space plus text 223. "(2)" is removed, and
                // "((3))" is removed together with its outer parentheses.
                sAnswer = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 234);
                sAnswer = sAnswer.Replace("(1)", " " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 223));
                sAnswer = sAnswer.Replace("(2)", "");
                sAnswer = sAnswer.Replace("((3))", "");
                this.hfDeleteQuestion.Value = sAnswer;
            }
            else
            {
                this.tbAlias.Text = lpwebfrontend.user4settings.getFieldByName("Alias").AsString;
                this.tbEmail.Text = lpwebfrontend.user4settings.getFieldByName("Email").AsString;
                this.tbFirstName.Text = lpwebfrontend.user4settings.getFieldByName("Firstname").AsString;
                this.lblLastLoginTxt.Text = lpwebfrontend.user4settings.getFieldByName("Lastlogin").AsString;
                this.tbLastName.Text = lpwebfrontend.user4settings.getFieldByName("Lastname").AsString;
                this.tbUsername.Text = lpwebfrontend.user4settings.getFieldByName("Username").AsString;

                

                // Setting SelectedValue can fail when the stored language is not in the list. The
                // error is logged, the page carries on, and FillCombos tries the same selection
                // again.
                try
                {
                    ddlLanguages.SelectedValue = lpwebfrontend.user4settings.getFieldByName("Language").AsString;
                }
                catch (Exception ex)
                {
                    log.Error("error while selecting language: ", ex);
                }

                chkActive.Checked = lpwebfrontend.user4settings.getFieldByName("IsActive").AsBoolean;
                chkAdminUser.Checked = lpwebfrontend.user4settings.getFieldByName("IsAdministrator").AsBoolean;
                chkViewAndModify.Checked = lpwebfrontend.user4settings.getFieldByName("ViewAndModify").AsBoolean;
                chkCanTools.Checked = lpwebfrontend.user4settings.getFieldByName("Tools").AsBoolean;
                chkCreateKeys.Checked = lpwebfrontend.user4settings.getFieldByName("CreateKeys").AsBoolean;
                chkReports.Checked = lpwebfrontend.user4settings.getFieldByName("Reports").AsBoolean;


                sAnswer = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 234);
                // The space before the first name is added only when it is not empty, so an empty
                // first name does not leave a double space. With first name "A", "(1)" becomes "
                // A". Where the template has "((3))", replacing "(3)" leaves the username in
                // parentheses.
                if (this.tbFirstName.Text != "")
                {
                    sAnswer = sAnswer.Replace("(1)", " " + this.tbFirstName.Text);
                }
                else
                {
                    sAnswer = sAnswer.Replace("(1)", "");
                }
                sAnswer = sAnswer.Replace("(2)", this.tbLastName.Text);
                sAnswer = sAnswer.Replace("(3)", this.tbUsername.Text);
                this.hfDeleteQuestion.Value = sAnswer;

                // Text 233 is filled with the same name pattern as the delete question and kept in
                // hfResetQuestion.
                sAnswer = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 233);
                if (this.tbFirstName.Text != "")
                {
                    sAnswer = sAnswer.Replace("(1)", " " + this.tbFirstName.Text);
                }
                else
                {
                    sAnswer = sAnswer.Replace("(1)", "");
                }
                sAnswer = sAnswer.Replace("(2)", this.tbLastName.Text);
                sAnswer = sAnswer.Replace("(3)", this.tbUsername.Text);
                this.hfResetQuestion.Value = sAnswer;
            }
        }
    }

    /// <summary>
    /// The language list is rebuilt from LanguageCollection, with TagName as the value and Name as
    /// the text. Then the edited user's language is selected.
    /// </summary>
    private void FillCombos()
    {
        this.ddlLanguages.Items.Clear();
        ListItem lang;

        for (int i = 0; i < MKLanguageCollection.LanguageCollection.Languages.Count; i++)
        {
            lang = new ListItem();
            lang.Value = MKLanguageCollection.LanguageCollection.Languages[i].TagName;
            lang.Text = MKLanguageCollection.LanguageCollection.Languages[i].Name;
            this.ddlLanguages.Items.Add(lang);
        }

        try
        {
            // Fails when user4settings is null, as for a new user, or when the value is not in the
            // list. Either way the error is swallowed and the first language stays selected.
            ddlLanguages.SelectedValue = lpwebfrontend.user4settings.getFieldByName("Language").AsString;
        }
        catch (Exception)
        { }

        //project dropdown
        if (UserId != "-1")
        {
            // The project dropdown is filled only for an existing user. Index 0 is selected first,
            // so a missing or unknown DefaultProject leaves the first entry chosen.
            lpwebfrontend.FillProjectCombo(this.ddlDefaultProject, true, false, false, lpwebfrontend.user4settings);
            ddlDefaultProject.SelectedIndex = 0;

            try
            {
                ddlDefaultProject.SelectedValue = lpwebfrontend.user4settings.getFieldByName("DefaultProject").AsString;
            }
            catch (Exception)
            { }
        }
    }

    /// <summary>
    /// The setter does more than store the id. It looks up user4settings from Users and points the
    /// three management links at the same id. Assigning UserId therefore replaces the edited user.
    /// </summary>
    private string UserId
    {
        get
        {
            return sUserID;
        }
        set
        {
            sUserID = value;
            lpwebfrontend.user4settings = lpwebfrontend.Users.GetByID(sUserID);
            this.hlUserSettings2.NavigateUrl = "UserSettings.aspx?action=manage&idUser=" + sUserID;
            this.hlCustomizeViewAndModifyScreen.NavigateUrl = "DisplayFields.aspx?action=manage&idUser=" + sUserID;
            this.hlChangePassword.NavigateUrl = "ChangePassword.aspx?action=manage&idUser=" + sUserID;
           
        }
    }

    protected void lbSave_Click(object sender, EventArgs e)
    {
        log.Debug("MngUsr.Save called");
        this.SaveUser();
    }

    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug("MngUsr.Cancel called");
        // Returns to the user list with the page index PI that was kept in hfPageCount on the
        // first load.
        Server.Transfer("ManageUsers.aspx?PI=" + hfPageCount.Value);
    }

    protected void lbDelete_Click(object sender, EventArgs e)
    {
        log.Debug("MngUsr.Delete called");


    }

    protected void lbResetPassword_Click(object sender, EventArgs e)
    {
        log.Debug("MngUsr.ResetPassword called");

    }

    protected void lbLogout_Click(object sender, EventArgs e)
    {
        log.Debug("MngUsr.Logout called");
        // The session is abandoned before the transfer, so the login page starts without the old
        // front-end object.
        Session.Abandon();
        Server.Transfer("Login.aspx");
    }

    #region AJAX-REQUEST-METHODS
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
	public void PrepareMultipleSelection(string field)
	{
        // Ajax calls do not go through Page_Load, so the front-end field is read from Session
        // here. The selection is keyed to the edited user's Username.
        lpwebfrontend = Session["LPWebFrontend"] as LPWASInterface.LPWebFrontend;
        clMultipleSelection.PrepareMultipleSelection(field, 
            lpwebfrontend.user4settings.getFieldByName("Username").AsString, Session);
	}

    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.Read)]
    public string GetMultipleSelectionResult(string field)
	{
        // Reads Result from the clMultipleSelection in Session["MultipleSelectionSettings"]. That
        // entry must be present, because the as-cast gives null otherwise.
        return (Session["MultipleSelectionSettings"] as clMultipleSelection).Result;
	}

    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public string AssignProjects(string userId, string projects)
    {
        string[] sArr;
        bool bFound=false; ;
        int counter;

        try
        {
            lpwebfrontend = Session["LPWebFrontend"] as LPWASInterface.LPWebFrontend;
            if (!lpwebfrontend.userloggedin.getFieldByName("IsAdministrator").AsBoolean)
            {
                return "error";
            }
            dbp = Session["dbp"] as SJDBProperty;
            if (dbp == null)
            {
                dbp = new SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                Session["dbp"] = dbp;
            }

            if (projects.StartsWith("selected"))
            {
                // Substring(9) drops the 8-character "selected" prefix plus one separator. For
                // example, "selected;12; 15" becomes "12; 15", which splits into "12" and " 15".
                // The Trim below then matches " 15" to project 15.
                projects = projects.Substring(9);
                sArr = projects.Split(';');

                LPWASInterface.LPWASUser usr = lpwebfrontend.Users.GetByID(userId);
                // Every assignment is marked deleted first, and only selected projects are revived
                // or added. Projects left unselected stay marked deleted when the collection is
                // stored.
                usr.Projects.setAllDel();
                LPWASInterface.LPWASProjectUser pu;
                // Only projects in lpwebfrontend.projects are checked, so ids in the selection
                // that are not in that list are ignored.
                foreach (LpWeb.WebProject p in lpwebfrontend.projects)
                {

                    bFound = false;
                    for (counter = 0; counter < sArr.Length; counter++)
                    {
                        if (sArr[counter].Trim() == p.ProjectID)
                        {
                            bFound = true;
                            break;
                        }
                    }

                    if (bFound)
                    {
                        pu = usr.GetProjectByProjectId(p.ProjectID);
                        if (pu == null)
                        {

                            if (!usr.AddProject(p, dbp))
                            {
                                throw new Exception("Adding project assignmants failed!");
                            }
                        }
                        else
                        {
                            // An existing assignment is kept by setting its State back to 0 rather
                            // than adding a duplicate.
                            pu.State = 0;
                        }
                    }
                }


                // One store writes the whole collection. A failure here is turned into an
                // exception so the caller gets "error".
                if (!usr.Projects.storeCollInDB(dbp)) { throw new Exception("Storing project assignmants failed!");}
                
            }
            else
            {
               return "noselection";
            }
            
        }
        catch (Exception e)
        {
            log.Error("ManageUser.AssignProjects causes an exception: ", e);
            return "error";
        }

        return "";
    }
    #endregion
}
