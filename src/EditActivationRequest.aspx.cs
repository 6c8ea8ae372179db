/// <summary>
/// Shows one activation request read-only, with paged and sortable grids of its answers and install
/// codes, and passes the related ids to an embedded key-edit control. Page_Load checks the session
/// user and the ViewAndModify right. On the first request it copies the request id and page count
/// from the query string into hidden fields, builds the SQL strings, sets localized captions, binds
/// both grids and fills the detail labels. FillTextBoxes also looks up the activation id and stores
/// it in a hidden field. On postbacks only the SQL strings are rebuilt, and the paging and sorting
/// handlers call FillGrids again, with sort expressions kept in ViewState.
/// </summary>
public class EditActivationRequest : global::System.Web.UI.Page, global::System.Web.SessionState.IRequiresSessionState {
    protected global::System.Web.UI.WebControls.Image imgHeader;
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.Label lblProjectname;
    protected global::System.Web.UI.WebControls.Label lblProjectnameTxt;
    protected global::System.Web.UI.WebControls.Label lblLicenceId;
    protected global::System.Web.UI.WebControls.Label lblLicenceIdTxt;
    protected global::System.Web.UI.WebControls.Label lblEmail;
    protected global::System.Web.UI.WebControls.HyperLink hlEmail;
    protected global::System.Web.UI.WebControls.Label lblTheKey;
    protected global::System.Web.UI.WebControls.HyperLink hlTheKey;
    protected global::System.Web.UI.WebControls.Label lblCustomername;
    protected global::System.Web.UI.WebControls.Label lblCustomernameTxt;
    protected global::System.Web.UI.WebControls.HyperLink hlCustomername;
    protected global::System.Web.UI.WebControls.Label lblModuleId;
    protected global::System.Web.UI.WebControls.Label lblModuleIdTxt;
    protected global::System.Web.UI.WebControls.Label lblIPAddresse;
    protected global::System.Web.UI.WebControls.Label lblIPAddresseTxt;
    protected global::System.Web.UI.WebControls.Label lblRequesttype;
    protected global::System.Web.UI.WebControls.Label lblRequesttypeTxt;
    protected global::System.Web.UI.WebControls.Label lblResult;
    protected global::System.Web.UI.WebControls.Label lblResultTxt;
    protected global::System.Web.UI.WebControls.Label lblRequestTime;
    protected global::System.Web.UI.WebControls.Label lblRequestTimeTxt;
    protected global::System.Web.UI.WebControls.Label lblReseller;
    protected global::System.Web.UI.WebControls.Label lblResellerTxt;
    protected global::System.Web.UI.WebControls.Label lblVersion;
    protected global::System.Web.UI.WebControls.Label lblVersionTxt;
    protected global::System.Web.UI.WebControls.Label lblCallerType;
    protected global::System.Web.UI.WebControls.Label lblCallerTypeTxt;
    protected global::System.Web.UI.WebControls.Label lblActivationHeader;
    
    /// <summary>
    /// Gets the activation id, request id, page count and Activation_Mode at the end of every
    /// Page_Load that passes the access check, postbacks included.
    /// </summary>
    protected global::LPWASInterface.LPWASEditKey ekcObject;
    
    protected global::System.Web.UI.WebControls.Label lblStatusInstCodes;
    
    protected global::System.Web.UI.WebControls.GridView gvInstCodes;
    
    protected global::System.Web.UI.HtmlControls.HtmlTable tblInstCodes;
    
    protected global::System.Web.UI.WebControls.Label lblStatusAnswers;
    
    protected global::System.Web.UI.WebControls.GridView gvAnswers;
    
    protected global::System.Web.UI.HtmlControls.HtmlTable tblAnswers;
    
    /// <summary>
    /// Holds the PI query parameter from the first load; this page only forwards it to ekcObject.
    /// </summary>
    protected global::System.Web.UI.WebControls.HiddenField hfPageCount;
    
