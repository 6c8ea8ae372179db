using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using LpWeb;
using LPWASInterface;
using AjaxPro;
using PelteLin.NET;
using System.Web.SessionState;

/// <summary>
/// Web page for generating serial numbers. On first load it fills the labels and the project,
/// module and count lists. Ajax handlers keep a session copy of those lists in step with the
/// browser. The Save handler validates the form, then generates up to ten serials and can store
/// each one as an activation record. The handlers take their state from Session rather than relying
/// on Page_Load.
/// </summary>
public class CreateSerialnumber : Page, IRequiresSessionState
{
    protected Image imgHeader;
    protected Label lblHeader;
    protected Label lblInformation;
    protected Label lblSubHeader;
    protected Label lblReqInfo;
    protected Label lblError;
    protected Label lblInfo;
    protected RegularExpressionValidator revMaxTries;
    protected Label lblProjectname;
    protected DropDownList ddlProjects;
    protected Label lblModuleID;
    protected DropDownList ddlModules;
    protected HtmlTableRow trModule;
    protected Label lblAdditionalDays;
    protected TextBox tbAdditionalDays;
    protected Label lblAmount;
    protected TextBox tbAmount;
    protected HtmlTableRow trAmount;
    protected Label lblStoreInDB;
    protected CheckBox chkStoreInDB;
    protected Label lblNumberOfSNs;
    protected DropDownList ddlNumberOfSNs;
    protected HtmlTableRow trSpace;
    protected Label lblActivationHeader;
    protected HtmlTableRow trActivationHeader;
    protected Label lblIsLocked;
    protected CheckBox chkIsLocked;
    protected HtmlTableRow trIsLocked;
    protected Label lblMaxTries;
    protected TextBox tbMaxTries;
    protected HtmlTableRow trMaxTries;
    protected Label lblExternalGroup;
    protected TextBox tbExternalGroup;
    protected HtmlTableRow trExternalGroup;
    protected Label lblExternalID;
    protected TextBox tbExternalID;
    protected HtmlTableRow trExternalID;
    protected Label lblReseller;
    protected TextBox tbReseller;
    protected HtmlTableRow trReseller;
    protected Label lblNotice;
    protected TextBox tbNotice;
    protected HtmlTableRow trNotice;
    protected Label lblCustomer;
    protected TextBox tbCustomer;
    protected Image imgSearch;
    protected Image imgClearCustomer;
    protected HtmlTableRow trCustomer;
    protected HtmlTable tblSN;
    protected LinkButton lbSave;
    protected LinkButton lbCancel;
    protected Label lblKeys;
    protected HiddenField hfRowCount;
    protected HiddenField hfCustomerResult;
    /// <summary>
    /// Read from Session on each request and by each Ajax method. It supplies the language, the
    /// project collection and the logged-in user.
    /// </summary>
    private LPWebFrontend lpwebfrontend;
    /// <summary>
    /// Session-held holder for the project and module lists, shared by Page_Load, InitForm and the
    /// Ajax methods.
    /// </summary>
    private CreateSerialnumberInfo csInfo;
    /// <summary>
    /// Database property kept in Session and created from the AS3 connection string when missing.
    /// GenerateSerialnumber uses it to store activations and customer mappings.
    /// </summary>
    private SJDBProperty dbp;
    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    public new ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }
    /// <summary>
    /// Sets every caption from the language collection for the current language. The trailing ":"
    /// matters because CheckInput strips it again to name the field in its error messages.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("CreaSN: FillLabels");
        lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
        lblProjectname.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 85) + ":";
        lblModuleID.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 46) + ":";
        lblAdditionalDays.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 377) + ":";
        lblReqInfo.Text = "=" + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 11);
        lblSubHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 320);
        lblInformation.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 321);
        lblStoreInDB.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 334);
        lbSave.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 256);
        lbCancel.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
        lblActivationHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 345) + ":";
        lblIsLocked.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 35) + ":";
        lblMaxTries.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 36) + ":";
        lblExternalGroup.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 87) + ":";
        lblExternalID.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 88) + ":";
        lblNotice.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 135) + ":";
        lblCustomer.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 481) + ":";
        lblReseller.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 492) + ":";
        // Builds the validator message from the same text IDs as the max-tries caption, so the
        // error names the field the way the label does.
        revMaxTries.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 36), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
        lblNumberOfSNs.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 346) + ":";
    }
    /// <summary>
    /// Fills the lists in dependency order: first projects, then modules for the selected project,
    /// then InitForm, which needs both lists populated. Any exception is only logged, so the page
    /// can render with lists partly filled.
    /// </summary>
    private void FillCombos()
    {
        log.Debug("ManReqs.FillCombos called");
        try
        {
            lpwebfrontend.FillProjectCombo(ddlProjects, false, false, true);
            // Stores the control itself in the session holder so that Ajax calls and later
            // postbacks can reach the same list.
            csInfo.Projects = ddlProjects;
            lpwebfrontend.FillModuleCombo(ddlModules, lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue), true, true);
            csInfo.Modules = ddlModules;
            InitForm();
            // Clearing first prevents duplicate entries if this runs again. Values 1 to 10 are
            // parsed later in GenerateSerialnumber as the number of serials to create.
            ddlNumberOfSNs.Items.Clear();
            for (int i = 1; i <= 10; i++)
            {
                ddlNumberOfSNs.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }
        }
        catch (Exception e)
        {
            log.Error("Error while filling DropDownLists: ", e);
        }
    }
    /// <summary>
    /// Adjusts row visibility and the store checkbox to the current project and module selection.
    /// It runs on first load and on every postback.
    /// </summary>
    private void InitForm()
    {
        // A single module leaves nothing to choose, so the module row is hidden.
        if (ddlModules.Items.Count == 1)
        {
            trModule.Style.Add(HtmlTextWriterStyle.Display, "none");
        }
        else
        {
            trModule.Style.Add(HtmlTextWriterStyle.Display, "");
        }

        // DisplayAmount returns "#caption:" for modules that take an amount, "none#" for those
        // that don't, and "" on error. Both of the last two hide the row. For "#X:", Split('#')[1]
        // gives "X:".
        string displayAmount = DisplayAmount(ddlProjects.SelectedValue, LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue));
        if (displayAmount.StartsWith("none") || displayAmount == "")
        {
            trAmount.Style.Add(HtmlTextWriterStyle.Display, "none");
            lblAmount.Text = "";
        }
        else
        {
            trAmount.Style.Add(HtmlTextWriterStyle.Display, "");
            lblAmount.Text = displayAmount.Split('#')[1];
        }

        // A disabled checkbox is not posted back. Because InitForm runs in Page_Load before
        // lbSave_Click, setting Checked here each time keeps storing switched on for such
        // projects. The else branch leaves Checked as the user set it.
        WebProject project = lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue);
        if (project.StoreKey)
        {
            chkStoreInDB.Checked = true;
            chkStoreInDB.Attributes.Add("disabled", "true");
        }
        else
        {
            chkStoreInDB.Attributes.Remove("disabled");
        }
    }
    /// <summary>
    /// Looks up the module type and builds a text ID by prefixing "35". For example, type "3" gives
    /// "353", which becomes ID 353, and the method returns "#" + text + ":". Types other than 1, 2,
    /// 3, 5 and 6 give "none#". An unknown project or module throws, which is logged and returns
    /// "".
    /// </summary>
    private string DisplayAmount(string project, string moduleid)
    {
        string result;
        string moduleType;
        string description;
        try
        {
            log.Debug("LPWASCreateSerialnumber.NeedAmount called for " + project + " / " + moduleid);
            moduleType = lpwebfrontend.projects.getProjectByIdOrDesc(project).Modules[moduleid].ModuleType;
            result = "35" + moduleType;
            switch (moduleType)
            {
                case "1":
                case "2":
                case "3":
                case "5":
                case "6":
                    description = "#" + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(result, 10)) + ":";
                    break;
                default:
                    description = "none#";
                    break;
            }
        }
        catch (Exception e)
        {
            log.Error("Error in LPWASCreateSerialnumber.NeedAmount: ", e);
            description = "";
        }
        return description;
    }
    /// <summary>
    /// Ajax handler for a project change. It reloads the session objects and refills the
    /// session-held module list for the new project. It also selects the project in the
    /// session-held project list so the next postback restores it. It returns the module data from
    /// DetermineModules, then "#", then the amount caption for the first module. Any failure
    /// returns "", including an empty module list, because Items[0] then throws.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public string DetermineModules(string project)
    {
        string retVal = "";
        try
        {
            lpwebfrontend = Session["LPWebFrontend"] as LPWebFrontend;
            csInfo = Session["CreateSerialnumberInfo"] as CreateSerialnumberInfo;
            ddlModules = csInfo.Modules;
            // Clearing the session copy lets Page_Load rebuild the page's module list from exactly
            // these new items on the next postback.
            ddlModules.Items.Clear();

            ddlProjects = csInfo.Projects;
            ddlProjects.SelectedValue = project;

            WebProject proj = lpwebfrontend.projects.getProjectByIdOrDesc(project);
            retVal = lpwebfrontend.DetermineModules(proj, ddlModules, null, true, true);

            retVal = retVal + "#" + DisplayAmount(project, LPWebFrontend.AcquireModuleID(ddlModules.Items[0].Value));
        }
        catch (Exception e)
        {
            log.Error("Error in DetermineModules (Ajax): ", e);
            retVal = "";
        }
        return retVal;
    }
    /// <summary>
    /// Ajax handler for a module change. It records the choice in the session-held list so the
    /// postback restore selects it, then returns the amount caption for that module.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public string ModuleChange(string project, string module)
    {
        try 
        { 
            lpwebfrontend = Session["LPWebFrontend"] as LPWebFrontend;
            csInfo = Session["CreateSerialnumberInfo"] as CreateSerialnumberInfo;
            ddlModules = csInfo.Modules;
            ddlModules.SelectedValue = module;
            return DisplayAmount(project, LPWebFrontend.AcquireModuleID(module));
        }
        catch (Exception e)
        {
            log.Error("Error in LPWASCreateSerialnumber.ModuleChange: ", e);
            return "";
        }
    }
    /// <summary>
    /// Hands the lookup field and the Session to the shared lookup helper. GetLookupResult later
    /// reads the outcome back from Session.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public void PrepareLookup(string field)
    {
        LPWASInterface.clLookup.PrepareLookup(field, Session, 2);
    }
    /// <summary>
    /// Only reads the session, so read-only session access is enough.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.Read)]
    public string GetLookupResult(string field)
    {
        return LPWebFrontend.HandleCustomerLookupResult(Session);
    }
    /// <summary>
    /// Validates the form in a fixed order and stops at the first failure, putting a localized
    /// message in lblError and returning false. It also writes each cleaned text back into its
    /// textbox, so GenerateSerialnumber uses those same values.
    /// </summary>
    private bool CheckInput()
    {
        if (string.IsNullOrEmpty(ddlProjects.SelectedValue))
        {
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblProjectname.Text.Replace(":", ""));
            lblError.Visible = true;
            return false;
        }

        tbAdditionalDays.Text = LPWebFrontend.ValidateString(tbAdditionalDays.Text);
        // The check methods return 0 when the input is valid, -1 when it is not an integer, and -2
        // when it is out of range.
        int ad = CheckAdditionalDays();
        if (ad == -1)
        {
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblAdditionalDays.Text.Replace(":", ""), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
            lblError.Visible = true;
            return false;
        }
        else if (ad == -2)
        {
            // The message says "greater than -1" because zero is accepted and only negatives fail.
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "must.be.greater.then", lblAdditionalDays.Text.Replace(":", ""), "-1");
            lblError.Visible = true;
            return false;
        }

        tbAmount.Text = LPWebFrontend.ValidateString(tbAmount.Text);
        // The amount caption is recomputed from the current server-side selection, so the check
        // matches the module actually chosen.
        string displayAmount = DisplayAmount(ddlProjects.SelectedValue, LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue));
        int a = CheckAmount(displayAmount);
        if (a == -1)
        {
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", displayAmount.Split('#')[1].Replace(":", ""), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
            lblError.Visible = true;
            return false;
        }
        else if (a == -2)
        {
            // These bounds are the same as the range tested in CheckAmount.
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "invalid.range", displayAmount.Split('#')[1].Replace(":", ""), "-23328", "23328");
            lblError.Visible = true;
            return false;
        }

        // Group and ID are only cleaned, with no format rule applied.
        tbExternalGroup.Text = LPWebFrontend.ValidateString(tbExternalGroup.Text);
        tbExternalID.Text = LPWebFrontend.ValidateString(tbExternalID.Text);

        tbMaxTries.Text = LPWebFrontend.ValidateString(tbMaxTries.Text);
        a = CheckMaxTries();
        if (a == -1)
        {
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblMaxTries.Text.Replace(":", ""), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
            lblError.Visible = true;
            return false;
        }
        else if (a == -2)
        {
            // The message says "greater than 0" because zero and negative values fail in
            // CheckMaxTries.
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "must.be.greater.then", lblMaxTries.Text.Replace(":", ""), "0");
            lblError.Visible = true;
            return false;
        }

        tbNotice.Text = LPWebFrontend.ValidateString(tbNotice.Text);

        return true;
    }
    /// <summary>
    /// Empty text is accepted. "-5" returns -2. "abc", or a value too large for Int32, throws
    /// inside Convert.ToInt32 and returns -1.
    /// </summary>
    private int CheckAdditionalDays()
    {
        try
        {
            if (tbAdditionalDays.Text != "" && Convert.ToInt32(tbAdditionalDays.Text) < 0)
            {
                return -2;
            }
            return 0;
        }
        catch (Exception)
        {
            log.Debug("CreaAK.CheckAdditionalLicences: tbAdditionalDays.Text is no valid integer");
            return -1;
        }
    }
    /// <summary>
    /// Modules without an amount get "1" forced and always pass. Empty text becomes "0". Parsing as
    /// double first means "99999999999" returns -2 for range rather than -1 for overflow.
    /// </summary>
    private int CheckAmount(string displayAmount)
    {
        try
        {
            if (displayAmount.StartsWith("none"))
            {
                tbAmount.Text = "1";
                return 0;
            }
            else if (tbAmount.Text == "")
            {
                tbAmount.Text = "0";
            }
            double amount = Convert.ToDouble(tbAmount.Text);
            if (amount > 23328 || amount < -23328)
            {
                return -2;
            }
            // The result is discarded. The call only throws for non-integers, so "1.5" passes the
            // range test but returns -1 here.
            Convert.ToInt32(tbAmount.Text);
            return 0;
        }
        catch (Exception)
        {
            log.Debug("CreaAK.CheckAmount: tbAmount.Text is no valid integer");
            return -1;
        }
    }
    /// <summary>
    /// Empty text is accepted, and then no MaxTries value is stored. "0" or any negative returns
    /// -2, and a non-integer returns -1.
    /// </summary>
    private int CheckMaxTries()
    {
        try
        {
            if (tbMaxTries.Text != "" && Convert.ToInt32(tbMaxTries.Text) <= 0)
            {
                return -2;
            }
            return 0;
        }
        catch (Exception)
        {
            log.Debug("CreaAK.CheckLicenceDays: tbCheckLicenceDays.Text is no valid integer");
            return -1;
        }
    }

    protected void Page_Init(object sender, EventArgs e)
    {
        // Runs in Init, before Load, so the table is wrapped before any content is filled.
        LPWASInterface.LPWebFrontend.SurroundTable(tblSN);
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // Registering on every request lets the client script call the AjaxMethod members of this
        // class.
        AjaxPro.Utility.RegisterTypeForAjax(typeof(CreateSerialnumber));
        bool access = true;

        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
        lblError.Visible = false;
        lblInfo.Visible = false;
        lblError.Text = "";
        try
        {
            // A missing Username makes ToString throw, which the general catch treats as a session
            // timeout. Server.Transfer ends the request by raising ThreadAbortException. The catch
            // above rethrows it so the general catch does not transfer a second time.
            if (Session["Username"].ToString() == "")
            {
                Server.Transfer("Login.aspx?timeout=true");
            }
            else if (!lpwebfrontend.userloggedin.getFieldByName("CreateKeys").AsBoolean)
            {
                // A user without the CreateKeys right is sent to Tools.aspx below. The session
                // holder is still set up first.
                access = false;
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            throw;
        }
        catch (Exception)
        {
            //Session timeout
            Server.Transfer("Login.aspx?timeout=true");
        }

        log.Info("CreateSerialnumber.aspx");
        // The type test covers both a missing entry and one of another type.
        if (!(Session["CreateSerialnumberInfo"] is CreateSerialnumberInfo))
        {
            csInfo = new CreateSerialnumberInfo();
            Session.Add("CreateSerialnumberInfo", csInfo);
        }
        else
        {
            csInfo = Session["CreateSerialnumberInfo"] as CreateSerialnumberInfo;
        }

        if (access)
        {
            Master.Theme = 2;
            Session["ShowLPWASSidebar"] = "true";
            dbp = Session["dbp"] as SJDBProperty;
            if (dbp == null)
            {
                dbp = new SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                Session["dbp"] = dbp;
            }

            // Only the first request fills labels and lists and defaults the amount to "1".
            // Postbacks keep the text through the controls' own state.
            if (!IsPostBack)
            {
                FillLabels();
                FillCombos();
                tbAmount.Text = "1";
            }
            else
            {
                // The project list is replaced by the session-held control, which DetermineModules
                // updates.
                if (csInfo.Projects != null) ddlProjects = csInfo.Projects;
                // The module items are copied from the session list because DetermineModules
                // changes that list without a postback. Copying brings the server-side list in
                // line with what the browser shows.
                if (csInfo.Modules != null)
                {
                    ddlModules.Items.Clear();
                    for (int i = 0; i < csInfo.Modules.Items.Count; i++)
                    {
                        ddlModules.Items.Add(csInfo.Modules.Items[i]);
                    }
                    ddlModules.SelectedIndex = csInfo.Modules.SelectedIndex;
                }
                // Runs after the restore, so row visibility and the store checkbox follow the
                // restored selection.
                InitForm();
            }
        }
        else
        {
            log.Debug("Access Denied!");
            Server.Transfer("Tools.aspx?access=denied");
        }
    }

    protected void lbSave_Click(object sender, EventArgs e)
    {
        log.Debug("CreaSN.GenerateSerialnumber called");
        GenerateSerialnumber();
    }

    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug("CreaSN.Cancel called");
        Server.Transfer("Tools.aspx");
    }

    /// <summary>
    /// Creates 1 to 10 serials for the selected project and module. Each serial that is generated
    /// is appended to lblKeys. When storing is on, an activation record is saved and optionally
    /// linked to a customer. A generation failure shows its error text, clears the list and stops
    /// the loop.
    /// </summary>
    private void GenerateSerialnumber()
    {
        LPWASInterface.LPWASALGInterface lpwasi = new LPWASInterface.LPWASALGInterface(lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue), Session["UserDirectory"].ToString(), lpwebfrontend.Language);
        string serialnumber = "";
        string errorText = "";
        WASActivation wa;
        int num = 0;
        try
        {
            if (CheckInput())
            {
                lblKeys.Text = "";

                // The value always comes from the 1 to 10 list filled in FillCombos.
                num = Convert.ToInt32(ddlNumberOfSNs.SelectedValue, 10);
                for (int i = 0; i < num; i++)
                {
                    // A return of 0 means success, and serialnumber and errorText are filled
                    // through ref. Parsing tbAmount cannot fail here because CheckInput has
                    // already confirmed or set an integer.
                    if (lpwasi.GenerateSerialNumber(ddlModules.SelectedValue, Request.UserHostName, Request.UserHostName, Convert.ToInt32(tbAmount.Text, 10), tbAdditionalDays.Text, ref serialnumber, ref errorText) == 0)
                    {
                        if (chkStoreInDB.Checked)
                        {
                            // A new record is filled field by field from the form, the selected
                            // project and module, and the logged-in user's alias.
                            wa = new WASActivation();
                            wa.initObject(new WASActivations());
                            wa.getFieldByName("Projectname").AsString = lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue).ProjectID;
                            wa.getFieldByName("ModuleID").AsString = LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue);
                            // The stored entry key is derived from the generated serial by
                            // AcquireKey.
                            wa.getFieldByName("EntryKey").AsString = LPWebFrontend.AcquireKey(serialnumber);
                            wa.getFieldByName("Keytype").AsInteger = 2;
                            wa.getFieldByName("ExternalGroup").AsString = tbExternalGroup.Text;
                            wa.getFieldByName("ExternalId").AsString = tbExternalID.Text;
                            wa.getFieldByName("IsLocked").AsBoolean = chkIsLocked.Checked;
                            // An empty max-tries box leaves the field unset rather than storing a
                            // number.
                            if (tbMaxTries.Text != "")
                            {
                                wa.getFieldByName("MaxTries").AsInteger = Convert.ToInt32(tbMaxTries.Text, 10);
                            }
                            wa.getFieldByName("Reseller").AsString = tbReseller.Text;
                            wa.getFieldByName("Notice").AsString = tbNotice.Text;
                            wa.getFieldByName("Created").AsDate = DateTime.Now;
                            wa.getFieldByName("CreatedBy").AsString = lpwebfrontend.userloggedin.getFieldByName("Alias").AsString;
                            if (wa.storeInRecord(dbp))
                            {
                                long customerId;
                                // The hidden field holds the customer ID from the lookup. A
                                // mapping row is inserted only when it parses as a long. It reads
                                // idWASActivation, which the store must already have set.
                                if (!String.IsNullOrEmpty(hfCustomerResult.Value) && long.TryParse(hfCustomerResult.Value, out customerId))
                                {
                                    log.Debug("Create mapping to customer: " + tbCustomer.Text);
                                    String insCustomer = "insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (" + customerId.ToString() + ", " + wa.getFieldByName("idWASActivation").AsString + ")";
                                    dbp.execQuery(insCustomer);
                                }
                                
                                // The same confirmation text is set again for each key stored.
                                lblInfo.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 411);
                                lblInfo.Visible = true;
                            }
                            else
                            {
                                // A failed store clears the keys listed so far and shows the
                                // general error.
                                lblKeys.Text = "";
                                lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 127);
                                lblError.Visible = true;
                            }
                            
                        }

                        // The separator goes only between entries. The first key gives "A", and
                        // the second gives "A<br/>B".
                        if (lblKeys.Text != "")
                        {
                            lblKeys.Text += "<br/>";
                        }
                        lblKeys.Text += serialnumber;
                    }
                    else
                    {
                        lblError.Text = errorText;
                        lblError.Visible = true;
                        lblKeys.Text = "";
                        // Stopping here skips the remaining serials. Records stored in earlier
                        // iterations stay in the database.
                        break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Any exception clears the listed keys, hides the info text and shows the general
            // error.
            log.Error("Error in LPWASCreateSerialnumber.GenerateSerialnumber: ", e);
            lblKeys.Text = "";
            lblInfo.Visible = false;
            lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 127);
            lblError.Visible = true;
        }
    }
}
/// <summary>
/// Session-stored holder of the project and module list controls. It lets Ajax handlers and later
/// postbacks work with the same list contents.
/// </summary>
public class CreateSerialnumberInfo
{
    private DropDownList ddlProjects;
    private DropDownList ddlModules;
    public DropDownList Projects
    {
        get { return ddlProjects; }
        set { ddlProjects = value; }
    }
    public DropDownList Modules
    {
        get { return ddlModules; }
        set { ddlModules = value; }
    }
}
