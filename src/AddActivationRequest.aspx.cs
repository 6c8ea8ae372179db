/*
 * Lets a logged-in user who has the CreateKeys right request an activation key by hand and shows
 * the keys that come back. Page_Load takes the frontend object, database property and field
 * configuration from the session; on the first request it fills labels, project and module lists
 * and the install-code grid, then applies the configured field defaults. lbSave_Click and
 * RaiseMaxTriesAndSend both go through Send, which validates with CheckInput, builds an
 * LPAdvRequest and activates it through the application-wide WSWorker. After a successful
 * activation, Send stamps creation data on a new key, links a selected customer and acknowledges
 * the activation. Every other member relies on lpwebfrontend, dbp and mrFields having been set by
 * Page_Load earlier in the same request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Configuration;
using LpWeb;
using LPWASInterface;
using System.Security.Cryptography;
using PelteLin.NET;
using System.Data.SqlClient;



#region AddActivationRequest

public partial class AddActivationRequest : System.Web.UI.Page
{

    /// <summary>
    /// Static logger named after the declaring type, found by reflection, so every instance of the
    /// page writes to the same logger.
    /// </summary>
    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Re-read from the session on every Page_Load; language, projects and the logged-in user all
    /// come from it.
    /// </summary>
    LPWebFrontend lpwebfrontend;
    /// <summary>
    /// Field configuration kept in the session; CheckInput and CheckEmail dereference it, so it
    /// must be set before either runs.
    /// </summary>
    private ManuallyRequestFields mrFields;
    /// <summary>
    /// The page object is created anew for each request, so this starts at 0 every time; it only
    /// stops a second Send within one request.
    /// </summary>
    private int iRequestCount = 0;
    /// <summary>
    /// Database property shared through the session; Page_Load creates it once with the AS3
    /// connection string when the session has none.
    /// </summary>
    private SJDBProperty dbp;

    #region private Functions

    /// <summary>
    /// Doubles each single quote so the value can sit inside a single-quoted SQL literal, e.g.
    /// O'Neil becomes O''Neil; null becomes an empty string.
    /// </summary>
    private static string SqlEscape(string value)
    {
        return value == null ? "" : value.Replace("'", "''");
    }

    /// <summary>
    /// Builds a mail subject and body for a generated key from the language texts, using the email
    /// text box as the recipient.
    /// </summary>
    private void GenerateEmailLink(string generatedKey)
    {
        log.Debug("GenerateEmailLink after manualley request");
        string to = LPWebFrontend.ValidateString(this.tbEmail.Text);
        // An empty email box is replaced by a placeholder address, so the IsEmail check below
        // tests that placeholder instead of an empty string.
        if (to == "")
            to = "your.customer@company.com";

        if (!LPWebFrontend.IsEmail(to))
        {
            return;
        }

        // Subject is the selected project's display text, a colon, then language text 174.
        string
           subject = this.ddlProjects.SelectedItem.Text + ": " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 174);

        string body = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 1001);

        // The [GeneratedKey] token in template 1001 is replaced before the text is turned into
        // email body form.
        body = body.Replace("[GeneratedKey]", generatedKey);
        body = LPWebFrontend.String2EmailBody(body);


    }

    /// <summary>
    /// Sends one manual activation request and reports the outcome through lblError, lblInfo and
    /// lblKeys instead of a return value; any exception ends in the generic error text.
    /// </summary>
    private void Send()
    {
        int returncode;
        String query = "";

        try
        {
            // When validation fails nothing is sent; CheckInput has already put its message into
            // lblError.
            if (CheckInput())
            {
                log.Debug("generate request object...");

                LpWeb.LPAdvRequest request = new LpWeb.LPAdvRequest();

                request.Customername = LPWebFrontend.ValidateString(this.tbCustomername.Text);
                request.EMailAdr = LPWebFrontend.ValidateString(this.tbEmail.Text);
                request.EntryKey = LPWebFrontend.ValidateString(this.tbEntrykey.Text);
                // Install codes go into the request only when copy protection is checked;
                // otherwise InstCodes keeps the value LPAdvRequest starts with.
                if (this.chkCopyProtection.Checked)
                {
                    request.InstCodes = GenerateInstCodeString();
                }
                else
                {
                    log.Debug("no use of copy protection");
                }
                // The same ticket is passed to Acknowledge further down, which ties the
                // acknowledgement to this activation.
                request.Ticket = PelteLin.NET.SWUtil.getTicket((ManualActivation.sKey1 + LPWebConstants.sTicketKey2 + ManualActivation.sKey3));
                request.LPVersion = "MPA:" + lpwebfrontend.Version;
                request.OEMName = LPWebFrontend.ValidateString(this.tbOEMname.Text);
                // The dropdown value may be either a project ID or its description; both resolve
                // to the project's ID here.
                request.Projectname = lpwebfrontend.projects.getProjectByIdOrDesc(this.ddlProjects.SelectedValue).ProjectID;
                request.Modulename = LPWebFrontend.AcquireModuleID(this.ddlModules.SelectedValue);
                // Type 2 is also the value RaiseMaxTriesAndSend uses to find the activation row,
                // so the two must stay the same.
                request.Requesttype = 2; /*Normal activation Key*/
                request.Reseller = tbReseller.Text;
                request.AppVersion = tbVersion.Text;

                // Reads the rows that already exist for this entry key before activating. An empty
                // result later means the key is new. A failed read sets actColl to null, which
                // skips the Created stamping.
                WASActivations actColl = null;
                try
                {
                    actColl = new WASActivations();
                    if (!actColl.readCollFromDB(this.dbp, "select * from tblWASActivation where Entrykey = '" + SqlEscape(request.EntryKey) + "'"))
                    {
                        log.Error("Unable to determine wether the key already exists or not!");
                        actColl = null;
                    }
                }
                catch (Exception exp)
                {
                    log.Error("Unable to determine wether the key already exists or not: ", exp);
                    actColl = null;
                }

                // The worker is shared through application state under "wsworker"; if it is
                // missing, the cast or call throws and the outer catch reports it.
                WSWorker wsworker = (WSWorker)(this.Application["wsworker"]);
                log.Debug("activate module...");
                LpWeb.LPAdvResult result = wsworker.AdvActivateModule(request, this.Context.Request.UserHostAddress.ToString());
                returncode = result.Returncode;
                log.Debug("...returns " + returncode);
                // Code 3010 produces no error text. Instead hfRaiseMaxTries becomes "true";
                // Page_Load resets it on the next request and wires RaiseMaxTriesAndSend when
                // hfRaiseMaxTriesConfirmResult comes back as "create".
                if (returncode == 3010)
                {
                    hfRaiseMaxTries.Value = "true";
                }
                else if (returncode != 0)
                {

                    // The message is text 262 followed by the text GetRequestResultString gives
                    // for this code and request type.
                    lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 262) + " " + LPWebFrontend.GetRequestResultString(returncode.ToString(), request.Requesttype);
                    lblError.Visible = true;
                    log.Debug("AddActReq: Send failed with: '" + lblError.Text + "'");
                }
                else if (actColl != null && actColl.Count == 0)
                {
                    // Reached only when activation returned 0 and the pre-read found no row. The
                    // same query is run again to load the row the activation just created, so keys
                    // that already existed keep their original Created data.
                    if (!actColl.readCollFromDB(this.dbp, "select * from tblWASActivation where Entrykey = '" + SqlEscape(request.EntryKey) + "'"))
                    {
                        log.Error("Unable to determine wether the key already exists or not!");
                        actColl = null;
                    }
                    else
                    {
                        // The first row of the re-read is taken as the new activation.
                        WASActivation act = (actColl[0] as WASActivation);
                        act.getFieldByName("Created").AsDate = System.DateTime.Now;
                        // CreatedBy is the Alias field of the user stored in the frontend object.
                        act.getFieldByName("CreatedBy").AsString = lpwebfrontend.userloggedin.getFieldByName("Alias").AsString;
                        if (!actColl.storeCollInDB(this.dbp))
                        {
                            log.Error("Unable to store created informtaion of the key!");
                        }
                    }

                }

                // A non-empty key list is displayed, and the new activation may be linked to a
                // customer.
                if (result.Keys != "")
                {
                    // Only as many keys as the project's NumberOfKeysToDisplay are shown; see
                    // PrepareKeys.
                    lblKeys.Text = PrepareKeys(result.Keys, lpwebfrontend.projects.getProject(request.Projectname).NumberOfKeysToDisplay);
                    lblKeyHeader.Visible = true;

                    // The activation ID is looked up by project and entry key; it is the ID stored
                    // in the link table below.
                    query = "select idWASActivation from tblWASActivation where Projectname = '" + request.Projectname + "' and EntryKey = '" + SqlEscape(request.EntryKey) + "'";
                    log.Debug("Search for new activation id with: " + query);
                    int idWASActivation = this.dbp.getInt(query, "idWASActivation");

                    /*If there is a match, store coupling in mtm table.*/
                    if (!String.IsNullOrEmpty(this.hfCustomerResult.Value))
                    {
                        log.Debug("Create mapping to customer: " + this.tbCustomer.Text + " with id: " + idWASActivation);
                        int idCustomerInfo;
                        // hfCustomerResult must hold an integer customer ID; a value that does not
                        // parse creates no link and raises no error.
                        if (int.TryParse(this.hfCustomerResult.Value, out idCustomerInfo))
                        {
                            query = "insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (" + idCustomerInfo + ", " + idWASActivation + ")";
                            this.dbp.execQuery(query);
                        }
                    }
                }
                else if (returncode == 0)
                {
                    // Success without keys shows information text 242 instead of the key list.
                    lblInfo.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 242);
                    lblInfo.Visible = true;
                }

                // Acknowledge runs only when activation succeeded. returncode is overwritten with
                // its result, and a failure is shown in the same format as an activation failure.
                if (returncode == 0)
                {
                    log.Debug("acknowledge...");
                    returncode = wsworker.Acknowledge(this.Context.Request.UserHostAddress.ToString(), request.Ticket, result.Ack, true);
                    log.Debug("...returns " + returncode);

                    if (returncode != 0)
                    {
                        lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 262) + " " + LPWebFrontend.GetRequestResultString(returncode.ToString(), request.Requesttype);
                        lblError.Visible = true;
                        log.Debug("AddActReq: Send failed with: '" + lblError.Text + "'");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Catches failures from every step above, including CheckInput and the worker cast,
            // and shows one generic error text.
            log.Error("AddActivationRequest.Send failed with: ", ex);
            lblError.Text = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// Splits keys on ';', takes only the entries at even positions, skips empty ones and joins
    /// them with &lt;br/&gt; until keyCount keys are taken. Example: "A;x;B;y;;z;C" with keyCount 2
    /// gives "A&lt;br/&gt;B". With keyCount 0 the result is empty; a negative keyCount never
    /// matches, so all even entries are returned.
    /// </summary>
    private string PrepareKeys(string keys, int keyCount)
    {
        log.Debug("AddActReq.PrepareKeys called");
        string preparedKeys = "";
        int j = 0;
        String[] sArray = keys.Split(';');
        for (int i = 0; i < sArray.Length; i = i + 2)
        {
            // The limit is checked before a key is added, which is why keyCount 0 yields an empty
            // string.
            if (keyCount == j)
            {
                break;
            }
            // Empty even entries are neither shown nor counted toward keyCount.
            if (sArray.GetValue(i).ToString() != "")
            {
                if (preparedKeys != "")
                {
                    preparedKeys += "<br/>";
                }
                preparedKeys += sArray.GetValue(i).ToString();
                j++;
            }
        }
        return preparedKeys;
    }


    /// <summary>
    /// Rebuilds everything that depends on the selected project: the module list, the visibility of
    /// the module row, the cleared input boxes and the install-code grid with its header, columns
    /// and rows.
    /// </summary>
    private void ProjectChanged()
    {
        string instCodeHeader;
        WebProject wp = lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue);
        lpwebfrontend.FillModuleCombo(ddlModules, wp, true, true);

        // With a single module the row is hidden through display:none, so that module is used
        // without a choice.
        if (ddlModules.Items.Count == 1)
        {
            TRModuleID.Style.Add(HtmlTextWriterStyle.Display, "none");
        }
        else
        {
            TRModuleID.Style.Add(HtmlTextWriterStyle.Display, "");
        }
        // Customer name, entry key, email and OEM boxes are cleared; reseller and version boxes
        // keep their text.
        this.tbEntrykey.Text = "";
        this.tbCustomername.Text = "";
        this.tbEmail.Text = "";
        this.tbOEMname.Text = "";

        // The grid is cleared before columns and rows are added again, so repeated project changes
        // do not pile them up.
        ddmbInstCodes.Clear();

        // Every branch replaces the {0} and {1} placeholders of header text 249 with {*} and {**}.
        // The branches differ only in lblReactivationDescription: text 504 when CheckInstCodeTypes
        // has entries, otherwise text 503 when MinIdenticalInstcodes is above 0. If neither
        // applies, the label keeps its previous text.
        if (wp.InstCodeTypes.Count > 0)
        {
            instCodeHeader = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 249);
            instCodeHeader = instCodeHeader.Replace("{0}", "{*}");

            if (wp.CheckInstCodeTypes.Count > 0)
            {
                this.lblReactivationDescription.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 504);
            }
            else if (wp.MinIdenticalInstcodes > 0)
            {
                // {0} in text 503 becomes the minimum count, e.g. MinIdenticalInstcodes 3 inserts
                // "3".
                this.lblReactivationDescription.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 503).Replace("{0}", wp.MinIdenticalInstcodes.ToString());
            };
            instCodeHeader = instCodeHeader.Replace("{1}", "{**}");
        }
        else if (wp.CheckInstCodeTypes.Count > 0)
        {
            instCodeHeader = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 249);
            instCodeHeader = instCodeHeader.Replace("{0}", "{*}");
            this.lblReactivationDescription.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 504);
            instCodeHeader = instCodeHeader.Replace("{1}", "{**}");
        }
        else if (wp.MinIdenticalInstcodes > 0)
        {
            instCodeHeader = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 249);
            instCodeHeader = instCodeHeader.Replace("{0}", "{*}");
            instCodeHeader = instCodeHeader.Replace("{1}", "{**}");
            this.lblReactivationDescription.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 503).Replace("{0}", wp.MinIdenticalInstcodes.ToString());
        }
        else
        {
            instCodeHeader = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 249);
            instCodeHeader = instCodeHeader.Replace("{0}", "{*}");
            instCodeHeader = instCodeHeader.Replace("{1}", "{**}");
        }

        ddmbInstCodes.HeaderText = instCodeHeader;
        ddmbInstCodes.HeaderStyle = "text-decoration: underline;";
        ddmbInstCodes.TableStyle = "border: solid 1px #aaaaaa;";
        // Column order matters: the fifth column, "code", is the input with a maxlength of 8.
        // GenerateInstCodeString and CheckInstCode read it as Values[4].
        ddmbInstCodes.AddColumn("required", "5px", 2, "", "");
        ddmbInstCodes.AddColumn("react", "5px", 2, "", "");
        ddmbInstCodes.AddColumn("type", "20px", 0, "", "");
        ddmbInstCodes.AddColumn("desc", "150px", 0, "", "");
        ddmbInstCodes.AddColumn("code", "auto", 1, "margin-right: 2px;", "maxlength=\"8\"");

        int intType = 0;
        // Rows are numbered from 1 up to the NumberOfInstCodes setting. A missing setting converts
        // to 0, so no rows are added.
        for (int i = 1; i <= Convert.ToInt32(ConfigurationManager.AppSettings["NumberOfInstCodes"]); i++)
        {
            intType = 0;

            // intType 0 means no marks, 1 means listed in InstCodeTypes, 2 means only in
            // CheckInstCodeTypes, and 3 means in both lists. Example: InstCodeTypes {1,3} and
            // CheckInstCodeTypes {3,4} give row 1 →1, row 2 →0, row 3 →3 and row 4 →2.
            if (wp.AllowReactivation)
            {
                for (int j = 0; j < wp.InstCodeTypes.Count; j++)
                {
                    if (i == Convert.ToInt32(wp.InstCodeTypes[j]))
                    {
                        intType = 1;
                        break;
                    }
                }

                for (int k = 0; k < wp.CheckInstCodeTypes.Count; k++)
                {
                    if (i == Convert.ToInt32(wp.CheckInstCodeTypes[k]))
                    {
                        if (intType == 0)
                        {
                            intType = 2;
                            break;
                        }
                        intType = 3;
                        break;
                    }
                }

                if (intType == 1)
                {
                    // The row description is text 2550 plus the row number, e.g. row 3 uses text
                    // 2553.
                    ddmbInstCodes.AddRow(new String[] { "pagecontent/img/required.jpg", "pagecontent/img/pseudo.png", i.ToString(), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2550 + i), "" });
                }
                else if (intType == 2)
                {
                    ddmbInstCodes.AddRow(new String[] { "pagecontent/img/pseudo.png", "pagecontent/img/required4check.jpg", i.ToString(), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2550 + i), "" });
                }
                else if (intType == 3)
                {
                    ddmbInstCodes.AddRow(new String[] { "pagecontent/img/required.jpg", "pagecontent/img/required4check.jpg", i.ToString(), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2550 + i), "" });
                }
                else
                {
                    ddmbInstCodes.AddRow(new String[] { "pagecontent/img/pseudo.png", "pagecontent/img/pseudo.png", i.ToString(), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2550 + i), "" });
                }
            }
            else
            {
                // Without reactivation every row gets the pseudo image in both mark columns,
                // whatever the type lists contain.
                ddmbInstCodes.AddRow(new String[] { "pagecontent/img/pseudo.png", "pagecontent/img/pseudo.png", i.ToString(), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2550 + i), "" });
            }
        }
        // The grid is generated only after all columns and rows have been added.
        ddmbInstCodes.GenerateMultiBox();

    }

    /// <summary>
    /// Joins the code column of every grid row with ';' and keeps empty positions, so position i
    /// belongs to code type i+1. Example: rows "A1", "", "B2" give "A1;;B2". With no rows,
    /// Remove(-1) throws, the exception is logged and "" is returned.
    /// </summary>
    private string GenerateInstCodeString()
    {
        string instCodeString = "";
        try
        {
            for (int i = 0; i < ddmbInstCodes.Rows.Count; i++)
            {
                // Send calls this only when the box is checked, so on that path every row's value
                // is included.
                if (this.chkCopyProtection.Checked)
                {
                    instCodeString += (ddmbInstCodes.Rows[i] as ddmbRow).Values[4].Value;
                }
                instCodeString += ";";
            }
            // Drops the trailing separator that the loop adds after the last row.
            instCodeString = instCodeString.Remove(instCodeString.Length - 1);
        }
        catch (Exception exp)
        {
            log.Error("InstCodeString failed with: ", exp);
        }

        return instCodeString;
    }

    /// <summary>
    /// Raises the try limit of the existing activation for this project, module and entry key, then
    /// sends the request again. It is wired by Page_Load after the user confirms code 3010.
    /// </summary>
    protected void RaiseMaxTriesAndSend(Object sender, System.EventArgs e)
    {
        log.Debug("AddActReq.RaiseMaxTriesAndSend called");
        try
        {
            string projectID = lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue).ProjectID;
            string moduleID = LPWebFrontend.AcquireModuleID(ddlModules.SelectedValue);
            string entryKey = LPWebFrontend.ValidateString(tbEntrykey.Text);
            int lTicketReqType = 2;
            string select = DataWorker.getSQLforActivation(projectID, moduleID, entryKey, lTicketReqType);
            // Turns the generated query into a single-column subquery for the update; this only
            // works if the generated SQL starts with exactly that text.
            select = select.Replace("select * from tblWASActivation", "select idWASActivation from tblWASActivation");
            // Uses its own connection from the AS3 connection string rather than dbp; finally
            // closes it even when the update fails.
            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
            try
            {
                cn.Open();
                // Sets MaxTries one above the current Tries, e.g. Tries 5 gives MaxTries 6.
                SqlCommand cmd = new SqlCommand("Update tblWASActivation set MaxTries = Tries+1 where idWASActivation = (" + select + ")", cn);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                cn.Close();
            }

            // Send runs only if the update did not throw; an update error is only logged, and no
            // message is shown.
            Send();
        }
        catch (Exception exp)
        {
            log.Error("Error in AddActReq.RaiseMaxTriesAndSend", exp);
        }

    }

    #region init/load

    /// <summary>
    /// Fills every static label, button and validator message with the text for its ID in the
    /// current language; input labels get a trailing colon.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("AddActReq.FillLabels called");
        this.lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
        this.lblCustomername.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 38) + ":";

        this.lblProjectname.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 85) + ":";
        this.lblOEMname.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 98) + ":";
        this.lblEMail.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 45) + ":";
        this.lblEntrykey.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 173) + ":";
        this.lblSubHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 260);
        this.lblReqInfo.Text = "=" + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 11);

        this.lbSave.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 256);
        this.lbCancel.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
        this.lblInformation.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 259);
        this.lblCopyProtection.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 395) + ":";
        this.lblCustomer.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 481) + ":";
        // Validator messages reuse the label text without its colon, so the labels must be set
        // first.
        this.rfvCustomername.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", this.lblCustomername.Text.Replace(":", ""));
        this.rfvEntrykey.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", this.lblEntrykey.Text.Replace(":", ""));
        // Text 396 is kept in a hidden field for the confirmation step that follows code 3010.
        this.hfRaiseMaxTriesConfirm.Value = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 396);
        // new labels
        this.lblInstCode.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 141);
        this.lblReseller.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 492) + ":";
        this.lblVersion.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 493) + ":";
        this.lblKeyHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 495);
        // Hidden until Send has keys to show.
        this.lblKeyHeader.Visible = false;
        this.lblInstCodeDescription.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 500);

    }

    /// <summary>
    /// Applies the configured fields: for each known field name, compared in lower case, it sets
    /// the label, the default value and the row class RequiredLabelBack or LabelBack. Unknown names
    /// are ignored. It runs after FillLabels and FillCombos, so its texts and selections win.
    /// </summary>
    private void DesignForm()
    {
        log.Debug("AddActReq.DesignForm called");

        // When the MME setting is a yes value, the OEM row is hidden.
        if (SWUtil.isStrYes(ConfigurationManager.AppSettings["MME"]))
        {
            this.trOEM.Visible = false;
        }

        int j;
        for (int i = 0; i < mrFields.Count; i++)
        {
            switch (mrFields.Get(i).Name.ToLower())
            {
                case "customername":
                    this.lblCustomername.Text = mrFields.Get(i).DisplayValue + ":";
                    this.tbCustomername.Text = mrFields.Get(i).DefaultValue;
                    if (mrFields.Get(i).IsRequired)
                    {
                        this.TRCustomername.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                    {
                        this.TRCustomername.Attributes.Add("class", "LabelBack");
                    }
                    break;
                case "email":
                    this.lblEMail.Text = mrFields.Get(i).DisplayValue + ":";
                    this.tbEmail.Text = mrFields.Get(i).DefaultValue;
                    if (mrFields.Get(i).IsRequired)
                    {
                        this.TREmail.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                    {
                        this.TREmail.Attributes.Add("class", "LabelBack");
                    }
                    break;
                case "entrykey":
                    this.lblEntrykey.Text = mrFields.Get(i).DisplayValue + ":";
                    // The entry key validator message is rebuilt from the new label text.
                    this.rfvEntrykey.ErrorMessage = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", this.lblEntrykey.Text.Replace(":", ""));
                    this.tbEntrykey.Text = mrFields.Get(i).DefaultValue;
                    if (mrFields.Get(i).IsRequired)
                    {
                        this.TREntryKey.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                    {
                        this.TREntryKey.Attributes.Add("class", "LabelBack");
                    }
                    break;
                case "moduleid":
                    this.lblModuleID.Text = mrFields.Get(i).DisplayValue + ":";
                    // Every module whose ID matches the configured default is marked selected.
                    for (j = 0; j < ddlModules.Items.Count; j++)
                    {
                        if (LPWebFrontend.AcquireModuleID(this.ddlModules.Items[j].Text) == mrFields.Get(i).DefaultValue)
                        {
                            this.ddlModules.Items[j].Selected = true;
                        }
                    }
                    if (mrFields.Get(i).IsRequired)
                    {
                        this.TDModuleID.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                        this.TDModuleID.Attributes.Add("class", "LabelBack");
                    break;
                case "oemname":
                    this.lblOEMname.Text = mrFields.Get(i).DisplayValue + ":";
                    this.tbOEMname.Text = mrFields.Get(i).DefaultValue;
                    if (mrFields.Get(i).IsRequired)
                    {
                        this.TROEMName.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                        this.TROEMName.Attributes.Add("class", "LabelBack");
                    break;
                case "projectname":
                    this.lblProjectname.Text = mrFields.Get(i).DisplayValue + ":";
                    // An unknown project default is ignored. FillCombos selected the same project
                    // before ProjectChanged ran, so the module list already fits.
                    try
                    {
                        this.ddlProjects.SelectedValue = lpwebfrontend.projects.getProjectByIdOrDesc(mrFields.Get(i).DefaultValue).ProjectDescription;
                    }
                    catch (System.Exception)
                    {
                    }
                    if (mrFields.Get(i).IsRequired)
                    {
                        this.TRProjectname.Attributes.Add("class", "RequiredLabelBack");
                    }
                    else
                        this.TRProjectname.Attributes.Add("class", "LabelBack");
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Fills the project list, preselects the configured default project, and then builds the
    /// module list and install-code grid for that selection.
    /// </summary>
    private void FillCombos()
    {
        log.Debug("AddActReq.FillCombos called");

        try
        {
            string realErr = this.lpwebfrontend.FillProjectCombo(this.ddlProjects, false, false, true);
            // A non-empty return is shown as an error, but filling continues.
            if (realErr != "")
            {
                lblError.Text = realErr;
                lblError.Visible = true;
            }

            if (mrFields != null && mrFields.GetByName("projectname") != null)
            {
                try
                {
                    this.ddlProjects.SelectedValue = lpwebfrontend.projects.getProjectByIdOrDesc(mrFields.GetByName("projectname").DefaultValue).ProjectDescription;
                }
                catch (System.Exception)
                {
                }
            }

            WebProject wp = this.lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue);

            // Must run after the project selection, because the modules and install-code rows
            // depend on it.
            this.ProjectChanged();

        }
        catch (Exception exp)
        {
            // Errors are only logged; the page is then shown with whatever was filled.
            log.Error("Error while filling DropDownLists: ", exp);
        }
    }
    #endregion init/load

    #region Check

    /// <summary>
    /// Normalizes three text boxes through ValidateString and writes them back, then runs the
    /// checks in a fixed order and stops at the first error. Field checks run only for fields
    /// configured as required; the install-code check runs whenever copy protection is checked, and
    /// the email check always runs. Example: a required empty customer name plus a bad email shows
    /// only the customer name error.
    /// </summary>
    private bool CheckInput()
    {
        log.Debug("AddActReq.CheckInput called");
        string err = "";
        bool ret = true;

        // The email box is not normalized here; Send normalizes its value when building the
        // request.
        this.tbCustomername.Text = LPWebFrontend.ValidateString(this.tbCustomername.Text);
        this.tbEntrykey.Text = LPWebFrontend.ValidateString(this.tbEntrykey.Text);
        this.tbOEMname.Text = LPWebFrontend.ValidateString(this.tbOEMname.Text);

        if (err == "" && mrFields.GetByName("customername") != null && mrFields.GetByName("customername").IsRequired)
        {
            err = CheckCustomerName();
        }
        if (err == "" && mrFields.GetByName("projectname") != null && mrFields.GetByName("projectname").IsRequired)
        {
            err = CheckProjectname();
        }
        if (err == "" && mrFields.GetByName("entrykey") != null && mrFields.GetByName("entrykey").IsRequired)
        {
            err = CheckEntryKey();
        }
        if (err == "" && mrFields.GetByName("moduleid") != null && mrFields.GetByName("moduleid").IsRequired)
        {
            err = CheckModuleID();
        }
        if (err == "" && this.chkCopyProtection.Checked)
        {
            err = CheckInstCode();
        }
        if (err == "" && mrFields.GetByName("oemname") != null && mrFields.GetByName("oemname").IsRequired)
        {
            err = CheckOEMName();
        }
        if (err == "")
        {
            err = CheckEmail();
        }

        if (err != "")
        {
            ret = false;
            lblError.Text = err;
            lblError.Visible = true;
        }

        return ret;
    }

    /// <summary>
    /// Fails only on an empty name; the text was already normalized by CheckInput.
    /// </summary>
    private string CheckCustomerName()
    {
        log.Debug("AddActReq.CheckCustomerName called");
        if (this.tbCustomername.Text == "")
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", this.lblCustomername.Text.Replace(":", ""));
        }
        return "";
    }

    /// <summary>
    /// An empty email fails only when the field is configured as required. A non-empty value only
    /// needs an '@' and a '.' somewhere, so "a@b" fails and "a.b@c" passes.
    /// </summary>
    private string CheckEmail()
    {
        log.Debug("AddActReq.CheckEmail called");
        if (this.tbEmail.Text == "" &&
            mrFields.GetByName("email") != null &&
            mrFields.GetByName("email").IsRequired)
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", this.lblEMail.Text.Replace(":", ""));
        }

        if (this.tbEmail.Text != "")
        {
            if (this.tbEmail.Text.IndexOf("@") == -1 || this.tbEmail.Text.IndexOf(".") == -1)
            {
                return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "no.valid.email.address");
            }
        }
        return "";
    }

    /// <summary>
    /// Fails only on an empty entry key after normalization.
    /// </summary>
    private string CheckEntryKey()
    {
        log.Debug("AddActReq.CheckEntryKey called");
        if (this.tbEntrykey.Text == "")
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", this.lblEntrykey.Text.Replace(":", ""));
        }
        return "";
    }

    /// <summary>
    /// Works in two passes. The first checks each row's format with IsValidInstCode and counts the
    /// filled rows. The second applies the project's rules to the rows listed in its type lists.
    /// The first message found is returned, and "" means valid.
    /// </summary>
    private string CheckInstCode()
    {
        log.Debug("AddActReq.CheckInstCode called");
        WebProject wp;
        string instCodeError = "";
        string requiredInstCodes = "";
        int intInstCodesFilled = 0;
        int intIdenticalInstCodes = 0;
        try
        {
            ddmbRow row;
            // Assumes the grid has at least NumberOfInstCodes rows, as ProjectChanged builds; a
            // missing row throws and ends in the catch below.
            for (int i = 0; i < Convert.ToInt32(ConfigurationManager.AppSettings["NumberOfInstCodes"]); i++)
            {
                row = ddmbInstCodes.Rows[i] as ddmbRow;
                if (row.Values[4].Value != "")
                {
                    intInstCodesFilled++;

                    if (!LPWebFrontend.IsValidInstCode(row.Values[4].Value))
                    {
                        // The message names the 1-based row, e.g. the fourth row gives "(4)",
                        // along with the expected type text and the length 8.
                        instCodeError = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type.and.length", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 167) + " (" + (i + 1) + ")", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 258), "8");
                        break;
                    }
                }
            }

            if (instCodeError == "")
            {
                wp = lpwebfrontend.projects.getProjectByIdOrDesc(ddlProjects.SelectedValue);
                if (wp.AllowReactivation)
                {
                    // Here intIdenticalInstCodes counts empty rows, and the error appears only
                    // when all listed rows are empty. Example: with types {1,3}, if rows 1 and 3
                    // are both empty the message lists "1, 3"; filling row 3 alone passes.
                    if (wp.InstCodeTypes.Count > 0)
                    {
                        intIdenticalInstCodes = 0;
                        for (int i = 0; i < wp.InstCodeTypes.Count; i++)
                        {
                            // Type numbers are 1-based, so type n is grid row n-1.
                            row = ddmbInstCodes.Rows[Convert.ToInt32(wp.InstCodeTypes[i]) - 1] as ddmbRow;
                            if (row.Values[4].Value == "")
                            {
                                intIdenticalInstCodes++;
                            }
                        }
                        if (intIdenticalInstCodes == wp.InstCodeTypes.Count)
                        {
                            for (int j = 0; j < wp.InstCodeTypes.Count; j++)
                            {
                                if (requiredInstCodes != "")
                                {
                                    requiredInstCodes += ", ";
                                }
                                requiredInstCodes += wp.InstCodeTypes[j];
                            }
                            instCodeError = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 484) + " " + requiredInstCodes;
                        }
                    }
                    else if (wp.CheckInstCodeTypes.Count > 0)
                    {
                        // Checked only when InstCodeTypes is empty: every listed row must be
                        // filled. The first empty one gives a message listing all the types, e.g.
                        // {2} gives " (Code 2)" and {2,4} gives " (Codes 2, 4)".
                        for (int i = 0; i < wp.CheckInstCodeTypes.Count; i++)
                        {
                            row = ddmbInstCodes.Rows[Convert.ToInt32(wp.CheckInstCodeTypes[i]) - 1] as ddmbRow;
                            if (row.Values[4].Value == "")
                            {
                                for (int j = 0; j < wp.CheckInstCodeTypes.Count; j++)
                                {
                                    if (requiredInstCodes != "")
                                    {
                                        requiredInstCodes += ", ";
                                    }
                                    requiredInstCodes += wp.CheckInstCodeTypes[j];
                                }
                                if (requiredInstCodes.IndexOf(",") != -1)
                                {
                                    requiredInstCodes = " (Codes " + requiredInstCodes + ")";
                                }
                                else
                                {
                                    requiredInstCodes = " (Code " + requiredInstCodes + ")";
                                }
                                instCodeError = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 367) + requiredInstCodes;
                                break;
                            }
                        }
                    }
                    else if (wp.MinIdenticalInstcodes > intInstCodesFilled)
                    {
                        // Compares against filled rows of any type from the first pass, e.g. a
                        // minimum of 3 with 2 filled gives " (3 codes)".
                        if (wp.MinIdenticalInstcodes > 1)
                        {
                            requiredInstCodes = " (" + wp.MinIdenticalInstcodes + " codes)";
                        }
                        else
                        {
                            requiredInstCodes = " (" + wp.MinIdenticalInstcodes + " code)";
                        }
                        instCodeError = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 367) + requiredInstCodes;
                    }
                }
                else if (wp.InstCodeTypes.Count > 0)
                {
                    // Without reactivation only the InstCodeTypes rule applies, with the same
                    // all-empty test as above.
                    intIdenticalInstCodes = 0;
                    for (int i = 0; i < wp.InstCodeTypes.Count; i++)
                    {
                        row = ddmbInstCodes.Rows[Convert.ToInt32(wp.InstCodeTypes[i]) - 1] as ddmbRow;
                        if (row.Values[4].Value == "")
                        {
                            intIdenticalInstCodes++;
                        }
                    }
                    if (intIdenticalInstCodes == wp.InstCodeTypes.Count)
                    {
                        for (int j = 0; j < wp.InstCodeTypes.Count; j++)
                        {
                            if (requiredInstCodes != "")
                            {
                                requiredInstCodes += ", ";
                            }
                            requiredInstCodes += wp.InstCodeTypes[j];
                        }
                        instCodeError = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 484) + " " + requiredInstCodes;
                    }
                }
            }
        }
        catch (Exception exp)
        {
            log.Error("AddActivationRequest.CheckInstCode causes an exception: ", exp);
            // Any exception, such as a missing row or a type number that does not convert, becomes
            // the wrong.type message for the install code label.
            instCodeError = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", this.lblInstCode.Text.Replace(":", ""), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 258));
        }

        return instCodeError;
    }

    private string CheckModuleID()
    {
        log.Debug("AddActReq.CheckModuleID called");
        // An empty selected value counts as no module chosen.
        if (this.ddlModules.SelectedValue == "")
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", this.lblModuleID.Text.Replace(":", ""));
        }
        return "";
    }

    private string CheckOEMName()
    {
        log.Debug("AddActReq.CheckOEMName called");
        if (this.tbOEMname.Text == "")
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", this.lblOEMname.Text.Replace(":", ""));
        }
        return "";
    }

    private string CheckProjectname()
    {
        log.Debug("AddActReq.CheckProjectname called");
        // An empty selected value counts as no project chosen.
        if (this.ddlProjects.SelectedValue == "")
        {
            return LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", this.lblProjectname.Text.Replace(":", ""));
        }
        return "";
    }

    #endregion Check

    #endregion

    #region eventhandler

    protected void Page_Init(object sender, EventArgs e)
    {
        // Wraps the main table during Init, before Page_Load fills any content.
        LPWebFrontend.SurroundTable(tblAddActivationRequest);
    }

    /// <summary>
    /// Runs on every request: it checks the login and the CreateKeys right, sets the shared fields,
    /// and either builds the form or prepares the postback.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        AjaxPro.Utility.RegisterTypeForAjax(typeof(AddActivationRequest));

        lpwebfrontend = (LPWebFrontend)(this.Session["LPWebFrontend"]);
        // Messages are reset each request so that text from an earlier post is not shown again.
        this.lblError.Visible = false;
        this.lblInfo.Visible = false;
        this.lblError.Text = "";
        bool b_allowed = true;
        // Cleared on every request; only Send sets it again, on code 3010.
        this.hfRaiseMaxTries.Value = "";

        try
        {
            // A missing Username throws and ends in the catch below, which also transfers to the
            // login page.
            if (Session["Username"].ToString() == "")
            {
                Server.Transfer("Login.aspx?timeout=true");
            }
            else if (!lpwebfrontend.userloggedin.getFieldByName("CreateKeys").AsBoolean)
            {
                b_allowed = false;
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Server.Transfer ends the request with a ThreadAbortException; rethrowing it keeps
            // the general catch from transferring a second time.
            throw;
        }
        catch (Exception)
        {
            Server.Transfer("Login.aspx?timeout=true");
        }
        log.Info("AddActivationRequest.aspx");
        if (b_allowed)
        {
            this.Master.Theme = 2;
            this.Session["ShowLPWASSidebar"] = "true";
            // The database property is reused from the session or created and stored there for
            // later requests.
            this.dbp = (this.Session["dbp"] as SJDBProperty);
            if (this.dbp == null)
            {
                this.dbp = new SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                this.Session["dbp"] = this.dbp;
            }

            if (!(Session["ManuallyRequestFields"] is ManuallyRequestFields))
            {
                // Built once per session from ManuallyRequests.xml in the language current at that
                // time, and reused afterwards.
                Session.Add("ManuallyRequestFields", new ManuallyRequestFields(Server.MapPath("pagecontent/ManuallyRequests.xml"), lpwebfrontend.Language));
            }
            mrFields = Session["ManuallyRequestFields"] as ManuallyRequestFields;

            // FillLabels must precede DesignForm, which overrides some of the label texts.
            if (!this.IsPostBack)
            {
                this.FillLabels();
                this.FillCombos();
                if (mrFields != null)
                {
                    this.DesignForm();
                }
            }
            else
            {
                // Keys from a previous send are cleared on each postback.
                lblKeys.Text = "";
                lblKeyHeader.Visible = false;
                // Once the user confirms, RaiseMaxTriesAndSend is attached to the grid's Load
                // event. Child controls load after the page's Load, so the fields set above are
                // ready when it runs.
                if (this.hfRaiseMaxTriesConfirmResult.Value == "create")
                {
                    this.hfRaiseMaxTriesConfirmResult.Value = "";
                    this.ddmbInstCodes.Load += new EventHandler(this.RaiseMaxTriesAndSend);
                }
            }
        }
        else
        {
            log.Debug("Access Denied!");
            // Users without the CreateKeys right are sent to the tools page with access=denied.
            Server.Transfer("Tools.aspx?access=denied");
        }
    }

    protected void ddlProjects_SelectedIndexChanged(object sender, EventArgs e)
    {
        log.Debug("AddActReq.ProjectChanged called");
        // Rebuilding the form also clears the entered customer data.
        this.ProjectChanged();
    }

    /// <summary>
    /// Versendet eine manuelle Anfrage.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void lbSave_Click(object sender, EventArgs e)
    {
        log.Debug("AddActReq.Send called");
        // Guards against a second send within the same request.
        if (this.iRequestCount == 0)
        {
            this.Send();
            this.iRequestCount++;
        }
    }

    protected void lbCancel_Click(object sender, System.EventArgs e)
    {
        log.Debug("AddActReq.Cancel called");
        // Leaves the page without sending.
        Server.Transfer("Tools.aspx");
    }

    #region methods for search all customer like operator

    /// <summary>
    /// Method called by clientside javascript (AjaxPro) to search for operator like an inputstring.
    /// </summary>
    /// <param name="field">Inputstring</param>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public void PrepareLookup(string field)
    {
        // Needs read-write session access because the session is passed on to the lookup
        // preparation, whose state GetLookupResult later reads.
        clLookup.PrepareLookup(field, this.Session, 2);
    }

    /// <summary>
    /// Method called by clientside javascript (AjaxPro) for getting a search result of operators.
    /// </summary>
    /// <returns>XML string with operatorlist.</returns>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.Read)]
    public string GetLookupResult(string field)
    {
        // Needs only read access; the result is built from the session that PrepareLookup filled.
        return LPWebFrontend.HandleCustomerLookupResult(this.Session);
    }

    #endregion

    #endregion eventhandler
}
#endregion AddActivationRequest
