/*
 * Shows and edits one module entry of a license value set: a group of type 1 with one part of type
 * 1, whose values are keyed by token numbers. Page_Load checks the session login and the
 * ViewAndModify right. On first load it fills labels, dropdowns and fields, then caches the value
 * collection in Session under the group id, so the Save postback writes back the same records. A
 * group id of -1 means a new module is added under the set, and Save then creates the group, the
 * part and the values. ModuleChanged answers the client-side module dropdown through AjaxPro.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using log4net;
using System.Reflection;
using PelteLin.NET;
using LpWeb;
using AjaxPro;

/// <summary>
/// Implements IRequiresSessionState so that the page and its AjaxPro method can read and write the
/// session entries they use: LPWebFrontend, Username, dbp and the cached modValues collections.
/// </summary>
public class ModuleView : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.WebControls.Image imgHeader;
    protected Label lblHeader;
    protected Label lblInformation;
    protected Label lblError;
    protected Label lblInfo;
    protected Label lblModuleId;
    /// <summary>
    /// Editable only in add mode, where FillCombos fills it with the project's modules; in edit
    /// mode FillTextboxes replaces its items with the single stored ModuleId.
    /// </summary>
    protected DropDownList ddlModuleId;
    protected Label lblModuleName;
    protected TextBox tbModuleName;
    protected Label lblNumberOfLicenses;
    protected TextBox tbNumberOfLicenses;
    /// <summary>
    /// Yes/no choice with values 1 and 0, shown instead of tbNumberOfLicenses for modules of type
    /// 4.
    /// </summary>
    protected DropDownList ddlValue;
    protected Label lblModuleType;
    protected TextBox tbModuleType;
    protected Label lblValidUntilDay;
    protected TextBox tbValidUntilDay;
    protected Label lblValidUntil;
    protected TextBox tbValidUntil;
    protected Label lblDemo;
    protected CheckBox chkDemo;
    protected Label lblInternalFlag;
    protected TextBox tbInternalFlag;
    protected Label lblActivationState;
    protected DropDownList ddlActivationState;
    protected HtmlTable tblMV;
    /// <summary>
    /// Its date format is set from the user's DateFormat setting by InitAjaxCalendar.
    /// </summary>
    protected AjaxControlToolkit.CalendarExtender ceValidUntilDay;
    protected LinkButton lbSave;
    protected LinkButton lbCancel;
    /// <summary>
    /// Keeps the group id from the request across postbacks; the value -1 selects add mode
    /// everywhere in this page.
    /// </summary>
    protected HiddenField hfIdLicValueGroup;
    /// <summary>
    /// Id of the value set the module belongs to; used to find the project name, as the parent of a
    /// new group, and in the redirect back to LicenseView.
    /// </summary>
    protected HiddenField hfIdLicValueSet;
    /// <summary>
    /// Caches the project name found for the set, so FillCombos and Save query it at most once per
    /// page.
    /// </summary>
    protected HiddenField hfProjectname;

    private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// State value that makes storeInRecord remove a record; Save uses it to delete a group or part
    /// it has already stored when a later store fails.
    /// </summary>
    private const int RecordStateDelete = 2;

    /// <summary>
    /// Taken from Session in Page_Load; ModuleChanged reads it from Session again itself before
    /// using it.
    /// </summary>
    LPWASInterface.LPWebFrontend lpwebfrontend;

    /// <summary>
    /// Holds the value records of the edited part. It starts as an empty collection on first load,
    /// and FillTextboxes fills it in edit mode. On postback it is replaced by the instance cached
    /// in Session, and Save then changes or adds records in it.
    /// </summary>
    LpWeb.LicValues modValues = new LpWeb.LicValues();
    /// <summary>
    /// Database access object shared through Session["dbp"]; each method that uses it opens it,
    /// then closes it in its finally block when it is open.
    /// </summary>
    SJDBProperty dbp;

    protected void Page_Init(object sender, EventArgs e)
    {
        // Runs in Page_Init, before Page_Load fills the controls inside tblMV.
        LPWASInterface.LPWebFrontend.SurroundTable(this.tblMV);
    }

    /// <summary>
    /// Loads the content of this page.
    /// </summary>
    /// <param name="sender">The <c>object</c> that invoked this function.</param>
    /// <param name="e">Information about the invokation.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Register ajax class
        AjaxPro.Utility.RegisterTypeForAjax(typeof(ModuleView));

        bool showContent = true;
        lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];
        lblError.Visible = false;
        lblInfo.Visible = false;

        ///Check if a user is logged in redirect to login page
        try
        {
            // A missing Username session entry makes ToString throw, and the general catch below
            // turns that into the same transfer to the login page.
            if (Session["Username"].ToString() == "") Server.Transfer("Login.aspx?timeout=true");

            //Check if a user is allowed to access this page
            else if (!(bool)lpwebfrontend.userloggedin.getFieldByName("ViewAndModify").AsBoolean)
            {
                showContent = false;
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Server.Transfer ends the request by throwing ThreadAbortException; rethrowing it
            // keeps the general catch from handling a transfer as an error and transferring a
            // second time.
            throw;
        }
        catch (Exception)
        {
            Server.Transfer("Login.aspx?timeout=true");
        }

        log.Info("ModuleView.aspx");

        if (showContent == true)
        {
            this.Master.Theme = 1;

            // Reuses the session's database object, or creates one from the AS3 connection string
            // and keeps it in Session for later requests.
            dbp = Session["dbp"] as SJDBProperty;
            if (dbp == null)
            {
                dbp = new SJDBProperty("", System.Configuration.ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                Session["dbp"] = dbp;
            }

            // The ids are read from the request parameters only on first load; postbacks keep them
            // in the hidden fields.
            if (Page.IsPostBack == false)
            {
                hfIdLicValueSet.Value = Request.Params["MKWebRF_idLicValueSet"];
                hfIdLicValueGroup.Value = Request.Params["MKWebRF_idLicValueGroup"];

                // In add mode (-1) the module dropdown is the only identity field the user can
                // change. In edit mode it holds the existing id and is locked as well.
                if (this.hfIdLicValueGroup.Value == "-1")
                {
                    this.ddlModuleId.Enabled = true;
                    this.tbModuleName.Enabled = false;
                    this.tbModuleType.Enabled = false;
                }
                else
                {
                    this.ddlModuleId.Enabled = false;
                    this.tbModuleName.Enabled = false;
                    this.tbModuleType.Enabled = false;
                }

                // The order matters. FillCombos builds the ddlValue and ddlActivationState items
                // that FillTextboxes then selects from. In add mode it also sets the module name,
                // type and value layout.
                FillLabels();
                FillCombos();
                FillTextboxes();
                InitAjaxCalendar();

                // The key includes the group id, so a new module is cached as "modValues-1";
                // Page_Load reads the same key back on postback, and Save uses that instance.
                Session["modValues" + this.hfIdLicValueGroup.Value] = modValues;                
            }
            else
            {
                modValues = Session["modValues" + this.hfIdLicValueGroup.Value] as LpWeb.LicValues;
            }
        }
        else
        {
            log.Debug("Access Denied!");
            // Users without the ViewAndModify right are sent to Tools.aspx with access=denied.
            Server.Transfer("Tools.aspx?access=denied");
        }
    }

    /// <summary>
    /// Easy accessors for fields of the used DefaultProfile type.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)(this.Context.Profile);
        }
    }

    /// <summary>
    /// Easy accessors for fields of the GlobalApplication type.
    /// </summary>
    protected new ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax)(this.Context.ApplicationInstance);
        }
    }

    /// <summary>
    /// Easy accessors for fields of the master page type.
    /// </summary>
    public new ASMaster Master
    {
        get
        {
            return (ASMaster)(base.Master);
        }
    }

    /// <summary>
    /// Returns the given id as a plain integer string for use in a query.
    /// </summary>
    private static string ToSqlId(string value)
    {
        // Parses the id so that only a plain integer reaches the query text; a value that does not
        // parse, including null, yields 0. Example: "42" gives "42", "-1" gives "-1" and "abc"
        // gives "0".
        int id;
        int.TryParse(value, out id);
        return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Every text comes from the language collection by a numeric text id in the logged-in user's
    /// language.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("LicenseView.FillLabels called");

        this.lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 26); // "Edit LicenseFile Data");
        this.lblInformation.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 468);
        
        this.lblModuleId.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 458); // "Module Id:"
        this.lblModuleName.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 459); // "Module Name :"
        this.lblNumberOfLicenses.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 460); // "Number of Licenses:"
        this.lblModuleType.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 461); // "Type:"
        this.lblValidUntilDay.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 462); // "Valid until(date):"
        this.lblValidUntil.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 463); // "Valid until(days):" 
        this.lblDemo.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 464); // "Demo Mode:"
        this.lblInternalFlag.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 465); // "Internal Flag:"
        this.lblActivationState.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 466); // "Activation State:";

        this.lbSave.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 72); // "Save"
        this.lbCancel.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 34); // "Cancel"
    }

    /// <summary>
    /// Builds the fixed choices for ddlValue and ddlActivationState. In add mode only, it also
    /// lists the modules of the set's project and shows the name, type and value layout for the
    /// first one. Any exception, including a project that cannot be found, makes the page read-only
    /// and shows the message.
    /// </summary>
    private void FillCombos()
    {
        log.Debug("ModuleView.FillCombos called...");

        this.ddlValue.Items.Clear();
        // ddlValue offers text 231 with value 1 and text 232 with value 0; these are the values a
        // type-4 module stores in token 1.
        this.ddlValue.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 231), "1"));
        this.ddlValue.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 232), "0"));
        this.ddlValue.SelectedIndex = 0;

        this.ddlActivationState.Items.Clear();
        // The activation state values 0, 1 and 2 are what FillTextboxes selects for token 10 and
        // what Save stores.
        this.ddlActivationState.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 2521), "0"));
        this.ddlActivationState.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 2522), "1"));
        this.ddlActivationState.Items.Add(new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 2523), "2"));
        this.ddlActivationState.SelectedIndex = 0;

        try
        {
            /// ModuleId can only be added. Fill combobox with all available modules not used
            if (this.hfIdLicValueGroup.Value == "-1")
            {
                string sqlQuery = "";
                string projectname = "";
                // The set's project name is read through its activation row only when
                // hfProjectname is still empty, and it is kept there for later postbacks and Save.
                if (string.IsNullOrEmpty(this.hfProjectname.Value))
                {
                    dbp.open("", "");
                    sqlQuery = "select A.Projectname ";
                    sqlQuery += "from tblWASActivation A inner join tblLVSActivation LVSA on A.idWASActivation = LVSA.idxWASActivation ";
                    sqlQuery += "where LVSA.idxLicValueSet = " + ToSqlId(this.hfIdLicValueSet.Value);
                    projectname = dbp.getStr(sqlQuery, "Projectname");

                    this.hfProjectname.Value = projectname;
                }
                else
                {
                    projectname = this.hfProjectname.Value;
                }
                log.Debug("Projectname is: " + projectname);

                LpWeb.WebProject project = this.lpwebfrontend.projects.getProjectByIdOrDesc(projectname);
                if (project != null)
                {
                    // The module combo is filled from the project object held by lpwebfrontend,
                    // not from the database.
                    this.lpwebfrontend.FillModuleCombo(this.ddlModuleId, project, false, false);

                    //Set ModuleName and ModuleType 
                    if (this.ddlModuleId.Items.Count > 0)
                    {
                        // The first module is preselected, and its name and display type are
                        // shown, matching what ModuleChanged returns when that module is chosen.
                        this.ddlModuleId.SelectedIndex = 0;
                        this.tbModuleName.Text = project.Modules[this.ddlModuleId.SelectedValue].ModuleName;
                        this.tbModuleType.Text = this.lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue(project.Modules[this.ddlModuleId.SelectedValue].ModuleType, "");

                        // A type "4" module holds a yes/no flag. The label switches to text 379,
                        // and the dropdown replaces the number textbox through CSS display, so
                        // both controls stay in the page and post back.
                        if (project.Modules[this.ddlModuleId.SelectedValue].ModuleType == "4")
                        {
                            this.lblNumberOfLicenses.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 379); // "Flag";
                            this.ddlValue.Style.Remove("display");
                            this.tbNumberOfLicenses.Style.Add("display", "none");
                        }
                        else
                        {
                            this.lblNumberOfLicenses.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 460); // "Number of Licenses:"
                            this.ddlValue.Style.Add("display", "none");
                            this.tbNumberOfLicenses.Style.Remove("display");
                        }
                    }
                }
                else
                {
                    // A project that cannot be found aborts the filling; the catch below shows
                    // text 467 and disables the fields.
                    throw (new Exception(MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 467)));
                }
            }
        }
        catch (Exception ex)
        {
            log.Error("ModuleView.FillCombos causes an exception: ", ex);
            DisablePage(); //Edit page is disabled to give view only access

            this.lblError.Text = ex.Message;
            this.lblError.Visible = true;
        }
        finally
        {
            // dbp is opened only when the project name had to be queried, so the close is guarded
            // by Open.
            if (dbp.Open) dbp.close();
        }
    }

    /// <summary>
    /// In edit mode, reads the visible values of the group's module part and copies them into the
    /// controls by token; in add mode it does nothing. A failed read only shows an error. An
    /// exception also locks the fields and the Save link.
    /// </summary>
    private void FillTextboxes()
    {
        try
        {
            log.Debug("ModuleView.FillTextboxes called");
            if (this.hfIdLicValueGroup.Value != "-1")
            {
                string moduleType;
                string readMVStr;

                // Selects the values of the type-1 part in the type-1 group. Only tokens marked
                // visible in tblLVSCtrl for the set's project are kept, falling back to the '*'
                // rows when the project has no rows of its own, and they are ordered by Sortorder.
                readMVStr = "select LV.* ";
                readMVStr += "from tblLicValue LV inner join tblLicValuePart LVP on LV.idxLicValuePart = LVP.idLicValuePart and LVP.Parttype = 1 ";
                readMVStr += "inner join tblLicValueGroup LVG on LVP.idxLicValueGroup = LVG.idLicValueGroup and LVG.Grouptype = 1 ";
                readMVStr += "inner join tblLicValueSet LVS on LVG.idxLicValueSet = LVS.idLicValueSet ";
                readMVStr += "inner join tblLVSActivation LVA on LVA.idxLicValueSet = LVS.idLicValueSet ";
                readMVStr += "inner join tblWASActivation Act on Act.idWASActivation = LVA.idxWASActivation ";
                readMVStr += "inner join tblLVSCtrl LVSC on LVSC.Grouptype = LVG.Grouptype and LVSC.Projectname = IsNull((select distinct(Projectname) from tblLVSCtrl where Projectname = Act.Projectname), '*') and LVSC.Parttype = LVP.Parttype and LVSC.Token = LV.LVToken and ISNULL(LVSC.IsVisible, 0) = 1 ";
                readMVStr += "where LVG.idLicValueGroup = " + ToSqlId(this.hfIdLicValueGroup.Value);
                readMVStr += " order by LVG.idLicValueGroup, LVSC.Sortorder";

                dbp.open("", "");
                // readCollFromDB fills modValues, which Page_Load then caches in Session and Save
                // later writes back.
                if (modValues.readCollFromDB(dbp, readMVStr))
                {
                    this.ddlModuleId.Items.Clear();
                    // The dropdown gets one item, the group's stored ModuleId, because an existing
                    // module's id is not edited here.
                    this.ddlModuleId.Items.Add(dbp.getStr("select ModuleId from tblLicValueGroup where idLicValueGroup = " + ToSqlId(this.hfIdLicValueGroup.Value), "ModuleId"));

                    for (int i = 0; i < modValues.Count; i++)
                    {
                        LpWeb.LicValue mv = modValues[i] as LpWeb.LicValue;
                        // Token meanings as used here: 1 value, 2 valid-until date, 3 demo, 4
                        // type, 5 valid-until days, 6 fallback date, 7 name, 9 internal flag and
                        // 10 activation state; other tokens are ignored.
                        switch (mv.getFieldByName("LVToken").AsInteger)
                        {
                            case 1:
                                // Where token 1 goes depends on the type text shown so far. If
                                // token 4 is read later, case 4 moves the value into the dropdown.
                                if (tbModuleType.Text == this.lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue("4", ""))
                                    this.ddlValue.SelectedValue = mv.getValue();
                                else
                                    this.tbNumberOfLicenses.Text = mv.getValue();
                                break;
                            case 2:
                                this.tbValidUntilDay.Text = this.lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(mv.getValue(), "");

                                if (!string.IsNullOrEmpty(this.tbValidUntilDay.Text))
                                {
                                    // Keeps the first 10 characters, the date part, e.g.
                                    // "31.12.2011 00:00:00" becomes "31.12.2011". A non-empty
                                    // value shorter than 10 characters throws here, and the catch
                                    // below reports it and makes the page read-only.
                                    this.tbValidUntilDay.Text = this.tbValidUntilDay.Text.Substring(0, 10);
                                }
                                break;
                            case 3:
                                this.chkDemo.Checked = SWUtil.isStrYes(mv.getValue());
                                break;
                            case 4:
                                moduleType = mv.getValue();

                                this.tbModuleType.Text = this.lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue(moduleType, "");
                                
                                // A type of "4", or "y" in either case, with a number already in
                                // the textbox means token 1 was read before the type was known.
                                // The value then moves into the flag dropdown and the textbox is
                                // cleared. Example: token 1 "1" followed by token 4 "4" gives
                                // ddlValue 1 and an empty textbox.
                                if (((moduleType == "4") || (moduleType.ToLower() == "y"))
                                    && (!string.IsNullOrEmpty(this.tbNumberOfLicenses.Text)))
                                {
                                    this.ddlValue.SelectedValue = this.tbNumberOfLicenses.Text;
                                    this.tbNumberOfLicenses.Text = "";
                                }
                                break;
                            case 5:
                                this.tbValidUntil.Text = mv.getValue();
                                break;
                            case 6:
                                // Token 6 is used only when token 2 left the date empty, and it is
                                // cut to its first 10 characters in the same way.
                                if (string.IsNullOrEmpty(this.tbValidUntilDay.Text))
                                {
                                    this.tbValidUntilDay.Text = this.lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(mv.getValue(), "");

                                    if (!string.IsNullOrEmpty(this.tbValidUntilDay.Text))
                                    {
                                        this.tbValidUntilDay.Text = this.tbValidUntilDay.Text.Substring(0, 10);
                                    }
                                }
                                break;
                            case 7:
                                this.tbModuleName.Text = mv.getValue();
                                break;
                            case 9:
                                this.tbInternalFlag.Text = mv.getValue();

                                // The flag is stored in double quotes, as Save writes it, so the
                                // first and last characters are stripped. Example: "\"abc\"" is
                                // shown as abc. A value shorter than 2 characters is shown
                                // unchanged.
                                if (this.tbInternalFlag.Text.Length >= 2)
                                {
                                    this.tbInternalFlag.Text = this.tbInternalFlag.Text.Substring(1, this.tbInternalFlag.Text.Length - 2);
                                }
                                break;
                            case 10:
                                // Setting SelectedValue to a value that no item has throws, and
                                // the catch below then locks the page.
                                this.ddlActivationState.SelectedValue = mv.getValue();
                                break;
                            default:
                                //nothing to do
                                break;
                        }
                    }

                    //Sets correct label for Module Content
                    if (tbModuleType.Text == this.lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue("4", ""))
                    {
                        this.lblNumberOfLicenses.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 379); // "Flag";
                        this.ddlValue.Style.Remove("display");
                        this.tbNumberOfLicenses.Style.Add("display", "none");
                    }
                    else
                    {
                        this.lblNumberOfLicenses.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 460); // "Number of Licenses:"
                        this.ddlValue.Style.Add("display", "none");
                        this.tbNumberOfLicenses.Style.Remove("display");
                    }
                }
                else
                {
                    // When readCollFromDB returns false, only text 455 is shown. Unlike the catch
                    // below, the fields and the Save link stay enabled.
                    this.lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 455); // "Unable to read module values!"
                    this.lblError.Visible = true;
                }
            }
        }
        catch (Exception ex)
        {
            log.Error("ModuleView.FillTextboxes causes an exception: ", ex);
            DisablePage();
            // DisablePage leaves the Save link alone, so it is turned off here to keep a failed
            // read from being saved.
            this.lbSave.Enabled = false;
            this.lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 455); // "Unable to read module values!"
            this.lblError.Visible = true;
        }
        finally
        {
            if (dbp.Open) dbp.close();
        }
    }

    private void InitAjaxCalendar()
    {
        // Converts the user's DateFormat setting to .NET format letters: D becomes d, Y becomes y
        // and m becomes M. Example: "DD.mm.YYYY" becomes "dd.MM.yyyy".
        this.ceValidUntilDay.Format = this.lpwebfrontend.userloggedin.getFieldByName("DateFormat").AsString.Replace('D', 'd').Replace('Y', 'y').Replace('m', 'M');        
    }

    /// <summary>
    /// Function to disable all edit fields - because the given license is e.g. a demo
    /// </summary>
    private void DisablePage()
    {
        // Only the input fields are turned off here. ddlValue, lbSave and lbCancel keep their
        // state, and FillTextboxes disables lbSave itself.
        this.tbInternalFlag.Enabled = false;
        this.tbModuleName.Enabled = false;
        this.tbModuleType.Enabled = false;
        this.tbNumberOfLicenses.Enabled = false;
        this.tbValidUntil.Enabled = false;
        this.tbValidUntilDay.Enabled = false;
        this.chkDemo.Enabled = false;
        this.ddlActivationState.Enabled = false;
        this.ddlModuleId.Enabled = false;
    }

    /// <summary>
    /// Checks the posted fields and collects one message per bad field, then writes the messages
    /// into lblError. It returns false if any check failed, so Save stores nothing. Empty fields
    /// pass every check.
    /// </summary>
    private bool CheckInput()
    {
        bool ok = true;
        ArrayList errorTexts = new ArrayList();

        try
        {
            log.Debug("ModuleView.CheckInput called...");
            
            // The internal flag text is passed through ValidateString and written back into the
            // textbox before Save reads it, so Save stores the result of that call.
            this.tbInternalFlag.Text = LPWASInterface.LPWebFrontend.ValidateString(this.tbInternalFlag.Text);

            if (!string.IsNullOrEmpty(this.tbValidUntilDay.Text))
            {
                // GetDateFromFormated signals an unreadable date with DateTime.MinValue. The
                // message names the field by its label without the colon, and names the expected
                // type with text 59.
                DateTime date = this.lpwebfrontend.GetDateFromFormated(this.tbValidUntilDay.Text);
                if (date == DateTime.MinValue)
                {
                    errorTexts.Add(LPWASInterface.LPWASLanguageCollection.getErrorText(this.lpwebfrontend.Language, "wrong.type", this.lblValidUntilDay.Text.Replace(":", ""), MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 59)));
                    ok = false;
                    log.Warn("valid until day must be from type date!");
                }
            }

            if (!string.IsNullOrEmpty(this.tbNumberOfLicenses.Text))
            {
                try
                {
                    // The value is parsed only to test it. Convert.ToInt32 with base 10 throws for
                    // non-numeric text or values outside Int32, for example "12a" or "3000000000".
                    Convert.ToInt32(this.tbNumberOfLicenses.Text, 10);
                }
                catch (Exception)
                {
                    errorTexts.Add(LPWASInterface.LPWASLanguageCollection.getErrorText(this.lpwebfrontend.Language, "wrong.type", this.lblNumberOfLicenses.Text.Replace(":", ""), MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 61)));
                    ok = false;
                    log.Warn("number of licenses must be from type integer!");
                }
            }

            if (!string.IsNullOrEmpty(this.tbValidUntil.Text))
            {
                try
                {
                    // Same integer check for the valid-until days, reported with the expected type
                    // text 61.
                    Convert.ToInt32(this.tbValidUntil.Text, 10);
                }
                catch (Exception)
                {
                    errorTexts.Add(LPWASInterface.LPWASLanguageCollection.getErrorText(this.lpwebfrontend.Language, "wrong.type", this.lblValidUntil.Text.Replace(":", ""), MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 61)));
                    ok = false;
                    log.Warn("number of licenses must be from type integer!");
                }
            }
        }
        catch (Exception ex)
        {
            log.Error("ModuleView.CheckInput causes an exception: ", ex);
            // An unexpected exception's own message is shown together with any messages collected
            // so far.
            errorTexts.Add(ex.Message);
            ok = false;
        }

        if (errorTexts.Count > 0)
        {
            this.lblError.Visible = true;
            for (int i = 0; i < errorTexts.Count; i++)
            {
                // Appends to any text already in lblError, with <br /> between entries.
                if (!string.IsNullOrEmpty(this.lblError.Text)) this.lblError.Text += "<br />";
                this.lblError.Text += errorTexts[i].ToString();
            }
        }

        return ok;
    }

    /// <summary>
    /// Stores the form once CheckInput succeeds, then redirects back to LicenseView for the set
    /// with AccIdx=2. In add mode it creates the group, the part and eight values. In edit mode it
    /// updates only the cached records for tokens 1, 2, 3, 5, 9 and 10, so the name, type and
    /// module id are not written. On any exception the user stays on the page with text 456.
    /// </summary>
    private void Save()
    {
        string value;
        try
        {
            log.Debug("Store License File information.");

            if (CheckInput())
            {
                dbp.open("", "");

                if (this.hfIdLicValueGroup.Value == "-1") //Add new module
                {
                    log.Debug("Create new module.");

                    string projectname;
                    string sqlQueryProjectname = "select A.Projectname ";
                    sqlQueryProjectname += "from tblWASActivation A inner join tblLVSActivation LVSA on A.idWASActivation = LVSA.idxWASActivation ";
                    sqlQueryProjectname += "where LVSA.idxLicValueSet = " + ToSqlId(this.hfIdLicValueSet.Value);

                    if (string.IsNullOrEmpty(this.hfProjectname.Value))
                    {
                        dbp.open("", "");
                        projectname = dbp.getStr(sqlQueryProjectname, "Projectname");
                        this.hfProjectname.Value = projectname;
                    }
                    else
                    {
                        projectname = this.hfProjectname.Value;
                    }
                    log.Debug("Projectname is: " + projectname);
                    // The project is looked up again by name, because only the name survives the
                    // postback in hfProjectname.
                    LpWeb.WebProject project = this.lpwebfrontend.projects.getProjectByIdOrDesc(projectname);

                    // The module selected in ddlModuleId supplies the number, the type character
                    // and the name written below.
                    LpWeb.clModule module = project.Modules[this.ddlModuleId.SelectedValue];

                    LpWeb.LicValueGroup grp = new LpWeb.LicValueGroup();
                    grp.initObject(new LpWeb.LicValueGroups());
                    LpWeb.LicValuePart part = new LicValuePart();
                    part.initObject(new LpWeb.LicValueParts());
                    LpWeb.LicValue mv;

                    // The new group hangs under the set, is of type 1 like the groups
                    // FillTextboxes reads, and carries the module number.
                    grp.getFieldByName("idxLicValueSet").AsString = hfIdLicValueSet.Value;
                    grp.getFieldByName("Grouptype").AsString = "1";
                    grp.getFieldByName("ModuleId").AsString = module.ModuleNumber;

                    // After a successful store, the group's new idLicValueGroup is read back into
                    // the part, so the group must be stored before the part.
                    if (grp.storeInRecord(dbp))
                    {
                        part.getFieldByName("idxLicValueGroup").AsInteger = grp.getFieldByName("idLicValueGroup").AsInteger;
                    }
                    else
                    {
                        throw new Exception("Unable to store LicValueGroup!");
                    }
                    part.getFieldByName("Parttype").AsString = "1";

                    // If the part cannot be stored, the group stored above is removed by storing
                    // it again in the delete state, and then the error is raised.
                    if (!part.storeInRecord(dbp))
                    {
                        //rollback af LicValueGroup
                        grp.State = RecordStateDelete;
                        grp.storeInRecord(dbp);

                        throw new Exception("Unable to store LicValuePart!");
                    }

                    // Each value record gets the part id and a token matching the cases
                    // FillTextboxes reads. Token 1 takes the dropdown's 1 or 0 for a type-4
                    // module, and the textbox number otherwise.
                    mv = new LpWeb.LicValue();
                    mv.initObject(modValues);
                    mv.getFieldByName("idxLicValuePart").AsInteger = part.getFieldByName("idLicValuePart").AsInteger;
                    mv.getFieldByName("LVToken").AsString = "1";
                    if (tbModuleType.Text == this.lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue("4", ""))
                        mv.setValue(this.ddlValue.SelectedValue);
                    else
                        mv.setValue(this.tbNumberOfLicenses.Text);                    
                    modValues.Add(mv);

                    mv = new LpWeb.LicValue();
                    mv.initObject(modValues);
                    mv.getFieldByName("idxLicValuePart").AsInteger = part.getFieldByName("idLicValuePart").AsInteger;
                    mv.getFieldByName("LVToken").AsString = "2";
                    // A date is stored in the "u" pattern without its trailing Z, i.e. as
                    // yyyy-MM-dd HH:mm:ss; an empty field is stored as an empty string.
                    if (!string.IsNullOrEmpty(this.tbValidUntilDay.Text))
                    {
                        value = this.lpwebfrontend.GetDateFromFormated(this.tbValidUntilDay.Text).ToString("u").TrimEnd('Z');
                        mv.setValue(value);
                    }
                    else
                    {
                        mv.setValue("");
                    }
                    modValues.Add(mv);

                    mv = new LpWeb.LicValue();
                    mv.initObject(modValues);
                    mv.getFieldByName("idxLicValuePart").AsInteger = part.getFieldByName("idLicValuePart").AsInteger;
                    mv.getFieldByName("LVToken").AsString = "3";
                    if (chkDemo.Checked)
                        mv.setValue("1");
                    else
                        mv.setValue("0");
                    modValues.Add(mv);

                    mv = new LpWeb.LicValue();
                    mv.initObject(modValues);
                    mv.getFieldByName("idxLicValuePart").AsInteger = part.getFieldByName("idLicValuePart").AsInteger;
                    mv.getFieldByName("LVToken").AsString = "4";
                    // The type is written as the module's type character in upper case. On
                    // reading, FillTextboxes treats "4", or "y" in either case, as a flag.
                    mv.setValue(module.ModuleTypeChar.ToUpper());
                    modValues.Add(mv);

                    mv = new LpWeb.LicValue();
                    mv.initObject(modValues);
                    mv.getFieldByName("idxLicValuePart").AsInteger = part.getFieldByName("idLicValuePart").AsInteger;
                    mv.getFieldByName("LVToken").AsString = "5";
                    // Empty days are stored as "0" rather than left blank.
                    if (!string.IsNullOrEmpty(this.tbValidUntil.Text))
                    {
                        mv.setValue(this.tbValidUntil.Text);
                    }
                    else
                    {
                        mv.setValue("0");
                    }
                    modValues.Add(mv);

                    mv = new LpWeb.LicValue();
                    mv.initObject(modValues);
                    mv.getFieldByName("idxLicValuePart").AsInteger = part.getFieldByName("idLicValuePart").AsInteger;
                    mv.getFieldByName("LVToken").AsString = "7";
                    mv.setValue(module.ModuleName);
                    modValues.Add(mv);

                    mv = new LpWeb.LicValue();
                    mv.initObject(modValues);
                    mv.getFieldByName("idxLicValuePart").AsInteger = part.getFieldByName("idLicValuePart").AsInteger;
                    mv.getFieldByName("LVToken").AsString = "9";
                    // Stored in double quotes; FillTextboxes strips them again when the module is
                    // opened.
                    mv.setValue("\"" + this.tbInternalFlag.Text + "\"");
                    modValues.Add(mv);

                    mv = new LpWeb.LicValue();
                    mv.initObject(modValues);
                    mv.getFieldByName("idxLicValuePart").AsInteger = part.getFieldByName("idLicValuePart").AsInteger;
                    mv.getFieldByName("LVToken").AsString = "10";
                    mv.setValue(this.ddlActivationState.SelectedValue);
                    modValues.Add(mv);

                    // All eight values are written in one storeCollInDB call. If it fails, the
                    // part and the group are deleted in the delete state before the error is
                    // raised.
                    if (modValues.storeCollInDB(dbp))
                    {
                        Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + this.hfIdLicValueSet.Value + "&AccIdx=2");
                    }
                    else
                    {
                        grp.State = RecordStateDelete;
                        grp.storeInRecord(dbp);
                        part.State = RecordStateDelete;
                        part.storeInRecord(dbp);
                        
                        throw new Exception("Unable to store license data!");
                    }
                }
                else //Edit existing module
                {
                    log.Debug("Store existing module.");

                    //Set right value for number of licenses - if module is a flag
                    if (tbModuleType.Text == this.lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue("4", ""))
                        modValues.getValue(1, false).setValue(this.ddlValue.SelectedValue);
                    else
                        modValues.getValue(1, false).setValue(this.tbNumberOfLicenses.Text);

                    if (!string.IsNullOrEmpty(this.tbValidUntilDay.Text))
                    {
                        value = this.lpwebfrontend.GetDateFromFormated(this.tbValidUntilDay.Text).ToString("u").TrimEnd('Z');
                        modValues.getValue(2, false).setValue(value);
                    }
                    else
                    {
                        modValues.getValue(2, false).setValue("");
                    }

                    if (chkDemo.Checked)
                        modValues.getValue(3, false).setValue("1");
                    else
                        modValues.getValue(3, false).setValue("0");

                    if (!string.IsNullOrEmpty(this.tbValidUntil.Text))
                    {
                        modValues.getValue(5, false).setValue(this.tbValidUntil.Text);
                    }
                    else
                    {
                        modValues.getValue(5, false).setValue("0");
                    }

                    modValues.getValue(9, false).setValue("\"" + this.tbInternalFlag.Text + "\"");
                    modValues.getValue(10, false).setValue(this.ddlActivationState.SelectedValue);

                    if (modValues.storeCollInDB(dbp))
                    {
                        Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + this.hfIdLicValueSet.Value + "&AccIdx=2");
                    }
                    else
                    {
                        throw new Exception("Unable to store license data!");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            log.Error("ModuleView.Save causes an exception: ", ex);

            // Every failure in Save ends here and shows only text 456; the detailed exception goes
            // to the log.
            this.lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 456); // "Error while saving ModuleView."
            this.lblError.Visible = true;
        }
        finally
        {
            if (dbp.Open) dbp.close();
        }
    }

    /// <summary>
    /// Function is used when module is changed. Name, type and value field should be updated
    /// </summary>
    /// <param name="project">Projectname</param>
    /// <param name="moduleId">New module id.</param>
    /// <returns>String with name, type and value for page. Seperated with #_#</returns>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public string ModuleChanged(string project, string moduleId)
    {
        // Called through AjaxPro from the module dropdown. The reply has four parts joined with
        // #_#: the module name, the display type, "yn" for type 4 or "std" otherwise, and label
        // text 379 or 460. Example: a type-4 module gives name#_#type#_#yn#_#flag label. An
        // unknown project, a null module or an exception returns an empty string.
        string response = "";
        try
        {
            log.Debug("Module chaged. Projectname is " + project + " and module new is " + moduleId);
            // Does not depend on Page_Load having run: the frontend object is taken from Session
            // again for this call.
            this.lpwebfrontend = this.Session["LPWebFrontend"] as LPWASInterface.LPWebFrontend;
            WebProject prj = this.lpwebfrontend.projects.getProjectByIdOrDesc(project);
            if(prj != null)
            {
                clModule mod = prj.Modules[moduleId];
                if(mod != null)
                {
                    if (mod.ModuleType == "4")
                    {
                        response = mod.ModuleName + "#_#" +  this.lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue(mod.ModuleType, "") + "#_#yn#_#" + MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 379);                        
                    }
                    else
                    {
                        response = mod.ModuleName + "#_#" + this.lpwebfrontend.DataManipulation.ModuleType.DB2DisplayValue(mod.ModuleType, "") + "#_#std#_#" + MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 460);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            log.Error("Error in DetermineModules (Ajax): ", ex);
            response = "";
        }
        return response;
    }

    protected void lbSave_Click(object sender, EventArgs e)
    {
        // Validation, storing and the redirect all happen inside Save.
        log.Debug("ModuleView.Save called");
        Save();
    }

    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug("ModuleView.Cancel called");
        // Returns to LicenseView for the same set without storing anything; the cached modValues
        // entry stays in Session.
        Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + this.hfIdLicValueSet.Value + "&AccIdx=2");
    }
}