    /// <summary>
    /// Filled by FillTextBoxes from the activation lookup; if that lookup does not run or throws,
    /// it keeps its earlier value, and that value is what ekcObject receives.
    /// </summary>
    protected global::System.Web.UI.WebControls.HiddenField hfIdWASActivation;
    
    /// <summary>
    /// Set once from the MKWebRF_idWASRequest query parameter, then kept across postbacks; every
    /// query reads it back through SafeIdWASRequest.
    /// </summary>
    protected global::System.Web.UI.WebControls.HiddenField hfIdWASRequest;
    
    /// <summary>
    /// Built by InitAttributes, which must run before FillGrids; Page_Load rebuilds it on postbacks
    /// so the grid event handlers, which run after Page_Load, have it.
    /// </summary>
    private string sAnswersSQL;
    
    private string sInstCodesSQL;
    
    private global::LPWASInterface.LPWebFrontend lpwebfrontend;
    
    /// <summary>
    /// Shared by both grid queries; each fill in FillGrids replaces it with a new adapter.
    /// </summary>
    private global::System.Data.SqlClient.SqlDataAdapter sqlData;
    
    /// <summary>
    /// Recreated on every FillGrids call and stored in session under "DataGridAnswers".
    /// </summary>
    private global::BrimeVik.GridViewFrame gvfAnswers;
    
    private global::System.Data.DataTable dtAnswers;
    
    private global::BrimeVik.GridViewFrame gvfInstCodes;
    
    private global::System.Data.DataTable dtInstCodes;
    
