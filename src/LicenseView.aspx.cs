/*
 * Code-behind for a page that shows and edits one licence value set, or the set reached through a
 * history entry when no set id is given. On first load, Page_Load fills labels and drop-down
 * lists. FillTextboxes then reads the part type 0 values into the licValues collection and the
 * form fields, and FillModules and FillData turn the part type 1 and 2 values into two paged
 * grids. The collection is kept in session under a key built from the set id, so Save on a later
 * postback writes back the same objects. Postbacks carry module or data ids to delete, or a chosen
 * customer, in hidden fields that Page_Load consumes; buttons copy or delete the whole set or
 * redirect to edit pages.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using LPWASInterface;
using BrimeVik;
using LanguageCollection = MKLanguageCollection;
using PelteLin.NET;
using log4net;
using LpWeb;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Collections;
using AjaxPro;


public partial class LicenseView : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    #region VARIABLES

    /// <summary>
    /// One logger shared by every instance of the page, named after the declaring type so its
    /// output can be filtered by class.
    /// </summary>
    private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /** instance of the LPWebFrontend */
    private LPWebFrontend lpwebfrontend;
    /** GridViewFrame for the modules grid */
    private GridViewFrame gvfModules;
    /** GridViewFrame for the data grid */
    private GridViewFrame gvfData;
    /// <summary>
    /// Database helper taken from session in Page_Load, which creates it once per session if it is
    /// missing. FillTextboxes, the delete methods, the customer methods and CopyLicenseFile run
    /// their statements through it.
    /// </summary>
    private SJDBProperty dbp;
    /// <summary>
    /// Counter checked in Page_Load before the customer mapping is handled. It is a field of the
    /// page object, so it starts at 0 for each request.
    /// </summary>
    private int iReqCount;
    /// <summary>
    /// Holds the part type 0 values read by FillTextboxes. On postback, Page_Load replaces this
    /// new, empty collection with the one stored in session, and Save writes the form back into it.
    /// </summary>
    private LpWeb.LicValues licValues = new LpWeb.LicValues();
    private const int UNEXPECTED_ERROR = -100;
    private const int SAVE_LICENCE_VALUE_FAILED = -101;
    private const int SAVE_LICENCE_KEY_VISIBILITY_FAILED = -102;
    private const int SAVE_MODULE_VALUE_FAILED = -103;
    private const int SAVE_MODULE_KEY_VISIBILITY_FAILED = -104;
    private const int SAVE_MODULE_USER_VISIBILITY_FAILED = -105;
    private const int SAVE_CONFIG_VALUE_FAILED = -106;
    private const int SAVE_CONFIG_VISIBILITY_FAILED = -107;
    private const int NEW_CONFIG_EMPTY = -108;
    private const int NEW_CONFIG_EXISTS = -109;
    //position in lvValuestrings from a single module query
    private const int POS_MODULE_idLicValueGroup = 0;
    private const int POS_MODULE_ModuleId = 1;
    private const int POS_MODULE_Desciption = 2;
    private const int POS_MODULE_NumberOfLicenses = 3;
    private const int POS_MODULE_ModuleType = 4;
    private const int POS_MODULE_ValidUntilDay = 5;
    private const int POS_MODULE_ValidDays = 6;
    private const int POS_MODULE_Demo = 7;
    private const int POS_MODULE_InternalFlag = 8;
    private const int POS_MODULE_ActivationState = 9;
    private const int POS_MODULE_Image = 10;
    private const int POS_MODULE_delete = 11;
    /// <summary>
    /// Index 12 is the last column FillModules adds. Each POS_MODULE value must equal the position
    /// of its column there, because rows are built as plain object arrays filled by position.
    /// FillData reuses indexes 0 to 6 only as numbers for its own columns.
    /// </summary>
    private const int POS_MODULE_idLicValueSet = 12;
    #endregion VARIABLES

    #region PROPERTIES


    // (re)create masterpage property with a type specific for this page
    public new ASMaster Master
    {
        // Casts the base master page, so using this page with a master of another type makes the
        // cast throw InvalidCastException on first access.
        get { return ((ASMaster)(base.Master)); }
    }

    #endregion

    #region BASIC

    /// <summary>
	/// Fill all labels with text.
	/// </summary>
    private void FillLabels() 
    {
        // Every text comes from the language table by numeric id for the session language. Most
        // field labels get a trailing colon, which CheckInput strips again when it names a field
        // in an error message.
        log.Debug("LicenseView.FillLabels called");
        // Header
        lblHeader.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 490);
        // Information
        lblInformation.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 372);
        // BasicInfo
        lblHeaderBasicInfo.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 430);
        // AdditionalInfo
        lblHeaderAdditionalInfo.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 431);
        // Modules
        lblHeaderModules.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 432);
        // Data
        lblHeaderData.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 433);
        // Projectname
        lblProjectname.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 85)+":";
        // Customer
        lblCustomer.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 38)+":";
        // CopyProtection
        lblCopyProtection.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 395)+":";
        // InstCode
        lblInstCode.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 290)+":";
        // Manufacturer
        lblManufacturer.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 446)+":";
        // ManipulationRecognition
        lblManipulationRecognition.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 434)+":";
        // ModeOfManipulationRecognition
        lblModeOfManipulationRecognition.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 435) + ":";
        // InternalFlagLicenseFile
        lblInternalFlagLicenseFile.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 436)+":";
        // AllowSetVal
        lblAllowSetVal.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 437)+":";
        // ActivationServerURL
        lblActivationServerURL.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 438)+":";
        // AllowURLChangings
        lblAllowURLChangings.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 439)+":";
        // LicenseControlMode
        lblLicenseControlMode.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 440)+":";
        // LicenseControlEnds
        lblLicenseControlEnds.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 441)+":";
        // NextLicenseControl
        lblNextLicenseControl.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 442)+":";
        // ConcurrentUserStep
        lblConcurrentUserStep.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 443)+":";
        // CheckIntervall
        lblCheckIntervall.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 444)+":";
        // TolerancePercentage
        lblTolerancePercentage.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 445)+":";
        // SecurityLevel
        lblSecurityLevel.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 451)+":";
        // LicenseFileId
        lblLicenseFileId.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 452)+":";
        // LicenseFileVersion
        lblLicenseFileVersion.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 453)+":";
        // LicenseFileDate
        lblLicenseFileDate.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 454)+":";
        // Version
        lblVersion.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 493) + ":";
        // Reseller
        lblReseller.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 492) + ":";
        // FileDescription
        lblFileDescription.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 400) + ":";
        //Add Module Button
        imgBtnAddModule.AlternateText = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 447);
        //Add Data Button
        imgBtnAddData.AlternateText = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 449);
        //Add Module Button
        imgBtnAddModule.ToolTip = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 447);
        //Add Data Button
        imgBtnAddData.ToolTip = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 449);
        // Text 234 is a delete question with placeholders. The module version drops "(1)", and the
        // data version also drops " ((3))"; any other placeholder stays in the text.
        hfDeleteModuleQuestion.Value = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 234).Replace("(1)", "");
        hfDeleteDataQuestion.Value = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 234).Replace("(1)", "").Replace(" ((3))", "");
        // Button Save/Cancel
        lbSave.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
        // The copy confirm button reuses text 72, the same caption as the save button, and the
        // copy cancel button reuses text 34 like the normal cancel button.
        lbDoCopyLicense.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
        lbCancel.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
        lbCancelCopy.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
        // Copy License
        lbCopyLicense.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 491);
        // The "(1)" placeholder in text 499 becomes an inline image tag, so the label renders the
        // key icon inside its sentence.
        lblCopyInfo.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 499).Replace("(1)", "<img src=\"pagecontent/img/key_add.png\" alt=\"select a key\" border=\"0\" />");

        // Key
        lblKey.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 39) + ":";
        // LicCustomer
        lblLicCustomer.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 38) + ":";
        // Delete License
        lbDeleteLicense.Text = " " + LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 236) + " ";
    }
	/** Fills both grids (modules and data) with values. 
        This function combs the afsActivationState depend on the LVValue,
        the LVChangeValue and the Readonly Property of the control. */
	private void FillGrids(int pageIndexModules, string sortExpressionModules, 
        int pageIndexData, string sortExpressionData) 
    {
        // Modules are bound before data. Each fill opens and closes its own connection and logs
        // errors instead of throwing them, so a failing module query still lets the data grid
        // load.
        FillModules(pageIndexModules, sortExpressionModules);
        FillData(pageIndexData, sortExpressionData);
    }

    /// <summary>
    /// Turns the part type 1 values of one set into one grid row per value group. Each SQL row
    /// carries one token of one group, and the switch below copies it into the matching column,
    /// taking LVChangeValue over LVValue when the former is not empty.
    /// </summary>
    private void FillModules(int pageIndexModules, string sortExpressionModules) 
    {
        SqlConnection sqlConn = null;
        try
        {
            log.Debug("LicenseView.FillModules called");
            string szId;
            string szModuleName = "";
            object[] newRow = null;
            bool qtyFilled = false;
            bool majModuleType = false;
            // The set id wins over the history id. The join branch further down tests the set id
            // field again, so both choices agree.
            if (!String.IsNullOrEmpty(hfIdLicValueSet.Value)) 
                szId = hfIdLicValueSet.Value;
            else 
                szId = hfIdHistory.Value;

            // Generate DataFields-Collection
            gvfModules = new GridViewFrame(gvModules);
            gvfModules.Grid.AllowPaging = true;
            // The page size comes from the logged-in user's GridRowCount field; 0 or a negative
            // value falls back to 25 rows per page.
            if (((PelteLinObject)lpwebfrontend.userloggedin).getFieldByName("GridRowCount").AsInteger > 0)
                gvfModules.Grid.PageSize = ((PelteLinObject)lpwebfrontend.userloggedin).getFieldByName("GridRowCount").AsInteger;
            else
                gvfModules.Grid.PageSize = 25;
            // hidden
            DataField gv = new DataField("idLicValueSet", "idLicValueSet", 5, System.TypeCode.Int32, false, true);
            // GenerateColumns, called after the table is built, creates the grid columns from this
            // DataFields list.
            gvfModules.DataFields.Add(gv);
            gv = new DataField("idLicValueGroup", "idLicValueGroup", 5, System.TypeCode.Int32, false, true);
            gvfModules.DataFields.Add(gv);
            // ModuleId
            gv = new DataField(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 458), "ModuleId", 6, System.TypeCode.String, true, true, "", "ModuleView.aspx", false);
            gvfModules.DataFields.Add(gv);
            // Desciption
            gv = new DataField(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 459), "Desciption", 5, System.TypeCode.String, true, true);
            gvfModules.DataFields.Add(gv);
            // NumberOfLicenses
            gv = new DataField(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 460), "NumberOfLicenses", 5, System.TypeCode.String);
            gvfModules.DataFields.Add(gv);
            // ModuleType
            gv = new DataField(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 461), "ModuleType", 5, System.TypeCode.String);
            gv.ManipulationData = lpwebfrontend.DataManipulation.ModuleType;
            gvfModules.DataFields.Add(gv);
            // ValidUntilDay
            gv = new DataField(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 462), "ValidUntilDay", 5, System.TypeCode.DateTime);
            gv.ManipulationData = lpwebfrontend.DataManipulation.Date;
            gvfModules.DataFields.Add(gv);
            // ValidDays
            gv = new DataField(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 463), "ValidDays", 5, System.TypeCode.String);
            gvfModules.DataFields.Add(gv);
            // Demo
            gv = new DataField(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 464), "Demo", "pagecontent/img/grid_column/", lpwebfrontend.DataManipulation.YesNo);
            gvfModules.DataFields.Add(gv);
            // InternalFlag
            gv = new DataField(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 465), "InternalFlag", 5, System.TypeCode.String);
            gvfModules.DataFields.Add(gv);
            // ActivationState
            gv = new DataField(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 466), "ActivationState", 5, System.TypeCode.String);
            gv.ManipulationData = lpwebfrontend.DataManipulation.ActivationState;
            gvfModules.DataFields.Add(gv);
            // Image
            gv = new DataField("", "Image", "pagecontent/img/grid_column/", lpwebfrontend.DataManipulation.Image);
            gvfModules.DataFields.Add(gv);
            // delete button
            gv = new DataField("", "delete", "pagecontent/img/grid_column/", lpwebfrontend.DataManipulation.DeleteItemImage, "deleteModule");
            gvfModules.DataFields.Add(gv);

            // Basic - Query
            string szQuery = "select LVS.idLicValueSet, LVG.idLicValueGroup, LVG.ModuleId, LV.LVToken, LV.LVValue, LV.LVChangeValue, " +
                "LV.IsVisible, LV.IsSystem, LVSC.IsVisible as ContrIsVisible, LVSC.IsInternal, LVSC.IsReadOnly, LVSC.Datatype, LVSC.Caption " +
                "from tblLicValue LV " +
                    "inner join tblLicValuePart LVP on LV.idxLicValuePart = LVP.idLicValuePart and LVP.Parttype = @Parttype " +
                    "inner join tblLicValueGroup LVG on LVP.idxLicValueGroup = LVG.idLicValueGroup and LVG.Grouptype = @Grouptype " +
                    "inner join tblLicValueSet LVS on LVG.idxLicValueSet = LVS.idLicValueSet ";
            if (hfIdLicValueSet.Value != "")
                szQuery = szQuery + "inner join tblLVSActivation LVA on LVA.idxLicValueSet = LVS.idLicValueSet and LVS.idLicValueSet = @Id " +
                "inner join tblWASActivation Act on Act.idWASActivation = LVA.idxWASActivation ";
            else
                szQuery = szQuery + "inner join tblLVSActivationSlot LVA on LVA.idxLicValueSet = LVS.idLicValueSet where LVA.idxHistory = @Id ";
               // The control table is matched per project. If any control row exists for the
               // activation's project name, those rows are used, otherwise the '*' rows. Values
               // with no visible control row are dropped, except token 11, which the lock column
               // needs. Ordering by group id keeps a group's values next to each other, which the
               // row-building loop below depends on.
               szQuery = szQuery + "left join tblLVSCtrl LVSC on LVSC.Grouptype = LVG.Grouptype and " +
                "LVSC.Projectname = IsNull((select distinct(Projectname) from tblLVSCtrl where Projectname = Act.Projectname), '*') and " +
                "LVSC.Parttype = LVP.Parttype and LVSC.Token = LV.LVToken where (ISNULL(LVSC.IsVisible, 0) = 1 or LV.LVToken in (11))" +
                "order by LVG.idLicValueGroup, LVSC.Sortorder";

            // Uses the connection string named AS3 from the configuration file; the finally block
            // closes the connection whether the fill succeeds or not.
            sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
            sqlConn.Open();

            // The query text goes through IntegrateSearchNSortInSQL with the sort expression and a
            // flag telling whether the requested page differs from the grid's current page.
            SqlDataAdapter dbAdapter = new SqlDataAdapter(lpwebfrontend.IntegrateSearchNSortInSQL(szQuery, "", sortExpressionModules, pageIndexModules != gvModules.PageIndex), sqlConn);
            // Parameters are added to the command after the adapter is built from the rewritten
            // text. Part type and group type 1 select module values, while FillData uses 2 and
            // FillTextboxes uses 0.
            dbAdapter.SelectCommand.Parameters.Clear();
            dbAdapter.SelectCommand.Parameters.AddWithValue("Id", szId);
            dbAdapter.SelectCommand.Parameters.AddWithValue("Parttype", "1");
            dbAdapter.SelectCommand.Parameters.AddWithValue("Grouptype", "1");
            DataTable resultSetSQL = new DataTable();
            // Fill leaves a connection that was already open as it found it, so the connection
            // stays open until the finally block closes it.
            dbAdapter.Fill(resultSetSQL);

            //transfer values to datatabel
            DataTable myDataTable = new DataTable();
            // Columns are added in the exact order of the POS_MODULE indexes 0 to 12, because rows
            // are filled as object arrays by position.
            myDataTable.Columns.Add(new DataColumn("idLicValueGroup"));
            myDataTable.Columns.Add(new DataColumn("ModuleId"));
            myDataTable.Columns.Add(new DataColumn("Desciption"));
            myDataTable.Columns.Add(new DataColumn("NumberOfLicenses"));
            myDataTable.Columns.Add(new DataColumn("ModuleType"));
            myDataTable.Columns.Add(new DataColumn("ValidUntilDay"));
            myDataTable.Columns.Add(new DataColumn("ValidDays"));
            myDataTable.Columns.Add(new DataColumn("Demo"));
            myDataTable.Columns.Add(new DataColumn("InternalFlag"));
            myDataTable.Columns.Add(new DataColumn("ActivationState"));
            myDataTable.Columns.Add(new DataColumn("Image"));
            myDataTable.Columns.Add(new DataColumn("delete"));
            // hidden
            myDataTable.Columns.Add(new DataColumn("idLicValueSet"));

            // Walks the ordered rows and starts a new grid row at each change of idLicValueGroup.
            // Example: groups 7, 7, 7, 9, 9 give one row for group 7, added when the first 9 is
            // met, and one for group 9, added after the loop.
            for (int i = 0; i < resultSetSQL.Rows.Count; i++)
            {
                // On the very first SQL row nothing has been built yet, so a row is opened without
                // adding a previous one.
                if (String.IsNullOrEmpty(szModuleName))
                {
                    // The group id, read as a string, becomes the marker for detecting the next
                    // group change.
                    szModuleName = resultSetSQL.Rows[i]["idLicValueGroup"].ToString();
                    newRow = new object[myDataTable.Columns.Count];
                    newRow[POS_MODULE_idLicValueGroup] = szModuleName;
                    newRow[POS_MODULE_ModuleId] = resultSetSQL.Rows[i]["ModuleId"].ToString();
                    // The delete column starts as "1" for every group; token 11 empties it for web
                    // licence files.
                    newRow[POS_MODULE_delete] = "1";
                    // hidden
                    newRow[POS_MODULE_idLicValueSet] = hfIdLicValueSet.Value;
                    // The pairing flags for tokens 4 and 5 belong to one group, so they are reset
                    // whenever a new group starts.
                    qtyFilled = false;
                    majModuleType = false;
                }
                else if (szModuleName != resultSetSQL.Rows[i]["idLicValueGroup"].ToString())
                {
                    szModuleName = resultSetSQL.Rows[i]["idLicValueGroup"].ToString();
                    // The row of the previous group is added only now, after all of its tokens
                    // have been read.
                    myDataTable.Rows.Add(newRow);
                    newRow = new object[myDataTable.Columns.Count];
                    newRow[POS_MODULE_idLicValueGroup] = szModuleName;
                    newRow[POS_MODULE_ModuleId] = resultSetSQL.Rows[i]["ModuleId"].ToString();
                    newRow[POS_MODULE_delete] = "1";
                    // hidden
                    newRow[POS_MODULE_idLicValueSet] = hfIdLicValueSet.Value;
                    qtyFilled = false;
                    majModuleType = false;
                }
                // Tokens without a case here fall to default and leave the row unchanged.
                switch (resultSetSQL.Rows[i]["LVToken"].ToString())
                {
                    // idLicValueGroup - manipulates in table before
                    // ModuleId - manipulates in table before
                    case "7":	//Modulbezeichnung
                        // Each case below takes LVChangeValue and falls back to LVValue when the
                        // changed value is empty; a database null also counts as empty, because
                        // DBNull.ToString gives an empty string.
                        if (!String.IsNullOrEmpty(resultSetSQL.Rows[i]["LVChangeValue"].ToString()))
                        {
                            newRow[POS_MODULE_Desciption] = resultSetSQL.Rows[i]["LVChangeValue"];
                        }
                        else
                        {
                            newRow[POS_MODULE_Desciption] = resultSetSQL.Rows[i]["LVValue"];
                        }
                        break;
                    case "5":	//Ablauf AK
                        if (!String.IsNullOrEmpty(resultSetSQL.Rows[i]["LVChangeValue"].ToString()))
                        {
                            //Anzahl Ablauf
                            newRow[POS_MODULE_ValidDays] = resultSetSQL.Rows[i]["LVChangeValue"];
                        }
                        else
                        {
                            newRow[POS_MODULE_ValidDays] = resultSetSQL.Rows[i]["LVValue"];
                        }
                        qtyFilled = true;
                        // Tokens 5 and 4 can arrive in either order, so whichever comes second
                        // applies the rule. qtyFilled means token 5 has been seen and
                        // majModuleType means token 4 has been seen. When the type is "4" or "y"
                        // (any case), the licence count is blanked. The type text then becomes
                        // text 231 if the count reads as yes, otherwise text 232. The check uses
                        // NumberOfLicenses as token 1 has left it so far for this group.
                        if (majModuleType && (newRow[POS_MODULE_ModuleType].ToString() == "4" || newRow[POS_MODULE_ModuleType].ToString().ToLower() == "y"))
                        {
                            if (SWUtil.isStrYes(newRow[POS_MODULE_NumberOfLicenses].ToString()))
                            {
                                //Anzahl -> Unlimited
                                newRow[POS_MODULE_NumberOfLicenses] = "";
                                newRow[POS_MODULE_ModuleType] = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 231);//Concurrent User
                            }
                            else
                            {
                                //Anzahl -> Unlimited
                                newRow[POS_MODULE_NumberOfLicenses] = "";
                                newRow[POS_MODULE_ModuleType] = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 232);//PerUser
                            }
                        }
                        break;
                    // A non-empty token 2 value overwrites whatever token 6 may already have put
                    // in ValidUntilDay; when both token 2 values are empty, the earlier entry
                    // stays.
                    case "2":	//Ablaufdatum
                        if (!String.IsNullOrEmpty(resultSetSQL.Rows[i]["LVChangeValue"].ToString()))
                        {
                            //Ablaufdatum
                            newRow[POS_MODULE_ValidUntilDay] = resultSetSQL.Rows[i]["LVChangeValue"];
                        }
                        else if (!String.IsNullOrEmpty(resultSetSQL.Rows[i]["LVValue"].ToString()))
                        {
                            newRow[POS_MODULE_ValidUntilDay] = resultSetSQL.Rows[i]["LVValue"];
                        }
                        // Row entries start as null, so the null test guards the ToString call on
                        // a column no token has filled yet.
                        if (newRow[POS_MODULE_ValidUntilDay] != null && !String.IsNullOrEmpty(newRow[POS_MODULE_ValidUntilDay].ToString()))
                        {
                            //cut msec off
                            newRow[POS_MODULE_ValidUntilDay] = newRow[POS_MODULE_ValidUntilDay].ToString().Substring(0, gv.DataStringLength);
                        }
                        break;
                    // Token 4 stores the raw module type; the rule below may replace it with a
                    // display text once token 5 is known.
                    case "4":	//Dauer Demo
                        if (!String.IsNullOrEmpty(resultSetSQL.Rows[i]["LVChangeValue"].ToString()))
                        {
                            newRow[POS_MODULE_ModuleType] = resultSetSQL.Rows[i]["LVChangeValue"];
                        }
                        else
                        {
                            newRow[POS_MODULE_ModuleType] = resultSetSQL.Rows[i]["LVValue"];
                        }
                        majModuleType = true;
                        // Mirror of the token 5 branch. The raw type stays unless it is "4" or "y"
                        // and token 5 was already seen; in that case count and type text are
                        // rewritten here.
                        if (!(newRow[POS_MODULE_ModuleType].ToString() == "4" || newRow[POS_MODULE_ModuleType].ToString().ToLower() == "y") ||
                            !qtyFilled)
                        {
                            break;
                        }
                        if (SWUtil.isStrYes(newRow[POS_MODULE_NumberOfLicenses].ToString()))
                        {
                            //Anzahl -> Unlimited
                            newRow[POS_MODULE_NumberOfLicenses] = "";
                            newRow[POS_MODULE_ModuleType] = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 231);//Concurrent User
                        }
                        else
                        {
                            //Anzahl -> Unlimited
                            newRow[POS_MODULE_NumberOfLicenses] = "";
                            newRow[POS_MODULE_ModuleType] = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 232);//PerUser
                        }
                        break;
                    case "3":	//Demo
                        if (!String.IsNullOrEmpty(resultSetSQL.Rows[i]["LVChangeValue"].ToString()))
                        {
                            newRow[POS_MODULE_Demo] = resultSetSQL.Rows[i]["LVChangeValue"];
                        }
                        else
                        {
                            newRow[POS_MODULE_Demo] = resultSetSQL.Rows[i]["LVValue"];
                        }
                        break;
                    case "6":	//Anzahl
                        // Token 6 fills ValidUntilDay only when token 2 has not filled it yet for
                        // this group. If token 6 arrives first, a later non-empty token 2 value
                        // still overwrites it.
                        if (newRow[POS_MODULE_ValidUntilDay] == null || String.IsNullOrEmpty(newRow[POS_MODULE_ValidUntilDay].ToString()))
                        {
                            if (!String.IsNullOrEmpty(resultSetSQL.Rows[i]["LVChangeValue"].ToString()))
                            {
                                newRow[POS_MODULE_ValidUntilDay] = resultSetSQL.Rows[i]["LVChangeValue"];
                            }
                            else
                            {
                                newRow[POS_MODULE_ValidUntilDay] = resultSetSQL.Rows[i]["LVValue"];
                            }
                            if (!String.IsNullOrEmpty(newRow[POS_MODULE_ValidUntilDay].ToString()))
                            {
                                //cut msec off
                                newRow[POS_MODULE_ValidUntilDay] = newRow[POS_MODULE_ValidUntilDay].ToString().Substring(0, gv.DataStringLength);
                            }
                        }
                        break;
                    // Token 1 is the licence count. Tokens 4 and 5 read it when they apply their
                    // rule, so it only takes part in that rule if it comes before the later of
                    // those two tokens in sort order.
                    case "1":	//Anzahl
                        // depends on Demo
                        if (!String.IsNullOrEmpty(resultSetSQL.Rows[i]["LVChangeValue"].ToString()))
                        {
                            newRow[POS_MODULE_NumberOfLicenses] = resultSetSQL.Rows[i]["LVChangeValue"];
                        }
                        else
                        {
                            newRow[POS_MODULE_NumberOfLicenses] = resultSetSQL.Rows[i]["LVValue"];
                        }
                        break;
                    case "9": //InternalFlag
                        if (!String.IsNullOrEmpty(resultSetSQL.Rows[i]["LVChangeValue"].ToString()))
                        {
                            newRow[POS_MODULE_InternalFlag] = resultSetSQL.Rows[i]["LVChangeValue"];
                        }
                        else
                        {
                            newRow[POS_MODULE_InternalFlag] = resultSetSQL.Rows[i]["LVValue"];
                        }
                        // A value of two or more characters loses its first and last character:
                        // "[A]" becomes "A" and "xy" becomes an empty string. Shorter values stay
                        // as read.
                        if (newRow[POS_MODULE_InternalFlag].ToString().Length >= 2)
                        {
                            newRow[POS_MODULE_InternalFlag] = newRow[POS_MODULE_InternalFlag].ToString().Substring(1, newRow[POS_MODULE_InternalFlag].ToString().Length - 2);
                        }
                        break;
                    case "10": //AfsActivationState
                        // depends on LVToken 17, 18 and 25
                        if (!String.IsNullOrEmpty(resultSetSQL.Rows[i]["LVChangeValue"].ToString()))
                        {
                            newRow[POS_MODULE_ActivationState] = resultSetSQL.Rows[i]["LVChangeValue"];
                        }
                        else
                        {
                            newRow[POS_MODULE_ActivationState] = resultSetSQL.Rows[i]["LVValue"];
                        }
                        break;
                    case "11":	//Web LicenseFile enabled = locked
                        // depends on idLicValueSet
                        string szImmState;
                        if (!String.IsNullOrEmpty(resultSetSQL.Rows[i]["LVChangeValue"].ToString()))
                        {
                            szImmState = resultSetSQL.Rows[i]["LVChangeValue"].ToString();
                        }
                        else
                        {
                            szImmState = resultSetSQL.Rows[i]["LVValue"].ToString();
                        }
                        // Only the exact string "1" marks a web licence file; any other value,
                        // including an empty one, leaves the lock column empty.
                        if (szImmState == "1")
                        {
                            // this is a web license file => show lock
                            newRow[POS_MODULE_Image] = "1";
                            // this is a web license file the license file cannot to be deleted
                            newRow[POS_MODULE_delete] = "";
                            // change lock to red if this is the main web license file
                            if (newRow[POS_MODULE_ModuleId].ToString() == hfMainModuleId.Value)
                            {
                                imgLicenseLocked.Visible = true;
                            }
                        }
                        else
                        {
                            // this isn't a web license file => hide lock
                            newRow[POS_MODULE_Image] = "";
                        }
                        break;
                    // idLicValueSet - isn't in work load
                    default:
                        //LVToken not found -> nothing to do
                        break;
                }
            }
            // newRow stays null when the query returns no rows, so an empty set binds an empty
            // table instead of one blank row.
            if (newRow != null)
                myDataTable.Rows.Add(newRow);

            gvfModules.Grid.DataSource = myDataTable;
            gvfModules.GenerateColumns();
            // The page index is set after the data source and columns and before DataBind, so the
            // bind shows the requested page of the new table.
            gvfModules.Grid.PageIndex = pageIndexModules;
            gvfModules.Grid.DataBind();

            gvfModules.Grid.EditRowStyle.CssClass = "Basic_EditItem";
            gvfModules.Grid.RowStyle.CssClass = "Basic_Item";
            gvfModules.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
            gvfModules.Grid.HeaderStyle.CssClass = "Basic_Header";
            gvfModules.Grid.FooterStyle.CssClass = "Basic_Footer";
            gvfModules.Grid.PagerStyle.CssClass = "Basic_Pager";
        }
        catch (Exception ex)
        {
            // Errors are only logged, so the grid keeps whatever state it had; the finally block
            // still closes the connection.
            log.Error("LicenseView.FillModules causes an exception: ", ex);
        }
        finally
        {
            // release the sql connection
            if (sqlConn != null) sqlConn.Close();
        }
    }

    /// <summary>
    /// Builds one grid row per part type 2 value. Unlike FillModules there is no grouping: each SQL
    /// row maps straight to one row with caption, value, visibility flag and ids.
    /// </summary>
    private void FillData(int pageIndexData, string sortExpressionData) 
    {
        object[] newRow = null;
        SqlConnection sqlConn = null;
        try
        {
            log.Debug("LicenseView.FillData called");
            string szId;
            if (!String.IsNullOrEmpty(hfIdLicValueSet.Value)) 
                szId = hfIdLicValueSet.Value;
            else 
                szId = hfIdHistory.Value;

            // Generate DataFields-Collection
            gvfData = new GridViewFrame(gvData);
            // Paging and page size follow the same rule as the module grid, GridRowCount when
            // positive, otherwise 25.
            gvfData.Grid.AllowPaging = true;
            if (((PelteLinObject)lpwebfrontend.userloggedin).getFieldByName("GridRowCount").AsInteger > 0)
                gvfData.Grid.PageSize = ((PelteLinObject)lpwebfrontend.userloggedin).getFieldByName("GridRowCount").AsInteger;
            else
                gvfData.Grid.PageSize = 25;
            // hidden
            DataField gv = new DataField("idLicValueSet", "idLicValueSet", 5, System.TypeCode.Int32, false, true);
            gvfData.DataFields.Add(gv);
            gv = new DataField("idLicValueGroup", "idLicValueGroup", 5, System.TypeCode.Int32, false, true);
            gvfData.DataFields.Add(gv);
            // hidden
            gv = new DataField("idLicValuePart", "idLicValuePart", 5, System.TypeCode.Int32, false, true);
            gvfData.DataFields.Add(gv);
            // Parameter
            gv = new DataField("Parameter", "Parameter", 6, System.TypeCode.String, true, true, "", "DataView.aspx", false);
            gvfData.DataFields.Add(gv);
            // Value
            gv = new DataField("Value", "Value", 5, System.TypeCode.String);
            gvfData.DataFields.Add(gv);
            // VisibleInLicenseViewer
            gv = new DataField("VisibleInLicenseViewer", "VisibleInLicenseViewer", "pagecontent/img/grid_column/", lpwebfrontend.DataManipulation.YesNo);
            gvfData.DataFields.Add(gv);
            // delete button
            gv = new DataField("", "delete", "pagecontent/img/grid_column/", lpwebfrontend.DataManipulation.DeleteItemImage, "deleteData");
            gvfData.DataFields.Add(gv);

            // Basic - Query
            string szQuery = "select LVS.idLicValueSet, LVG.idLicValueGroup, LVP.idLicValuePart, LV.LVValue, LV.LVChangeValue, LV.isVisible, " +
                "Caption = case when IsNull(LVP.Partname, '') = '' then LVSC.Caption else LVP.Partname end " +
                "from tblLicValue LV " +
                    "inner join tblLicValuePart LVP on LV.idxLicValuePart = LVP.idLicValuePart and LVP.Parttype = @Parttype " +
                    "inner join tblLicValueGroup LVG on LVP.idxLicValueGroup = LVG.idLicValueGroup and LVG.Grouptype = @Grouptype " +
                    "inner join tblLicValueSet LVS on LVG.idxLicValueSet = LVS.idLicValueSet ";
            if (hfIdLicValueSet.Value != "")
                szQuery = szQuery + "inner join tblLVSActivation LVA on LVA.idxLicValueSet = LVS.idLicValueSet and LVS.idLicValueSet = @Id " +
                "inner join tblWASActivation Act on Act.idWASActivation = LVA.idxWASActivation ";
            else
                szQuery = szQuery + "inner join tblLVSActivationSlot LVA on LVA.idxLicValueSet = LVS.idLicValueSet where LVA.idxHistory = @Id ";
               // For a set id, the visibility test sits inside the left join's ON clause and no
               // WHERE follows. It only decides whether a control row matches, so values without
               // one still come back, with a null control caption.
               szQuery = szQuery + "left join tblLVSCtrl LVSC on LVSC.Grouptype = LVG.Grouptype and " +
                "LVSC.Projectname = IsNull((select distinct(Projectname) from tblLVSCtrl where Projectname = Act.Projectname), '*')" +
                "and LVSC.Parttype = LVP.Parttype and LVSC.Token = LV.LVToken and ISNULL(LVSC.IsVisible, 0) = 1 order by LVG.idLicValueGroup, LVSC.Sortorder";

            sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
            sqlConn.Open();

            // Same rewrite as in FillModules, with the data grid's sort and page.
            SqlDataAdapter dbAdapter = new SqlDataAdapter(lpwebfrontend.IntegrateSearchNSortInSQL(szQuery, "", sortExpressionData, pageIndexData != gvData.PageIndex), sqlConn);
            dbAdapter.SelectCommand.Parameters.Clear();
            dbAdapter.SelectCommand.Parameters.AddWithValue("Id", szId);
            // Part type and group type 2 select the free data values of the set.
            dbAdapter.SelectCommand.Parameters.AddWithValue("Parttype", "2");
            dbAdapter.SelectCommand.Parameters.AddWithValue("Grouptype", "2");
            DataTable resultSetSQL = new DataTable();
            dbAdapter.Fill(resultSetSQL);

            //transfer values to datatabel
            DataTable myDataTable = new DataTable();
            // hidden
            myDataTable.Columns.Add(new DataColumn("idLicValuePart"));
            // Parameter
            myDataTable.Columns.Add(new DataColumn("Parameter"));
            myDataTable.Columns[myDataTable.Columns.Count - 1].Caption = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 477);
            // Value
            myDataTable.Columns.Add(new DataColumn("Value"));
            myDataTable.Columns[myDataTable.Columns.Count - 1].Caption = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 478);
            // visible
            myDataTable.Columns.Add(new DataColumn("VisibleInLicenseViewer"));
            myDataTable.Columns[myDataTable.Columns.Count - 1].Caption = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 479);
            // delete
            myDataTable.Columns.Add(new DataColumn("delete"));
            // hidden
            myDataTable.Columns.Add(new DataColumn("idLicValueSet"));
            myDataTable.Columns.Add(new DataColumn("idLicValueGroup"));

            // The loop adds one row per SQL row, so the grid has exactly as many rows as the query
            // returned.
            for (int i = 0; i < resultSetSQL.Rows.Count; i++)
            {
                // The positions here are 0 idLicValuePart, 1 Parameter, 2 Value, 3
                // VisibleInLicenseViewer, 4 delete, 5 idLicValueSet and 6 idLicValueGroup. The
                // POS_MODULE names used below do not describe these columns; only their numbers
                // matter.
                newRow = new object[myDataTable.Columns.Count];
                // idLicValuePart
                newRow[POS_MODULE_idLicValueGroup] = resultSetSQL.Rows[i]["idLicValuePart"].ToString();
                // Parameter
                newRow[POS_MODULE_ModuleId] = resultSetSQL.Rows[i]["Caption"].ToString();
                // Value
                if (!String.IsNullOrEmpty(resultSetSQL.Rows[i]["LVChangeValue"].ToString()))
                {
                    newRow[POS_MODULE_Desciption] = resultSetSQL.Rows[i]["LVChangeValue"];
                }
                else
                {
                    newRow[POS_MODULE_Desciption] = resultSetSQL.Rows[i]["LVValue"];
                }
                // Visibility
                newRow[POS_MODULE_NumberOfLicenses] = resultSetSQL.Rows[i]["isVisible"].ToString();
                // A null or empty isVisible becomes "0", so the visibility column gets "0" instead
                // of an empty value.
                if (String.IsNullOrEmpty(newRow[POS_MODULE_NumberOfLicenses].ToString()))
                {
                    newRow[POS_MODULE_NumberOfLicenses] = "0";
                }
                // delete button
                newRow[POS_MODULE_ModuleType] = "1";
                // hidden
                newRow[POS_MODULE_ValidUntilDay] = hfIdLicValueSet.Value;
                // The group id goes into the last hidden column, at index 6.
                newRow[POS_MODULE_ValidDays] = resultSetSQL.Rows[i]["idLicValueGroup"].ToString();

                myDataTable.Rows.Add(newRow);
            }

            gvfData.Grid.DataSource = myDataTable;
            gvfData.GenerateColumns();
            gvfData.Grid.PageIndex = pageIndexData;
            gvfData.Grid.DataBind();

            gvfData.Grid.EditRowStyle.CssClass = "Basic_EditItem";
            gvfData.Grid.RowStyle.CssClass = "Basic_Item";
            gvfData.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
            gvfData.Grid.HeaderStyle.CssClass = "Basic_Header";
            gvfData.Grid.FooterStyle.CssClass = "Basic_Footer";
            gvfData.Grid.PagerStyle.CssClass = "Basic_Pager";
        }
        catch (Exception ex)
        {
            // As with modules, a failure is only logged and the connection is closed in finally.
            log.Error("LicenseView.FillData causes an exception: ", ex);
        }
        finally
        {
            // release the sql connection
            if (sqlConn != null) sqlConn.Close();
        }
    }
    /// <summary>
    /// Fills the four lists with fixed values and language texts. It must run before FillTextboxes,
    /// which selects entries by these values, and Page_Load calls it first. Each list is cleared
    /// before it is filled, so a repeated call does not duplicate items.
    /// </summary>
    private void FillCombos()
    {
        //ConcurrentUserStep
        ddlConcurrentUserStep.Items.Clear();
        ddlConcurrentUserStep.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2590), "0"));
        ddlConcurrentUserStep.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2591), "1"));
        //CopyProtection
        ddlCopyProtection.Items.Clear();
        ddlCopyProtection.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2550), "0"));
        ddlCopyProtection.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2551), "1"));
        ddlCopyProtection.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2552), "2"));
        ddlCopyProtection.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2553), "3"));
        ddlCopyProtection.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2554), "4"));
        ddlCopyProtection.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2555), "5"));
        ddlCopyProtection.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2556), "6"));
        ddlCopyProtection.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2557), "7"));
        ddlCopyProtection.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2558), "8"));
        ddlCopyProtection.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2559), "9"));
        ddlCopyProtection.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2560), "10"));
        ddlCopyProtection.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2561), "11"));
        ddlCopyProtection.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2562), "12"));
        //LicenseControlMode
        ddlLicenseControlMode.Items.Clear();
        ddlLicenseControlMode.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2570), "0"));
        ddlLicenseControlMode.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2571), "1"));
        ddlLicenseControlMode.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2572), "2"));
        ddlLicenseControlMode.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2573), "3"));
        //ModeOfManipulationRecognition
        ddlModeOfManipulationRecognition.Items.Clear();
        ddlModeOfManipulationRecognition.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2580), "0"));
        ddlModeOfManipulationRecognition.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2581), "1"));
        ddlModeOfManipulationRecognition.Items.Add(new ListItem(LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2582), "2"));

    }
    /// <summary>
    /// Loads the part type 0 values of the set into the header form, along with the linked customer
    /// and activation key, and reads those values into licValues for Save. Ids are passed through
    /// ToSqlId and concatenated into the SQL, so a non-numeric id becomes NULL and, under standard
    /// SQL null rules, the comparison finds no row.
    /// </summary>
    private void FillTextboxes()
    {
        log.Debug("LicenseView.FillTextboxes called");
        try
        {
            String szId;
            if (!String.IsNullOrEmpty(hfIdLicValueSet.Value)) 
                szId = ToSqlId(hfIdLicValueSet.Value);
            else 
                szId = ToSqlId(hfIdHistory.Value);
            String szQuery;
            // The file description is read only for a set id; with a history id the label keeps
            // its previous text.
            if (!String.IsNullOrEmpty(hfIdLicValueSet.Value))
            {
                szQuery = "select LVSName from tblLicValueSet where idLicValueSet = " + szId;
                lblFileDescriptionTxt.Text = dbp.getStr(szQuery, "LVSName");
            }
            if (!String.IsNullOrEmpty(hfIdLicValueSet.Value))
            {
                // For a set, the customer is found through the activation linked to the set; for a
                // history entry, through the activation that history row names. Only the first
                // customer returned is used.
                szQuery = "select CI.* from tblCustomerInfo CI " +
                    "inner join tblCustomerInfoWASActivation CIA on CIA.idxCustomerInfo = CI.idCustomerInfo " +
                    "inner join tblLVSActivation LVSA on LVSA.idxWASActivation = CIA.idxWASActivation " +
                    "where LVSA.idxLicValueSet = " + szId;
            }
            else
            {
                szQuery = "select CI.* from tblCustomerInfo CI " +
                    "inner join tblCustomerInfoWASActivation CIA on CIA.idxCustomerInfo = CI.idCustomerInfo " +
                    "inner join tblHistory H on H.idxWASActivation = CIA.idxWASActivation " +
                    "where H.idHistory = " + szId;
            }
            CustomerInfos licCustomers = new CustomerInfos();
            // A failed read and an empty result are handled alike: the link is cleared and the
            // plain label is shown, which token 4 later fills with the customer text stored in the
            // licence.
            if (licCustomers.readCollFromDB(dbp, szQuery))
            {
                if (licCustomers.Count > 0)
                {
                    CustomerInfo customer = licCustomers[0] as CustomerInfo;
                    hlLicCustomer.Text = customer.getFieldByName("CompanyName").AsString;
                    // The link carries origin=lv and the set id as originId along with the
                    // customer id.
                    hlLicCustomer.NavigateUrl = "ManageCustomer.aspx?MKWebRF_idCustomerInfo=" + customer.getFieldByName("idCustomerInfo").AsString + "&PI=0&origin=lv&originId=" + hfIdLicValueSet.Value;
                    lblLicCustomerTxt.Text = "";
                    lblLicCustomerTxt.Visible = false;
                }
                else
                {
                    hlLicCustomer.Text = "";
                    lblLicCustomerTxt.Visible = true;
                }
            }
            else
            {
                hlLicCustomer.Text = "";
                lblLicCustomerTxt.Visible = true;
            }
            if (!String.IsNullOrEmpty(hfIdLicValueSet.Value))
            {
                // The activation key is found the same two ways as the customer, and again only
                // the first row is used.
                szQuery = "select A.* from tblWASActivation A " +
                    "inner join tblLVSActivation LVSA on LVSA.idxWASActivation = A.idWASActivation " +
                    "where LVSA.idxLicValueSet = " + szId;
            }
            else
            {
                szQuery = "select A.* from tblWASActivation A " +
                    "inner join tblHistory H on H.idxWASActivation = A.idWASActivation " +
                    "where H.idHistory = " + szId;
            }
            WASActivations actKeys = new WASActivations();
            if (actKeys.readCollFromDB(dbp, szQuery))
            {
                if (actKeys.Count > 0)
                {
                    WASActivation wasKey = actKeys[0] as WASActivation;
                    hlKey.Text = wasKey.getFieldByName("Entrykey").AsString;
                    // The key text links to EditKey.aspx with the activation id.
                    hlKey.NavigateUrl = "EditKey.aspx?MKWebRF_idWASActivation=" + wasKey.getFieldByName("idWASActivation").AsString + "&PI=0";
                }
                else
                {
                    hlKey.Text = "";
                }
            }
            else
            {
                hlKey.Text = "";
            }
            // The key and customer block is hidden only when both links are empty; one filled link
            // is enough to show it.
            if (String.IsNullOrEmpty(hlLicCustomer.Text) && String.IsNullOrEmpty(hlKey.Text))
            {
                divActCust.Style.Add("display", "none");
            }
            else
            {
                divActCust.Style.Remove("display");
            }

            // Basic - Query
            szQuery = "select LV.* from tblLicValue LV " +
                    "inner join tblLicValuePart LVP on LV.idxLicValuePart = LVP.idLicValuePart and LVP.Parttype = 0 " +
                    "inner join tblLicValueGroup LVG on LVP.idxLicValueGroup = LVG.idLicValueGroup and LVG.Grouptype = 0 " +
                    "inner join tblLicValueSet LVS on LVG.idxLicValueSet = LVS.idLicValueSet ";
            if (!String.IsNullOrEmpty(hfIdLicValueSet.Value))
                szQuery = szQuery + "inner join tblLVSActivation LVA on LVA.idxLicValueSet = LVS.idLicValueSet and LVS.idLicValueSet = " + szId + " " +
                "inner join tblWASActivation Act on Act.idWASActivation = LVA.idxWASActivation ";
            else
                szQuery = szQuery + "inner join tblLVSActivationSlot LVA on LVA.idxLicValueSet = LVS.idLicValueSet where LVA.idxHistory = " + szId + " ";
            // Tokens 38, 39 and 41 are fetched even without a visible control row, because the
            // switch below needs reseller, main module id and version.
            szQuery = szQuery + "left join tblLVSCtrl LVSC on LVSC.Grouptype = LVG.Grouptype and " +
                    "LVSC.Projectname = IsNull((select distinct(Projectname) from tblLVSCtrl where Projectname = Act.Projectname), '*') and " +
                    "LVSC.Parttype = LVP.Parttype and LVSC.Token = LV.LVToken where (ISNULL(LVSC.IsVisible, 0) = 1 or LV.LVToken in (38, 39, 41))" +
                    "order by LVSC.Sortorder";

            // The helper is opened before the read and closed in the finally block, only if it is
            // still open.
            dbp.open("", "");
            
            if (licValues.readCollFromDB(this.dbp, szQuery))
            {
                for (int i = 0; i < licValues.Count; i++)
                {
                    LpWeb.LicValue licValue = licValues[i] as LpWeb.LicValue;
                    // Each token number routes one stored value to its control; Save writes the
                    // same tokens back from the same controls.
                    switch (licValue.getFieldByName("LVToken").AsInteger)
                    {
                        case 1:
                            // An empty copy protection value selects "0"; any other value must be
                            // one of the entries added in FillCombos.
                            if (String.IsNullOrEmpty(licValue.getValue()))
                            {
                                ddlCopyProtection.SelectedValue = "0";
                            }
                            else
                            {
                                ddlCopyProtection.SelectedValue = licValue.getValue();
                            }
                            break;
                        case 2:
                            // One fixed stored value is shown as an empty installation code
                            // instead of its text; every other value is shown as stored.
                            if (licValue.getValue() == "B3F5AA23")
                                tbInstCode.Text = "";
                            else
                                tbInstCode.Text = licValue.getValue();
                            break;
                        case 3:
                            tbManufacturer.Text = licValue.getValue();
                            break;
                        case 4:
                            tbCustomer.Text = licValue.getValue();
                            // The customer link was set above, so the plain customer label takes
                            // this text only when no linked customer was found.
                            if (String.IsNullOrEmpty(hlLicCustomer.Text))
                                lblLicCustomerTxt.Text = tbCustomer.Text;
                            break;
                        case 5:
                            tbLicenseFileVersion.Text = licValue.getValue();
                            break;
                        case 6:
                            tbLicenseFileId.Text = licValue.getValue();
                            if (!String.IsNullOrEmpty(tbLicenseFileId.Text))
                            {
                                // Token 6 is stored in hex and shown in decimal: "1A" shows as 26.
                                // Save converts it back with ToString("X"), so 26 is stored as
                                // "1A". A value that is not valid hex throws and lands in the
                                // method's catch.
                                tbLicenseFileId.Text = Convert.ToInt32(tbLicenseFileId.Text, 16).ToString();
                            }
                            break;
                        case 8:
                            try
                            {
                                log.Debug("LicenseFieleDate is in DB: " + licValue.getValue());
                                String FormatedLicenseFileDate = lpwebfrontend.DataManipulation.Date.DB2DisplayValue(licValue.getValue(), "");
                                // A DB2DisplayValue result equal to its input is treated as a
                                // failed conversion and leaves the box empty, as does a thrown
                                // error. An empty date hides both the label and the box.
                                if (FormatedLicenseFileDate != licValue.getValue()) tbLicenseFileDate.Text = FormatedLicenseFileDate;
                                else tbLicenseFileDate.Text = "";
                            }
                            catch (Exception)
                            {
                                tbLicenseFileDate.Text = "";
                            }

                            if (String.IsNullOrEmpty(tbLicenseFileDate.Text))
                            {
                                lblLicenseFileDate.Style.Add("display", "none");
                                tbLicenseFileDate.Style.Add("display", "none");
                            }
                            else
                            {
                                lblLicenseFileDate.Style.Remove("display");
                                tbLicenseFileDate.Style.Remove("display");
                            }
                            break;
                        case 9:
                            tbInternalFlagLicenseFile.Text = licValue.getValue();
                            break;
                        case 12:
                            tbProjectname.Text = licValue.getValue();
                            break;
                        case 13:
                            tbActivationServerURL.Text = licValue.getValue();
                            break;
                        case 17:
                            if (String.IsNullOrEmpty(licValue.getValue()))
                            {
                                ddlLicenseControlMode.SelectedValue = "0";
                            }
                            else
                            {
                                ddlLicenseControlMode.SelectedValue = licValue.getValue();
                            }
                            // Mode "2" turns the lock image on; nothing here turns it off, so
                            // Page_Load hides it before the fills on first load.
                            if (ddlLicenseControlMode.SelectedValue == "2") imgLicenseLocked.Visible = true;
                            break;
                        case 18:
                            tbNextLicenseControl.Text = licValue.getValue();
                            break;
                        case 20:
                            tbSecurityLevel.Text = lpwebfrontend.DataManipulation.SecurityLevel.DB2DisplayValue(licValue.getValue(), "");
                            break;
                        case 21:
                            if (String.IsNullOrEmpty(licValue.getValue()))
                            {
                                ddlModeOfManipulationRecognition.SelectedValue = "0";
                            }
                            else
                            {
                                ddlModeOfManipulationRecognition.SelectedValue = licValue.getValue();
                            }
                            break;
                        case 25:
                            tbLicenseControlEnds.Text = licValue.getValue();
                            break;
                        case 29:
                            chkManipulationRecognition.Checked = SWUtil.isStrYes(licValue.getValue());
                            break;
                        case 30:
                            chkAllowSetVal.Checked = SWUtil.isStrYes(licValue.getValue());
                            break;
                        case 31:
                            chkAllowURLChangings.Checked = SWUtil.isStrYes(licValue.getValue());
                            break;
                        case 35:
                            if (String.IsNullOrEmpty(licValue.getValue()))
                            {
                                ddlConcurrentUserStep.SelectedValue = "0";
                            }
                            else
                            {
                                ddlConcurrentUserStep.SelectedValue = licValue.getValue();
                            }
                            break;
                        case 36:
                            tbCheckIntervall.Text = licValue.getValue();
                            break;
                        case 37:
                            tbTolerancePercentage.Text = licValue.getValue();
                            break;
                        case 38:
                            tbReseller.Text = licValue.getValue();
                            break;
                        case 39:
                            // Token 39 goes into a hidden field instead of a text box; FillModules
                            // compares module ids with it to mark the main web licence file.
                            hfMainModuleId.Value = licValue.getValue();
                            break;
                        case 41:
                            tbVersion.Text = licValue.getValue();
                            break;
                        default:
                            break;
                    }
                }

                szQuery = "";
            }
            else
            {
                // Text 455 is shown when the values cannot be read; the form fields keep whatever
                // they had.
                lblError.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 455);
                lblError.Visible = true;
            }
            // The delete question for the whole file is text 234 with "(1)" and "((3))" removed
            // and "(2)" replaced by the file description read above; it is set even when the read
            // failed.
            hfDeleteLicenseFileQuestion.Value = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 234).Replace("(1)", "").Replace("((3))", "").Replace("(2)", lblFileDescriptionTxt.Text);
        }
        catch (Exception ex)
        {
            log.Error("LicenseView.FillTextboxes causes an exception: ", ex);
        }
        finally
        {
            // Closes the helper only when it is still open, so an error before or after the open
            // is handled alike.
            if (dbp.Open) dbp.close();
        }
    }
    private void InitAjaxCalendar()
    {
        // The user's date format is mapped to .NET custom format letters, D to d, Y to y and m to
        // M, so "DD.mm.YYYY" becomes "dd.MM.yyyy"; in .NET a lowercase m means minutes, hence the
        // change to M.
        ceLicenseControlEnds.Format = ((PelteLinObject)lpwebfrontend.userloggedin).getFieldByName("DateFormat").AsString.Replace('D', 'd').Replace('Y', 'y').Replace('m', 'M');
        ceNextLicenseControl.Format = ((PelteLinObject)lpwebfrontend.userloggedin).getFieldByName("DateFormat").AsString.Replace('D', 'd').Replace('Y', 'y').Replace('m', 'M');
    }
    /// <summary>
    /// Removes one value group in child-first order, its values, then its parts, then the group
    /// itself, inside one transaction. A false result from any step skips the rest and throws,
    /// which rolls everything back and shows text 474.
    /// </summary>
    private void DeleteModule(String idLicValueGroup)
    {
        bool OK = true;
        // A non-numeric id turns into NULL, so the deletes find no rows.
        idLicValueGroup = ToSqlId(idLicValueGroup);
        try
        {
            dbp.open("", "");
            dbp.startTransaction();
            String szQuery = "delete from tblLicValue where idxLicValuePart in (select idLicValuePart from tblLicValuePart where idxLicValueGroup = " + idLicValueGroup + ")";
            OK = dbp.execQuery(szQuery);
            if (OK)
            {
                szQuery = "delete from tblLicValuePart where idxLicValueGroup = " + idLicValueGroup;
                OK = dbp.execQuery(szQuery);
            }
            if (OK)
            {
                szQuery = "delete from tblLicValueGroup where idLicValueGroup = " + idLicValueGroup;
                OK = dbp.execQuery(szQuery);
            }
            if (OK)
            {
                lblInfo.Text = LanguageCollection.LanguageCollection.getTextForID(((PelteLinObject)lpwebfrontend.userloggedin).getFieldByName("Language").AsString, 473);
                lblInfo.Visible = true;
            }
            else
            {
                // Throwing here sends the failure through the catch, so the rollback and the error
                // text are handled in one place.
                throw new Exception("Unable to delete module!");
            }
            dbp.commit(); // alles bestaetigen
        }
        catch (Exception ex)
        {
            // Rollback undoes any step that already ran in this transaction before the failure.
            dbp.rollback();
            log.Error("LicenseView.DeleteModule causes an exception: ", ex);
            lblError.Text = LanguageCollection.LanguageCollection.getTextForID(((PelteLinObject)lpwebfrontend.userloggedin).getFieldByName("Language").AsString, 474);
            lblError.Visible = true;
        }
        finally
        {
            if (dbp.Open) dbp.close();
        }
    }
    /// <summary>
    /// Same transaction pattern as DeleteModule for one data part: its values first, then the part
    /// itself, leaving its group in place. A failing step rolls back and shows text 476.
    /// </summary>
    private void DeleteData(String idLicValuePart)
    {
        bool OK = true;
        idLicValuePart = ToSqlId(idLicValuePart);
        try
        {
            dbp.open("", "");
            dbp.startTransaction();
            // Values are removed before their part, keeping the child-first order.
            String szQuery = "delete from tblLicValue where idxLicValuePart = " + idLicValuePart;
            OK = dbp.execQuery(szQuery);
            if (OK)
            {
                szQuery = "delete from tblLicValuePart where idLicValuePart = " + idLicValuePart;
                OK = dbp.execQuery(szQuery);
            }
            if (OK)
            {
                lblInfo.Text = LanguageCollection.LanguageCollection.getTextForID(((PelteLinObject)lpwebfrontend.userloggedin).getFieldByName("Language").AsString, 475);
                lblInfo.Visible = true;
            }
            else
            {
                throw new Exception("Unable to delete data!");
            }
            dbp.commit(); // alles bestaetigen
        }
        catch (Exception ex)
        {
            dbp.rollback();
            log.Error("LicenseView.DeleteData causes an exception: ", ex);
            lblError.Text = LanguageCollection.LanguageCollection.getTextForID(((PelteLinObject)lpwebfrontend.userloggedin).getFieldByName("Language").AsString, 476);
            lblError.Visible = true;
        }
        finally
        {
            if (dbp.Open) dbp.close();
        }
    }
    /// <summary>
    /// Validates and normalises the form before Save. Messages are collected and then appended to
    /// lblError, each after a "&lt;br /&gt;" when the label already has text. It returns false if
    /// any check fails or an exception is caught.
    /// </summary>
    private bool CheckInput()
    {
        bool OK = true;
        ArrayList myErrorMessages = new ArrayList();
        try
        {
            log.Debug("LicenseView.CheckInput called...");
            // These text boxes are passed through ValidateString and written back, so Save stores
            // the returned text instead of the raw input.
            tbActivationServerURL.Text = LPWebFrontend.ValidateString(tbActivationServerURL.Text);
            tbCheckIntervall.Text = LPWebFrontend.ValidateString(tbCheckIntervall.Text);
            tbCustomer.Text = LPWebFrontend.ValidateString(tbCustomer.Text);
            tbInternalFlagLicenseFile.Text = LPWebFrontend.ValidateString(tbInternalFlagLicenseFile.Text);
            tbManufacturer.Text = LPWebFrontend.ValidateString(tbManufacturer.Text);
            tbTolerancePercentage.Text = LPWebFrontend.ValidateString(tbTolerancePercentage.Text);
            // An installation code is required, and must pass IsValidInstCode, only when copy
            // protection is not "0"; with "0" the code is cleared, so Save stores it empty.
            if (ddlCopyProtection.SelectedValue != "0")
            {
                if (String.IsNullOrEmpty(tbInstCode.Text))
                {
                    // The field name in the message is the label text with its colon removed.
                    myErrorMessages.Add(LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblInstCode.Text.Replace(":", "")));
                    OK = false;
                    log.Warn("InstCode mustn't be empty!");
                }
                else if (!LPWebFrontend.IsValidInstCode(tbInstCode.Text))
                {
                    myErrorMessages.Add(LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblInstCode.Text.Replace(":", ""), LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 258)));
                    OK = false;
                    log.Warn("InstCode must be from type hex!");
                }
            }
            else
            {
                tbInstCode.Text = "";
            }
            // Both date fields are optional; an empty box is not checked.
            if (!String.IsNullOrEmpty(tbNextLicenseControl.Text))
            {
                try
                {
                    // The date is only test-parsed by Convert.ToDateTime under the current
                    // culture; the text itself is saved unchanged.
                    Convert.ToDateTime(tbNextLicenseControl.Text);
                }
                catch (Exception)
                {
                    myErrorMessages.Add(LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblNextLicenseControl.Text.Replace(":", ""), LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 59)));
                    OK = false;
                    log.Warn("next license control must be from type date!");
                }
            }
            if (!String.IsNullOrEmpty(tbLicenseControlEnds.Text))
            {
                try
                {
                    Convert.ToDateTime(tbLicenseControlEnds.Text);
                }
                catch (Exception)
                {
                    myErrorMessages.Add(LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lblLicenseControlEnds.Text.Replace(":", ""), LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 59)));
                    OK = false;
                    log.Warn("license control ends must be from type date!");
                }
            }
        }
        catch (Exception ex)
        {
            log.Error("LicenseView.CheckInput causes an exception: ", ex);
            // An unexpected exception contributes its own message to the list, next to any
            // messages collected before it.
            myErrorMessages.Add(ex.Message);
            OK = false;
        }
        if (myErrorMessages.Count > 0)
        {
            lblError.Visible = true;
            for (int i = 0; i < myErrorMessages.Count; i++)
            {
                if (!String.IsNullOrEmpty(lblError.Text))
                    lblError.Text += "<br />";
                lblError.Text += myErrorMessages[i].ToString();
            }
        }
        return OK;
    }
    /// <summary>
    /// Writes the form into licValues, the collection read by FillTextboxes and restored from
    /// session on postback, and stores it in one call. Nothing is written when CheckInput fails;
    /// its messages are already on the page.
    /// </summary>
    private void Save()
    {
        log.Debug("Store License File information.");
        try
        {
            if (CheckInput())
            {
                // Each token number matches the one FillTextboxes reads into the same control, so
                // loading and saving stay symmetric; token 39 and tokens not listed here are not
                // written by this method.
                licValues.getValue(1, true).setValue(ddlCopyProtection.SelectedValue);
                licValues.getValue(2, true).setValue(tbInstCode.Text);
                licValues.getValue(3, true).setValue(tbManufacturer.Text);
                licValues.getValue(4, true).setValue(tbCustomer.Text);
                licValues.getValue(5, true).setValue(tbLicenseFileVersion.Text);
                // A decimal id is stored as hex, for example "255" becomes "FF"; a non-numeric
                // entry makes Convert.ToInt32 throw, which reaches the catch and shows text 456.
                licValues.getValue(6, true).setValue(String.IsNullOrEmpty(tbLicenseFileId.Text) ? "" : Convert.ToInt32(tbLicenseFileId.Text).ToString("X"));
                licValues.getValue(8, true).setValue(tbLicenseFileDate.Text);
                licValues.getValue(9, true).setValue(tbInternalFlagLicenseFile.Text);
                licValues.getValue(12, true).setValue(tbProjectname.Text);
                licValues.getValue(13, true).setValue(tbActivationServerURL.Text);
                licValues.getValue(17, true).setValue(ddlLicenseControlMode.SelectedValue);
                licValues.getValue(18, true).setValue(tbNextLicenseControl.Text);
                licValues.getValue(20, true).setValue(tbSecurityLevel.Text);
                licValues.getValue(21, true).setValue(ddlModeOfManipulationRecognition.SelectedValue);
                licValues.getValue(25, true).setValue(tbLicenseControlEnds.Text);
                // Checkboxes are stored as the text of bool.ToString, that is "True" or "False".
                licValues.getValue(29, true).setValue(chkManipulationRecognition.Checked.ToString());

                licValues.getValue(30, true).setValue(chkAllowSetVal.Checked.ToString());
                licValues.getValue(31, true).setValue(chkAllowURLChangings.Checked.ToString());
                licValues.getValue(35, true).setValue(ddlConcurrentUserStep.SelectedValue);
                licValues.getValue(36, true).setValue(tbCheckIntervall.Text);
                licValues.getValue(37, true).setValue(tbTolerancePercentage.Text);
                licValues.getValue(38, true).setValue(tbReseller.Text);
                licValues.getValue(41, true).setValue(tbVersion.Text);

                // Only the first value with a non-empty idxLicValuePart is used; its part id is
                // passed to integrateToFamily for the whole collection before storing.
                foreach (LpWeb.LicValue licValue in licValues)
                {
                    if (!String.IsNullOrEmpty(licValue.getFieldByName("idxLicValuePart").AsString))
                    {
                        licValues.integrateToFamily("idxLicValuePart", licValue.getFieldByName("idxLicValuePart").AsString);
                        break;
                    }
                }
                // store license values
                if (licValues.storeCollInDB(this.dbp))
                {
                    lblInfo.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 457);
                    lblInfo.Visible = true;
                    // refresh locked picture
                    if (ddlLicenseControlMode.SelectedValue == "2")
                    {
                        imgLicenseLocked.Visible = true;
                    }
                    else
                    {
                        imgLicenseLocked.Visible = false;
                    }                    
                }
                else
                {
                    throw new Exception("Unable to store license data!");
                }
            }
        }
        catch (Exception)
        {
            lblError.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 456);
            lblError.Visible = true;
        }
    }
    /// <summary>
    /// Links the customer id from hfCustomerResult to each activation of the set with an
    /// insert-select. The result is false only when an exception is caught.
    /// </summary>
    private bool SaveCustomer()
    {
        bool OK = true;
        try
        {
            log.Debug("Create mapping to customer: " + hlLicCustomer.Text);
            String query = "insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) " +
            "(select " + ToSqlId(hfCustomerResult.Value) + ", idxWASActivation from tblLVSActivation where idxLicValueSet = " + ToSqlId(hfIdLicValueSet.Value) + ")";
            dbp.execQuery(query);
        }
        catch (Exception ex)
        {
            log.Error("Error while saving changes: ", ex);
            OK = false;
        }
        return OK;
    }
    /// <summary>
    /// Deletes the customer links of the activation tied to the set. The subquery is compared with
    /// =, so it expects at most one activation row for the set. Page_Load calls it before
    /// SaveCustomer, so a new choice replaces the old link.
    /// </summary>
    private bool ClearCustomer()
    {
        bool OK = true;
        String query = "";
        try
        {
            query = "delete from tblCustomerInfoWASActivation where idxWASActivation = " +
            "(select idxWASActivation from tblLVSActivation where idxLicValueSet = " + ToSqlId(hfIdLicValueSet.Value) + ")";
            dbp.execQuery(query);
        }
        catch (Exception ex)
        {
            log.Error("LicenseView.ClearCustomer causes an exception: ", ex);
            OK = false;
        }
        return OK;
    }
    /// <summary>
    /// Runs the stored procedure lpCopyLicenseFile with the source set id and the target key text.
    /// A scalar result above 0 is taken as the new set id and the browser is sent to its view;
    /// null, 0 or a negative value makes the method return false.
    /// </summary>
    private bool CopyLicenseFile()
    {
        bool OK = true;
        SqlConnection sqlConn = null;
        try
        {
            sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
            SqlCommand sqlCommand = new SqlCommand("lpCopyLicenseFile", sqlConn);
            sqlCommand.CommandType = CommandType.StoredProcedure;
            if (!String.IsNullOrEmpty(hfIdLicValueSet.Value))
            {
                sqlCommand.Parameters.AddWithValue("idLicValueSet", hfIdLicValueSet.Value);
            }
            else
            {
                // With only a history id, the source set id is looked up through the activation
                // slot of that history entry.
                sqlCommand.Parameters.AddWithValue("idLicValueSet", dbp.getStr("select idxLicValueSet from tblLVSActivationSlot where idxHistory = " + ToSqlId(hfIdHistory.Value), "idxLicValueSet"));
            }
            sqlCommand.Parameters.AddWithValue("Entrykey", tbCopyLicenseKey.Text);
            // The connection is opened only after the command and its parameters are ready, and
            // the finally block closes it.
            sqlConn.Open();
            Object retVal =  sqlCommand.ExecuteScalar();
            if (retVal != null)
            {
                Int32 intRetVal = Convert.ToInt32(retVal);
                if(intRetVal > 0) Response.Redirect("LicenseView.aspx?MKWebRF_idLicValueSet=" + intRetVal);
                else OK = false;
            }
            else OK = false;
        }
        catch (Exception ex)
        {
            log.Error("LicenseView.CopyLicenseFile causes an exception: ", ex);
            OK = false;
        }
        finally
        {
            // release the sql connection
            if (sqlConn != null) sqlConn.Close();
        }
        return OK;
    }
    /// <summary>
    /// Removes the whole set child-first inside one transaction: values, parts, groups, then the
    /// activation link, then the set itself. Only an exception causes the rollback and a false
    /// result.
    /// </summary>
    private bool DeleteLicense() 
    {
        bool OK = true;
        LicValueSets LVSets = new LicValueSets();
        try
        {
            dbp.startTransaction();
            String szQuery = "delete from tblLicValue where idxLicValuePart in " +
                "(select P.idLicValuePart from tblLicValuePart P " +
                "inner join tblLicValueGroup G on P.idxLicValueGroup = G.idLicValueGroup " +
                "where G.idxLicValueSet = " + ToSqlId(hfIdLicValueSet.Value) + ")";
            dbp.execQuery(szQuery);
            szQuery = "delete from tblLicValuePart where idxLicValueGroup in (select G.idLicValueGroup from tblLicValueGroup G where G.idxLicValueSet = " + ToSqlId(hfIdLicValueSet.Value)  + ")";
            dbp.execQuery(szQuery);
            szQuery = "delete from tblLicValueGroup where idxLicValueSet = " + ToSqlId(hfIdLicValueSet.Value);
            dbp.execQuery(szQuery);

            // The activation link goes after all groups and before the set row, which keeps the
            // child-first order of the whole delete.
            szQuery = "delete from tblLVSActivation where idxLicValueSet = " + ToSqlId(hfIdLicValueSet.Value);
            dbp.execQuery(szQuery);
            szQuery = "delete from tblLicValueSet where idLicValueSet = " + ToSqlId(hfIdLicValueSet.Value);
            dbp.execQuery(szQuery);
            dbp.commit();
        }
        catch (Exception ex)
        {
            dbp.rollback();
            OK = false;
            log.Error("LicenseView.DeleteLicense causes an esception: ", ex);
        }
        return OK;
    }
    /** Returns the id as a number for sql statements, NULL if it is no number. */
    private static String ToSqlId(String value)
    {
        long id;
        // long.TryParse with default styles accepts an optional sign and surrounding spaces: "42"
        // gives "42", " 7 " gives "7" and "-1" gives "-1", while "", null or "1;x" give the SQL
        // keyword NULL.
        if (long.TryParse(value, out id)) return id.ToString();
        return "NULL";
    }
    #endregion BASIC

    #region EVENTS

    /// <summary>
    /// Checks the session user and loads the database helper. On first load it fills the page from
    /// the URL ids; on postback it handles pending deletes and a chosen customer, all before the
    /// control event handlers of the request run.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        bool OK = true;
        // Registers the page type so the AjaxMethod members at the bottom can be called from the
        // browser.
        AjaxPro.Utility.RegisterTypeForAjax(typeof(LicenseView));
        // The front-end object comes from session; the security check below reads the logged-in
        // user from it.
        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
        
        // Both messages are hidden at the start of every request, so only text set during this
        // request is shown.
        lblError.Visible = false;
        lblInfo.Visible = false;

        //Security
        try
        {
            // A missing Username throws on ToString and lands in the generic catch, which also
            // sends the user to login.
            if (Session["Username"].ToString() == "")
            {
                Server.Transfer("Login.aspx?timeout=true");
            }
            else if (!((PelteLinObject)lpwebfrontend.userloggedin).getFieldByName("ViewAndModify").AsBoolean)
            {
                // A user without ViewAndModify is not sent away here; OK being false leads to the
                // access denied transfer further down.
                OK = false;
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Server.Transfer ends the request by throwing ThreadAbortException; rethrowing it
            // here keeps the generic catch below from starting a second transfer.
            throw;
        }
        catch (Exception)
        {
            Server.Transfer("Login.aspx?timeout=true");
        }
        log.Info("LicenseView.aspx");

        if (OK)
        {   // start normal page_load functions

            ((ASMaster)Master).Theme = 1;

            // Database Property Object
            dbp = Session["dbp"] as SJDBProperty;
            // The helper is created once per session and reused on every later request.
            if (dbp == null)
            {
                dbp = new SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                Session["dbp"] = dbp;
            }
            
            if (!IsPostBack)
            {
                // The set id comes from the URL, and the history id is read only when the set id
                // is empty.
                hfIdLicValueSet.Value = Request.Params["MKWebRF_idLicValueSet"];
                if (hfIdLicValueSet.Value == "") hfIdHistory.Value = Request.Params["MKWebRF_idHistory"];
                // nach dem Laden die Variablen setzen
                imgLicenseLocked.Visible = false;
                // Order matters: the lists must exist before FillTextboxes selects their values,
                // and FillTextboxes must set hfMainModuleId before FillGrids compares module ids
                // with it.
                FillLabels();
                FillCombos();
                FillTextboxes();
                FillGrids(0, "", 0, "");
                InitAjaxCalendar();
                // Accordion index
                String szAccIdx = Request.Params["AccIdx"];
                if (!String.IsNullOrEmpty(szAccIdx))
                {
                    try
                    {
                        // A non-numeric index is ignored and the accordion keeps its default pane.
                        accLicenseFile.SelectedIndex = Convert.ToInt32(szAccIdx);
                    }
                    catch (Exception)
                    {
                        // nothing to do
                    }
                }
                // The collection is stored under a key ending in the set id, so two sets opened in
                // one session keep separate collections.
                Session["licValues" + hfIdLicValueSet.Value] = licValues;
            }
            else
            {
                // nach dem Laden die Variablen holen
                licValues = Session["licValues" + hfIdLicValueSet.Value] as LpWeb.LicValues;
                String szTmp;
                // Each hidden id is read and cleared before use, so the value is not posted back
                // again and the delete runs once; the grids then refill on their current page and
                // sort.
                szTmp = hfIdModule.Value;
                hfIdModule.Value = "";
                if (!String.IsNullOrEmpty(szTmp))
                {
                    DeleteModule(szTmp);
                    FillGrids(gvModules.PageIndex, gvModules.SortExpression, gvData.PageIndex, gvData.SortExpression);
                }
                szTmp = hfIdData.Value;
                hfIdData.Value = "";
                if (!String.IsNullOrEmpty(szTmp))
                {
                    DeleteData(szTmp);
                    FillGrids(gvModules.PageIndex, gvModules.SortExpression, gvData.PageIndex, gvData.SortExpression);
                }
                // iReqCount is a field of this page object; checking and raising it keeps the
                // customer handling to a single pass within the object.
                if (iReqCount == 0)
                {    // Prevent to handle events more than once per request
                    iReqCount++;
                    // some custom code
                    if (!String.IsNullOrEmpty(hfCustomerResult.Value))
                    {
                        // A non-empty hfCustomerResult replaces the link: the old links are
                        // removed first, then the new one is added, and the text boxes reload to
                        // show the new customer. Either failure shows the save.failed error.
                        if (ClearCustomer())
                        {
                            if (SaveCustomer())
                            {
                                FillTextboxes();
                            }
                            else
                            {
                                lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
                                lblError.Visible = true;
                            }
                        }
                        else
                        {
                            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
                            lblError.Visible = true;
                        }
                    }

                   
                }
            }
        }
        else
        {
            log.Debug("Access Denied!");
            // Users without ViewAndModify are sent to the tools page with the access denied flag.
            Server.Transfer("Tools.aspx?access=denied");
        }
    }

    protected void lbSave_Click(System.Object sender, System.EventArgs e)
    {
        log.Debug("LicenseView.Save called");
        // Save runs CheckInput itself, so this handler needs no checks of its own.
        Save();
	}

    protected void lbCancel_Click(System.Object sender, System.EventArgs e)
    {
        log.Debug("LicenseView.Cancel called");
        // Returns to the licence file list of the activations page; lbDeleteLicense_Click reuses
        // this handler after a delete.
        Response.Redirect("ManageActivations.aspx?showgrid=licencefiles");
    }

    protected void gvModules_PageIndexChanging(object sender, GridViewPageEventArgs e) 
	{
	    // A page change keeps the module sort, and a sort change returns to page 0. The other grid
	    // keeps its page and sort.
	    FillGrids(e.NewPageIndex, ViewState["SortModules"] as string ?? "", gvData.PageIndex, gvData.SortExpression);
	}

    protected void gvModules_Sorting(object sender, GridViewSortEventArgs e) 
	{
		// The sort is kept in ViewState so the paging handler can apply it again, and a new sort
		// sends this grid back to page 0.
		ViewState["SortModules"] = e.SortExpression;
		FillGrids(0, e.SortExpression, gvData.PageIndex, gvData.SortExpression);
	}

    protected void gvData_PageIndexChanging(object sender, GridViewPageEventArgs e) 
	{
	    // Data paging reuses the sort that gvData_Sorting kept in ViewState, or an empty string
	    // when none was chosen, and leaves the module grid as it is.
	    FillGrids(gvModules.PageIndex, gvModules.SortExpression, e.NewPageIndex, ViewState["SortData"] as string ?? "");
	}

    protected void gvData_Sorting(object sender, GridViewSortEventArgs e) 
	{
		ViewState["SortData"] = e.SortExpression;
		// The module grid keeps its page and sort while the data grid returns to page 0 with the
		// new sort.
		FillGrids(gvModules.PageIndex, gvModules.SortExpression, 0, e.SortExpression);
	}

    protected void imgBtnAddModule_Click(object sender, ImageClickEventArgs e)
    {
        log.Debug("LicenseView.AddModule called");
        Response.Redirect("ModuleView.aspx?MKWebRF_idLicValueGroup=-1&MKWebRF_idLicValueSet=" + hfIdLicValueSet.Value);
    }
    protected void imgBtnAddData_Click(object sender, ImageClickEventArgs e)
    {
        log.Debug("LicenseView.AddData called");
        Response.Redirect("DataView.aspx?MKWebRF_idLicValuePart=-1&MKWebRF_idLicValueGroup=-1&MKWebRF_idLicValueSet=" + hfIdLicValueSet.Value);
    }
    protected void imgbtnClearCustomer_Click(object sender, ImageClickEventArgs e)
    {
        // The link, its target and the lookup result are cleared before the database call, so the
        // next postback does not relink the customer in Page_Load.
        hlLicCustomer.Text = "";
        hlLicCustomer.NavigateUrl = "";
        hfCustomerResult.Value = "";
        if (!ClearCustomer())
        {
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }
    protected void lbCopyLicense_Click(Object sender, EventArgs e)
    {
        log.Debug("LicenseView.CopyLicense called");
        // An empty key text stops the copy and shows the specify.field error, naming the copy
        // button's text without a colon.
        if(!String.IsNullOrEmpty(tbCopyLicenseKey.Text))
        {
            if (CopyLicenseFile())
            {
                lblInfo.Text = LanguageCollection.LanguageCollection.getTextForID(((PelteLinObject)lpwebfrontend.userloggedin).getFieldByName("Language").AsString, 497);
                lblInfo.Visible = true;
            }
            else
            {
                lblError.Text = LanguageCollection.LanguageCollection.getTextForID(((PelteLinObject)lpwebfrontend.userloggedin).getFieldByName("Language").AsString, 498);
                lblError.Visible = true;
            }
        }
        else
        {
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblCopyLicense.Text.Replace(":", ""));
            lblError.Visible = true;
        }
    }
    protected void lbDeleteLicense_Click(object sender, EventArgs e)
    {
        log.Debug("LicenseView.DeleteLicense called");
        if (DeleteLicense())
        {
            // After a successful delete the page leaves through the cancel handler to the licence
            // file list; on failure it stays and shows text 502.
            lbCancel_Click(sender, e);
        }
        else
        {
            lblError.Text = LanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 502);
            lblError.Visible = true;
        }
    }
    #endregion EVENTS
    #region AJAXMETHODS
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public void PrepareLookup(string field)
    {
        // Prepares the lookup for the given field through clLookup with the session and the value
        // 1; ReadWrite session access lets the call change session state.
        clLookup.PrepareLookup(field, Session, 1);
    }

    [AjaxMethod(HttpSessionStateRequirement.Read)]
    public string GetLookupResult(string field)
    {
        // The field argument is not used; the result comes from the session through
        // HandleCustomerLookupResult, which needs only read access to the session.
        return LPWebFrontend.HandleCustomerLookupResult(Session);
    }
    #endregion AJAXMETHODS
}
