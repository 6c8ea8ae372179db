/*
 * Builds and handles the web form for creating a new activation key record, open only to users
 * whose CreateKeys field is true. Page_Load checks the session and permission, then reuses or
 * creates three Session entries: "LPWebFrontend", "dbp" and "ManuallyActivationFields". On first
 * view it fills the dropdowns and labels, then applies the field defaults and required styling. On
 * postback it copies the module list back from the session frontend, whose list the AjaxPro
 * methods refill from client script. Save runs the CheckFields chain, writes a WASActivation
 * record plus an optional customer mapping, and opens and closes dbp around the whole operation.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using AjaxPro;
using PelteLin.NET;
using LPWASInterface;
using LpWeb;
using log4net;
using BrimeVik;

/// <summary>
/// Marked IRequiresSessionState because nearly every method here reads or writes Session.
/// </summary>
public class AddKey : System.Web.UI.Page, IRequiresSessionState {

    protected void Page_Init(object sender, EventArgs e) {
        // Runs in Init, before the session and permission checks in Page_Load, so it acts on
        // tblAddKey even for requests that are later transferred away.
        LPWebFrontend.SurroundTable(tblAddKey);
    }

    /// <summary>
    /// initialize the webform and select the right values on demand for the dropdowns
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e) {
        // Must run on every request, postbacks included, so client script can call the AjaxMethod
        // members below.
        AjaxPro.Utility.RegisterTypeForAjax(typeof(AddKey));
        // May be null after a session timeout; the permission check below then throws and the
        // general catch sends the user to the login page.
        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

        //resetting text
        lblError.Visible = false;
        // Save turns the label green on success, so colour and text are reset here to keep a
        // previous message from carrying over.
        lblError.ForeColor = System.Drawing.Color.Red;
        lblError.Text = "";

        // Starts true and only becomes false when the logged-in user's CreateKeys field reads
        // false.
        bool has_permission = true;
        //Is the Session still alive?
        try
        {
            if (Session["Username"].ToString() == "")
            {
                // Server.Transfer ends the request by throwing ThreadAbortException, which is why
                // that exception is rethrown below.
                Server.Transfer("Login.aspx?timeout=true");
            }
            else
            {
                if (!lpwebfrontend.userloggedin.getFieldByName("CreateKeys").AsBoolean)
                {
                    has_permission = false;
                }
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Rethrown so the general catch does not swallow the transfer and start a second one.
            throw;
        }
        catch (Exception)
        {
            // Any other failure, such as a missing Username entry (null ToString) or a missing
            // frontend, is treated as an expired session.
            Server.Transfer("Login.aspx?timeout=true");//redirect the user to the login.aspx if the session is expired
        }


        log.Info("AddKey.aspx");

        if (has_permission)
        {
            Master.Theme = 2;
            Session["ShowLPWASSidebar"] = "true";
            // One dbp per session, built from the "AS3" connection string only when none is
            // cached; it is opened and closed per operation in Save.
            dbp = Session["dbp"] as PelteLin.NET.SJDBProperty;
            if (dbp == null)
            {
                dbp = new global::PelteLin.NET.SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                Session["dbp"] = dbp;
            }

            //initialization at first page view
            if (!IsPostBack)
            {
                // Don't call in PostBack since the instance variable
                // 'this.maFields' will be lost until refresh!
                if ((Session["ManuallyActivationFields"] as ManuallyActivationFields) == null)
                {
                    // Field definitions are read from the XML file once per session in the
                    // session's language, and later requests reuse the cached instance.
                    Session.Add("ManuallyActivationFields", new ManuallyActivationFields(Server.MapPath("pagecontent/ManuallyActivations.xml"), lpwebfrontend.Language)); // read in the field properties
                }
                // Page objects are recreated per request, so maFields has to be re-read from
                // Session in both branches.
                this.maFields = (Session["ManuallyActivationFields"] as ManuallyActivationFields);

                // FillCombos must come before DesignForm, which selects default entries inside the
                // filled dropdowns. FillLabels sets texts that DesignForm may then override with
                // each field's DisplayValue.
                FillCombos();
                FillLabels();
                
                if (this.maFields != null)
                {
                    DesignForm();
                }
            }
            else // set the module dropdown to the right value
            {
                this.maFields = (Session["ManuallyActivationFields"] as ManuallyActivationFields);
                // The Ajax methods change the session frontend's module list on the server.
                // Copying its items and selected index here makes the posted form's dropdown show
                // the module chosen on the client, which Save then reads.
                if (lpwebfrontend.ddlModules != null)
                {
                    ddlModules.Items.Clear();
                    for (int i = 0; i < lpwebfrontend.ddlModules.Items.Count; i++)
                    {
                        ddlModules.Items.Add(lpwebfrontend.ddlModules.Items[i]);
                    }
                    ddlModules.SelectedIndex = lpwebfrontend.ddlModules.SelectedIndex;
                }
                // Recomputes the module row's display style from the copied item count and
                // rebuilds the validator messages.
                InitForm();
            }
        }
        else
        {
            log.Debug("Access Denied!");
            // Users without permission are transferred to Tools.aspx with access=denied.
            Server.Transfer("Tools.aspx?access=denied");
        }
    }

    #region AjaxMethods
    /// <summary>
    /// Needs read/write session access because it changes the module list held by the session
    /// frontend.
    /// </summary>
    [AjaxPro.AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public string DetermineModules(string project, string activationType)
    {
        try
        {
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
            // Points the field at the session frontend's list, so clearing and refilling act on
            // the shared copy that the next postback copies into the page.
            ddlModules = lpwebfrontend.ddlModules;
            ddlModules.Items.Clear();
            // project may be either an ID or a description, as the lookup method accepts both.
            LpWeb.WebProject projectId = lpwebfrontend.projects.getProjectByIdOrDesc(project);

            // The two calls differ only in the fourth argument, which is true just for the "MA"
            // activation type.
            if (activationType == "MA")
            {
                return lpwebfrontend.DetermineModules(projectId, ddlModules, null, true, true);
            }
            else
            {
                return lpwebfrontend.DetermineModules(projectId, ddlModules, null, false, true);
            }
        }
        catch (Exception ex)
        {
            log.Error("Error in DetermineModules: ", ex);
            // Any failure, such as a missing session frontend, is logged and returned to the
            // client as an empty string.
            return "";
        }
    }

    [AjaxPro.AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public void ModuleChange(string module)
    {
        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
        this.ddlModules = lpwebfrontend.ddlModules;

        // Only records the selection on the shared list; Page_Load copies its SelectedIndex into
        // the page dropdown on the next postback.
        ddlModules.SelectedValue = module;
    }

    [AjaxPro.AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public void PrepareLookup(string field)
    {
        // Hands lookup preparation to clLookup together with the session.
        clLookup.PrepareLookup(field, Session, 2);
    }

    [AjaxPro.AjaxMethod(HttpSessionStateRequirement.Read)]
    public string GetLookupResult(string field)
    {
        // The result is read from the session by LPWebFrontend, with read-only session access.
        return LPWebFrontend.HandleCustomerLookupResult(Session);
    }
    #endregion

    #region private methods
    /// <summary>
    /// Each text is fetched by numeric ID for the session language. Most labels get a trailing
    /// colon, which InitForm strips before building validator messages. The entry key label uses
    /// the same text ID as the "AK" activation item.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("ManActs.FillLabels called");
        lblHeader.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
        lblProjectname.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 85) + ":";
        lblEntrykey.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 173) + ":";
        lblSubHeader.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 277);
        lblReqInfo.Text = "=" + global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 11);
        lblNotice.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 135) + ":";
        lblCustomer.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 481) + ":";
        lblReseller.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 492) + ":";

        lbSave.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
        lbSaveAndShow.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 83);
        lbCancel.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
        lblInformation.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 278);
    }

    /// <summary>
    /// sets text for labels after initial loading. changes colors according to requirement. sets text for all fields
    /// </summary>
    private void DesignForm()
    {
        // Goes through every field definition and matches names case-insensitively, ignoring
        // unknown names. Each known field gets its label from DisplayValue plus a colon, its
        // control's default value, and RequiredLabelBack or LabelBack as the CSS class of its
        // cell.
        log.Debug("ManActs.DesignForm called");
        for (int i = 0; i < this.maFields.Count; i++)
        {
            switch (this.maFields.Get(i).Name.ToLower())
            {
                case "entrykey":
                    lblEntrykey.Text = this.maFields.Get(i).DisplayValue + ":";
                    tbEntrykey.Text = this.maFields.Get(i).DefaultValue;
                    if (this.maFields.Get(i).IsRequired)
                    {
                        TREntryKey.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                    {
                        TREntryKey.Attributes.Add("class", "LabelBack");
                    }
                    break;
                case "moduleid":
                    lblModuleID.Text = this.maFields.Get(i).DisplayValue + ":";
                    for (int j = 0; j < ddlModules.Items.Count; j++)
                    {
                        // Compares the module ID taken from each item's text with the default, and
                        // marks every matching item as selected.
                        if (LPWebFrontend.AcquireModuleID(ddlModules.Items[j].Text) == this.maFields.Get(i).DefaultValue)
                        {
                            ddlModules.Items[j].Selected = true;
                        }
                    }
                    if (this.maFields.Get(i).IsRequired)
                    {
                        TRModuleID.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                    {
                        TRModuleID.Attributes.Add("class", "LabelBack");
                    }
                    break;
                case "projectname":
                    lblProjectname.Text = this.maFields.Get(i).DisplayValue + ":";
                    try
                    {
                        // The default is resolved through the project list to its description,
                        // because the project dropdown is selected by description. An unknown
                        // default leaves the dropdown as FillCombos filled it.
                        ddlProjects.SelectedValue = lpwebfrontend.projects.getProjectByIdOrDesc(this.maFields.Get(i).DefaultValue).ProjectDescription;
                    }
                    catch (Exception) { }
                    if (this.maFields.Get(i).IsRequired)
                    {
                        TRProjectname.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                    {
                        TRProjectname.Attributes.Add("class", "LabelBack");
                    }
                    break;
                case "activation":
                    lblActivation.Text = this.maFields.Get(i).DisplayValue + ":";
                    try
                    {
                        // A default of "MA" also makes the module row visible. A default not in
                        // the list is ignored and the first item stays selected.
                        this.ddlActivation.SelectedValue = this.maFields.Get(i).DefaultValue;
                        if (this.ddlActivation.SelectedValue == "MA")
                        {
                            TRMod.Visible = true;
                        }
                    }
                    catch (Exception) { }
                    if (this.maFields.Get(i).IsRequired)
                    {
                        TRActivation.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                    {
                        TRActivation.Attributes.Add("class", "LabelBack");
                    }
                    break;
                case "islocked":
                    lblIsLocked.Text = this.maFields.Get(i).DisplayValue + ":";
                    try
                    {
                        // The checkbox follows SWUtil.isStrYes on the default string, so any value
                        // it does not accept leaves the box unchecked.
                        if (SWUtil.isStrYes(this.maFields.Get(i).DefaultValue))
                        {
                            this.chkIsLocked.Checked = true;
                        }
                        else
                        {
                            this.chkIsLocked.Checked = false;
                        }
                    }
                    catch (Exception) { }
                    if (this.maFields.Get(i).IsRequired)
                    {
                        TRIsLocked.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                    {
                        TRIsLocked.Attributes.Add("class", "LabelBack");
                    }
                    break;
                case "maxtries":
                    lblMaxTries.Text = this.maFields.Get(i).DisplayValue + ":";
                    try
                    {
                        tbMaxTries.Text = this.maFields.Get(i).DefaultValue;
                    }
                    catch (Exception) { }
                    if (this.maFields.Get(i).IsRequired)
                    {
                        TRMaxTries.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                    {
                        TRMaxTries.Attributes.Add("class", "LabelBack");
                    }
                    break;
                case "checklicencedays":
                    lblCheckLicenceDays.Text = this.maFields.Get(i).DisplayValue + ":";
                    try
                    {
                        tbCheckLicenceDays.Text = this.maFields.Get(i).DefaultValue;
                    }
                    catch (Exception) { }
                    if (this.maFields.Get(i).IsRequired)
                    {
                        TRCheckLicenceDays.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                    {
                        TRCheckLicenceDays.Attributes.Add("class", "LabelBack");
                    }
                    break;
                case "externalgroup":
                    lblExternalGroup.Text = this.maFields.Get(i).DisplayValue + ":";
                    try
                    {
                        tbExternalGroup.Text = this.maFields.Get(i).DefaultValue;
                    }
                    catch (Exception) { }
                    if (this.maFields.Get(i).IsRequired)
                    {
                        TRExternalGroup.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                    {
                        TRExternalGroup.Attributes.Add("class", "LabelBack");
                    }
                    break;
                case "externalid":
                    lblExternalID.Text = this.maFields.Get(i).DisplayValue + ":";
                    try
                    {
                        tbExternalID.Text = this.maFields.Get(i).DefaultValue;
                    }
                    catch (Exception) { }
                    if (this.maFields.Get(i).IsRequired)
                    {
                        TRExternalID.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                    {
                        TRExternalID.Attributes.Add("class", "LabelBack");
                    }
                    break;
            }
        }
        // Called last so the validator messages are built from the label texts set in the loop
        // above.
        InitForm();
    }

    /// <summary>
    /// fills the combos for projectname, activation and modulename
    /// </summary>
    private void FillCombos()
    {
        // Projects are filled first because the module combo is filled for the selected project.
        // The module list is then stored on the session frontend so the Ajax methods and postbacks
        // share it. Any exception is only logged, which can leave the combos partly filled.
        log.Debug("ManActs.FillCombos called");
        try
        {
            lpwebfrontend.FillProjectCombo(this.ddlProjects, false, false, true);
            lpwebfrontend.FillModuleCombo(ddlModules, lpwebfrontend.projects.getProjectByIdOrDesc(this.ddlProjects.SelectedValue), true, true);
            lpwebfrontend.ddlModules = ddlModules;
            this.ddlActivation.Items.Clear();
            ListItem li = new ListItem();
            
            li.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 173);
            // Only "AK" and "MA" are offered, with "AK" preselected and the module row hidden.
            li.Value = "AK";
            this.ddlActivation.Items.Add(li);
            li = new ListItem();
            li.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 174);
            li.Value = "MA";
            this.ddlActivation.Items.Add(li);
            this.ddlActivation.SelectedIndex = 0;
            TRMod.Visible = false;
            // This runs before FillLabels in Page_Load, so the messages built here use the markup
            // label texts until DesignForm calls InitForm again.
            InitForm();
        }
        catch (Exception ex)
        {
            log.Error("Error while filling DropDownLists: ", ex);
        }
    }

    /// <summary>
    /// some small changes to fit to user requirements
    /// </summary>
    private void InitForm()
    {
        // Hides the row with display:none so it is still rendered and can be shown again. For
        // example, 1 module hides it, while 0 or 2 or more show it.
        if (ddlModules.Items.Count == 1) // we want to hide the modules dropdown list if the list can only hold one value
        {
            TRMod.Style.Add(HtmlTextWriterStyle.Display, "none");
        }
        else
        {
            TRMod.Style.Add(HtmlTextWriterStyle.Display, ""); // or we want to show it again
        }

        // Every colon is removed from the label text before it goes into a message, so "Entry
        // key:" becomes "Entry key".
        rfvEntryKey.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblEntrykey.Text.Replace(":", ""));
        revMaxTries.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblMaxTries.Text.Replace(":", ""), global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
        revCheckLicenceDays.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblCheckLicenceDays.Text.Replace(":", ""), global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
    }

    /// <summary>
    /// the big giant method to check for the fields and store the key either in the database or notify the user if that would lead to an error
    /// </summary>
    /// <param name="show"></param>
    private void Save(bool show)
    {
        // Stays -1, and is stored as Keytype, when the activation value matches none of the cases
        // below.
        int actArt = -1;
        try
        {
            // Opened before CheckFields because KeyAlreadyExists queries through dbp. The finally
            // block closes it only if it is still open.
            dbp.open("", "");
            if (CheckFields())
            {
                WASActivation wasActivaction = new global::LpWeb.WASActivation();

                wasActivaction.initObject(new global::LpWeb.WASActivations());
                // The project dropdown value is converted back to the project's ID for storage.
                wasActivaction.getFieldByName("Projectname").AsString = lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue).ProjectID;
                wasActivaction.getFieldByName("ModuleID").AsString = LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue);
                switch (ddlActivation.SelectedValue)
                {
                    case "AK":
                        actArt = 1;
                        break;
                    case "MA":
                        actArt = 2;
                        break;
                    case "LI":
                        actArt = 3;
                        break;
                }
                wasActivaction.getFieldByName("Keytype").AsInteger = actArt;
                // Empty optional numbers are left unset. Non-empty ones were already parsed by
                // CheckFields, since CheckMaxTries and CheckCheckLicenceDays always run.
                if (tbCheckLicenceDays.Text != "")
                {
                    wasActivaction.getFieldByName("CheckLicenceDays").AsInteger = Convert.ToInt32(tbCheckLicenceDays.Text, 10);
                }
                wasActivaction.getFieldByName("ExternalGroup").AsString = tbExternalGroup.Text;
                wasActivaction.getFieldByName("ExternalId").AsString = tbExternalID.Text;
                wasActivaction.getFieldByName("IsLocked").AsBoolean = chkIsLocked.Checked;
                wasActivaction.getFieldByName("EntryKey").AsString = tbEntrykey.Text;
                if (tbMaxTries.Text != "")
                {
                    wasActivaction.getFieldByName("MaxTries").AsInteger = Convert.ToInt32(tbMaxTries.Text, 10);
                }
                wasActivaction.getFieldByName("Reseller").AsString = tbReseller.Text;
                wasActivaction.getFieldByName("Notice").AsString = tbNotice.Text;
                // Stamped with the server's local time, and creator set to the logged-in user's
                // Alias.
                wasActivaction.getFieldByName("Created").AsDate = DateTime.Now;
                wasActivaction.getFieldByName("CreatedBy").AsString = lpwebfrontend.userloggedin.getFieldByName("Alias").AsString;

                // The new record's idWASActivation is read after this call, both for the customer
                // mapping and for the redirect.
                if (wasActivaction.storeInRecord(dbp))
                {
                    // create customer <-> license mapping (optionally)
                    if (!String.IsNullOrEmpty(hfCustomerResult.Value)) {
                        log.Debug("Create mapping to customer: " + tbCustomer.Text);
                        string sql = "insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (" 
                                   + Convert.ToInt32(hfCustomerResult.Value, 10) + ", " + wasActivaction.getFieldByName("idWASActivation").AsString + ")";
                        dbp.execQuery(sql);
                    }

                    if (show) // if the new key should be shown after creation
                    {
                        // Goes to EditKey.aspx for the new record, with PI=0.
                        Response.Redirect("EditKey.aspx?MKWebRF_idWASActivation=" + wasActivaction.getFieldByName("idWASActivation").AsString + "&PI=0");
                    }
                    else // if just stay on page
                    {
                        // Success text is shown in green; Page_Load resets the colour to red on
                        // the next request.
                        lblError.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 178);
                        lblError.ForeColor = System.Drawing.Color.ForestGreen;
                        lblError.Visible = true; //show the error text that shows that everything worked fine
                    }
                }
                else // if saving didn't work
                {
                    // storeInRecord returned false, so the generic failure text is shown.
                    lblError.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 127);
                    lblError.Visible = true;
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one thrown during validation lookups, ends in the same
            // failure text.
            log.Error("AddKey.Save causes an exception: ", ex);
            lblError.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 127);
            lblError.Visible = true;
        }
        finally
        {
            if (dbp.Open)
            {
                dbp.close();
            }
        }
    }

    /// <summary>
    /// checks all fields via separate methods or tries to 
    /// </summary>
    /// <returns></returns>
    private bool CheckFields()
    {
        log.Debug("ManActs.CheckFields called");
        // The first failing check wins, since every later check runs only while tmp is still
        // empty. The order is project, entry key, module, activation, max tries, licence days,
        // external group, external ID. The duplicate-key check inside CheckEntryKey runs only when
        // the entry key is required.
        bool bRetValue = true; //negative approach, asumme everything is alright instead of negative values
        string tmp = "";

        if (tmp == "" && this.maFields.Get("projectname").IsRequired)
        {
            tmp = CheckProjectname();
        }

        if (tmp == "" && this.maFields.Get("entrykey").IsRequired)
        {
            tmp = CheckEntryKey();
        }
        if (tmp == "" && this.maFields.Get("moduleid").IsRequired)
        {
            tmp = CheckModuleID();
        }
        if (tmp == "" && this.maFields.Get("activation").IsRequired)
        {
            tmp = CheckActivation();
        }
        // Unlike the others, these two always run, so a non-empty value is checked for format even
        // when the field is optional.
        if (tmp == "")
        {
            tmp = CheckMaxTries(this.maFields.Get("maxtries").IsRequired);
        }

        if (tmp == "")
        {
            tmp = CheckCheckLicenceDays(this.maFields.Get("checklicencedays").IsRequired);
        }
        if (tmp == "" && this.maFields.Get("externalgroup").IsRequired)
        {
            tmp = CheckExternalGroup();
        }
        if (tmp == "" && this.maFields.Get("externalid").IsRequired)
        {
            tmp = CheckExternalID();
        }
        if (tmp != "")
        {
            bRetValue = false; //finally set the return if any if the checks returned some error message (which is in tmp)
            lblError.Text = tmp;
            lblError.Visible = true;
        }
        return bRetValue;
    }

    /// <summary>
    /// check the value for maxtries and show the right error if there is one
    /// </summary>
    /// <param name="required"></param>
    /// <returns></returns>
    private string CheckMaxTries(bool required)
    {
        log.Debug("ManActs.CheckMaxTries called");
        // A required empty field gives the "specify.field" message. Otherwise a non-empty value
        // must parse as a base-10 Int32: "12" passes, while "12a" or an overflowing "99999999999"
        // returns "wrong.type". The label text is passed with its colon.
        if (required && tbMaxTries.Text == "")
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblMaxTries.Text);
        }
        else
        {
            try
            {
                if (tbMaxTries.Text != "")
                {
                    Convert.ToInt32(tbMaxTries.Text, 10);
                    log.Debug("ManActs: MaxTries is correct");
                }
            }
            catch (Exception ex)
            {
                log.Error("Error converting " + tbMaxTries.Text + " to int32: ", ex);
                return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblMaxTries.Text, global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
            }
            return "";
        }
    }

    /// <summary>
    /// check the value for CheckLicenceDays and show the right error if there is one
    /// </summary>
    /// <param name="required"></param>
    /// <returns></returns>
    private string CheckCheckLicenceDays(bool required)
    {
        log.Debug("ManActs.CheckMaxTries called");
        // Same rules as CheckMaxTries, applied to the licence days box.
        if (required && tbCheckLicenceDays.Text == "")
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblCheckLicenceDays.Text);
        }
        else
        {
            try
            {
                if (tbCheckLicenceDays.Text != "")
                {
                    Convert.ToInt32(tbCheckLicenceDays.Text, 10);
                    log.Debug("ManActs: CheckLicenceDays is correct");
                }
            }
            catch (Exception ex)
            {
                log.Error("Error converting " + tbCheckLicenceDays.Text + " to int32: ", ex);
                return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblCheckLicenceDays.Text, global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
            }
            return "";
        }
    }

    /// <summary>
    /// in case Externalgroup is required, it is checkedfor nullity and maybe resulting a  return message
    /// </summary>
    /// <returns></returns>
    private string CheckExternalGroup()
    {
        log.Debug("ManActs.CheckExternalGroup called");
        // Only emptiness is checked, so whitespace counts as filled.
        if (tbExternalGroup.Text == "")
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblExternalGroup.Text);
        }
        return "";
    }

    /// <summary>
    /// in case ExternalID is required, it is checkedfor nullity and maybe resulting a  return message
    /// </summary>
    /// <returns></returns>
    private string CheckExternalID()
    {
        log.Debug("ManActs.CheckExternalID called");
        if (tbExternalID.Text == "")
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblExternalID.Text);
        }
        return "";
    }

    /// <summary>
    /// in case of required fields, the method checks if the fields are correctly filled before saving them into the database
    /// </summary>
    /// <returns></returns>
    private string CheckEntryKey()
    {
        log.Debug("ManActs.CheckEntryKey called");
        if (tbEntrykey.Text == "")
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblEntrykey.Text);
        }
        else
        {
            // Needs dbp to be open, which Save ensures before calling CheckFields.
            if (KeyAlreadyExists())
            {
                return global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 347);
            }
        }
        return "";
    }

    /// <summary>
    /// in case of required fields, the method checks if the fields are correctly filled before saving them into the database
    /// </summary>
    /// <returns></returns>
    private string CheckModuleID()
    {
        log.Debug("ManActs.CheckModuleID called");
        // SelectedValue is also empty when the list has no items.
        if (ddlModules.SelectedValue == "") // reference to the dropdown instead of text
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblModuleID.Text);
        }
        return "";
    }

    /// <summary>
    /// in case of required fields, the method checks if the fields are correctly filled before saving them into the database
    /// </summary>
    /// <returns></returns>
    private string CheckProjectname()
    {
        log.Debug("ManActs.CheckProjectname called");
        // The project dropdown is checked the same way; an empty list or no selection fails.
        if (ddlProjects.SelectedValue == "")// reference to the dropdown instead of text
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblProjectname.Text);
        }
        return "";
    }

    /// <summary>
    /// in case of required fields, the method checks if the fields are correctly filled before saving them into the database
    /// </summary>
    /// <returns></returns>
    private string CheckActivation()
    {
        log.Debug("ManActs.CheckActivation called");
        // With the two items FillCombos adds, one is always selected, so this fails only if the
        // list is empty.
        if (ddlActivation.SelectedValue == "") //instead of tbEntrykey.Text reference to the dropdown
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblActivation.Text);
        }
        return "";
    }

    /// <summary>
    /// check if the key already exists and can't be stored into the database twice
    /// </summary>
    /// <returns></returns>
    private bool KeyAlreadyExists()
    {
        bool bExists = false;
        // Matches the same entry key within the selected project's ID. Single quotes are doubled
        // before the values are embedded.
        string strSQL = "SELECT * FROM tblWASActivation WHERE EntryKey = '" + tbEntrykey.Text.Replace("'", "''") + "' and Projectname='" + lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue).ProjectID.Replace("'", "''") + "'";
        try
        {
            bExists = this.dbp.existsRecord(strSQL);
        }
        catch (Exception ex)
        {
            log.Error("AdKey.KeyAlreadyExists: Error while searhing for the new key: ", ex);
            // A failed lookup counts as an existing key, so the save is blocked rather than
            // risking a duplicate.
            bExists = true;
        }
        return bExists;
    }
    #endregion

    #region events
    protected void ddlActivation_SelectedIndexChanged(object sender, EventArgs e)
    {
        log.Debug("ManActs.SelectedIndexChanged called");
        // Fires during postback event handling, after Page_Load has already run InitForm, so the
        // labels changed here only reach validator messages on a later InitForm. These label texts
        // get no trailing colon.
        if (ddlActivation.SelectedValue == "MA")
        {
            TRMod.Visible = true;
            lblEntrykey.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 39);
            lblModuleID.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 46);
            // Refills the page's module list for the current project, but only when the frontend
            // holds any projects.
            if (lpwebfrontend.projects.Count > 0)
            {
                WebProject wp = lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue);
                lpwebfrontend.FillModuleCombo(ddlModules, wp, true, true);
            }
        }
        else
        {
            TRMod.Visible = false;
            // Restores the entry key label used for "AK"; the module label keeps its current text.
            lblEntrykey.Text = global::MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 173);
        }
    }

    protected void lbSave_Click(object sender, EventArgs e)
    {
        log.Debug("ManActs.Save called");
        // Stays on the page and shows the result message.
        this.Save(false);
    }

    protected void lbSaveAndShow_Click(object sender, EventArgs e)
    {
        log.Debug("ManActs.SaveAndShow called");
        // On success redirects to the edit page for the new key.
        this.Save(true);
    }

    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug("ManActs.Cancel called");
        // Leaves without saving anything.
        Server.Transfer("Tools.aspx");
    }

    protected void lbLogout_Click(object sender, EventArgs e)
    {
        log.Debug("ManActs.Logout called");
        // The session is abandoned before the transfer, so later requests must log in again.
        Session.Abandon();
        Server.Transfer("Login.aspx");
    }
    #endregion

    #region attributes&properties
    /// <summary>
    /// One logger shared by all instances, named after the declaring type.
    /// </summary>
    private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Typed accessors that cast the context's profile and application instance to their generated
    /// types.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile {
        get {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }

    protected global::ASP.global_asax ApplicationInstance {
        get {
            return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }



    /// <summary>
    /// Casts the master page to ASMaster, which Page_Load uses to set Theme.
    /// </summary>
    public new ASMaster Master {
        get {
            return ((ASMaster)(base.Master));
        }
    }

    /// <summary>
    /// The protected control fields below are bound by ASP.NET to controls with matching IDs in the
    /// page markup.
    /// </summary>
    protected System.Web.UI.WebControls.Image imgHeader;
    protected Label lblHeader;
    protected Label lblInformation;
    protected Label lblSubHeader;
    protected Label lblReqInfo;
    protected Label lblError;
    protected RequiredFieldValidator rfvEntryKey;
    protected RegularExpressionValidator revMaxTries;
    protected RegularExpressionValidator revCheckLicenceDays;
    protected Label lblProjectname;
    protected HtmlTableCell TRProjectname;
    protected DropDownList ddlProjects;
    protected Label lblActivation;
    protected HtmlTableCell TRActivation;
    protected DropDownList ddlActivation;
    protected Label lblModuleID;
    protected HtmlTableCell TRModuleID;
    protected DropDownList ddlModules;
    protected HtmlTableRow TRMod;
    protected Label lblEntrykey;
    protected HtmlTableCell TREntryKey;
    protected TextBox tbEntrykey;
    protected Label lblIsLocked;
    protected HtmlTableCell TRIsLocked;
    protected CheckBox chkIsLocked;
    protected Label lblMaxTries;
    protected HtmlTableCell TRMaxTries;
    protected TextBox tbMaxTries;
    protected Label lblCheckLicenceDays;
    protected HtmlTableCell TRCheckLicenceDays;
    protected TextBox tbCheckLicenceDays;
    protected Label lblExternalGroup;
    protected HtmlTableCell TRExternalGroup;
    protected TextBox tbExternalGroup;
    protected Label lblExternalID;
    protected HtmlTableCell TRExternalID;
    protected TextBox tbExternalID;
    protected Label lblReseller;
    protected HtmlTableCell TRReseller;
    protected TextBox tbReseller;
    protected Label lblNotice;
    protected HtmlTableCell TRNotice;
    protected TextBox tbNotice;
    protected Label lblCustomer;
    protected TextBox tbCustomer;
    protected System.Web.UI.WebControls.Image imgSearch;
    protected System.Web.UI.WebControls.Image imgClearCustomer;
    protected HtmlTable tblAddKey;
    protected LinkButton lbSave;
    protected LinkButton lbSaveAndShow;
    protected LinkButton lbCancel;
    /// <summary>
    /// Save treats a non-empty value as the customer index for the mapping insert.
    /// </summary>
    protected HiddenField hfCustomerResult;

    /// <summary>
    /// Per-request references, reloaded from Session by Page_Load and the Ajax methods.
    /// </summary>
    private LPWebFrontend lpwebfrontend;
    private ManuallyActivationFields maFields;
    private SJDBProperty dbp;
    #endregion
}