    /// <summary>
    /// Used for the grid fills without an explicit Open; SqlDataAdapter.Fill opens a closed
    /// connection and closes it again after filling.
    /// </summary>
    private global::System.Data.SqlClient.SqlConnection sqlConn = new global::System.Data.SqlClient.SqlConnection(global::System.Configuration.ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
    
    private static global::log4net.ILog log = global::log4net.LogManager.GetLogger(global::System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
    protected global::System.Web.Profile.DefaultProfile Profile {
        get {
            return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    protected ASP.global_asax ApplicationInstance {
        get {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
    
    public ASMaster Master {
        get {
            return ((ASMaster)(base.Master));
        }
    }
    
    /// <summary>
    /// Parses the hidden field and returns the integer's own text, or "0" when parsing fails, so
    /// only a parsed number is concatenated into the SQL strings. For example, "42" gives "42",
    /// while "" or "12x" gives "0", which matches only a request whose id is 0.
    /// </summary>
    private string SafeIdWASRequest() {
        int idWASRequest;
        if (int.TryParse(this.hfIdWASRequest.Value, out idWASRequest)) {
            return idWASRequest.ToString();
        }
        return "0";
    }
    
    /// <summary>
    /// Joins tblAnswer and tblInstCode to tblWASRequest on the current request id, with column
    /// lists from lpwebfrontend under the aliases "ANS" and "IC". lpwebfrontend must already be
    /// taken from session, which Page_Load does first.
    /// </summary>
    private void InitAttributes() {
        log.Debug("EditRqsts.InitAttributes called");
        this.sAnswersSQL = (("SELECT R.idWASRequest, " + this.lpwebfrontend.GetTblAnswerFields("ANS")) 
                    + (" FROM tblAnswer ANS INNER JOIN tblWASRequest R ON ANS.idxWASRequest=R.idWASRequest AND R.idWASRequest=" + this.SafeIdWASRequest()));
        this.sInstCodesSQL = (("SELECT R.idWASRequest, " + this.lpwebfrontend.GetTblInstCodeFields("IC", false)) 
                    + (" FROM tblInstCode IC INNER JOIN tblWASRequest R ON IC.idxWASRequest=R.idWASRequest AND R.idWASRequest=" + this.SafeIdWASRequest()));
    }
    
    /// <summary>
    /// Rebuilds both grid wrappers from scratch on each call, with one page index and one sort
    /// expression per grid. The last argument to IntegrateSearchNSortInSQL is true when the
    /// requested page differs from the grid's current PageIndex.
    /// </summary>
    private void FillGrids(int pageIndexAnswers, int pageIndexInstCodes, string sortExpressionAnswers, string sortExpressionInstCodes) {
        log.Debug("EditRqsts.FillGrids called");
        this.gvfAnswers = new BrimeVik.GridViewFrame(this.gvAnswers);
        this.gvfAnswers.Grid.AllowPaging = true;
        // The user's GridRowCount sets the page size only when it is positive; 0 or a negative
        // value falls back to 25 rows.
        if ((this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)) {
            this.gvfAnswers.Grid.PageSize = this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger;
        }
        else {
            this.gvfAnswers.Grid.PageSize = 25;
        }
        this.gvfAnswers.Grid.EditRowStyle.CssClass = "Basic_EditItem";
        this.gvfAnswers.Grid.RowStyle.CssClass = "Basic_Item";
        this.gvfAnswers.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
        this.gvfAnswers.Grid.HeaderStyle.CssClass = "Basic_Header";
        this.gvfAnswers.Grid.FooterStyle.CssClass = "Basic_Footer";
        this.gvfAnswers.Grid.PagerStyle.CssClass = "Basic_Pager";
        // Both id fields use the overload with two extra false flags, and the localized SentKey
        // field leaves them out; one variable is reused for every field.
        BrimeVik.DataField idWASRequestField = new BrimeVik.DataField("idWASRequest", "idWASRequest", BrimeVik.DataField.COL_TYPES.COLTY_NUMBER, System.TypeCode.Int32, false, false);
        this.gvfAnswers.DataFields.Add(idWASRequestField);
        idWASRequestField = new BrimeVik.DataField("idAnswer", "idAnswer", BrimeVik.DataField.COL_TYPES.COLTY_NUMBER, System.TypeCode.Int32, false, false);
        this.gvfAnswers.DataFields.Add(idWASRequestField);
        idWASRequestField = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 110), "SentKey", BrimeVik.DataField.COL_TYPES.COLTY_NUMBER, System.TypeCode.String);
        this.gvfAnswers.DataFields.Add(idWASRequestField);
        // The base SQL is passed through IntegrateSearchNSortInSQL with an empty search string, so
        // only the sort expression and the page-change flag change the query.
        this.sqlData = new System.Data.SqlClient.SqlDataAdapter(this.lpwebfrontend.IntegrateSearchNSortInSQL(this.sAnswersSQL, "", sortExpressionAnswers, (pageIndexAnswers != this.gvAnswers.PageIndex)), this.sqlConn);
        this.dtAnswers = new System.Data.DataTable("tblAnswer");
        this.sqlData.Fill(this.dtAnswers);
        this.gvfAnswers.Grid.DataSource = this.dtAnswers;
        this.gvfAnswers.GenerateColumns();
        // The page index is set after columns are generated and before DataBind, so the bind shows
        // the requested page.
        this.gvfAnswers.Grid.PageIndex = pageIndexAnswers;
        // HttpSessionState.Add replaces any earlier value under the same key, so the session holds
        // only the latest wrapper.
        Session.Add("DataGridAnswers", this.gvfAnswers);
        // The status reads as the row count, a space, then localized text, for example "7 " plus
        // the text. With no rows the table is hidden and the status label keeps whatever text it
        // had before.
        if ((this.dtAnswers.Rows.Count > 0)) {
            this.lblStatusAnswers.Text = ((string)(((this.dtAnswers.Rows.Count + " ") + MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 75))));
            this.tblAnswers.Visible = true;
        }
        else {
            this.tblAnswers.Visible = false;
        }
        this.gvfAnswers.Grid.DataBind();
        // Repeats the answer-grid steps for install codes, with the same page-size rule and
        // styles.
        this.gvfInstCodes = new BrimeVik.GridViewFrame(this.gvInstCodes);
        this.gvfInstCodes.Grid.AllowPaging = true;
        if ((this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)) {
            this.gvfInstCodes.Grid.PageSize = this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger;
        }
        else {
            this.gvfInstCodes.Grid.PageSize = 25;
        }
        this.gvfInstCodes.Grid.EditRowStyle.CssClass = "Basic_EditItem";
        this.gvfInstCodes.Grid.RowStyle.CssClass = "Basic_Item";
        this.gvfInstCodes.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
        this.gvfInstCodes.Grid.HeaderStyle.CssClass = "Basic_Header";
        this.gvfInstCodes.Grid.FooterStyle.CssClass = "Basic_Footer";
        this.gvfInstCodes.Grid.PagerStyle.CssClass = "Basic_Pager";
        idWASRequestField = new BrimeVik.DataField("idWASRequest", "idWASRequest", BrimeVik.DataField.COL_TYPES.COLTY_NUMBER, System.TypeCode.Int32, false, false);
        this.gvfInstCodes.DataFields.Add(idWASRequestField);
        idWASRequestField = new BrimeVik.DataField("idInstCode", "idInstCode", BrimeVik.DataField.COL_TYPES.COLTY_NUMBER, System.TypeCode.Int32, false, false);
        this.gvfInstCodes.DataFields.Add(idWASRequestField);
        // The Code field is declared Int32 and InstCode is declared String; both use the shorter
        // overload.
        idWASRequestField = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 166), "Code", BrimeVik.DataField.COL_TYPES.COLTY_NUMBER, System.TypeCode.Int32);
        this.gvfInstCodes.DataFields.Add(idWASRequestField);
        idWASRequestField = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 139), "InstCode", BrimeVik.DataField.COL_TYPES.COLTY_NUMBER, System.TypeCode.String);
        this.gvfInstCodes.DataFields.Add(idWASRequestField);
        this.sqlData = new System.Data.SqlClient.SqlDataAdapter(this.lpwebfrontend.IntegrateSearchNSortInSQL(this.sInstCodesSQL, "", sortExpressionInstCodes, (pageIndexInstCodes != this.gvInstCodes.PageIndex)), this.sqlConn);
        this.dtInstCodes = new System.Data.DataTable("tblInstcode");
        this.sqlData.Fill(this.dtInstCodes);
        this.gvfInstCodes.Grid.DataSource = this.dtInstCodes;
        this.gvfInstCodes.GenerateColumns();
        this.gvfInstCodes.Grid.PageIndex = pageIndexInstCodes;
        // Overwrites the session entry "DataGridInstCodes" each time the grids are refilled.
        Session.Add("DataGridInstCodes", this.gvfInstCodes);
        if ((this.dtInstCodes.Rows.Count > 0)) {
            this.lblStatusInstCodes.Text = ((string)(((this.dtInstCodes.Rows.Count + " ") + MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 138))));
            this.tblInstCodes.Visible = true;
        }
        else {
            this.tblInstCodes.Visible = false;
        }
        this.gvfInstCodes.Grid.DataBind();
    }
    
    /// <summary>
    /// Runs only on the first load; each field caption gets a trailing colon, while the page header
    /// does not. When view state is enabled, the Label controls keep this text across postbacks.
    /// </summary>
    private void FillLabels() {
        log.Debug("EditRqsts.FillLabels called");
        this.lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 122);
        this.lblProjectname.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 40) + ":");
        this.lblLicenceId.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 44) + ":");
        this.lblEmail.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 45) + ":");
        this.lblTheKey.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 39) + ":");
        this.lblCustomername.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 481) + ":");
        this.lblModuleId.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 46) + ":");
        this.lblIPAddresse.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 47) + ":");
        this.lblRequesttype.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 68) + ":");
        this.lblResult.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 69) + ":");
        this.lblReseller.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 492) + ":");
        this.lblVersion.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 493) + ":");
        this.lblCallerType.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 496) + ":");
        this.lblActivationHeader.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 136) + ":");
        this.lblRequestTime.Text = (MKLanguageCollection.LanguageCollection.getTextForID(this.lpwebfrontend.Language, 100) + ":");
    }
    
    /// <summary>
    /// Reads the request row and routes each column to its label by its lower-cased caption;
    /// columns with no matching case are ignored. Only the first row is used.
    /// </summary>
    private void FillTextBoxes() {
        log.Debug("EditRqsts.FillTextBoxes called");
        System.Data.SqlClient.SqlConnection conn = null;
        System.Data.SqlClient.SqlDataAdapter requestdata = null;
        System.Data.SqlClient.SqlCommand idQuery = null;
        string sqlStatementRequest;
        string cstr;
        string sstr;
        try {
            cstr = System.Configuration.ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
            // Uses its own connection, opened explicitly, rather than the shared sqlConn, because
            // ExecuteScalar below needs an open connection.
            sqlStatementRequest = (("SELECT " 
                        + (this.lpwebfrontend.GetTblWASRequestFields("R", false) + (" FROM tblWASRequest R WHERE R.idWASRequest=" + this.SafeIdWASRequest()))));
            conn = new System.Data.SqlClient.SqlConnection(cstr);
            conn.Open();
            requestdata = new System.Data.SqlClient.SqlDataAdapter(sqlStatementRequest, conn);
            System.Data.DataSet dsWASRQ = new System.Data.DataSet();
            requestdata.Fill(dsWASRQ);
            // When no row matches, no labels are set and the activation lookup is skipped, so
            // hfIdWASActivation keeps its earlier value.
            if ((dsWASRQ.Tables[0].Rows.Count > 0)) {
                for (int i = 0; (i < dsWASRQ.Tables[0].Columns.Count); i++) {
                    // Several cases accept either the bare column name or the name prefixed with
                    // tblwasrequest_, so either caption form fills the same label.
                    switch (dsWASRQ.Tables[0].Columns[i].Caption.ToLower()) {
                        case "projectname":
                        case "tblwasrequest_projectname":
                            // Free-text values are HTML-encoded before display; values mapped
                            // through the DB2DisplayValue converters are assigned as those
                            // converters return them.
                            this.lblProjectnameTxt.Text = Server.HtmlEncode(dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString());
                            break;
                        case "thekey":
                            this.hlTheKey.Text = Server.HtmlEncode(dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString());
                            break;
                        case "ipaddress":
                            this.lblIPAddresseTxt.Text = Server.HtmlEncode(dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString());
                            break;
                        case "licenceid":
                            // The stored licence id is read as hexadecimal and shown in decimal:
                            // "1A" gives 26 and "FF" gives 255. An empty value gives an empty
                            // label. Text that is not valid hex throws into the catch below, so
                            // later columns and the activation lookup are skipped.
                            sstr = dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString();
                            if ((sstr == "")) {
                                this.lblLicenceIdTxt.Text = "";
                            }
                            else {
                                this.lblLicenceIdTxt.Text = System.Convert.ToInt32(sstr, 16).ToString();
                            }
                            break;
                        case "customername":
                            this.lblCustomernameTxt.Text = Server.HtmlEncode(dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString());
                            break;
                        case "requesttype":
                            this.lblRequesttypeTxt.Text = this.lpwebfrontend.DataManipulation.RequestType.DB2DisplayValue(dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString(), "");
                            break;
                        case "requesttime":
                            this.lblRequestTimeTxt.Text = this.lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString(), "");
                            break;
                        case "result":
                        case "tblwasrequest_result":
                            this.lblResultTxt.Text = this.lpwebfrontend.DataManipulation.RequestResult.DB2DisplayValue(dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString(), "");
                            break;
                        case "moduleid":
                        case "tblwasrequest_moduleid":
                            this.lblModuleIdTxt.Text = Server.HtmlEncode(dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString());
                            break;
                        case "email":
                            // A non-empty address becomes a mailto link whose URL uses the raw
                            // value, while the visible text is encoded; an empty address clears
                            // both.
                            if ((dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString() != "")) {
                                this.hlEmail.NavigateUrl = ("mailto:" + dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString());
                                this.hlEmail.Text = Server.HtmlEncode(dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString());
                            }
                            else {
                                this.hlEmail.NavigateUrl = "";
                                this.hlEmail.Text = "";
                            }
                            break;
                        case "reseller":
                            this.lblResellerTxt.Text = Server.HtmlEncode(dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString());
                            break;
                        case "appversion":
                            this.lblVersionTxt.Text = Server.HtmlEncode(dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString());
                            break;
                        case "callertype":
                            this.lblCallerTypeTxt.Text = this.lpwebfrontend.DataManipulation.CallerType.DB2DisplayValue(dsWASRQ.Tables[0].Rows[0].ItemArray.GetValue(i).ToString(), "");
                            break;
                    }
                }
                // Finds the activation through tblHistory, which links activations to requests.
                // The LEFT JOINs to customer info do not remove rows.
                sqlStatementRequest = (((((("SELECT A.idwasactivation FROM tblWASActivation A " 
                            + "INNER JOIN tblHistory H ON A.idWASActivation = H.idxWASActivation ") 
                            + "INNER JOIN tblWASRequest R ON H.idxWASRequest = R.idWASRequest ") 
                            + "LEFT JOIN tblCustomerInfoWASActivation CIA ON A.idWASActivation = CIA.idxWASActivation ") 
                            + "LEFT JOIN tblCustomerInfo CI ON CIA.idxCustomerInfo = CI.idCustomerInfo ") 
                            + "WHERE R.idWASRequest=") 
                            + this.SafeIdWASRequest());
                idQuery = new System.Data.SqlClient.SqlCommand(sqlStatementRequest, conn);
                // ExecuteScalar returns the first column of the first row, so if several history
                // rows link this request to activations, only the first id is kept.
                this.hfIdWASActivation.Value = idQuery.ExecuteScalar().ToString();
                // Points the key link at EditKey.aspx for the activation just found; the link
                // target is left unset when no request row was read.
                this.hlTheKey.NavigateUrl = ("EditKey.aspx?MKWebRF_idWASActivation=" + this.hfIdWASActivation.Value);
            }
        }
        catch (System.Exception exp) {
            // Errors are logged and not rethrown; labels filled before the failure keep their
            // values and the page still renders.
            log.Error("Error while filling TextBoxes: ", exp);
        }
        finally {
            // Closes the connection opened above on both the success and the error path.
            conn.Close();
        }
    }
    
    protected void Page_Load(object sender, System.EventArgs e) {
        // Page fields do not survive between requests, so the frontend object is taken from
        // session again on every load, before anything that uses it.
        this.lpwebfrontend = ((LPWASInterface.LPWebFrontend)(Session["LPWebFrontend"]));
        this.lblError.Visible = false;
        this.lblError.Text = "";
        // Stays true unless the user lacks ViewAndModify; a false value routes to the
        // access-denied transfer below.
        bool load = true;
        try {
            // An empty user name counts as a timed-out session. Any other exception while
            // checking, such as a missing session entry, also sends the user to the login page.
            if ((Session["Username"].ToString() == "")) {
                Server.Transfer("Login.aspx?timeout=true");
            }
            else {
                if ((lpwebfrontend.userloggedin.getFieldByName("ViewAndModify").AsBoolean == false)) {
                    load = false;
                }
            }
        }
        catch (System.Threading.ThreadAbortException) {
            // Server.Transfer ends the request by throwing ThreadAbortException. This catch
            // rethrows it so the general catch below does not turn the transfer into a second one.
            throw;
        }
        catch (System.Exception) {
            Server.Transfer("Login.aspx?timeout=true");
        }
        log.Info("EditActivationRequest.aspx");
        if (load) {
            this.Master.Theme = 1;
            if (!IsPostBack) {
                // Page sizes are set here with the same GridRowCount rule, and FillGrids sets them
                // again on its own wrappers; the install-code grid copies the answer grid's size.
                this.gvAnswers.AllowPaging = true;
                if ((this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)) {
                    this.gvAnswers.PageSize = this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger;
                }
                else {
                    this.gvAnswers.PageSize = 25;
                }
                this.gvInstCodes.AllowPaging = true;
                this.gvInstCodes.PageSize = this.gvAnswers.PageSize;
                // Request.Params searches the query string, form, cookies and server variables.
                // ToString is called on the result, so both parameters must be present on the
                // first request.
                this.hfIdWASRequest.Value = Request.Params["MKWebRF_idWASRequest"].ToString();
                this.hfPageCount.Value = Request.Params["PI"].ToString();
                // Order matters here: InitAttributes must precede FillGrids and FillTextBoxes,
                // which run its SQL, and FillTextBoxes must finish before the hidden activation id
                // is copied to ekcObject below.
                this.InitAttributes();
                this.FillLabels();
                this.FillGrids(0, 0, "", "");
                this.FillTextBoxes();
            }
            else {
                // Postbacks skip the data loads; controls restore their state from view state, and
                // only the SQL strings must be rebuilt for the handlers.
                this.InitAttributes();
            }
            // Copied on every load, postbacks included, so the embedded control always receives
            // the ids kept in the hidden fields.
            this.ekcObject.idWASActivation = this.hfIdWASActivation.Value;
            this.ekcObject.idWASRequest = this.hfIdWASRequest.Value;
            this.ekcObject.PageCount = this.hfPageCount.Value;
            this.ekcObject.Mode = LPWASInterface.LPWASEditKey.Activation_Mode;
        }
        else {
            log.Debug("Access Denied!");
            // Users without ViewAndModify are sent to the tools page with an access-denied flag,
            // and the grids and labels are never filled.
            Server.Transfer("Tools.aspx?access=denied");
        }
    }
    
    protected void GridViewInstCodes_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e) {
        // Paging one grid resets the other to page 0 and clears its sort expression; the paged
        // grid keeps its last sort. For example, if Answers is sorted and on page 3, paging
        // InstCodes returns Answers to page 0 unsorted.
        this.FillGrids(0, e.NewPageIndex, "", this.ViewState["SortInstCodes"] as string ?? "");
    }
    
    protected void GridViewAnswers_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e) {
        // Paging the answers reapplies their stored sort and returns install codes to page 0 with
        // no sort in this fill.
        this.FillGrids(e.NewPageIndex, 0, this.ViewState["SortAnswers"] as string ?? "", "");
    }
    
    /// <summary>
    /// A new sort puts both grids back on page 0. The other grid is unsorted in this fill, but its
    /// ViewState entry stays, so paging that grid later reapplies its old sort.
    /// </summary>
    protected void GridViewInstCodes_Sorting(object sender, System.Web.UI.WebControls.GridViewSortEventArgs e) {
        this.ViewState["SortInstCodes"] = e.SortExpression;
        this.FillGrids(0, 0, "", e.SortExpression);
    }
    
    protected void GridViewAnswers_Sorting(object sender, System.Web.UI.WebControls.GridViewSortEventArgs e) {
        // Stores the answer sort so GridViewAnswers_PageIndexChanging can reapply it, then refills
        // with install codes unsorted on page 0.
        this.ViewState["SortAnswers"] = e.SortExpression;
        this.FillGrids(0, 0, e.SortExpression, "");
    }
}
