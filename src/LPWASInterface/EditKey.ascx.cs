/*
 * Implements an ASP.NET user control for editing one activation key: it loads the key's row and
 * linked customer, request and user data into the form, validates and saves the editable fields,
 * links the key to a customer or removes that link, and deletes the key. Page_Load fills labels
 * and fields on the first load. On postbacks it applies a customer chosen through the AjaxPro
 * lookup, which PrepareLookup and GetLookupResult serve and which arrives in a hidden field. Save
 * runs CheckEntries before updating, and after a successful save, cancel or delete the control
 * transfers back to ManageActivations.aspx. The host page must set Mode and idWASActivation (and
 * optionally idWASRequest and PageCount) before the control loads.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Data.SqlClient;
using LPWASDataAccess;
using AjaxPro;
using MKIndentityManagement;

namespace LPWASInterface
{
    public partial class LPWASEditKey : System.Web.UI.UserControl
    {
        #region Members

        #region Private Members

        /// <summary>
        /// Logger instance for log4net logging framework.
        /// </summary>		
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Taken from the session in Page_Load on every request; supplies the current language, the
        /// logged-in user and helper lookups used throughout the control.
        /// </summary>
        private LPWebFrontend lpwebfrontend;

        /// <summary>
        /// Connection created with each control instance and used only by ClearCustomer; the other
        /// database methods open their own local connections.
        /// </summary>
        private SqlConnection sqlConn =
                new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
        /// <summary>
        /// Key of the tblWASActivation row this control edits; every SELECT, UPDATE, INSERT and
        /// DELETE here filters on it.
        /// </summary>
        private string sIdWASActivation = "";
        private string sIdWASRequest = "";
        /// <summary>
        /// Passed back unchanged as the PI query value when returning to ManageActivations.aspx or
        /// linking to a customer, so the list reopens on the same page.
        /// </summary>
        private string sPageCount = "";
        /// <summary>
        /// Compared only with Key_Mode; any other value, including the default -1, takes the
        /// activation/request branches.
        /// </summary>
        private int iMode = -1;
        /// <summary>
        /// Cached in the session under "dbp" by Page_Load and reused on later requests.
        /// </summary>
        private PelteLin.NET.SJDBProperty dbp;
        /// <summary>
        /// Counts customer-lookup postbacks handled by this instance; Page_Load processes the
        /// hidden lookup result only while it is still 0.
        /// </summary>
        private int iReqCount = 0; //AJAXCustomerLookup

        #endregion //Private Members

        #region Shortcuts

        /// <summary>
        /// Provide shortcut for current session profile.
        /// </summary>
        protected DefaultProfile Profile
        {
            get { return (DefaultProfile)Context.Profile; }
        }

        /// <summary>
        /// Provides shortcut for the Global.asax
        /// </summary>
        protected ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)Context.ApplicationInstance; }
        }

        #endregion //Shortcuts

        #region Public Members

        /// <summary>
        /// Mode values: Key_Mode shows the project/module and key rows and returns to the
        /// activations grid; Activation_Mode, like any value other than 1, hides them and returns
        /// to the requests grid.
        /// </summary>
        public static int Key_Mode = 1;
        public static int Activation_Mode = 2;

        /// <summary>
        /// same as sIdWASActivation
        /// </summary>
        public string idWASActivation
        {
            set { sIdWASActivation = value; }
            get { return sIdWASActivation; }
        }

        /// <summary>
        /// the activation request id
        /// </summary>
        public string idWASRequest
        {
            set { sIdWASRequest = value; }
            get { return sIdWASRequest; }
        }

        /// <summary>
        /// the current page number ("pageCount")
        /// </summary>
        public string PageCount
        {
            set { sPageCount = value; }
            get { return sPageCount; }
        }

        /// <summary>
        /// set this before calling this page!
        /// </summary>
        public int Mode
        {
            // Left at -1 if never set, which behaves like Activation_Mode: for example, Cancel
            // then transfers to showgrid=requests.
            set { iMode = value; }
            get { return iMode; }
        }

        #endregion //Public Members

        #endregion //Members

        #region Properties

        /// <summary>
        /// Displays error messages by the use of a label element.
        /// </summary>
        private string ErrorText
        {
            // The error rows trLE1 and trLE2 are shown only while the label holds text, so
            // assigning an empty string hides the whole error area; Page_Load does this at the
            // start of each request.
            set
            {
                lblError.Text = value;
                if (lblError.Text != "")
                {
                    trLE1.Visible = true;
                    trLE2.Visible = true;
                }
                else
                {
                    trLE1.Visible = false;
                    trLE2.Visible = false;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Validates, writes the edited fields of the activation row, then transfers back to the
        /// list; nothing is written when CheckEntries fails.
        /// </summary>
        private void Save()
        {
            SqlConnection sqlConn = null;

            string sql = "";
            try
            {
                // CheckEntries has already converted the numeric boxes successfully when it
                // returns true, so the Convert.ToInt32 calls below do not throw for format
                // reasons.
                if (CheckEntries())
                {
                    sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                    log.Debug("save changes to the activation...");
                    sqlConn.Open();
                    // Only integer values produced by Convert.ToInt32 and the SQL literal from
                    // BoolToSQL are concatenated into the statement; all free text goes in as
                    // parameters.
                    sql = "UPDATE tblWASActivation set IsLocked="
                                + LPWebFrontend.BoolToSQL(chkIsLocked.Checked);

                    // Same condition as in CheckEntries: an empty box or the localized text with
                    // ID 2042 leaves MaxTries out of the UPDATE, so the stored value stays
                    // unchanged.
                    if ((tbMaxTries.Text != "") &&
                            tbMaxTries.Text != MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2042))
                    {
                        sql += ", MaxTries=" + Convert.ToInt32(tbMaxTries.Text, 10);
                    }

                    // An empty CheckLicenceDays box is stored as 0. Example: the user clears the
                    // field, the text becomes "0" and the statement gets ", CheckLicenceDays=0".
                    if (string.IsNullOrEmpty(tbCheckLicenceDays.Text))
                    {
                        tbCheckLicenceDays.Text = "0";
                    }

                    // Modified is set by the database clock via getdate(), and ModifiedBy takes
                    // the Alias of the logged-in user.
                    sql += ", CheckLicenceDays=" + Convert.ToInt32(tbCheckLicenceDays.Text, 10);
                    sql += ", Notice=@Notice";
                    sql += ", Reseller=@Reseller";
                    sql += ", Modified=getdate()";
                    sql += ", ModifiedBy=@ModifiedBy";
                    sql += " WHERE idWASActivation = @idWASActivation";

                    // The WHERE clause limits the update to the single activation in
                    // sIdWASActivation; if that id matches no row, nothing changes and no error is
                    // raised.
                    SqlCommand cmd = new SqlCommand(sql, sqlConn);
                    cmd.Parameters.AddWithValue("@Notice", tbNotice.Text);
                    cmd.Parameters.AddWithValue("@Reseller", tbReseller.Text);
                    cmd.Parameters.AddWithValue("@ModifiedBy", lpwebfrontend.userloggedin.getFieldByName("Alias").AsString);
                    cmd.Parameters.AddWithValue("@idWASActivation", sIdWASActivation);
                    cmd.ExecuteNonQuery();
                    log.Debug("EditActs.Save successful!");


                    //return back to the list
                    if (iMode == LPWASEditKey.Key_Mode)
                    {
                        // Server.Transfer ends the request by throwing ThreadAbortException. The
                        // catch below lets it pass, and the finally block still closes the connection.
                        this.Server.Transfer("ManageActivations.aspx?showgrid=activations&PI=" + sPageCount);
                    }
                    else
                    {
                        // Any mode other than Key_Mode returns to the requests grid, keeping the
                        // same page index.
                        this.Server.Transfer("ManageActivations.aspx?showgrid=requests&PI=" + sPageCount);
                    }
                }
            }
            catch (Exception e) when (!(e is System.Threading.ThreadAbortException))
            {
                // Covers connection, conversion and SQL failures alike; the user sees only the
                // generic save.failed text while the exception goes to the log.
                log.Error("Error while saving changes: ", e);
                ErrorText = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
            }
            finally
            {
                // Runs even when Server.Transfer aborts the thread, so the connection opened above
                // is closed on every path.
                if (sqlConn != null) { sqlConn.Close(); }
            }
        }

        /// <summary>
        /// Inserts one tblCustomerInfoWASActivation row linking this activation to the customer id
        /// held in hfCustomerResult; returns false on any exception instead of throwing.
        /// </summary>
        private bool SaveCustomer()
        {
            bool blnSaveOk = true;
            string sql = "";

            SqlConnection sqlConn = null;
            try
            {
                log.Debug("Create mapping to customer: " + hlCustomernameAct.Text);
                sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                sqlConn.Open();
                sql = "insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (" +
                    "@idxCustomerInfo, @idxWASActivation)";
                SqlCommand cmd = new SqlCommand(sql, sqlConn);
                // The value comes straight from the hidden field filled by the AJAX customer
                // lookup; Page_Load calls this only when that field is not empty and ClearCustomer
                // has just succeeded.
                cmd.Parameters.AddWithValue("@idxCustomerInfo", hfCustomerResult.Value);
                cmd.Parameters.AddWithValue("@idxWASActivation", sIdWASActivation);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                log.Error("Error while saving changes: ", e);
                blnSaveOk = false;
            }
            finally
            {
                if (sqlConn != null) { sqlConn.Close(); }
            }

            return blnSaveOk;
        }

        /// <summary>
        /// Removes every customer link of this activation, so a following SaveCustomer leaves
        /// exactly one link; returns false and logs if the delete fails.
        /// </summary>
        private bool ClearCustomer()
        {
            bool blnClearOk = true;
            string sql = "";
            SqlCommand cmd = null;
            try
            {
                sql = "delete from tblCustomerInfoWASActivation where idxWASActivation = @idxWASActivation";
                // Uses the instance-level connection created in the field initializer rather than
                // a new local one.
                sqlConn.Open();

                cmd = new SqlCommand(sql, sqlConn);
                cmd.Parameters.AddWithValue("@idxWASActivation", sIdWASActivation);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                log.Error("LPWASEditKey.ClearCustomer causes an exception: ", e);
                blnClearOk = false;
            }
            finally
            {
                // Closes the shared connection again so that a second call on the same instance
                // can reopen it.
                sqlConn.Close();
            }

            return blnClearOk;
        }

        /// <summary>
        /// Deletes the key with its customer link, as long as no request has used it.
        /// </summary>
        /// <returns>true if the key was deleted</returns>
        private bool DeleteKey()
        {
            bool blnDeleteOk = false;
            SqlConnection sqlConn = null;
            SqlTransaction sqlTran = null;
            try
            {
                sqlConn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();
                // The NOT EXISTS condition makes the delete affect no row once any tblHistory
                // entry refers to this activation, so keys already used by a request are kept.
                SqlCommand cmd = new SqlCommand("delete from tblWASActivation where idWASActivation = @idWASActivation " +
                    "and not exists (select * from tblHistory where idxWASActivation = @idWASActivation)", sqlConn, sqlTran);
                cmd.Parameters.AddWithValue("@idWASActivation", sIdWASActivation);
                // Exactly one deleted row means the key existed and was unused; only then are its
                // customer links removed in the same transaction.
                if (cmd.ExecuteNonQuery() == 1)
                {
                    cmd.CommandText = "delete from tblCustomerInfoWASActivation where idxWASActivation = @idWASActivation";
                    cmd.ExecuteNonQuery();
                    blnDeleteOk = true;
                }
                // Committed even when no row was deleted; in that case the method returns false
                // and nothing has changed.
                sqlTran.Commit();
                log.Debug("LPWASEditKey.DeleteKey: key " + sIdWASActivation + (blnDeleteOk ? " deleted" : " not deleted"));
            }
            catch (Exception e)
            {
                log.Error("LPWASEditKey.DeleteKey causes an exception: ", e);
                // Rolls back both deletes together, so a key is never left without its customer
                // link removed or vice versa.
                if (sqlTran != null) { sqlTran.Rollback(); }
                blnDeleteOk = false;
            }
            finally
            {
                if (sqlConn != null) { sqlConn.Close(); }
            }

            return blnDeleteOk;
        }

        /// <summary>
        /// Check data being entered.
        /// </summary>
        /// <returns></returns>
        private bool CheckEntries()
        {
            // Every check runs even after an earlier one fails; ErrorText keeps only the message
            // of the last failing check, while the return value reflects all of them.
            log.Debug("EditActs.CheckEntries called");
            bool blnCheckOk = true;

            #region MaxTries
            try
            {
                // Entries that are empty or equal to the localized text with ID 2042 are not
                // checked here and are skipped by Save as well.
                if ((tbMaxTries.Text != "") &&
                        tbMaxTries.Text != MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2042))
                {
                    int i;
                    i = Convert.ToInt32(tbMaxTries.Text, 10);
                    // Accepts 0 through 999999999. Example: "-1" fails with the invalid.range
                    // message, "25" passes.
                    if (i > 999999999 || i < 0)
                    {
                        ErrorText = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "invalid.range",
                                                                    MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 36), "-1", "999999999");
                        blnCheckOk = false;
                    }
                    log.Debug("EditActs.CheckEntries: correct MaxTries");
                }
            }
            catch (Exception e)
            {
                // Reached when the text is not a base-10 integer or lies outside the Int32 range;
                // for example "12a" or "9999999999" gives the wrong.type message.
                log.Error("Error converting " + tbMaxTries.Text + " to int32: ", e);
                ErrorText = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type",
                                                            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 36),
                                                            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
                blnCheckOk = false;
            }
            #endregion //MaxTries

            #region CheckLicenceDays
            try
            {
                // The trimmed text is written back into the box, so Save later converts and stores
                // the trimmed value.
                tbCheckLicenceDays.Text = tbCheckLicenceDays.Text.Trim();
                if (tbCheckLicenceDays.Text != "")
                {
                    int i;
                    i = Convert.ToInt32(tbCheckLicenceDays.Text, 10);
                    // Accepts -1 through 999999999; FillTextBoxes ties -1 to the cancel-check
                    // checkbox. Example: "-2" fails, "-1" and "30" pass.
                    if (i > 999999999 || i < -1)  //-1 is used for infinity! So it should not be too smal
                    {
                        ErrorText = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "invalid.range",
                                                                    MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 71),
                                                                    "-1", "999999999");
                        blnCheckOk = false;
                    }
                    log.Debug("EditActs.CheckEntries: correct CheckLicenceDays");
                }
            }
            catch (Exception e)
            {
                log.Error("Error converting " + tbCheckLicenceDays.Text + " to int32: ", e);
                ErrorText = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type",
                                                            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 71),
                                                            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
                blnCheckOk = false;
            }
            #endregion //checklicenceDays

            // Length limits are checked on the result of ValidateString, with 8000 for Notice and
            // 255 for Reseller below.
            if (LPWebFrontend.ValidateString(tbNotice.Text).Length > 8000)
            {
                log.Error("Notice is too long");
                ErrorText = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long",
                                                            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 135), "8000");
                blnCheckOk = false;
            }

            if (LPWebFrontend.ValidateString(tbReseller.Text).Length > 255)
            {
                log.Error("Notice is too long");
                ErrorText = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "too.long",
                                                            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 492), "255");
                blnCheckOk = false;
            }

            // True only if none of the checks above cleared the flag.
            return blnCheckOk;
        }

        /// <summary>
        /// Set all labels from the language collection.
        /// </summary>
        private void FillLabels()
        {
            // All captions come from the language collection for lpwebfrontend.Language; most get
            // a trailing colon, and the three link buttons get padding spaces.
            log.Debug("EditActs.FillLabels called");
            lblProjectname.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 40) + ":";
            lblModuleId.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 46) + ":";
            lblKeytype.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 37) + ":";
            lblTheKey.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 39) + ":";
            lblTries.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 70) + ":";
            lblMaxTries.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 36) + ":";
            lblCheckLicenceDays.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 71) + ":";
            lblIsLocked.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 35) + ":";
            lblCancelCheck.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 216) + ":";
            lblModified.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 91) + ":";
            lblCreated.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 89) + ":";
            lblNotice.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 135) + ":";
            lblReseller.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 492) + ":";
            lblExternalGroup.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 87) + ":";
            lblExternalId.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 88) + ":";

            lblCustomernameAct.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 38) + ":";
            lblEmailAct.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 45) + ":";
            lbSave.Text = " " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 72) + " ";
            lbCancel.Text = " " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 34) + " ";
            lbDelete.Text = " " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 236) + " ";

            // Cleared here and set again by FillTextBoxes only when the stored alias resolves to a
            // known user.
            hlCreatedBy.Text = "";
            hlModifiedBy.Text = "";
        }

        /// <summary>
        /// Fill all fields from database values.
        /// </summary>
        private void FillTextBoxes()
        {
            // Loads the activation row with its linked customer and request and copies each
            // recognised column into the matching control; errors are logged and leave the form
            // partly filled.
            log.Debug("EditActs.FillTextBoxes called");

            int iKeyType = -1;

            string sql;
            string sIdCustomerInfo = "";
            LPWASUser usr;

            SqlConnection sqlConn = null;
            try
            {
                string sConnString = System.Configuration.ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
                // The LEFT JOINs keep the activation even without a customer link or history; if
                // several history rows exist the query returns several rows, but only the first is
                // read below.
                sql = "SELECT A.*, CI.CompanyName, CI.eMail, CI.idCustomerInfo, R.idWASRequest FROM tblWASActivation A " +
                        "LEFT JOIN tblCustomerInfoWASActivation CIA ON A.idWASActivation = CIA.idxWASActivation " +
                        "LEFT JOIN tblCustomerInfo CI ON CIA.idxCustomerInfo = CI.idCustomerInfo " +
                        "LEFT JOIN tblHistory H ON H.idxWASActivation = A.idWASActivation " +
                        "LEFT JOIN tblWASRequest R ON H.idxWASRequest = R.idWASRequest " +
                        "WHERE A.idWASActivation=@idWASActivation";

                sqlConn = new SqlConnection(sConnString);
                SqlDataAdapter sqlCommand = new SqlDataAdapter(sql, sqlConn);
                sqlCommand.SelectCommand.Parameters.AddWithValue("@idWASActivation", sIdWASActivation);
                sqlConn.Open();
                DataSet dataset = new DataSet();
                sqlCommand.Fill(dataset);
                // With no matching row, every field keeps its designer default and the
                // customer-link section below is skipped.
                if (dataset.Tables[0].Rows.Count > 0)
                {
                    for (int index = 0; index < dataset.Tables[0].Columns.Count; index++)
                    #region fill things
                    {
                        // Columns are matched by lower-cased caption, so the mapping does not
                        // depend on the case of the database column names; unknown columns are
                        // ignored.
                        switch (dataset.Tables[0].Columns[index].Caption.ToLower())
                        {
                            case "projectname":
                                lblProjectnameTxt.Text = dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                break;
                            case "moduleid":
                                lblModuleIdTxt.Text = dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                break;
                            case "keytype":
                                lblKeytypeTxt.Text = lpwebfrontend.DataManipulation.KeyType.DB2DisplayValue(dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString(), "");
                                try
                                {
                                    // A keytype value that is not an integer leaves iKeyType at
                                    // -1; that value is used later when MaxTries is empty.
                                    iKeyType = Convert.ToInt32(dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString());
                                }
                                catch (Exception) { }
                                break;
                            case "entrykey":
                                lblTheKeyTxt.Text = dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                // Builds the delete confirmation text from localized text 234 by
                                // removing the "(1)" and " ((3))" placeholders and replacing "(2)"
                                // with the key itself.
                                hfDeleteKeyQuestion.Value = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 234).Replace("(1)", "").Replace(" ((3))", "").Replace("(2)", lblTheKeyTxt.Text);
                                break;
                            case "islocked":
                                chkIsLocked.Checked = PelteLin.NET.SWUtil.isStrYes(dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString());
                                break;
                            case "tries":
                                lblTriesTxt.Text = dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                break;
                            case "maxtries":
                                tbMaxTries.Text = dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                // An empty MaxTries column is replaced by the default from
                                // getMaxTries, which uses the project name and key type read in
                                // earlier columns; if those columns come later in the column
                                // order, empty values are passed instead.
                                if (tbMaxTries.Text == "")
                                {
                                    tbMaxTries.Text = lpwebfrontend.getMaxTries(lblProjectnameTxt.Text, iKeyType);
                                }
                                break;
                            case "modified":
                                lblModifiedTxt.Text = lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString(), "");
                                break;
                            case "created":
                                lblCreatedTxt.Text = lpwebfrontend.DataManipulation.DateTime.DB2DisplayValue(dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString(), "");
                                break;
                            case "modifiedby":
                                usr = lpwebfrontend.Users.GetByAlias(dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString());
                                if (usr != null)
                                {
                                    hlModifiedBy.Text = usr.getFieldByName("Alias").AsString;
                                    hlModifiedBy.NavigateUrl = "../ManageUser.aspx?MKWebRF_idUser=" + usr.getFieldByName("idUser").AsString + "&PI=0";
                                }
                                else
                                {
                                    hlModifiedBy.Text = "";
                                }
                                break;
                            case "createdby":
                                usr = lpwebfrontend.Users.GetByAlias(dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString());
                                if (usr != null)
                                {
                                    hlCreatedBy.Text = usr.getFieldByName("Alias").AsString;
                                    hlCreatedBy.NavigateUrl = "../ManageUser.aspx?MKWebRF_idUser=" + usr.getFieldByName("idUser").AsString + "&PI=0";
                                }
                                else
                                {
                                    hlModifiedBy.Text = "";
                                }
                                break;
                            case "checklicencedays":
                                tbCheckLicenceDays.Text = dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                // A stored value of -1 checks chkCancelCheckLic; any other value
                                // leaves the checkbox as it was.
                                if (tbCheckLicenceDays.Text == "-1")
                                {
                                    chkCancelCheckLic.Checked = true;
                                }
                                break;
                            case "notice":
                                tbNotice.Text = dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                break;
                            case "externalgroup":
                                lblExternalGroupTxt.Text = dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                break;
                            case "externalid":
                                lblExternalIdTxt.Text = dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                break;
                            case "companyname":
                                lblCustomernameActTxt.Text = dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                break;
                            case "email":
                                if (dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString() != "")
                                {
                                    hlEmailAct.NavigateUrl = "mailto:" + dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                    hlEmailAct.Text = dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                }
                                else
                                {
                                    hlEmailAct.NavigateUrl = "";
                                    hlEmailAct.Text = "";
                                }
                                break;
                            case "idcustomerinfo":
                                sIdCustomerInfo = dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                break;
                            case "idwasrequest":
                                // The Delete link and image are shown only when no request is
                                // joined through tblHistory, matching the NOT EXISTS rule used by
                                // DeleteKey.
                                if (string.IsNullOrEmpty(dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString()))
                                {
                                    lbDelete.Style.Remove("display");
                                    imgDelete.Style.Remove("display");
                                }
                                else
                                {
                                    lbDelete.Style.Add("display", "none");
                                    imgDelete.Style.Add("display", "none");
                                }
                                break;
                            case "reseller":
                                tbReseller.Text = dataset.Tables[0].Rows[0].ItemArray.GetValue(index).ToString();
                                break;
                        }
                    }
                    #endregion //fill things

                    #region set the link for the customer related to the activation
                    // A linked customer is shown as a hyperlink and the plain label is hidden;
                    // without a link the label stays visible and the hyperlink is hidden.
                    if (!String.IsNullOrEmpty(sIdCustomerInfo))
                    {
                        hlCustomernameAct.Text = lblCustomernameActTxt.Text;
                        // The host page's type name decides the return target: pages containing
                        // "editactivationrequest" pass the request id with origin=er, pages
                        // containing "editkey" pass the activation id with origin=ek, and any
                        // other page links with PI=0 and no origin.
                        if ((this.Parent.Page.ToString().ToLower()).IndexOf("editactivationrequest") != -1)
                        {
                            hlCustomernameAct.NavigateUrl = "../ManageCustomer.aspx?MKWebRF_idCustomerInfo=" + sIdCustomerInfo + "&origin=er&originId=" + idWASRequest + "&PI=" + PageCount;
                        }
                        else if ((this.Parent.Page.ToString().ToLower()).IndexOf("editkey") != -1)
                        {
                            hlCustomernameAct.NavigateUrl = "../ManageCustomer.aspx?MKWebRF_idCustomerInfo=" + sIdCustomerInfo + "&origin=ek&originId=" + idWASActivation + "&PI=" + PageCount;
                        }
                        else
                        {
                            hlCustomernameAct.NavigateUrl = "../ManageCustomer.aspx?MKWebRF_idCustomerInfo=" + sIdCustomerInfo + "&PI=0";
                        }
                        lblCustomernameActTxt.Style.Add("display", "none");
                        hlCustomernameAct.Style.Remove("display");
                    }
                    else
                    {
                        lblCustomernameActTxt.Style.Remove("display");
                        hlCustomernameAct.Style.Add("display", "none");
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                // Only logged; the user sees no error text and the controls keep whatever was
                // filled before the failure.
                log.Error("Error while filling TextBoxes: ", e);
            }
            finally
            {
                if (sqlConn != null) { sqlConn.Close(); }
            }
        }

        #endregion //Methods

        #region Events

        protected void Page_Load(object sender, EventArgs e)
        {
            // Registers this control type with AjaxPro so that PrepareLookup and GetLookupResult
            // can be called from the browser.
            Utility.RegisterTypeForAjax(typeof(LPWASEditKey), this.Page);

            // Read on every request and used by most methods without a null check, so the session
            // must already hold an LPWebFrontend object.
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

            ErrorText = "";
            log.Info("EditKey.ascx");

            // Created once per session and then reused from Session["dbp"].
            dbp = Session["dbp"] as PelteLin.NET.SJDBProperty;
            if (dbp == null)
            {
                dbp = new PelteLin.NET.SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                Session["dbp"] = dbp;
            }

            // First request: Mode decides the layout, then labels and field values are loaded; on
            // postbacks the fields keep the values posted back by the browser.
            if (!IsPostBack)
            {
                // Key mode shows the project/module row and the key row, so the spanning cell
                // covers 11 rows; other modes hide both rows and the span drops to 9.
                if (iMode == Key_Mode)
                {
                    trPM.Style.Clear();
                    trK.Style.Clear();
                    tdRS.RowSpan = 11;
                }
                else //activation mode: the keytype is known while requesting it!
                {
                    trPM.Style.Add("display", "none");
                    trK.Style.Add("display", "none");
                    tdRS.RowSpan = 9;
                }

                FillLabels();
                FillTextBoxes();
            }

            else if (iReqCount == 0) //AJAX - CustomerLookup
            {
                // Incremented before processing so that this lookup result is handled at most once
                // in the same request.
                iReqCount++;

                // A non-empty value means the AJAX customer lookup has chosen a customer: old
                // links are removed, the new one is saved, and the form is reloaded to show it.
                if (hfCustomerResult.Value != "")
                {
                    if (ClearCustomer())
                    {
                        if (SaveCustomer())
                        {
                            FillTextBoxes();
                        }
                        else
                        {
                            ErrorText = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
                        }
                    }
                    else
                    {
                        ErrorText = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "save.failed");
                    }
                    // Cleared in every case so that a later postback does not apply the same
                    // customer again.
                    hfCustomerResult.Value = "";
                }
            }
        }

        protected void lbSave_Click(object sender, EventArgs e)
        {
            log.Debug("EditActs.Save called");
            Save();
        }

        protected void lbCancel_Click(object sender, EventArgs e)
        {
            log.Debug("EditActs.Cancel called");
            // Writes nothing; returns to the grid matching the mode, keeping the same page index.
            if (iMode == Key_Mode)
            {
                this.Server.Transfer("ManageActivations.aspx?showgrid=activations&PI=" + sPageCount);
            }
            else
            {
                this.Server.Transfer("ManageActivations.aspx?showgrid=requests&PI=" + sPageCount);
            }
        }

        protected void imgbtnClearCustomer_Click(object sender, ImageClickEventArgs e)
        {
            // Clears the displayed customer and any pending lookup result before deleting the
            // links in the database.
            lblCustomernameActTxt.Text = "";
            hlCustomernameAct.Text = "";
            hlCustomernameAct.NavigateUrl = "";
            hfCustomerResult.Value = "";

            // Only the failure is reported; on success the cleared controls stay as they are until
            // the next full load.
            if (!ClearCustomer())
            {
                ErrorText = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "unexpected.error");
            }
        }

        /// <summary>
        /// delete the current activation/key if and only if it is not linked to a request
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lbDelete_Click(object sender, EventArgs e)
        {
            log.Debug("EditActs.Delete called");
            // On success the Cancel handler is reused to return to the list that matches the mode.
            if (DeleteKey()) this.lbCancel_Click(sender, e);
            else
            {
                // Shown when the key was not deleted, whether because a request uses it or because
                // of an exception.
                lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 414);
                lblError.Visible = true;
            }
        }

        #endregion //Events

        #region AJAX - CustomerLookup

        [AjaxPro.AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public void PrepareLookup(string field)
        {
            // Called from the browser through AjaxPro; forwards the field with the current session
            // and the constant 1 to the lookup control clLookup.
            clLookup.PrepareLookup(field, HttpContext.Current.Session, 1);
        }

        /// <summary>
        /// Receives the lookup result
        /// </summary>
        /// <param name="field">The data gathered</param>
        /// <returns>Returns the query results as is.</returns>
        [AjaxPro.AjaxMethod(HttpSessionStateRequirement.Read)]
        public string GetLookupResult(string field)
        {
            // The field argument is not used; the result is read from the current session, which
            // this method only reads.
            return LPWebFrontend.HandleCustomerLookupResult(HttpContext.Current.Session);
        }

        #endregion //AJAX - CustomerLookup
    }
}
