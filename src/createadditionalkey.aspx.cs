/*
 * Runs the page for creating an additional licence key for a chosen project and module. The first
 * request fills the labels, the project, module and installation-code dropdowns and the other
 * fixed lists, then applies the "standard" key definition from an XML file to set defaults and
 * hide rows. Later project, module and code-type changes arrive as AjaxPro calls that work on
 * dropdowns held in the session's CreateAdditionalKeyInfo, and a postback copies those lists back
 * onto the page. On save, the input is checked and the key is generated through the algorithm
 * interface. Optionally an activation record is stored and linked to a customer. Page_Load must
 * have loaded the session frontend before any other method runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Reflection;
using BrimeVik;
using PelteLin.NET;
using LpWeb;
using AjaxPro;

/// <summary>
/// The session-state marker interface gives the page read and write access to Session, which every
/// method here depends on for the frontend, the dropdown store and the database handle.
/// </summary>
public class CreateAdditionalKey : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// One static logger for the class, named after the declaring type, so every instance and Ajax
    /// call writes to the same category.
    /// </summary>
    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    protected System.Web.UI.WebControls.Image imgHeader;
    protected System.Web.UI.WebControls.Label lblHeader;
    protected System.Web.UI.WebControls.Label lblInformation;
    protected System.Web.UI.WebControls.Label lblSubHeader;
    protected System.Web.UI.WebControls.DropDownList ddlKeyDefinitions;
    protected System.Web.UI.WebControls.Label lblReqInfo;
    protected System.Web.UI.WebControls.Label lblError;
    protected System.Web.UI.WebControls.Label lblInfo;
    protected System.Web.UI.WebControls.RequiredFieldValidator rfvAdditionalLicences;
    protected System.Web.UI.WebControls.RegularExpressionValidator revCheckLicenceDays;
    protected System.Web.UI.WebControls.RegularExpressionValidator revMaxTries;
    protected System.Web.UI.WebControls.Label lblProjectname;
    protected System.Web.UI.WebControls.DropDownList ddlProjects;
    protected System.Web.UI.HtmlControls.HtmlTableRow TRProjectname;
    protected System.Web.UI.WebControls.Label lblModuleID;
    protected System.Web.UI.WebControls.DropDownList ddlModules;
    protected System.Web.UI.HtmlControls.HtmlTableRow TRModuleID;
    protected System.Web.UI.WebControls.Label lblInstCode;
    protected System.Web.UI.WebControls.DropDownList ddlInstCodeType;
    protected System.Web.UI.WebControls.TextBox tbInstCode;
    protected System.Web.UI.HtmlControls.HtmlTableRow TRInstCodeType;
    protected System.Web.UI.WebControls.Label lblAdditionalLicences;
    protected System.Web.UI.WebControls.TextBox tbAdditionalLicences;
    protected System.Web.UI.HtmlControls.HtmlTableRow TRAdditionalLicences;
    protected System.Web.UI.WebControls.Label lblYesNo;
    protected System.Web.UI.WebControls.DropDownList ddlYesNo;
    protected System.Web.UI.HtmlControls.HtmlTableRow TRYesNo;
    protected System.Web.UI.WebControls.Label lblAdditionalDays;
    protected System.Web.UI.WebControls.TextBox tbAdditionalDays;
    protected System.Web.UI.HtmlControls.HtmlTableRow TRAdditionalDays;
    protected System.Web.UI.WebControls.Label lblEndOfEvaluation;
    protected System.Web.UI.WebControls.TextBox tbEndOfEvaluation;
    protected System.Web.UI.HtmlControls.HtmlTableRow TREndOfEvaluation;
    protected System.Web.UI.WebControls.Label lblOnlineValidationRequired;
    protected System.Web.UI.WebControls.CheckBox chkOnlineValidationRequired;
    protected System.Web.UI.HtmlControls.HtmlTableRow TROnlineValidationRequired;
    protected System.Web.UI.WebControls.Label lblDemoversion;
    protected System.Web.UI.WebControls.DropDownList ddlDemoversion;
    protected System.Web.UI.HtmlControls.HtmlTableRow TRDemoversion;
    protected System.Web.UI.WebControls.Label lblStoreInDB;
    protected System.Web.UI.WebControls.CheckBox chkStoreInDB;
    protected System.Web.UI.HtmlControls.HtmlTableRow trSpace;
    protected System.Web.UI.WebControls.Label lblActivationHeader;
    protected System.Web.UI.HtmlControls.HtmlTableRow trActivationHeader;
    protected System.Web.UI.WebControls.Label lblIsLocked;
    protected System.Web.UI.WebControls.CheckBox chkIsLocked;
    protected System.Web.UI.HtmlControls.HtmlTableRow trIsLocked;
    protected System.Web.UI.WebControls.Label lblMaxTries;
    protected System.Web.UI.WebControls.TextBox tbMaxTries;
    protected System.Web.UI.HtmlControls.HtmlTableRow trMaxTries;
    protected System.Web.UI.WebControls.Label lblCheckLicenceDays;
    protected System.Web.UI.WebControls.TextBox tbCheckLicenceDays;
    protected System.Web.UI.HtmlControls.HtmlTableRow trCheckLicenceDays;
    protected System.Web.UI.WebControls.Label lblExternalGroup;
    protected System.Web.UI.WebControls.TextBox tbExternalGroup;
    protected System.Web.UI.HtmlControls.HtmlTableRow trExternalGroup;
    protected System.Web.UI.WebControls.Label lblExternalID;
    protected System.Web.UI.WebControls.TextBox tbExternalID;
    protected System.Web.UI.HtmlControls.HtmlTableRow trExternalID;
    protected System.Web.UI.WebControls.Label lblReseller;
    protected System.Web.UI.WebControls.TextBox tbReseller;
    protected System.Web.UI.HtmlControls.HtmlTableRow trReseller;
    protected System.Web.UI.WebControls.Label lblNotice;
    protected System.Web.UI.WebControls.TextBox tbNotice;
    protected System.Web.UI.HtmlControls.HtmlTableRow trNotice;
    protected System.Web.UI.WebControls.Label lblCustomer;
    protected System.Web.UI.WebControls.TextBox tbCustomer;
    protected System.Web.UI.WebControls.Image imgSearch;
    protected System.Web.UI.WebControls.Image imgClearCustomer;
    protected System.Web.UI.HtmlControls.HtmlTableRow trCustomer;
    protected System.Web.UI.WebControls.Label lblExpertSettings;
    protected System.Web.UI.WebControls.Label lblUnlimitedInstallations;
    protected System.Web.UI.WebControls.CheckBox chkUnlimitedInstallations;
    protected System.Web.UI.HtmlControls.HtmlTableRow trUnlimitedInstallations;
    protected System.Web.UI.WebControls.Label lblAbsoluteValue;
    protected System.Web.UI.WebControls.CheckBox chkAbsoluteValue;
    protected System.Web.UI.HtmlControls.HtmlTableRow trAbsoluteValue;
    protected System.Web.UI.WebControls.Label lblActivationState;
    protected System.Web.UI.WebControls.DropDownList ddlActivationState;
    protected System.Web.UI.HtmlControls.HtmlTableRow trActivationState;
    protected System.Web.UI.HtmlControls.HtmlTable tblAK;
    protected System.Web.UI.WebControls.LinkButton lbSave;
    protected System.Web.UI.WebControls.LinkButton lbCancel;
    protected System.Web.UI.WebControls.Label lblKeys;
    protected AjaxControlToolkit.CalendarExtender calEndOfEvaluation;

    protected System.Web.UI.WebControls.HiddenField hfCustomerResult;
    /// <summary>
    /// Typed view of the request's profile object, cast from Context.Profile on every access.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }

    /// <summary>
    /// Casts the running application object to the site's global_asax type, so its members can be
    /// reached without a cast at each call site.
    /// </summary>
    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }


    
    /// <summary>
    /// Typed access to the master page, so Page_Load can set its Theme without casting.
    /// </summary>
    public new ASMaster Master {
        get {
            return ((ASMaster)(base.Master));
        }
    }
    

    /// <summary>
    /// Session-wide frontend holding language, user, projects and key definitions. Page_Load
    /// assigns it on normal requests, and each Ajax method assigns it again because those calls do
    /// not go through Page_Load.
    /// </summary>
    private LPWASInterface.LPWebFrontend lpwebfrontend;
    /// <summary>
    /// Session-held store for the project, module and code-type dropdowns, so their items and
    /// selection survive between Ajax calls and postbacks.
    /// </summary>
    private CreateAdditionalKeyInfo akInfo;
    /// <summary>
    /// Database handle used only when an activation is stored, created once per session and reused.
    /// </summary>
    private SJDBProperty dbp;

    /// <summary>
    /// Reloads the module and code-type lists for a project and returns the frontend's module
    /// result plus "#" plus the DisplayAmount result. For example "x" with a yes/no module becomes
    /// "x#YN#label:". Any exception is logged and an empty string is returned.
    /// </summary>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public string DetermineModules(string project)
    {
        string ret = "";

        try
        {
            lpwebfrontend = (Session["LPWebFrontend"] as LPWASInterface.LPWebFrontend);
            akInfo = (Session["CreateAdditionalKeyInfo"] as CreateAdditionalKeyInfo);
            // Points the page fields at the session-held dropdowns, so the changes below are kept
            // in the session, which is where a later postback reads them.
            this.ddlModules = akInfo.Modules;
            ddlModules.Items.Clear();
            this.ddlProjects = akInfo.Projects;
            // Sets the project selection first, so the session copy matches the project the client
            // has picked.
            ddlProjects.SelectedValue = project;
            this.ddlInstCodeType = akInfo.InstCodeTypes;
            ddlInstCodeType.Items.Clear();

            LpWeb.WebProject p = lpwebfrontend.projects.getProjectByIdOrDesc(project);
            ret = lpwebfrontend.DetermineModules(p, ddlModules, ddlInstCodeType, false, true);
            // The amount text is worked out from the module that DetermineModules left selected,
            // so it must come after the list is refilled.
            ret = ret + "#" + DisplayAmount(project, LPWASInterface.LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue));
            return (ret);
        }
        catch (Exception ex)
        {
            log.Error("Error in DetermineModules (Ajax): ", ex);
            return ("");
        }
    }

    /// <summary>
    /// Records the client's module choice in the session dropdown and returns the DisplayAmount
    /// text for it. This method has no try/catch, so exceptions raised here reach the Ajax caller.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public string ModuleChange(string project, string module)
    {
        lpwebfrontend = (Session["LPWebFrontend"] as LPWASInterface.LPWebFrontend);
        akInfo = (Session["CreateAdditionalKeyInfo"] as CreateAdditionalKeyInfo);
        this.ddlModules = akInfo.Modules;
        // The module must be selected in the session copy before the postback handler copies the
        // selected index back onto the page.
        ddlModules.SelectedValue = module;
        return (DisplayAmount(project, LPWASInterface.LPWebFrontend.AcquireModuleID(module)));
    }


    #region InstCodeTypeChange Ajaxmethode
    /// <summary>
    /// Stores the chosen code type by index in the session dropdown and returns its value. Both a
    /// null value and an exception give an empty string, because ret starts as "".
    /// </summary>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public string InstCodeTypeChange(int instCodeTypeIndex)
    {
        string ret = "";
        try
        {
            lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];
            akInfo = (Session["CreateAdditionalKeyInfo"] as CreateAdditionalKeyInfo);
            akInfo.InstCodeTypes.SelectedIndex = instCodeTypeIndex;
            // Reads the value back from the dropdown instead of trusting the index, so the client
            // gets the value that is actually stored.
            ret = akInfo.InstCodeTypes.SelectedValue;
            this.ddlInstCodeType = akInfo.InstCodeTypes;
            if (ret == null)
            {
                ret = "";
            }
        }
        catch (Exception ex)
        {
            log.Error("Error in InstCodeTypeChange: ", ex);
        }
        return (ret);

    }
    #endregion

    #region AjaxLookup Enums
    /// <summary>
    /// Passes the field name and the session to the shared lookup helper before the client opens
    /// the customer lookup.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public void PrepareLookup(string field)
    {
        LPWASInterface.clLookup.PrepareLookup(field, Session, 2);
    }

    /// <summary>
    /// Returns whatever the shared helper reads from the session as the customer lookup result. The
    /// field argument is not passed on.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.Read)]
    public string GetLookupResult(string field)
    {
        return (LPWASInterface.LPWebFrontend.HandleCustomerLookupResult(Session));
    }
    #endregion


    #region methods
    /// <summary>
    /// Sets every label, button and validator message from the language collection for the user's
    /// language. It only runs on the first request, because control text is then kept by the page
    /// across postbacks.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("CreaAK.FillLabels called");
        lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
        lblSubHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 322);
        lblInformation.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 323);
        // The leading "=" is added in front of the localized text.
        lblReqInfo.Text = "=" + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 11);
        lblProjectname.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 85) + ":";
        lblModuleID.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 46) + ":";
        lblInstCode.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 141) + ":";
        lblAdditionalLicences.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 324) + ":";
        lblAdditionalDays.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 319) + ":";
        lblEndOfEvaluation.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 325) + ":";
        lblOnlineValidationRequired.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 326) + ":";
        lblReseller.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 492) + ":";
        lblStoreInDB.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 334);
        lbSave.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 256);
        lbCancel.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
        lblActivationHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 345) + ":";
        lblIsLocked.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 35) + ":";
        lblMaxTries.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 36) + ":";
        lblCheckLicenceDays.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 71) + ":";
        lblExternalGroup.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 87) + ":";
        lblExternalID.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 88) + ":";
        lblNotice.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 135) + ":";
        lblDemoversion.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 389) + ":";

        lblExpertSettings.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 422) + ":";
        lblUnlimitedInstallations.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 423) + ":";
        lblAbsoluteValue.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 424) + ":";
        lblActivationState.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 425) + ":";

        lblCustomer.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 481) + ":";

        // The two validator messages reuse the same "wrong.type" template with each field's label
        // text and a shared type-name text.
        revMaxTries.ErrorMessage = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type",
            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 36),
            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
        revCheckLicenceDays.ErrorMessage = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type",
            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 71),
            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
    }


    /// <summary>
    /// Fills the project list and the lists that depend on it, plus the fixed yes/no, demo-version
    /// and activation-state lists, then calls InitForm. Any exception is only logged, so the page
    /// may render with lists left empty.
    /// </summary>
    private void FillCombos()
    {
        log.Debug("CreaAK.FillCombos called");
        try
        {
            lpwebfrontend.FillProjectCombo(ddlProjects, false, false, true);
            // Selects the first project explicitly, so the module and code-type lists below are
            // built for a known project.
            if (ddlProjects.Items.Count > 0)
                ddlProjects.SelectedIndex = 0;
            // Stores references to the page's own dropdowns, which the Ajax methods and the
            // postback path later read through akInfo.
            akInfo.Projects = ddlProjects;

            lpwebfrontend.FillModuleCombo(ddlModules, lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue), true, true);
            akInfo.Modules = ddlModules;

            lpwebfrontend.FillInstCodeCombo(ddlInstCodeType, lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue), true, false, false);
            akInfo.InstCodeTypes = ddlInstCodeType;


            // Clears before adding, so the items are not doubled if this method runs more than
            // once.
            ddlYesNo.Items.Clear();
            ddlYesNo.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 231), "yes"));
            ddlYesNo.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 232), "no"));

            ddlDemoversion.Items.Clear();
            // The demo list starts with an entry whose value is empty, ahead of "yes" and "no".
            ddlDemoversion.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 388), ""));
            ddlDemoversion.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 231), "yes"));
            ddlDemoversion.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 232), "no"));

            // ActivationState
            ddlActivationState.Items.Clear();
            // The activation-state values are not in numeric order. The first item, value "3",
            // becomes the default through SelectedIndex = 0 below.
            ddlActivationState.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2520), "3"));
            ddlActivationState.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2521), "0"));
            ddlActivationState.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2522), "1"));
            ddlActivationState.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2523), "2"));
            ddlActivationState.SelectedIndex = 0;

            // Must run after the lists are filled, because InitForm reads the selected project and
            // module.
            InitForm();
        }
        catch (Exception ex)
        {
            log.Error("Error while filling DropDownLists: ", ex);
        }
    }


    /// <summary>
    /// Shows or hides rows according to the selected module and project. It reads the dropdown
    /// selections, so it has to run after they are filled or restored.
    /// </summary>
    private void InitForm()
    {
        // A module list with exactly one item hides the module row, because there is no choice to
        // make.
        if (ddlModules.Items.Count == 1)
            TRModuleID.Style.Add(HtmlTextWriterStyle.Display, "none");
        else
            TRModuleID.Style.Add(HtmlTextWriterStyle.Display, "");

        // DisplayAmount returns "none#", "YN#label:", "#label:", or "" on error. An empty result
        // leaves both amount rows as they were.
        string ret = DisplayAmount(ddlProjects.SelectedValue, LPWASInterface.LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue));

        if (ret != "")
        {
            // For example, "YN#label:" shows only the yes/no row with "label:" as its caption.
            // "#label:" shows only the licence-count row, and "none#" hides both rows.
            if (ret.StartsWith("none"))
            {
                TRAdditionalLicences.Style.Add(HtmlTextWriterStyle.Display, "none");
                TRYesNo.Style.Add(HtmlTextWriterStyle.Display, "none");

            }
            else if (ret.StartsWith("YN"))
            {
                TRAdditionalLicences.Style.Add(HtmlTextWriterStyle.Display, "none");
                TRYesNo.Style.Add(HtmlTextWriterStyle.Display, "");
                this.lblYesNo.Text = ret.Split('#')[1];
            }
            else
            {
                TRAdditionalLicences.Style.Add(HtmlTextWriterStyle.Display, "");
                this.lblAdditionalLicences.Text = ret.Split('#')[1];
                TRYesNo.Style.Add(HtmlTextWriterStyle.Display, "none");
            }
        }
        // A project that always stores keys forces "store in DB" on and disables the checkbox.
        // Otherwise the disabled attribute is removed, so switching projects can enable it again.
        LpWeb.WebProject w = lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue);
        if (w != null)
        {
            if (w.StoreKey)
            {
                this.chkStoreInDB.Checked = true;
                this.chkStoreInDB.Attributes.Add("disabled", "true");
            }
            else
            {
                this.chkStoreInDB.Attributes.Remove("disabled");
            }
        }

    }


    /// <summary>
    /// Rebuilds the definition dropdown from the names in the frontend's key definitions, in their
    /// stored order.
    /// </summary>
    private void FillKeyDefinitionsList()
    {
        this.ddlKeyDefinitions.Items.Clear();
        for (int j = 0; j < lpwebfrontend.kdFields.Count; j++)
        {
            this.ddlKeyDefinitions.Items.Add(lpwebfrontend.kdFields[j].Name);
        }
    }

    /// <summary>
    /// Converts the user's stored date format into a .NET pattern for the calendar. For example
    /// "DD.mm.YYYY" becomes "dd.MM.yyyy", where lower-case "m" turns into "M" for months.
    /// </summary>
    private void InitAjaxCalendar()
    {
        this.calEndOfEvaluation.Format = lpwebfrontend.userloggedin.getFieldByName("DateFormat").AsString.Replace('D', 'd').Replace('Y', 'y').Replace('m', 'M');
    }

    /// <summary>
    /// Loads the key definitions the first time they are needed and caches them on the session
    /// frontend, lists them, and then applies the "standard" definition if one exists. It returns
    /// true when there is no such definition.
    /// </summary>
    private bool DesignForm()
    {
        bool ret = true;
        log.Debug("CreateAK.DesignForm called...");

        // The XML is read only when the frontend has no definitions yet, so later requests in the
        // session reuse the parsed copy.
        if (lpwebfrontend.kdFields == null)
            lpwebfrontend.kdFields = new LPWASInterface.LPWASKeyDefinitions(Server.MapPath("pagecontent/AdditionalKeys.xml"), lpwebfrontend.Language);
        FillKeyDefinitionsList();

        if (lpwebfrontend.kdFields["standard"] != null)
        {
            ret = DesignForm(lpwebfrontend.kdFields["standard"]);
        }

        return (ret);
    }

    /// <summary>
    /// Applies one key definition field by field. A field that is present sets its default and row
    /// visibility, and a missing field resets the control and shows its row. An invalid default is
    /// logged and makes the result false, but the remaining fields are still processed.
    /// </summary>
    private bool DesignForm(LPWASInterface.LPWASKeyDefinition kdObj)
    {
        LPWASInterface.LPWASKeyDefinitionField kdField;
        bool ret = true;
        // Save starts out enabled and is disabled again only if the project default cannot be
        // applied.
        lbSave.Enabled = true;

        kdField = kdObj["Projectname"];
        if (kdField != null)
        {
            try
            {
                // Selects the project by the description the default resolves to. An unknown
                // project makes the lookup null and throws, which disables saving.
                ddlProjects.SelectedValue = lpwebfrontend.projects.getProjectByIdOrDesc(kdField.DefaultValue).ProjectDescription;
                DetermineModules(ddlProjects.SelectedValue);
                this.TRProjectname.Visible = kdField.Visible;
            }
            catch (Exception ex)
            {
                lbSave.Enabled = false;
                log.Error("Error in DesignForm(Projectname): ", ex);
                ret = false;
            }
        }
        else
        {
            // Without a project entry the first project is used, and the modules are still
            // reloaded for it.
            if (ddlProjects.Items.Count > 0)
                ddlProjects.SelectedIndex = 0;
            DetermineModules(ddlProjects.SelectedValue);
            this.TRProjectname.Visible = true;
        }

        kdField = kdObj["ModuleID"];
        if (kdField != null)
        {
            try
            {
                ddlModules.SelectedValue = kdField.DefaultValue;
                // ModuleChange is called after every module selection, so the session copy records
                // it.
                ModuleChange(ddlProjects.SelectedValue, ddlModules.SelectedValue);
                this.TRModuleID.Visible = kdField.Visible;
            }
            catch (Exception ex)
            {
                log.Error("Error in DesignForm(ModuleID): ", ex);
                ret = false;
            }
        }
        else
        {
            if (ddlModules.Items.Count > 0)
                ddlModules.SelectedIndex = 0;
            ModuleChange(ddlProjects.SelectedValue, ddlModules.SelectedValue);
            this.TRModuleID.Visible = true;
        }

        kdField = kdObj["InstCodeType"];
        if (kdField != null)
        {
            try
            {
                // A default code type that is not in the list throws here and marks the definition
                // as invalid.
                ddlInstCodeType.SelectedValue = kdField.DefaultValue;
                this.TRInstCodeType.Visible = kdField.Visible;
            }
            catch (Exception ex)
            {
                log.Error("Error in DesignForm(InstCodeType): ", ex);
                ret = false;
            }
        }
        else
        {
            if (ddlInstCodeType.Items.Count > 0)
                ddlInstCodeType.SelectedIndex = 0;
            this.TRInstCodeType.Visible = true;
        }

        kdField = kdObj["InstCode"];
        if (kdField != null)
        {
            try
            {
                // An empty default leaves the text box unchanged. A non-empty one must parse as
                // hexadecimal before it is copied.
                if (kdField.DefaultValue != "")
                {
                    // The conversion only validates: for example "1A2B" passes, while "XYZ" throws
                    // and marks the definition invalid.
                    Convert.ToInt32(kdField.DefaultValue, 16);
                    tbInstCode.Text = kdField.DefaultValue;
                }
                this.TRInstCodeType.Visible = kdField.Visible;
            }
            catch (Exception ex)
            {
                log.Error("Error in DesignForm(InstCode): ", ex);
                ret = false;
            }
        }
        else
        {
            tbInstCode.Text = "";
            this.TRInstCodeType.Visible = true;
        }

        kdField = kdObj["AdditionalLicences"];
        if (kdField != null)
        {
            try
            {
                if (kdField.DefaultValue != "")
                {
                    // Decimal parse used as a check only. For example "10" passes, and "ten"
                    // throws and leaves the box unchanged.
                    Convert.ToInt32(kdField.DefaultValue, 10);
                    tbAdditionalLicences.Text = kdField.DefaultValue;
                }
                this.TRAdditionalLicences.Visible = kdField.Visible;
            }
            catch (Exception ex)
            {
                log.Error("Error in DesignForm(AdditionalLicences): ", ex);
                ret = false;
            }
        }
        else
        {
            tbAdditionalLicences.Text = "";
            this.TRAdditionalLicences.Visible = true;
        }

        kdField = kdObj["AdditionalDays"];
        if (kdField != null)
        {
            try
            {
                if (kdField.DefaultValue != "")
                {
                    Convert.ToInt32(kdField.DefaultValue, 10);
                    tbAdditionalDays.Text = kdField.DefaultValue;
                }
                this.TRAdditionalDays.Visible = kdField.Visible;
            }
            catch (Exception ex)
            {
                log.Error("Error in DesignForm(AdditionalDays): ", ex);
                ret = false;
            }
        }
        else
        {
            tbAdditionalDays.Text = "";
            this.TRAdditionalDays.Visible = true;
        }

        kdField = kdObj["EndOfEvaluation"];
        if (kdField != null)
        {
            try
            {
                if (kdField.DefaultValue != "")
                {
                    // Parsed only as a check with the server's current culture. The text box gets
                    // the default string unchanged, not the parsed date.
                    DateTime dt = Convert.ToDateTime(kdField.DefaultValue);
                    tbEndOfEvaluation.Text = kdField.DefaultValue;
                }
                this.TREndOfEvaluation.Visible = kdField.Visible;
            }
            catch (Exception ex)
            {
                log.Error("Error in DesignForm(EndOfEvaluation): ", ex);
                ret = false;
            }
        }
        else
        {
            tbEndOfEvaluation.Text = "";
            this.TREndOfEvaluation.Visible = true;
        }

        kdField = kdObj["OnlineValidationRequired"];
        if (kdField != null)
        {
            // The yes/no default string is turned into the checkbox state by the shared helper.
            this.chkOnlineValidationRequired.Checked = SWUtil.isStrYes(kdField.DefaultValue);
            this.TROnlineValidationRequired.Visible = kdField.Visible;
        }
        else
        {
            this.chkOnlineValidationRequired.Checked = false;
            this.TROnlineValidationRequired.Visible = true;
        }

        // Selects this definition in the dropdown and then calls InitForm so the rows match the
        // new project and module.
        this.ddlKeyDefinitions.SelectedValue = kdObj.Name;
        InitForm();
        return (ret);
    }

    /// <summary>
    /// Works out what the amount input looks like from the module's type. It builds a language text
    /// ID by prefixing "35" to the type, so type "2" gives 352, and returns "#text:" for types 1,
    /// 2, 3, 5 and 6, "YN#text:" for type 4, "none#" for any other type, and "" if the lookup
    /// fails.
    /// </summary>
    private string DisplayAmount(string project, string moduleid)
    {
        string ret, moduleType, retTxt = "";

        try
        {
            log.Debug("CreateAdditionalKey.NeedAmount called for " + project + " / " + moduleid);
            moduleType = lpwebfrontend.projects.getProjectByIdOrDesc(project).Modules[moduleid].ModuleType;
            // The ID is only converted for the listed types. The default branch does not use it,
            // so an unexpected type cannot make the conversion fail.
            ret = "35" + moduleType;

            switch (moduleType)
            {
                case "1":
                case "2":
                case "3":
                case "5":
                case "6":
                    retTxt = "#" + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ret, 10)) + ":";
                    break;
                case "4":
                    retTxt = "YN#" + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(ret, 10)) + ":";
                    break;
                default:
                    retTxt = "none#";
                    break;

            }
        }
        catch (Exception ex)
        {
            // The empty result tells InitForm to leave the rows as they are.
            log.Error("Error in LPWASCreateSerialnumber.NeedAmount: ", ex);
            retTxt = "";
        }

        return (retTxt);
    }

    /// <summary>
    /// Walks the control tree depth first. Containers are descended into, and only leaf controls
    /// that have an ID have their ID and ClientID read.
    /// </summary>
    public void ListContr(Control co)
    {
        for (int j = 0; j < co.Controls.Count; j++)
        {
            Control ctl = co.Controls[j];

            if (ctl.HasControls())
            {
                ListContr(ctl);
            }
            else if (ctl.ID != null)
            {
                string test1 = ctl.ID;
                string test2 = ctl.ClientID;
            }
        }
    }


    #endregion

    #region CheckInput
    /// <summary>
    /// Checks the user inputs. Returns false if something's wrong.
    /// </summary>
    private bool CheckInput()
    {
        // The checks run in order, and the first one that fails sets lblError and returns false,
        // so only one message is shown at a time.
        log.Debug("CreaAK.CheckInput called");

        // A missing project is reported using the project label text with its colon removed.
        if (string.IsNullOrEmpty(this.ddlProjects.SelectedValue))
        {
            lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblProjectname.Text.Replace(":", ""));
            lblError.Visible = true;
            return (false);
        }

        // Both text boxes are normalized by the shared helper before parsing, and the cleaned text
        // is written back into the boxes.
        tbAdditionalLicences.Text = LPWASInterface.LPWebFrontend.ValidateString(tbAdditionalLicences.Text);
        tbAdditionalDays.Text = LPWASInterface.LPWebFrontend.ValidateString(tbAdditionalDays.Text);

        // A result of -1 means the value is not an integer, and -2 means it is outside ±23328. Any
        // other result is accepted.
        int checkLicences = CheckAdditionalLicences();
        if (checkLicences == -1)
        {
            lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type",
                lblAdditionalLicences.Text.Replace(":", ""),
                MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
            lblError.Visible = true;
            return (false);
        }
        if (checkLicences == -2)
        {
            lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "invalid.range",
                lblAdditionalLicences.Text.Replace(":", ""), "-23328", "23328");
            lblError.Visible = true;
            return (false);
        }
        if (!CheckAdditionalDays())
        {
            lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type",
                lblAdditionalDays.Text.Replace(":", ""),
                MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
            lblError.Visible = true;
            return (false);
        }
        // The installation code is only checked when a code type other than "0" is selected.
        if (ddlInstCodeType.SelectedValue != "0")
        {
            string instCodeStr = CheckInstCode();
            if (instCodeStr != "")
            {
                lblError.Text = instCodeStr;
                lblError.Visible = true;
                return (false);
            }
        }
        return (true);
    }

    /// <summary>
    /// Returns 0 for yes/no modules (type 4), since they do not use the count box. For other types,
    /// the text is parsed as a double first so that out-of-range numbers are reported as a range
    /// error: "30000" gives -2, "12.5" passes the range check but fails Int32 parsing and gives -1,
    /// and "abc" gives -1.
    /// </summary>
    private int CheckAdditionalLicences()
    {
        try
        {
            // An unknown project or module throws here as well, and is reported as -1.
            if (lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue).Modules[LPWASInterface.LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue)].ModuleType != "4")
            {
                double tempWert = Convert.ToDouble(tbAdditionalLicences.Text);
                if (tempWert > 23328 || tempWert < -23328)
                {
                    return -2;
                }
                Convert.ToInt32(tbAdditionalLicences.Text);
            }
            return 0;
        }
        catch (Exception)
        {
            log.Debug("CreaAK.CheckAdditionalLicences: tbAdditionalLicences.Text is no valid integer");
            return -1;
        }
    }

    /// <summary>
    /// An empty box is allowed. Any other text must parse as an Int32.
    /// </summary>
    private bool CheckAdditionalDays()
    {
        try
        {
            if (tbAdditionalDays.Text != "")
            {
                Convert.ToInt32(tbAdditionalDays.Text);
            }
            return (true);
        }
        catch (Exception)
        {
            log.Debug("CreaAK.CheckAdditionalLicences: tbAdditionalDays.Text is no valid integer");
            return (false);
        }
    }

    /// <summary>
    /// Returns "" when the code is acceptable and a localized error otherwise. With code type "0"
    /// nothing is checked and "" is returned. Otherwise exactly 8 characters must parse as
    /// hexadecimal, any other non-empty length is a range error, and an empty box asks the user to
    /// fill in the field.
    /// </summary>
    private string CheckInstCode()
    {
        string instCodeType = "";
        string instCode = "";
        string err = "";
        bool ret = false;

        log.Debug("CreaAK.CheckInstCode called");
        try
        {
            instCodeType = ddlInstCodeType.SelectedValue;
            instCode = tbInstCode.Text;
            if (instCodeType != "0")
            {
                // For example "00A1FFFF" passes, while "0000000G" has the right length but throws,
                // which gives the wrong-type message.
                if (instCode.Length == 8)
                {
                    Convert.ToInt32(instCode, 16);
                    ret = true;
                }
                else if (instCode.Length > 0)
                {
                    // Both a 7-character and a 9-character code end up here with the
                    // 00000000–FFFFFFFF range message.
                    err = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "invalid.range",
                        lblInstCode.Text.Replace(":", "") + " (" + instCodeType + ")", "00000000", "FFFFFFFF");
                    ret = false;
                }
                else
                {
                    err = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field",
                        lblInstCode.Text.Replace(":", ""));
                }
            }
        }
        catch (Exception ex)
        {
            log.Error("Error converting " + instCode + " to hex: ", ex);
            // The code type is added to the message only when one is selected.
            if (instCodeType != "")
            {
                err = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type",
                    lblInstCode.Text.Replace(":", "") + " (" + instCodeType + ")",
                    MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 258));
            }
            else
            {
                err = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type",
                    lblInstCode.Text.Replace(":", ""),
                    MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 258));
            }
            ret = false;
        }

        // Only a successful 8-character parse sets ret, so every other path returns the prepared
        // error text.
        if (ret == false)
            return (err);
        else
            return ("");
    }
    #endregion
    #region Page events
    /// <summary>
    /// SurroundTable is applied to the form table during Init, before any load logic runs.
    /// </summary>
    protected void Page_Init(object sender, System.EventArgs e)
    {
        LPWASInterface.LPWebFrontend.SurroundTable(tblAK);
    }

    /// <summary>
    /// Runs on every request. It checks the login and the key-creation right, ensures the session
    /// stores exist, and then either builds the form (first request) or restores the dropdowns from
    /// the session (postback).
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Registers the page with AjaxPro on each load, so the client script can call the Ajax
        // methods.
        AjaxPro.Utility.RegisterTypeForAjax(typeof(CreateAdditionalKey));

        lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];

        lblError.Visible = false;
        lblInfo.Visible = false;
        lblError.Text = "";
        bool loggedin = true;

        try
        {
            // A missing Username throws and ends in the catch below, and an empty one goes to the
            // login page. A user without the CreateKeys right is sent to the access-denied branch.
            if (Session["Username"].ToString() == "")
                Server.Transfer("Login.aspx?timeout=true");
            else if (lpwebfrontend.userloggedin.getFieldByName("CreateKeys").AsBoolean == false)
                loggedin = false;
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Server.Transfer ends the request by throwing ThreadAbortException, so it is rethrown
            // here and not handled as a failed login.
            throw;
        }
        catch (Exception)
        {
            Server.Transfer("Login.aspx?timeout=true");
        }

        log.Info("AddActivationRequest.aspx");
        // One store per session: it is reused if present, otherwise created and added before any
        // list is stored in it.
        if (Session["CreateAdditionalKeyInfo"] is CreateAdditionalKeyInfo)
        {
            this.akInfo = (CreateAdditionalKeyInfo)Session["CreateAdditionalKeyInfo"];
        }
        else
        {
            akInfo = new CreateAdditionalKeyInfo();
            Session.Add("CreateAdditionalKeyInfo", akInfo);
        }

        if (loggedin == true)
        {
            Master.Theme = 2;
            Session.Add("ShowLPWASSidebar", "true");
            // The database handle is built from the "AS3" connection string on first use and
            // cached in the session.
            dbp = (Session["dbp"] as SJDBProperty);
            if (dbp == null)
            {
                dbp = new SJDBProperty("", System.Configuration.ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                Session.Add("dbp", dbp);
            }
            // Only the first request builds the form. Postbacks keep the entered values and only
            // restore the dropdowns.
            if (!IsPostBack)
            {
                FillLabels();
                FillCombos();

                InitAjaxCalendar();
                if (DesignForm() == false)
                {
                    lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 337);
                    lblError.Visible = true;
                }

                // einige Felder müssen initialisiert werden, da auf sie per ajax zugegriffen wird
                this.tbAdditionalLicences.Text = "0";
                chkAbsoluteValue.Checked = false;
                chkUnlimitedInstallations.Checked = true;
            }
            else
            {
                // The Ajax calls changed the session copies and not the posted controls, so items
                // and selection are copied back. The project field is replaced by the stored
                // control as a whole, while modules and code types are copied item by item into
                // the page's own dropdowns.
                if (akInfo.Projects != null)
                {
                    this.ddlProjects = akInfo.Projects;
                }
                if (akInfo.Modules != null)
                {
                    this.ddlModules.Items.Clear();
                    for (int i = 0; i < akInfo.Modules.Items.Count; i++)
                    {
                        this.ddlModules.Items.Add(akInfo.Modules.Items[i]);
                    }
                    this.ddlModules.SelectedIndex = akInfo.Modules.SelectedIndex;
                }
                if (akInfo.InstCodeTypes != null)
                {
                    this.ddlInstCodeType.Items.Clear();
                    for (int i = 0; i < akInfo.InstCodeTypes.Items.Count; i++)
                    {
                        this.ddlInstCodeType.Items.Add(akInfo.InstCodeTypes.Items[i]);
                    }
                    this.ddlInstCodeType.SelectedIndex = akInfo.InstCodeTypes.SelectedIndex;
                }
                // Runs again on postback so the row visibility matches the restored project and
                // module.
                InitForm();
            }

        }
        else
        {
            log.Debug("Access Denied!");
            // Users without the right to create keys are sent away to the tools page.
            Server.Transfer("Tools.aspx?access=denied");
        }


    }
    #endregion

    #region button events
    protected void lbSave_Click(object sender, System.EventArgs e)
    {
        log.Debug("CreaAK.Send called");
        GenerateAdditionalKey();
    }

    protected void lbCancel_Click(object sender, System.EventArgs e)
    {
        log.Debug("CreaAK.Cancel called");
        Server.Transfer("Tools.aspx");
    }

    /// <summary>
    /// Applies the definition chosen in the dropdown. An invalid default shows the generic error
    /// text, and the fields processed up to that point stay applied.
    /// </summary>
    protected void ddlKeyDefinitions_SelectedIndexChanged(object sender, EventArgs args)
    {
        if (DesignForm(lpwebfrontend.kdFields[ddlKeyDefinitions.SelectedValue]) == false)
        {
            lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 337);
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Erstellt mit den Eingabemöglichkeiten einen zusätzlichen Schlüssel.
    /// </summary>
    private void GenerateAdditionalKey()
    {
        // The algorithm interface is created before validation, using the selected project, the
        // session's user directory and the language.
        LPWASInterface.LPWASALGInterface algInterface = new LPWASInterface.LPWASALGInterface(lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue), Session["UserDirectory"].ToString(), lpwebfrontend.Language);
        string entrystring = "";
        string htmlErrStr = "";
        WASActivation wasActivation;
        // The licence count depends on the module type: type 4 modules use the yes/no choice,
        // mapped to 1 or 0, and all other types parse the count box as base-10, which CheckInput
        // has already accepted.
        int licences = 1;

        if (CheckInput() == true)
        {
            if (lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue).Modules[LPWASInterface.LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue)].ModuleType == "4")
            {
                if (ddlYesNo.SelectedValue == "yes")
                {
                    licences = 1;
                }
                else
                {
                    licences = 0;
                }
            }
            else
            {
                licences = Convert.ToInt32(tbAdditionalLicences.Text, 10);
            }
            // Converts the entered end-of-evaluation date from the user's date format into the
            // short "d" form before passing it on.
            string eoe = MKDataManipulation.ManipulationItem.DecodeDate(tbEndOfEvaluation.Text, lpwebfrontend.userloggedin.getFieldByName("DateFormat").AsString, "d");
            // A return value of 0 means success. On success the key text is in entrystring. On
            // failure htmlErrStr holds the message that is shown. Request.UserHostName is passed
            // for two separate arguments.
            if (algInterface.GenerateAdditionalKey(LPWASInterface.LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue), Request.UserHostName,
                Request.UserHostName, licences, tbAdditionalDays.Text, eoe,
                chkOnlineValidationRequired.Checked, Convert.ToInt32(ddlInstCodeType.SelectedValue, 10), tbInstCode.Text,
                ddlDemoversion.SelectedValue, ref entrystring, ref htmlErrStr, ddlActivationState.SelectedValue, chkUnlimitedInstallations.Checked, chkAbsoluteValue.Checked) == 0)
            {
                // The activation record is only written when "store in DB" is checked. Otherwise
                // the key is shown without being stored.
                if (chkStoreInDB.Checked == true)
                {
                    wasActivation = new WASActivation();
                    wasActivation.initObject(new WASActivations());
                    wasActivation.getFieldByName("Projectname").AsString = lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue).ProjectID;
                    wasActivation.getFieldByName("ModuleID").AsString = LPWASInterface.LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue);
                    wasActivation.getFieldByName("EntryKey").AsString = LPWASInterface.LPWebFrontend.AcquireKey(entrystring);
                    wasActivation.getFieldByName("Keytype").AsInteger = 1;
                    // Optional numeric fields are set only when filled in. Their text goes through
                    // base-10 conversion, which throws on non-numeric text, because CheckInput
                    // does not check these boxes.
                    if (tbCheckLicenceDays.Text != "")
                    {
                        wasActivation.getFieldByName("CheckLicenceDays").AsInteger = Convert.ToInt32(tbCheckLicenceDays.Text, 10);
                    }
                    wasActivation.getFieldByName("ExternalGroup").AsString = tbExternalGroup.Text;
                    wasActivation.getFieldByName("ExternalId").AsString = tbExternalID.Text;
                    wasActivation.getFieldByName("IsLocked").AsBoolean = chkIsLocked.Checked;
                    if (tbMaxTries.Text != "")
                    {
                        wasActivation.getFieldByName("MaxTries").AsInteger = Convert.ToInt32(tbMaxTries.Text, 10);
                    }
                    wasActivation.getFieldByName("Reseller").AsString = tbReseller.Text;
                    wasActivation.getFieldByName("Notice").AsString = tbNotice.Text;
                    wasActivation.getFieldByName("Created").AsDate = DateTime.Now;
                    wasActivation.getFieldByName("CreatedBy").AsString = lpwebfrontend.userloggedin.getFieldByName("Alias").AsString;

                    // The customer link is only written after the activation is stored, and it
                    // takes the activation ID from the record at that point.
                    if (wasActivation.storeInRecord(dbp))
                    {
                        int customerId;
                        // The hidden customer result must parse as an int. An empty or non-numeric
                        // value skips the mapping.
                        if (!string.IsNullOrEmpty(this.hfCustomerResult.Value) && int.TryParse(this.hfCustomerResult.Value, out customerId))
                        {
                            log.Debug("Create mapping to customer: " + tbCustomer.Text);
                            string query = "insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (";
                            query += customerId.ToString() + ", ";
                            query += wasActivation.getFieldByName("idWASActivation").AsString + ")";
                            dbp.execQuery(query);
                        }
                        lblInfo.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 411);
                        lblInfo.Visible = true;
                    }
                    else
                    {
                        lblKeys.Text = "";
                        lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 127);
                        lblError.Visible = true;
                    }
                }
                // The generated key text is shown in every success path, whether or not it was
                // stored.
                lblKeys.Text = entrystring;
                return;
            }
            else
            {
                // The error text from the algorithm interface goes straight into the label, and no
                // key is shown.
                lblError.Text = htmlErrStr;
                lblError.Visible = true;
                lblKeys.Text = "";
                return;
            }
        }
    }
    #endregion
}
