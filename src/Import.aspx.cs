/*
 * Lets a signed-in user with the Tools permission upload a semicolon-separated file and insert its
 * rows into tblWASActivation for a chosen project and import type. Page_Load checks the session
 * and the permission, and fills the labels and drop-downs on the first request. The start button
 * runs DoImport, which saves the upload into the configured export folder and reads the first line
 * as column names and each later line as a row. Each row becomes a lookup query, an INSERT and a
 * parameter list, held in parallel lists. A second pass inserts the rows whose EntryKey is not yet
 * stored, writes the rejected lines to errors.csv, links to it and shows counts.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LPWASInterface;
using MKLanguageCollection;
using PelteLin.NET;
using log4net;

/// <summary>
/// Session state is needed: the user name, the frontend object and the sidebar flag all come from
/// or go into Session.
/// </summary>
public class Import : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    protected System.Web.UI.WebControls.Image imgHeader;
    protected Label lblHeader;
    protected Label lblError;
    protected Label lblInformation;
    protected Label lblSubHeader;
    protected Label lblReqInfo;
    protected Label LabelProject;
    protected DropDownList ddlProjects;
    protected RequiredFieldValidator RequiredFieldValidatorProject;
    protected Label LabelImporttype;
    protected DropDownList ddlImporttype;
    protected RequiredFieldValidator RequiredFieldValidatorImportType;
    protected HtmlInputFile uploadCSV;
    protected Label lblSelect;
    protected Button ButtonStartImport;
    protected Button btnCancel;
    protected Label lblSummaryHead;
    protected HtmlTableRow TRSumHead;
    protected HtmlTableRow TRSumLine;
    protected Label lblSummary;
    protected HtmlTableRow TRSumDetail;
    protected HyperLink hlErrors;
    protected HtmlTableRow TRSumErrors;

    /// <summary>
    /// Taken from Session at the start of every request in Page_Load; every language lookup and the
    /// project defaults read through it.
    /// </summary>
    private LPWebFrontend lpwebfrontend;

    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }

    public ASMaster Master
    {
        get
        {
            return (ASMaster)base.Master;
        }
    }

    /// <summary>
    /// Shows or hides the four summary rows as a group; the getter reads only the header row.
    /// </summary>
    private bool SumVisibility
    {
        get
        {
            return this.TRSumHead.Visible;
        }
        set
        {
            this.TRSumHead.Visible = value;
            this.TRSumLine.Visible = value;
            this.TRSumDetail.Visible = value;
            this.TRSumErrors.Visible = value;
        }
    }

    private static string AddSqlParameter(ArrayList aarrParams, object aValue)
    {
        string lstrName = "@p" + aarrParams.Count;
        aarrParams.Add(aValue);
        return lstrName;
    }

    private static void AddSqlParameters(SqlCommand aCommand, ArrayList aarrParams)
    {
        for (int i = 0; i < aarrParams.Count; i++)
            aCommand.Parameters.AddWithValue("@p" + i, aarrParams[i]);
    }

    /// <summary>
    /// Works in two passes: it first builds a query, an insert and a parameter list per data row,
    /// then checks the database for each row and inserts only the new ones.
    /// </summary>
    private void DoImport()
    { 
        int lNoOfImported = 0;
        int lNoOfErrors = 0;
        String lstrExportpath = SWUtil.getAppConfig("exportpath", "export", true);
        String lstrPath = "";
        // Last character of the configured path, used below to decide whether a backslash must be
        // appended.
        String lchPath = lstrExportpath.Substring(lstrExportpath.Length - 1, 1);
        string lstrCSVErrors = "";
        // Finds the folder name for the error-file link, e.g. "C:\site\export\" splits into "C:",
        // "site", "export" and "", so the second-to-last segment is "export".
        String[] lastrPathSplit = lstrExportpath.Split('\\', '/');
        String lstrRealExportPath = lastrPathSplit.GetValue(lastrPathSplit.Length - 2).ToString();

        // With a doubled trailing separator, e.g. "C:\site\export\\", the second-to-last segment
        // is empty, so it goes one further back to "export".
        if (lstrRealExportPath == "")
            lstrRealExportPath = lastrPathSplit.GetValue(lastrPathSplit.Length - 3).ToString();

        if (lchPath != @"\")
            lstrExportpath += @"\";

        // The link is relative, e.g. "export/errors.csv", while the file itself is written under
        // lstrPath.
        lstrRealExportPath += "/errors.csv";
        lstrPath += lstrExportpath;
        CSVReader lCSVReader = null;
        try
        {
            ArrayList larrErrors = new ArrayList();
            ArrayList larrErrorsLine = new ArrayList();
            // With no project or no import type selected the method does nothing; the
            // required-field validators cover that case in the browser.
            if (ddlProjects.SelectedValue != "" && ddlImporttype.SelectedValue != "")
            {
                if (uploadCSV.Value != "")
                {
                    Boolean lbEntrykey = false;
                    Boolean lbModuleid = false;
                    String lstrFields = "";
                    String lstrValues = "";
                    String lstrWhere = "";
                    String lstrProjectId = ddlProjects.SelectedValue;
                    int lintImporttype = 0;
                    // Page_Load has already sent users with no session user name to the login
                    // page, so this value is present here.
                    String lstrUser = Session["Username"].ToString();
                    ArrayList larrDataEAC = new ArrayList();
                    ArrayList larrAARow = new ArrayList();
                    ArrayList larrDataParams = new ArrayList();
                    ArrayList larrFields = new ArrayList();
                    Boolean lblnHeader = false;
                    lblError.Visible = false;

                    // The type code goes into the KeyType column as a literal: 1 for "key", 2 for
                    // "module".
                    if (ddlImporttype.SelectedValue == "key")
                        lintImporttype = 1;
                    else
                        lintImporttype = 2;

                    HttpPostedFile lpostedf = uploadCSV.PostedFile;
                    // CreateDirectory does nothing if the folder exists; Delete does not throw if
                    // no earlier import.csv is there.
                    System.IO.Directory.CreateDirectory(lstrPath);
                    System.IO.File.Delete(lstrPath + "import.csv");
                    if (lpostedf.InputStream.CanRead)
                        lpostedf.SaveAs(lstrPath + "import.csv");
                    else
                    {
                        lblError.Text += LanguageCollection.getTextForID(lpwebfrontend.Language, 17);
                        lblError.Visible = true;
                    }
  
                    // The reader is opened on the saved path whichever branch ran above.
                    lCSVReader = new CSVReader(lstrPath + "import.csv");
                    String[] laField;
                    // Only the first element returned for each line is used, and it is split on
                    // ';' here.
                    while ((laField = lCSVReader.GetCSVLine()) != null)
                    {
                        // Keeps every raw line, header included, so entry 0 is the header and data
                        // row i is entry i + 1.
                        larrErrorsLine.Add(laField.GetValue(0).ToString());
                        String[] laDataSorted = laField.GetValue(0).ToString().Split(';');

                        // The first line read is the header; every later line is treated as data.
                        if (lblnHeader)
                        {
                            String lstrErrors = "";
                            ArrayList larrParams = new ArrayList();
                            // Values are matched to column names by position, e.g. value 2 goes
                            // with the third header name.
                            for (int j = 0; j < laDataSorted.GetLength(0); j++)
                            {
                                // The file's own ProjectName and KeyType columns are not imported:
                                // the page supplies them (the last two entries of larrFields).
                                if (j < larrFields.Count - 2 && (larrFields[j].ToString().ToLower() == "projectname" || larrFields[j].ToString().ToLower() == "keytype"))
                                    continue;

                                // The separator goes in before the value is known, so each value
                                // case below appends exactly one item.
                                if (lstrValues != "")
                                    lstrValues += ", ";

                                String lstrscvFieldName = larrFields[j].ToString();

                                switch (lstrscvFieldName.ToLower())
                                {
                                    case "entrykey":
                                        // The flag covers the whole file: one row with an EntryKey
                                        // is enough to pass the check after the loop.
                                        if (laDataSorted.GetValue(j).ToString() != "")
                                            lbEntrykey = true;
                                        else
                                            lstrErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lstrscvFieldName) + " ";

                                        if (lstrWhere != "")
                                            lstrWhere += " and ";

                                        // The same parameter is both the lookup condition and the
                                        // inserted value, so the existence check and the insert
                                        // agree on the key.
                                        String lstrEntryKeyParam = AddSqlParameter(larrParams, laDataSorted.GetValue(j).ToString());
                                        lstrWhere += "EntryKey = " + lstrEntryKeyParam;
                                        lstrValues += lstrEntryKeyParam;

                                        if (laDataSorted.GetValue(j).ToString().Length > 255)
                                            lstrErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long", lstrscvFieldName, "255") + " ";
                                        break;
                                    case "moduleid":
                                    case "externalgroup":
                                    case "externalid":
                                        // Only ModuleID sets the flag that module imports require;
                                        // ExternalGroup and ExternalID share just the 50-character
                                        // limit.
                                        if (lstrscvFieldName.ToLower() == "moduleid")
                                            if (laDataSorted.GetValue(j).ToString() != "")
                                                lbModuleid = true;

                                        if (laDataSorted.GetValue(j).ToString().Length > 50)
                                            lstrErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long", lstrscvFieldName, "50") + " ";

                                        lstrValues += AddSqlParameter(larrParams, laDataSorted.GetValue(j).ToString());
                                        break;
                                    case "islocked":
                                        int lintIsLocked = 0;
                                        // Yes gives 1, no gives 0; any other text is an error for
                                        // the row, and 0 is still put in its place.
                                        if (SWUtil.isStrYes(laDataSorted.GetValue(j).ToString()))
                                            lintIsLocked = 1;
                                        else if (SWUtil.isStrNo(laDataSorted.GetValue(j).ToString()))
                                            lintIsLocked = 0;
                                        else
                                            lstrErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", lstrscvFieldName, LanguageCollection.getTextForID(lpwebfrontend.Language, 60)) + " ";

                                        // Appended as a literal number, not a parameter.
                                        lstrValues += lintIsLocked;

                                        break;
                                    case "maxtries":
                                        if (laDataSorted.GetValue(j).ToString().Length > 4)
                                            lstrErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long", lstrscvFieldName, "4") + " ";

                                        if (laDataSorted.GetValue(j).ToString() == "")
                                        {
                                            // An empty MaxTries takes the project's default as a
                                            // literal: the key-occurrence limit for key imports,
                                            // the entry-occurrence limit otherwise.
                                            if (ddlImporttype.SelectedValue == "key")
                                                lstrValues += lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue).NoOfAllowedKeyOccur;
                                            else
                                                lstrValues += lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue).NoOfAllowedEntryOccur;
                                        }
                                        else
                                            lstrValues += AddSqlParameter(larrParams, laDataSorted.GetValue(j).ToString());

                                        break;
                                    case "checklicencedays":
                                        if (laDataSorted.GetValue(j).ToString().Length > 4)
                                            lstrErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long", lstrscvFieldName, "4") + " ";

                                        // An empty value becomes the literal 0.
                                        if (laDataSorted.GetValue(j).ToString() == "")
                                            lstrValues += "0";
                                        else
                                            lstrValues += AddSqlParameter(larrParams, laDataSorted.GetValue(j).ToString());

                                        break;
                                    case "notice":
                                        if (laDataSorted.GetValue(j).ToString().Length > 8000)
                                            lstrErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long", lstrscvFieldName, "8000") + " ";

                                        lstrValues += AddSqlParameter(larrParams, laDataSorted.GetValue(j).ToString());
                                        break;
                                    case "reseller":
                                        if (laDataSorted.GetValue(j).ToString().Length > 255)
                                            lstrErrors += LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long", lstrscvFieldName, "255") + " ";

                                        lstrValues += AddSqlParameter(larrParams, laDataSorted.GetValue(j).ToString());
                                        break;
                                    default:
                                        // A column the import does not know only counts as an
                                        // error when the row has a value in it; the message also
                                        // goes into the page's error label.
                                        if (laDataSorted.GetValue(j).ToString() != "")
                                        {
                                            lstrErrors += LanguageCollection.getTextForID(lpwebfrontend.Language, 153) + " ";
                                            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 153);
                                            lblError.Visible = true;
                                        }

                                        break;
                                }
                            }

                            // Fills the Projectname and KeyType columns added after the header,
                            // with the selected project as a parameter and the type code as a
                            // literal.
                            lstrValues += ", " + AddSqlParameter(larrParams, lstrProjectId) + ", " + lintImporttype + "";
                            // Each existing row is looked up by EntryKey alone.
                            larrAARow.Add("SELECT * FROM tblWASActivation WHERE " + lstrWhere);
                            // The list is stored by reference, so the user-name parameter added
                            // for the INSERT below is still in it when the statements run.
                            larrDataParams.Add(larrParams);
                            lstrWhere = "";
                            // A row with no errors gets its INSERT; a rejected row gets an empty
                            // entry so the three lists keep the same index per row.
                            if (lstrErrors == "")
                                larrDataEAC.Add("INSERT INTO tblWASActivation (" + lstrFields + ", Tries, Created, CreatedBy) VALUES (" + lstrValues + ", 0, getdate(), " + AddSqlParameter(larrParams, lstrUser) + ")");
                            else
                            {
                                larrDataEAC.Add("");
                                // The error line is the original line plus the collected messages,
                                // after a semicolon.
                                larrErrors.Add(laField.GetValue(0).ToString() + ";" + lstrErrors);
                            }

                            lstrValues = "";

                        }
                        else
                        {
                            // Builds the bracketed column list for the INSERT, doubling any ']' in
                            // a name, and leaves out ProjectName and KeyType.
                            for (int i1 = 0; i1 < laDataSorted.GetLength(0); i1++)
                            {
                                if (laDataSorted.GetValue(i1).ToString().ToLower() != "projectname" && laDataSorted.GetValue(i1).ToString().ToLower() != "keytype")
                                {
                                    if (lstrFields != "")
                                        lstrFields += ", ";

                                    lstrFields += "[" + laDataSorted.GetValue(i1).ToString().Replace("]", "]]") + "]";
                                }
                                // Every column keeps its place, so a row's values are read by position.
                                larrFields.Add(laDataSorted.GetValue(i1).ToString());
                            }

                            // These two columns are always filled from the page, whatever the file
                            // says.
                            lstrFields += ", Projectname, KeyType";
                            larrFields.Add("Projectname");
                            larrFields.Add("KeyType");
                        }

                        // Set after each line, so only the first line is read as the header.
                        lblnHeader = true;
                    }

                    lCSVReader.Dispose();

                    // Key imports do not need a ModuleID, so only module imports must have one.
                    if (ddlImporttype.SelectedValue == "key")
                        lbModuleid = true;

                    // Nothing is written unless some row has an EntryKey and, for module imports,
                    // some row has a ModuleID; otherwise message 19 is shown.
                    if (lbEntrykey == true && lbModuleid != false)
                    {
                        if (larrDataEAC.Count > 0)
                        {
                            String lstrConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
                            SqlConnection conn = new SqlConnection(lstrConnectionString);
                            SqlCommand command = new SqlCommand();
                            command.Connection = conn;
                            // Index i covers the three parallel lists; the raw line for the same
                            // row is at i + 1.
                            for (int i = 0; i < larrDataEAC.Count; i++)
                            {
                                String lstrCommandText = larrAARow[i].ToString();

                                // The adapter opens and closes the connection itself because it is
                                // closed here.
                                SqlDataAdapter adapter = new SqlDataAdapter(lstrCommandText, conn);
                                AddSqlParameters(adapter.SelectCommand, (ArrayList)larrDataParams[i]);
                                DataSet ds = new DataSet();
                                adapter.Fill(ds);

                                // A stored row with the same EntryKey blocks the insert and adds
                                // error 20, so a rejected row whose key exists is listed twice.
                                if (ds.Tables[0].Rows.Count == 0)
                                {
                                    // Rows rejected in the first pass are skipped here; their
                                    // errors are already listed.
                                    if (larrDataEAC[i].ToString() != "")
                                    {
                                        command.CommandText = larrDataEAC[i].ToString();
                                        // The command object is reused, so the previous row's
                                        // parameters must be cleared first.
                                        command.Parameters.Clear();
                                        AddSqlParameters(command, (ArrayList)larrDataParams[i]);

                                        try
                                        {
                                            // The connection is opened for one insert and closed
                                            // in finally, so it is never left open between rows.
                                            conn.Open();
                                            command.ExecuteNonQuery();
                                            lNoOfImported++;
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Error("Error while executing '" + larrDataEAC[i].ToString() + "': ", ex);
                                            // A failed insert is logged and added to the error
                                            // file under message 156; later rows are still tried.
                                            larrErrors.Add(larrErrorsLine[i + 1].ToString() + ";" + LanguageCollection.getTextForID(lpwebfrontend.Language, 156));
                                            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 156);
                                            lblError.Visible = true;
                                        }
                                        finally
                                        {
                                            conn.Close();
                                        }
                                    }
                                }
                                else
                                {
                                    larrErrors.Add(larrErrorsLine[i + 1].ToString() + ";" + LanguageCollection.getTextForID(lpwebfrontend.Language, 20));
                                }
                            }
                        }
                    }
                    else
                    {
                        lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 19);
                        lblError.Visible = true;
                    }

                    // The error count is the number of error lines, which can exceed the number of
                    // rejected rows.
                    if (larrErrors.Count > 0)
                    {
                        for (int k = 0; k < larrErrors.Count; k++)
                        {
                            lNoOfErrors++;
                            // The error file starts with the original header plus an "Errors"
                            // column.
                            if (k == 0)
                                lstrCSVErrors += larrErrorsLine[0].ToString() + ";Errors\n";

                            lstrCSVErrors += larrErrors[k].ToString() + "\n";
                        }

                        // Create replaces any errors.csv from an earlier import.
                        System.IO.FileStream lfsExportErrors = System.IO.File.Create(lstrPath + "errors.csv");
                        using (lfsExportErrors)
                        {
                            byte[] laText = new UTF8Encoding(true).GetBytes(lstrCSVErrors);

                            lfsExportErrors.Write(laText, 0, laText.Length);

                            lfsExportErrors.Close();

                            hlErrors.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 159);
                            // Points at the relative folder path worked out at the start, not at
                            // the disk path used for writing.
                            hlErrors.NavigateUrl = lstrRealExportPath;
                            hlErrors.Visible = true;
                        }
                    }

                    // &nbsp; keeps a visible gap between the two counts in the HTML label.
                    lblSummary.Text = lNoOfImported + " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 157) + "&nbsp;&nbsp;";
                    lblSummary.Text += lNoOfErrors + " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 158);
                    // The summary shows after any import that got this far, even one with no
                    // inserts.
                    this.SumVisibility = true;
                }
                else
                {
                    // The form was posted without a file, so only the "select a file" hint is
                    // shown.
                    lblSelect.Visible = true;
                }

            }
        }
        catch (Exception ex)
        {
            // Any failure ends the whole import; rows already inserted stay inserted, and the
            // message shows text 21 plus the exception text.
            log.Error("Error during import: ", ex);
            lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 21) + " " + ex.Message;
            lblError.Visible = true;
        }
        finally
        {
            // Also closes the file when a row ended the import with an exception.
            if (lCSVReader != null)
                lCSVReader.Dispose();
        }
    }

    private void FillLabels() {
        log.Debug("Import.FillLabels called");
        lblHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
        lblReqInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 11);
        lblSubHeader.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 161);

        // This second assignment sets the label's final text, an equals sign before text 11.
        lblReqInfo.Text = "=" + LanguageCollection.getTextForID(lpwebfrontend.Language, 11);

        ButtonStartImport.Text = " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 13) + " ";
        btnCancel.Text = " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 34) + " ";
        lblSelect.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 14);
        lblSummaryHead.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 162);

        lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 163);

        LabelProject.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 85)+":";
        LabelImporttype.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 243)+":";

        RequiredFieldValidatorProject.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", LanguageCollection.getTextForID(lpwebfrontend.Language, 85));
        RequiredFieldValidatorImportType.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", LanguageCollection.getTextForID(lpwebfrontend.Language, 243));
    }

    /// <summary>
    /// The values "key" and "module" set here are what DoImport and the type change handler compare
    /// against.
    /// </summary>
    private void FillCombos() {
        log.Debug("Import.FillCombos called");
        lpwebfrontend.FillProjectCombo(ddlProjects, true, false, true);

        ddlImporttype.Items.Clear();
        ListItem testListItem = new ListItem();
        testListItem.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 173);
        testListItem.Value = "key";
        ddlImporttype.Items.Add(testListItem);

        testListItem = new ListItem();
        testListItem.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 174);
        testListItem.Value = "module";
        ddlImporttype.Items.Add(testListItem);
    }

    /// <summary>
    /// Runs on every request, so the shared frontend is taken from Session before any handler uses
    /// it.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e) {
        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
        // Error text, the file hint and the summary are reset on each request, so they only show
        // after this request's import.
        lblError.Visible = false;
        lblError.Text = "";
        Boolean bolAllowed = true;
        this.lblSelect.Visible = false;
        this.SumVisibility = false;
        try {
            // A missing user name or frontend object throws here, and the general catch below
            // sends the user to the login page.
            if (Session["Username"].ToString() == "")
                Server.Transfer("Login.aspx?timeout=true");
            else if (!lpwebfrontend.userloggedin.getFieldByName("Tools").AsBoolean) {
                bolAllowed = false;
            }
        }
        catch (System.Threading.ThreadAbortException) {
            // Server.Transfer ends the request with this exception; rethrowing stops the general
            // catch from making a second transfer.
            throw;
        }
        catch (Exception) {
            Server.Transfer("Login.aspx?timeout=true");
        }
        log.Info("Import.aspx");
        // Sets the master page theme and the sidebar flag before the access decision.
        Master.Theme = 2;
        Session["ShowLPWASSidebar"] = "true";

        if (bolAllowed) {
            // Labels and drop-downs are filled only on the first request; on postbacks they keep
            // their state, including the user's choices.
            if (!IsPostBack) {
                FillLabels();
                FillCombos();
            }
        }
        else {
            log.Debug("Access Denied!");
            // Users without the Tools permission are sent back to the tools page.
            Server.Transfer("Tools.aspx?access=denied");
        }
    }

    protected void ddlImporttype_SelectedIndexChanged(object sender, EventArgs e) {
        log.Debug("Import.SelectedIndexChanged called");
        // A module import requires ModuleID, so the help text marks it with an asterisk, as
        // DoImport's checks expect.
        if (ddlImporttype.SelectedValue == "module")
            lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 163).Replace("ModuleID", "ModuleID*");
        else
            lblInformation.Text = LanguageCollection.getTextForID(lpwebfrontend.Language, 163);
    }
    
    /// <summary>
    /// Runs after Page_Load, so lpwebfrontend and the reset labels are already set up.
    /// </summary>
    protected void ButtonStartImport_Click(object sender, EventArgs e) {
        log.Debug("Import.Import called");
        DoImport();
    }

    /// <summary>
    /// Leaves without importing anything.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e) {
        log.Debug("Import.Cancel called");
        Server.Transfer("Tools.aspx");
    }

    protected void lbLogout_Click(object sender, EventArgs e) {
        log.Debug("Import.Logout called");
        // Clears the session before going to the login page, so the user name and the frontend
        // object are gone.
        Session.Abandon();
        Server.Transfer("Login.aspx");
    }

}
