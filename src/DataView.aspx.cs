/*
 * An ASP.NET page that shows and edits one license parameter: a value part holding the parameter
 * name, and a license value holding the value text and a visibility flag. On the first request
 * Page_Load copies the set, group and part ids from the request into hidden fields and fills the
 * captions. For an existing part it loads the value and part rows into dataValues and
 * dataValueParts, and keeps both collections in session so postbacks can reuse them. Save checks
 * the input, then either creates a part (and a group if needed) plus a value, or updates the
 * loaded ones, and redirects to the license view. The database object dbp is shared through
 * session and is opened and closed around each database step.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Configuration;

/// <summary>
/// DataView class.
/// </summary>
public class DataView : global::System.Web.UI.Page, global::System.Web.SessionState.IRequiresSessionState {
    
    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
    /// <summary>
    /// Taken from session in Page_Load; supplies the display language and the logged-in user
    /// record, so it must be set before FillLabels, FillTextboxes or CheckInput run.
    /// </summary>
    private LPWASInterface.LPWebFrontend lpwebfrontend;
    /// <summary>
    /// Shared through session; FillTextboxes and Save each open it and close it in a finally block.
    /// </summary>
    private PelteLin.NET.SJDBProperty dbp;
    /// <summary>
    /// Filled by FillTextboxes on the first request and replaced from session on each postback;
    /// Save adds a new value to it or changes a loaded one.
    /// </summary>
    private LpWeb.LicValues dataValues = new LpWeb.LicValues();
    /// <summary>
    /// Holds the part row read by FillTextboxes; on a postback it is restored from session, and the
    /// edit branch of Save uses its first entry.
    /// </summary>
    private LpWeb.LicValueParts dataValueParts = new LpWeb.LicValueParts();
    
    /// <summary>
    /// Profile property.
    /// </summary>
    protected global::System.Web.Profile.DefaultProfile Profile {
        get {
            return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    /// <summary>
    /// ApplicationInstance property.
    /// </summary>
    protected global::ASP.global_asax ApplicationInstance {
        get {
            return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
    
    /// <summary>
    /// Master property.
    /// </summary>
    public new global::ASMaster Master {
        get {
            return ((global::ASMaster)(base.Master));
        }
    }
    
    /// <summary>
    /// imgHeader control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Image imgHeader;
    
    /// <summary>
    /// lblHeader control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblHeader;
    
    /// <summary>
    /// lblInformation control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblInformation;
    
    /// <summary>
    /// lblError control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblError;
    
    /// <summary>
    /// lblInfo control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblInfo;
    
    /// <summary>
    /// lblParameter control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblParameter;
    
    /// <summary>
    /// tbParameter control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox tbParameter;
    
    /// <summary>
    /// lblValue control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblValue;
    
    /// <summary>
    /// tbValue control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox tbValue;
    
    /// <summary>
    /// lblVisibleInLicenseViewer control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblVisibleInLicenseViewer;
    
    /// <summary>
    /// chkVisibleInLicenseViewer control.
    /// </summary>
    protected global::System.Web.UI.WebControls.CheckBox chkVisibleInLicenseViewer;
    
    /// <summary>
    /// tblDV control.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlTable tblDV;
    
    /// <summary>
    /// lbSave control.
    /// </summary>
    protected global::System.Web.UI.WebControls.LinkButton lbSave;
    
    /// <summary>
    /// lbCancel control.
    /// </summary>
    protected global::System.Web.UI.WebControls.LinkButton lbCancel;
    
    /// <summary>
    /// hfIdLicValuePart control.
    /// </summary>
    protected global::System.Web.UI.WebControls.HiddenField hfIdLicValuePart;
    
    /// <summary>
    /// hfIdLicValueGroup control.
    /// </summary>
    protected global::System.Web.UI.WebControls.HiddenField hfIdLicValueGroup;
    
    /// <summary>
    /// hfIdLicValueSet control.
    /// </summary>
    protected global::System.Web.UI.WebControls.HiddenField hfIdLicValueSet;
    
    public DataView() {
    }
    
    /// <summary>
    /// Sets every caption through a numeric text id looked up in the user's language, so the page
    /// follows the language held by lpwebfrontend.
    /// </summary>
    private void FillLabels() {
        log.Debug("LicenseView.FillLabels called");
        lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 26);
        lblInformation.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 468);
        lblParameter.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 477);
        lblValue.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 478);
        lblVisibleInLicenseViewer.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 479);
        lbSave.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
        lbCancel.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
    }
    
    /// <summary>
    /// Loads the value and parameter name for an existing part; a part id of "-1" marks a new
    /// record and leaves the controls empty.
    /// </summary>
    private void FillTextboxes() {
        try {
            log.Debug("ModuleView.FillTextboxes called");
            if (hfIdLicValuePart.Value != "-1") {
                int idLicValuePart;
                // A non-numeric id shows the generic error text and returns before any query; the
                // finally block still runs and only closes dbp if it is open.
                if (!int.TryParse(hfIdLicValuePart.Value, out idLicValuePart)) {
                    log.Error("Invalid LicValuePart id!");
                    lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 455);
                    lblError.Visible = true;
                    return;
                }
                // Reads value rows for this part through its group, set and activation, keeping
                // only rows with a visible control entry whose token matches; the project name
                // falls back to '*' when no control row names the activation's project.
                string sql = "select LV.* from tblLicValue LV inner join tblLicValuePart LVP on LV.idxLicValuePart = LVP.idLicValuePart and LVP.Parttype = 2 inner join tblLicValueGroup LVG on LVP.idxLicValueGroup = LVG.idLicValueGroup and LVG.Grouptype = 2 inner join tblLicValueSet LVS on LVG.idxLicValueSet = LVS.idLicValueSet inner join tblLVSActivation LVA on LVA.idxLicValueSet = LVS.idLicValueSet inner join tblWASActivation Act on Act.idWASActivation = LVA.idxWASActivation inner join tblLVSCtrl LVSC on LVSC.Grouptype = LVG.Grouptype and LVSC.Projectname = IsNull((select distinct(Projectname) from tblLVSCtrl where Projectname = Act.Projectname), '*') and LVSC.Parttype = LVP.Parttype and LVSC.Token = LV.LVToken and ISNULL(LVSC.IsVisible, 0) = 1 where LVP.idLicValuePart = " + idLicValuePart + " order by LVG.idLicValueGroup, LVSC.Sortorder";
                dbp.open("", "");
                if (dataValues.readCollFromDB(dbp, sql)) {
                    if (dataValues.Count > 0) {
                        // Only the first row fills the controls, even if the query returns
                        // several.
                        LpWeb.LicValue licValue = dataValues[0] as LpWeb.LicValue;
                        tbValue.Text = licValue.getValue();
                        chkVisibleInLicenseViewer.Checked = licValue.getFieldByName("isVisible").AsBoolean;
                        // The part is looked up by the value row's idxLicValuePart rather than by
                        // the hidden field, so the name comes from the row that supplied the
                        // value.
                        sql = "select * from tblLicValuePart where idLicValuePart = " + licValue.getFieldByName("idxLicValuePart").AsString;
                        if (dataValueParts.readCollFromDB(dbp, sql)) {
                            if (dataValueParts.Count > 0) {
                                tbParameter.Text = (dataValueParts[0] as LpWeb.LicValuePart).getFieldByName("Partname").AsString;
                            } else {
                                log.Error("No LicValuePart found!");
                                lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 455);
                                lblError.Visible = true;
                            }
                        } else {
                            log.Error("Error while reading LicValuePart!");
                            lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 455);
                            lblError.Visible = true;
                        }
                    } else {
                        log.Error("No LicValues found!");
                        lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 455);
                        lblError.Visible = true;
                    }
                } else {
                    log.Error("Error while reading LicValues!");
                    lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 455);
                    lblError.Visible = true;
                }
            }
        } catch (Exception ex) {
            log.Error("ModuleView.FillTextboxes causes an exception: ", ex);
        } finally {
            if (dbp.Open) {
                dbp.close();
            }
        }
    }
    
    /// <summary>
    /// Returns false when the parameter name is empty after normalising or when validation throws,
    /// and shows every collected message in lblError.
    /// </summary>
    private bool CheckInput() {
        bool result = true;
        ArrayList errors = new ArrayList();
        try {
            log.Debug("DataView.CheckInput called...");
            // The normalised text is written back into the textbox, so Save stores the cleaned
            // name.
            tbParameter.Text = LPWASInterface.LPWebFrontend.ValidateString(tbParameter.Text);
            if (string.IsNullOrEmpty(tbParameter.Text)) {
                // The field name in the message is the parameter caption with its colons removed.
                errors.Add(LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblParameter.Text.Replace(":", "")));
                result = false;
                log.Warn("Parameter name wasn't specified!");
            }
        } catch (Exception ex) {
            log.Error("DataView.CheckInput causes an exception: ", ex);
            errors.Add(ex.Message);
            result = false;
        }
        if (errors.Count > 0) {
            lblError.Visible = true;
            for (int i = 0; i < errors.Count; i++) {
                // A line break goes before each message only when the label already holds text, so
                // messages are added after any earlier text.
                if (!string.IsNullOrEmpty(lblError.Text)) {
                    lblError.Text += "<br />";
                }
                lblError.Text += errors[i].ToString();
            }
        }
        return result;
    }
    
    /// <summary>
    /// Creates or updates the part and value in the database, then redirects; any exception is
    /// logged and shows one generic save error.
    /// </summary>
    private void Save() {
        try {
            log.Debug("Store License File information.");
            if (CheckInput()) {
                dbp.open("", "");
                string sql;
                LpWeb.LicValueGroup group;
                LpWeb.LicValuePart part;
                // A part id of "-1" selects the create branch; otherwise the part and values
                // restored from session are updated.
                if (hfIdLicValuePart.Value == "-1") {
                    log.Debug("Create new data.");
                    part = new LpWeb.LicValuePart();
                    part.initObject(new LpWeb.LicValueParts());
                    // With no group id, an existing group of type 2 for the set is reused if one
                    // is found; otherwise a new group is stored.
                    if (hfIdLicValueGroup.Value == "-1") {
                        int idLicValueSet;
                        // A bad set id throws, so the catch below shows the generic save error.
                        if (!int.TryParse(hfIdLicValueSet.Value, out idLicValueSet)) {
                            throw new Exception("Invalid LicValueSet id!");
                        }
                        sql = "select idLicValueGroup from tblLicValueGroup where Grouptype = 2 and idxLicValueSet = " + idLicValueSet;
                        // The looked-up id is written into the hidden field; an empty result means
                        // no such group, and the code goes on to create one.
                        hfIdLicValueGroup.Value = dbp.getStr(sql, "idLicValueGroup");
                        if (!string.IsNullOrEmpty(hfIdLicValueGroup.Value)) {
                            part.getFieldByName("idxLicValueGroup").AsString = hfIdLicValueGroup.Value;
                        } else {
                            group = new LpWeb.LicValueGroup();
                            group.initObject(new LpWeb.LicValueGroups());
                            group.getFieldByName("idxLicValueSet").AsString = hfIdLicValueSet.Value;
                            group.getFieldByName("Grouptype").AsInteger = 2;
                            if (group.storeInRecord(dbp)) {
                                // The new group's id is read back from its stored record and kept
                                // in the hidden field.
                                hfIdLicValueGroup.Value = group.getFieldByName("idLicValueGroup").AsString;
                                part.getFieldByName("idxLicValueGroup").AsString = hfIdLicValueGroup.Value;
                            } else {
                                throw new Exception("Unable to set LicValueGroup!");
                            }
                        }
                    } else {
                        part.getFieldByName("idxLicValueGroup").AsString = hfIdLicValueGroup.Value;
                    }
                    part.getFieldByName("Parttype").AsString = "2";
                    part.getFieldByName("Partname").AsString = tbParameter.Text;
                    // The part must be stored first because the new value takes the part's id on
                    // the next lines.
                    if (!part.storeInRecord(dbp)) {
                        throw new Exception("Unable to store LicValuePart!");
                    }
                    LpWeb.LicValue licValue = new LpWeb.LicValue();
                    // The value is created against dataValues and added to it, so storeCollInDB
                    // writes it together with whatever that collection already holds.
                    licValue.initObject(dataValues);
                    licValue.getFieldByName("idxLicValuePart").AsInteger = part.getFieldByName("idLicValuePart").AsInteger;
                    licValue.getFieldByName("LVToken").AsString = "1";
                    licValue.getFieldByName("LVName").AsString = tbParameter.Text;
                    licValue.setValue(tbValue.Text);
                    licValue.getFieldByName("isVisible").AsBoolean = chkVisibleInLicenseViewer.Checked;
                    dataValues.Add(licValue);
                    if (dataValues.storeCollInDB(dbp)) {
                        Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + hfIdLicValueSet.Value + "&AccIdx=3");
                    } else {
                        // If the values cannot be stored, the new part is stored again with State
                        // 2 before the error is raised.
                        part.State = 2;
                        part.storeInRecord(dbp);
                        throw new Exception("Unable to store license data!");
                    }
                } else {
                    log.Debug("Store existing data.");
                    // Relies on the part that FillTextboxes loaded and Page_Load restored from
                    // session for this part id.
                    part = dataValueParts[0] as LpWeb.LicValuePart;
                    part.getFieldByName("Partname").AsString = tbParameter.Text;
                    // The part is written only when one of its fields changed.
                    if (part.Fields.hasChanges() && !part.storeInRecord(dbp)) {
                        throw new Exception("Unable to store liv value part data!");
                    }
                    // The new value text and visibility flag are set on the entry returned by
                    // getValue(1, false).
                    dataValues.getValue(1, false).setValue(tbValue.Text);
                    dataValues.getValue(1, false).getFieldByName("isVisible").AsBoolean = chkVisibleInLicenseViewer.Checked;
                    if (dataValues.storeCollInDB(dbp)) {
                        Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + hfIdLicValueSet.Value + "&AccIdx=3");
                    } else {
                        throw new Exception("Unable to store lic value data!");
                    }
                }
            }
        } catch (Exception ex) {
            log.Error("DataView.Save causes an exception: ", ex);
            lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 456);
            lblError.Visible = true;
        } finally {
            if (dbp.Open) {
                dbp.close();
            }
        }
    }
    
    protected void Page_Init(object sender, EventArgs e) {
        LPWASInterface.LPWebFrontend.SurroundTable(tblDV);
    }
    
    /// <summary>
    /// Checks the session login and the user's permission, prepares dbp, and either loads the
    /// record (first request) or restores the collections (postback).
    /// </summary>
    protected void Page_Load(object sender, EventArgs e) {
        bool accessGranted = true;
        lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];
        lblError.Visible = false;
        lblInfo.Visible = false;
        try {
            // An empty user name sends the request to the login page.
            if (Session["Username"].ToString() == "") {
                Server.Transfer("Login.aspx?timeout=true");
            } else if (!lpwebfrontend.userloggedin.getFieldByName("ViewAndModify").AsBoolean) {
                accessGranted = false;
            }
        } catch (System.Threading.ThreadAbortException) {
            throw;
        } catch (Exception) {
            // Any other failure, such as a missing session entry, is treated as a timeout.
            Server.Transfer("Login.aspx?timeout=true");
        }
        log.Info("DataView.aspx");
        if (accessGranted) {
            Master.Theme = 1;
            // One database object per session is reused; a new one is built from the AS3
            // connection string only when none is stored yet.
            dbp = Session["dbp"] as PelteLin.NET.SJDBProperty;
            if (dbp == null) {
                dbp = new PelteLin.NET.SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                Session["dbp"] = dbp;
            }
            if (!IsPostBack) {
                // The ids are copied only on the first request; on postbacks the hidden fields
                // carry them back from the browser.
                hfIdLicValueSet.Value = Request.Params["MKWebRF_idLicValueSet"];
                hfIdLicValueGroup.Value = Request.Params["MKWebRF_idLicValueGroup"];
                hfIdLicValuePart.Value = Request.Params["MKWebRF_idLicValuePart"];
                FillLabels();
                FillTextboxes();
                // The session keys end with the part id, for example "dataValues15" for part 15 or
                // "dataValues-1" for a new record, so different parts get separate entries.
                Session["dataValues" + hfIdLicValuePart.Value] = dataValues;
                Session["dataValueParts" + hfIdLicValuePart.Value] = dataValueParts;
                return;
            }
            // Uses the posted-back part id to find the collections stored on the first request.
            dataValues = Session["dataValues" + hfIdLicValuePart.Value] as LpWeb.LicValues;
            dataValueParts = Session["dataValueParts" + hfIdLicValuePart.Value] as LpWeb.LicValueParts;
            return;
        }
        log.Debug("Access Denied!");
        Server.Transfer("Tools.aspx?access=denied");
    }
    
    protected void lbSave_Click(object sender, EventArgs e) {
        log.Debug("DataView.Save called");
        Save();
    }
    
    /// <summary>
    /// Returns to the license view of the same set, writing nothing to the database.
    /// </summary>
    protected void lbCancel_Click(object sender, EventArgs e) {
        log.Debug("DataView.Cancel called");
        Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + hfIdLicValueSet.Value + "&AccIdx=3");
    }
}

#pragma warning restore 1591
