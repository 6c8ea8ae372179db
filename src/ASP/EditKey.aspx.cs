/*
 * Shows, for one activation id taken from the query string, four paged and sortable grids: open
 * check or deactivate requests, all requests, history entries and linked licence value sets.
 * Page_Load reads the logged-in frontend object and a database helper from session and checks the
 * ViewAndModify right. It keeps the id in a hidden field, then InitAttributes builds the SQL
 * strings from that id, and FillGrids queries and binds every grid. Each paging or sorting handler
 * calls FillGrids again with all four page indexes. This relies on Page_Load having rebuilt the
 * SQL strings earlier in the same request. Per-grid sort expressions live in ViewState.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Profile;
using System.Web.Caching;
using System.Web.Security;
using log4net;
using System.Reflection;

using BrimeVik;

namespace ASP
{
    /// <summary>
    /// code behind to show all Licence keys for a project and give the posibility to check them or to deactivate them
    /// </summary>
    public partial class EditKey : System.Web.UI.Page
    {
        /// <summary>
        /// Query text for the check/deactivate grid, built by InitAttributes; it and the next two
        /// strings stay null until InitAttributes runs, so FillGrids must come after it in every
        /// request.
        /// </summary>
        private string sCheckDeactSQL;
        private string sHistorySQL;
        private string sLicensesSQL;
        /// <summary>
        /// Taken from session in Page_Load; supplies the user's grid row count, the language for
        /// captions, prebuilt request fields and SQL, and the sort/search helper.
        /// </summary>
        private LPWASInterface.LPWebFrontend lpwebfrontend;
        /// <summary>
        /// One connection shared by all four adapters in FillGrids; SqlDataAdapter.Fill opens a
        /// closed connection itself and closes it again after filling.
        /// </summary>
        private SqlConnection sqlConn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
        private SqlDataAdapter sqlData;
        private GridViewFrame gvfRequests;
        private DataTable dtRequests;
        private GridViewFrame gvfCheckDeact;
        private DataTable dtCheckDeact;
        private GridViewFrame gvfHistory;
        private DataTable dtHistory;
        private GridViewFrame gvfLicense;
        private DataTable dtLicense;
        /// <summary>
        /// Set in Page_Load from session, or created and stored there, before any FillGrids call;
        /// FillGrids uses it only for the Modified/ModifiedBy update.
        /// </summary>
        private PelteLin.NET.SJDBProperty dbp;
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// activation id of the hidden field as a number, so it can safely be used in SQL
        /// </summary>
        private string SafeIdWASActivation
        {
            // Reads the hidden field on every access, so callers get the id as it stands at that
            // moment; the first load sets the field before InitAttributes reads it.
            get
            {
                int nId;
                // A non-numeric or empty value becomes "0", so the queries then match activation
                // id 0; for example "12abc" gives "0", while "42" gives "42".
                return int.TryParse(hfIdWASActivation.Value, out nId) ? nId.ToString() : "0";
            }
        }

        /// <summary>
        /// deactivate licences by simulate
        /// </summary>
        private void Deaktivate(int Index)
        {
            // Index counts rows of the query below, oldest RequestTime first, so it does not
            // follow the grid's current sort or page; the query has the same filter as the
            // check/deactivate grid.
            try
            {
                String cs = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
                // Uses its own connection, separate from the shared sqlConn, and opens it only for
                // the update transaction.
                SqlConnection cnAS3 = new SqlConnection(cs);
                string sSQL = "SELECT H.idHistory, A.idWASActivation, A.Tries, R.Projectname, R.Customername, R.Hostname, R.LicenceID, R.TheKey, R.Requesttype, R.RequestTime, H.Active FROM tblWASRequest R INNER JOIN tblHistory H ON R.idWASRequest=H.idxWASRequest INNER JOIN tblWASActivation A ON H.idxWASActivation=A.idWASActivation AND A.Keytype=3 AND H.Active=1 AND (R.Requesttype=4 OR R.Requesttype=5) AND A.idWASActivation=" + SafeIdWASActivation + " ORDER BY R.RequestTime ASC";
                SqlDataAdapter sqlData = new SqlDataAdapter(sSQL, cnAS3);
                DataSet dsResult = new DataSet();
                sqlData.Fill(dsResult);

                int nIdWASActivation = 0;
                int nIdHistory = 0;
                int nTries = 0;

                // Looks up three values in row Index by column caption, lowercased so the match
                // ignores case; an Index past the last row throws and is logged by the outer
                // catch, with nothing updated.
                for (int i = 0; i < dsResult.Tables[0].Columns.Count; i++)
                {
                    switch (dsResult.Tables[0].Columns[i].Caption.ToLower())
                    {
                        case "idwasactivation":
                            // Converts through the string form, read as base 10, whatever type the
                            // column has.
                            nIdWASActivation = System.Convert.ToInt32(dsResult.Tables[0].Rows[Index].ItemArray.GetValue(i).ToString(), 10);
                            break;
                        case "idhistory":
                            nIdHistory = System.Convert.ToInt32(dsResult.Tables[0].Rows[Index].ItemArray.GetValue(i).ToString(), 10);
                            break;
                        case "tries":
                            nTries = System.Convert.ToInt32(dsResult.Tables[0].Rows[Index].ItemArray.GetValue(i).ToString(), 10);
                            break;
                    }
                    // Stops scanning columns once all three values have been found as positive
                    // numbers; a zero value keeps the scan going to the last column.
                    if (nIdWASActivation > 0 && nIdHistory > 0 && nTries > 0) { break; }
                }

                // Writes the row's Tries less one, for example 3 becomes 2, and clears Active on
                // the matching history row.
                string sSQLActUpd = "UPDATE tblWASActivation set Tries=" + (nTries - 1) + " WHERE idWASActivation=" + nIdWASActivation;
                string sSQLHistUpd = "UPDATE tblHistory set Active=0 WHERE idHistory=" + nIdHistory;

                cnAS3.Open();
                // Start a local transaction.
                SqlTransaction sqlTran = cnAS3.BeginTransaction();

                // Enlist a command in the current transaction.
                SqlCommand command = cnAS3.CreateCommand();
                // Both updates run in one transaction, so either both are committed or both are
                // rolled back.
                command.Transaction = sqlTran;
                try
                {
                    command.CommandText = sSQLActUpd;
                    command.ExecuteNonQuery();

                    command.CommandText = sSQLHistUpd;
                    command.ExecuteNonQuery();

                    sqlTran.Commit();
                }
                catch (Exception ex1)
                {
                    // The error is logged and the transaction rolled back; nothing is rethrown, so
                    // the caller cannot tell that the deactivation failed.
                    log.Error("Error while deactivating: ", ex1);
                    sqlTran.Rollback();
                }
                finally
                {
                    // Runs after a commit or a rollback alike, so the connection opened above is
                    // always closed.
                    cnAS3.Close();
                }
            }
            catch (System.Exception ex)
            {
                // Catches failures before the transaction starts, such as the query, parsing or a
                // bad Index; they are logged only.
                log.Error("Error in Deactivate: ", ex);
            }
        }
        /// <summary>
        /// setting look and feel attributes of the GridViews
        /// </summary>
        private void InitAttributes()
        {
            log.Debug("EditActs.InitAttributes called");

            string sField = "R.idWASRequest, R.Projectname, R.Customername, R.Hostname, R.LicenceID, R.TheKey, R.Requesttype, R.RequestTime, H.idHistory, H.Active, A.idWASActivation, A.Tries";
            // Check/deactivate rows are active history entries of this activation whose activation
            // has Keytype 3 and whose request has Requesttype 4 or 5, oldest first.
            this.sCheckDeactSQL = "SELECT " + sField + " FROM tblWASRequest R INNER JOIN tblHistory H ON R.idWASRequest=H.idxWASRequest INNER JOIN tblWASActivation A ON H.idxWASActivation=A.idWASActivation AND A.Keytype=3 AND H.Active=1 AND (R.Requesttype=4 OR R.Requesttype=5) AND A.idWASActivation = " + SafeIdWASActivation + " ORDER BY R.RequestTime ASC";
            sField = "H.*, R.RequestType, R.RequestTime, R.IPAddress, R.Result AS tblWASRequest_Result";
            // History of this activation with request details; the request's Result is renamed
            // tblWASRequest_Result, so it stays apart from any Result column that H.* brings.
            this.sHistorySQL = "SELECT " + sField + " FROM tblHistory H INNER JOIN tblWASRequest R ON R.idWASRequest = H.idxWASRequest AND H.idxWASActivation = " + SafeIdWASActivation + " ORDER BY R.RequestTime ASC";
            sField = "LVS.*, LVSA.idxWASActivation";
            // Licence value sets joined to this activation through tblLVSActivation, in order of
            // creation.
            this.sLicensesSQL = "SELECT " + sField + " FROM tblLicValueSet LVS INNER JOIN tblLVSActivation LVSA ON LVSA.idxLicValueSet = LVS.idLicValueSet AND LVSA.idxWASActivation = " + SafeIdWASActivation + " ORDER BY LVS.Created ASC";
        }
        /// <summary>
        /// filling GridViews
        /// </summary>
        private void FillGrids(int pageIndexReq, int pageIndexCD, int pageIndexH, int pageIndexL, string sortExpressionReq, string sortExpressionCD, string sortExpressionH, string sortExpressionL)
        {
            // Rebuilds all four grids in a fixed order. Each one gets a new GridViewFrame wrapper,
            // a page size, CSS classes, DataField definitions, a query with the sort worked in, a
            // filled DataTable and a DataBind. Each grid takes its own page index and sort
            // expression.
            log.Debug("EditActs.FillGrids called");

            //Check or Deactivate
            this.gvfCheckDeact = new GridViewFrame(gvCheckDeactivate);
            this.gvfCheckDeact.Grid.AllowPaging = true;
            // A GridRowCount of zero or less falls back to 25 rows per page; for example 0 gives
            // 25 and 40 gives 40.
            if (this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)
            { this.gvfCheckDeact.Grid.PageSize = this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger; }
            else
            { this.gvfCheckDeact.Grid.PageSize = 25; }
            this.gvfCheckDeact.Grid.EditRowStyle.CssClass = "Basic_EditItem";
            this.gvfCheckDeact.Grid.RowStyle.CssClass = "Basic_Item";
            this.gvfCheckDeact.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
            this.gvfCheckDeact.Grid.HeaderStyle.CssClass = "Basic_Header";
            this.gvfCheckDeact.Grid.FooterStyle.CssClass = "Basic_Footer";
            this.gvfCheckDeact.Grid.PagerStyle.CssClass = "Basic_Pager";

            // Captions below come from the language table by text id, in the frontend's language;
            // the short tag comments beside them are the file's own.
            DataField dtfldCD = new DataField("idWASRequest", "idWASRequest", (int)DataField.eTypes.TextField, TypeCode.Int32, false, false);
            this.gvfCheckDeact.DataFields.Add(dtfldCD);

            dtfldCD = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 85)/*pr*/, "Projectname", (int)DataField.eTypes.TextField, TypeCode.String);
            this.gvfCheckDeact.DataFields.Add(dtfldCD);
            dtfldCD = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 38)/*cu*/, "Customername", (int)DataField.eTypes.TextField, TypeCode.String);
            this.gvfCheckDeact.DataFields.Add(dtfldCD);
            dtfldCD = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 65)/*hn*/, "Hostname", (int)DataField.eTypes.TextField, TypeCode.String);
            this.gvfCheckDeact.DataFields.Add(dtfldCD);
            dtfldCD = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 44)/*id*/, "LicenceID", (int)DataField.eTypes.TextField, TypeCode.String);
            this.gvfCheckDeact.DataFields.Add(dtfldCD);
            dtfldCD = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 39)/*ke*/, "TheKey", (int)DataField.eTypes.TextField, TypeCode.String);
            this.gvfCheckDeact.DataFields.Add(dtfldCD);
            dtfldCD = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 68)/*rt*/, "Requesttype", (int)DataField.eTypes.TextField, TypeCode.String);
            this.gvfCheckDeact.DataFields.Add(dtfldCD);
            dtfldCD = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 100)/*rt*/, "RequestTime", (int)DataField.eTypes.TextField, TypeCode.String);
            this.gvfCheckDeact.DataFields.Add(dtfldCD);
            dtfldCD = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 105)/*rt*/, "Active", (int)DataField.eTypes.TextField, TypeCode.String);
            this.gvfCheckDeact.DataFields.Add(dtfldCD);
            // Passes an empty search, this grid's sort and a flag that is true only when the
            // requested page differs from the grid's current PageIndex. For example, a grid on
            // page 2 asked for page 3 gives true.
            this.sqlData = new SqlDataAdapter(lpwebfrontend.IntegrateSearchNSortInSQL(this.sCheckDeactSQL, "", sortExpressionCD, !(pageIndexCD == this.gvCheckDeactivate.PageIndex)), this.sqlConn);
            this.dtCheckDeact = new DataTable();
            this.sqlData.Fill(this.dtCheckDeact);
            this.gvfCheckDeact.Grid.DataSource = this.dtCheckDeact;
            this.gvfCheckDeact.GenerateColumns();
            // The page index is set after the columns are generated and before DataBind below, so
            // the requested page is the one bound.
            this.gvfCheckDeact.Grid.PageIndex = pageIndexCD;

            // The status shows the total row count over all pages; with no rows the whole table
            // row is hidden and the label is not updated.
            if (dtCheckDeact.Rows.Count > 0)
            {
                LabelStatusCD.Text = dtCheckDeact.Rows.Count + " " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 186)/*requests found*/;
                TRCheckDeactGrid.Visible = true;
            }
            else
            {
                TRCheckDeactGrid.Visible = false;
            }

            gvfCheckDeact.Grid.DataBind();

            //Requests
            this.gvfRequests = new GridViewFrame(gvRequests);
            this.gvfRequests.Grid.AllowPaging = true;
            if (this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)
            { this.gvfRequests.Grid.PageSize = this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger; }
            else
            { this.gvfRequests.Grid.PageSize = 25; }
            this.gvfRequests.Grid.EditRowStyle.CssClass = "Basic_EditItem";
            this.gvfRequests.Grid.RowStyle.CssClass = "Basic_Item";
            this.gvfRequests.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
            this.gvfRequests.Grid.HeaderStyle.CssClass = "Basic_Header";
            this.gvfRequests.Grid.FooterStyle.CssClass = "Basic_Footer";
            this.gvfRequests.Grid.PagerStyle.CssClass = "Basic_Pager";

            // Request columns come from the frontend's preset list instead of being defined here.
            this.gvfRequests.DataFields = lpwebfrontend.RequestFieldsDetail;

            string cmd = this.lpwebfrontend.IntegrateSearchNSortInSQL(lpwebfrontend.RequestsSQL4EditAct(SafeIdWASActivation), "", sortExpressionReq, !(pageIndexReq == gvRequests.PageIndex));
            this.sqlData = new SqlDataAdapter(cmd, this.sqlConn);
            this.dtRequests = new DataTable();
            this.sqlData.Fill(this.dtRequests);
            // Adds an image column to the filled table; it is told the page index and page size of
            // this grid.
            this.lpwebfrontend.AddImageColumn(this.dtRequests, pageIndexReq, this.gvfRequests.Grid.PageSize);

            this.gvfRequests.Grid.DataSource = this.dtRequests;
            this.gvfRequests.GenerateColumns();
            this.gvfRequests.Grid.PageIndex = pageIndexReq;

            if (dtRequests.Rows.Count > 0)
            {
                LabelStatusRequests.Text = dtRequests.Rows.Count + " " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 73)/*requests found*/;
                TRRequestGrid.Visible = true;
            }
            else
            {
                TRRequestGrid.Visible = false;
            }

            gvfRequests.Grid.DataBind();


            // Only when requests exist, and only while Modified is null, Modified and ModifiedBy
            // take Created and CreatedBy of the newest linked request. For example, with requests
            // created at t1 and then t2, Modified becomes t2 once, and later loads leave it as is.
            if (dtRequests.Rows.Count > 0)
            {
                cmd = "update tblWASActivation set Modified = ( select max(R.Created) from tblWASRequest R inner join tblHistory H on R.idWASRequest = H.idxWASRequest inner join tblWASActivation A on H.idxWASActivation = A.idWASActivation where A.idWASActivation = " + SafeIdWASActivation + "), ModifiedBy = ( select R.CreatedBy from tblWASRequest R inner join tblHistory H on R.idWASRequest = H.idxWASRequest inner join tblWASActivation A on H.idxWASActivation = A.idWASActivation where A.idWASActivation = " + SafeIdWASActivation + " and R.Created = ( select max(R.Created) from tblWASRequest R inner join tblHistory H on R.idWASRequest = H.idxWASRequest inner join tblWASActivation A on H.idxWASActivation = A.idWASActivation where A.idWASActivation = " + SafeIdWASActivation + ")) where Modified is null and idWASActivation = " + SafeIdWASActivation;
                // execQuery reports failure through its return value; the failure is only logged
                // and the remaining grids are still filled.
                if (!this.dbp.execQuery(cmd))
                {
                    log.Error("Error while updating Modified in tblWASActivation!");
                }
            }

            //History
            this.gvfHistory = new GridViewFrame(gvHistory);
            this.gvfHistory.Grid.AllowPaging = true;
            if (this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)
            { this.gvfHistory.Grid.PageSize = this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger; }
            else
            { this.gvfHistory.Grid.PageSize = 25; }
            this.gvfHistory.Grid.EditRowStyle.CssClass = "Basic_EditItem";
            this.gvfHistory.Grid.RowStyle.CssClass = "Basic_Item";
            this.gvfHistory.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
            this.gvfHistory.Grid.HeaderStyle.CssClass = "Basic_Header";
            this.gvfHistory.Grid.FooterStyle.CssClass = "Basic_Footer";
            this.gvfHistory.Grid.PagerStyle.CssClass = "Basic_Pager";

            DataField dtfld = new DataField("idHistory", "idHistory", (int)DataField.eTypes.TextField, TypeCode.Int32, false, true);
            this.gvfHistory.DataFields.Add(dtfld);

            dtfld = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 100)/*rt*/, "RequestTime", (int)DataField.eTypes.TextField, TypeCode.String);
            // ManipulationData attaches one of the frontend's value formatters to a field, here
            // for dates, request types and history results.
            dtfld.ManipulationData = this.lpwebfrontend.DataManipulation.DateTime;
            this.gvfHistory.DataFields.Add(dtfld);
            dtfld = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 68)/*rt*/, "Requesttype", (int)DataField.eTypes.TextField, TypeCode.String);
            dtfld.ManipulationData = this.lpwebfrontend.DataManipulation.RequestType;
            this.gvfHistory.DataFields.Add(dtfld);
            // Built with an image folder path and the YesNo manipulation, in place of a field type
            // as used in the other fields.
            dtfld = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 105)/*rt*/, "Active", "pagecontent/img/grid_column/", this.lpwebfrontend.DataManipulation.YesNo);
            this.gvfHistory.DataFields.Add(dtfld);
            // IPAddress shows as a link to LicenseView.aspx.
            dtfld = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 47)/*IpA*/, "IPAddress", (int)DataField.eTypes.Link, TypeCode.String, true, false, "", "LicenseView.aspx", false);
            this.gvfHistory.DataFields.Add(dtfld);
            dtfld = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 71)/*Try*/, "Try", (int)DataField.eTypes.TextField, TypeCode.String);
            this.gvfHistory.DataFields.Add(dtfld);
            dtfld = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 69)/*res*/, "Result", (int)DataField.eTypes.TextField, TypeCode.String);
            dtfld.ManipulationData = this.lpwebfrontend.DataManipulation.HistoryResult;
            this.gvfHistory.DataFields.Add(dtfld);
            dtfld = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 71)/*Try*/, "NextCheckLicence", (int)DataField.eTypes.TextField, TypeCode.String);
            this.gvfHistory.DataFields.Add(dtfld);
            this.sqlData = new SqlDataAdapter(lpwebfrontend.IntegrateSearchNSortInSQL(this.sHistorySQL, "", sortExpressionH, !(pageIndexH == this.gvHistory.PageIndex)), this.sqlConn);
            this.dtHistory = new DataTable();
            this.sqlData.Fill(this.dtHistory);
            this.gvfHistory.Grid.DataSource = this.dtHistory;
            this.gvfHistory.GenerateColumns();
            this.gvfHistory.Grid.PageIndex = pageIndexH;

            // With no history rows the table row is hidden; a non-empty result sets only the
            // label, not Visible.
            if (dtHistory.Rows.Count > 0)
            {
                lblStatusHistories.Text = dtHistory.Rows.Count + " " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 112)/*Histr found*/;
            }
            else
            {
                TRHistoryGrid.Visible = false;
            }

            gvfHistory.Grid.DataBind();

            //Licences
            this.gvfLicense = new GridViewFrame(gvLicenses);
            this.gvfLicense.Grid.AllowPaging = true;
            if (this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)
            { this.gvfLicense.Grid.PageSize = this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger; }
            else
            { this.gvfLicense.Grid.PageSize = 25; }
            this.gvfLicense.Grid.EditRowStyle.CssClass = "Basic_EditItem";
            this.gvfLicense.Grid.RowStyle.CssClass = "Basic_Item";
            this.gvfLicense.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
            this.gvfLicense.Grid.HeaderStyle.CssClass = "Basic_Header";
            this.gvfLicense.Grid.FooterStyle.CssClass = "Basic_Footer";
            this.gvfLicense.Grid.PagerStyle.CssClass = "Basic_Pager";

            // Licence fields start with the id field, then the set name as a link to
            // LicenseView.aspx and the creation date formatted as a date.
            dtfld = new DataField("idLicValueSet", "idLicValueSet", (int)DataField.eTypes.TextField, TypeCode.Int32, false, true); 
            this.gvfLicense.DataFields.Add(dtfld);
            dtfld = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 400)/*liN*/, "LVSName", (int)DataField.eTypes.Link, TypeCode.String, true, false, "", "LicenseView.aspx", false);
            this.gvfLicense.DataFields.Add(dtfld);
            dtfld = new DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 89)/*cr*/, "Created", (int)DataField.eTypes.TextField, TypeCode.String);
            dtfld.ManipulationData = this.lpwebfrontend.DataManipulation.DateTime;
            this.gvfLicense.DataFields.Add(dtfld);
            this.sqlData = new SqlDataAdapter(lpwebfrontend.IntegrateSearchNSortInSQL(this.sLicensesSQL, "", sortExpressionL, !(pageIndexL == this.gvLicenses.PageIndex)), this.sqlConn);
            this.dtLicense = new DataTable();
            this.sqlData.Fill(this.dtLicense);
            this.gvfLicense.Grid.DataSource = this.dtLicense;
            this.gvfLicense.GenerateColumns();
            this.gvfLicense.Grid.PageIndex = pageIndexL;

            // Shows the number of value sets found, or hides the licence table row when there are
            // none.
            if (dtLicense.Rows.Count > 0)
            {
                lblStatusLicences.Text = dtLicense.Rows.Count + " " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 369)/*value sets found*/;
                TRLicensesGrid.Visible = true;
            }
            else
            {
                TRLicensesGrid.Visible = false;
            }

            gvfLicense.Grid.DataBind();
        }
        /// <summary>
        /// setting the labels in another language.
        /// </summary>
        private void FillLabels()
        {
            // Sets only the page header caption, in the frontend's language.
            log.Debug("EditActs.FillLabels called");

            lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 123)/*Key-Edit*/;
        }
        
        /// <summary>
        /// check if user is loggedin, check access rights. fills the gridviews
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The frontend object must already be in session; if it or the Username entry is
            // missing, a null reference in the try below sends the user to the login page.
            lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];
            bool bAccept = true;
            //Rechte pruefen
            try
            {
                // An empty user name sends the user to the login page; Server.Transfer ends the
                // request by throwing ThreadAbortException.
                if (Session["Username"].ToString() == "")
                { Server.Transfer("Login.aspx?timeout=true"); }
                else
                {
                    // Users without the ViewAndModify right are turned away below with access
                    // denied.
                    if (!lpwebfrontend.userloggedin.getFieldByName("ViewAndModify").AsBoolean)
                    {
                        bAccept = false;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Rethrown so the general catch below does not treat the abort from
                // Server.Transfer as an error and transfer a second time.
                throw;
            }
            catch (System.Exception ex1)
            {
                // Any other failure while checking the session, such as a null session entry, also
                // goes to the login page.
                Server.Transfer("Login.aspx?timeout=true");
            }

            log.Info("EditKey.aspx");

            if (bAccept)
            {
                Master.Theme = 1;
                // The helper is created once per session from the AS3 connection string and reused
                // on later requests.
                this.dbp = Session["dbp"] as PelteLin.NET.SJDBProperty;
                if (this.dbp == null)
                {
                    this.dbp = new PelteLin.NET.SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                    Session["dbp"] = this.dbp;
                }
                // On the first load the page reads its parameters and fills every grid. On a
                // postback only the SQL strings are rebuilt, so the paging and sorting handlers,
                // which run after Page_Load, find them ready.
                if (!IsPostBack)
                {
                    this.gvRequests.AllowPaging = true;
                    if (this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)
                    { this.gvRequests.PageSize = this.lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger; }
                    else
                    { this.gvRequests.PageSize = 25; }
                    this.gvCheckDeactivate.AllowPaging = true;
                    // The check/deactivate grid takes the same page size as the requests grid;
                    // FillGrids sets the page sizes again on its wrappers.
                    this.gvCheckDeactivate.PageSize = this.gvRequests.PageSize;

                    //get from params
                    hfIdWASActivation.Value = Request.Params["MKWebRF_idWASActivation"].ToString();
                    // PI is optional; without it hfPageCount keeps its earlier value.
                    if (Request.Params["PI"] != null)
                    { hfPageCount.Value = Request.Params["PI"].ToString(); }

                    // Order matters: InitAttributes builds the SQL from the hidden field just set,
                    // and FillGrids needs both those strings and the labels.
                    this.InitAttributes();
                    this.FillLabels();
                    this.FillGrids(0, 0, 0, 0, "", "", "", "");  //Fill the Grids
                }
                else
                { this.InitAttributes(); }
                //standard user control EditKeyControl
                ekcObject.idWASActivation = hfIdWASActivation.Value;
                // On every accepted request, the edit-key control gets the activation id set just
                // above, the page count from the hidden field and the Key_Mode setting.
                ekcObject.PageCount = hfPageCount.Value;
                ekcObject.Mode = LPWASInterface.LPWASEditKey.Key_Mode;
            }
            else
            {
                log.Debug("Access Denied!");
                // Server.Transfer ends this request, so nothing after it runs.
                Server.Transfer("Tools.aspx?access=denied");
            }
        }//Page_Load

        /// <summary>
        /// Runs after Page_Load, so the SQL strings and the database helper are already set up for
        /// FillGrids.
        /// </summary>
        protected void gvRequests_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The other grids keep their current pages. The paged grid keeps its last sort, the
            // other grids' sort expressions are passed empty.
            this.FillGrids(e.NewPageIndex, this.gvCheckDeactivate.PageIndex, this.gvHistory.PageIndex, this.gvLicenses.PageIndex, ViewState["SortRequests"] as string ?? "", "", "", "");
        }

        /// <summary>
        /// Moves only the check/deactivate grid to the new page, reusing its stored sort; the other
        /// grids keep their page indexes.
        /// </summary>
        protected void gvCheckDeactivate_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            this.FillGrids(this.gvRequests.PageIndex, e.NewPageIndex, this.gvHistory.PageIndex, this.gvLicenses.PageIndex, "", ViewState["SortCheckDeactivate"] as string ?? "", "", "");
        }
        /// <summary>
        /// Moves only the history grid to the new page, reusing its stored sort.
        /// </summary>
        protected void gvHistory_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            this.FillGrids(this.gvRequests.PageIndex, this.gvCheckDeactivate.PageIndex, e.NewPageIndex, this.gvLicenses.PageIndex, "", "", ViewState["SortHistory"] as string ?? "", "");
        }
        /// <summary>
        /// Moves only the licence grid to the new page, reusing its stored sort.
        /// </summary>
        protected void gvLicenses_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            this.FillGrids(this.gvRequests.PageIndex, this.gvCheckDeactivate.PageIndex, this.gvHistory.PageIndex, e.NewPageIndex, "", "", "", ViewState["SortLicenses"] as string ?? "");
        }

        /// <summary>
        /// Stores the sort in ViewState so later paging of this grid reuses it, and sends this grid
        /// back to page 0. The other grids are queried with an empty sort. For example, after
        /// sorting on page 3, the grid shows page 0 sorted, and a later page click passes the same
        /// expression.
        /// </summary>
        protected void gvRequests_Sorting(object sender, GridViewSortEventArgs e)
        {
            ViewState["SortRequests"] = e.SortExpression;
            this.FillGrids(0, this.gvCheckDeactivate.PageIndex, this.gvHistory.PageIndex, this.gvLicenses.PageIndex, e.SortExpression, "", "", "");
        }
        /// <summary>
        /// Same as the requests sort, for the check/deactivate grid.
        /// </summary>
        protected void gvCheckDeactivate_Sorting(object sender, GridViewSortEventArgs e)
        {
            ViewState["SortCheckDeactivate"] = e.SortExpression;
            this.FillGrids(this.gvRequests.PageIndex, 0, this.gvHistory.PageIndex, this.gvLicenses.PageIndex, "", e.SortExpression, "", "");
        }
        /// <summary>
        /// Same as the requests sort, for the history grid.
        /// </summary>
        protected void gvHistory_Sorting(object sender, GridViewSortEventArgs e)
        {
            ViewState["SortHistory"] = e.SortExpression;
            this.FillGrids(this.gvRequests.PageIndex, this.gvCheckDeactivate.PageIndex, 0, this.gvLicenses.PageIndex, "", "", e.SortExpression, "");
        }
        /// <summary>
        /// Same as the requests sort, for the licence grid.
        /// </summary>
        protected void gvLicenses_Sorting(object sender, GridViewSortEventArgs e)
        {
            ViewState["SortLicenses"] = e.SortExpression;
            this.FillGrids(this.gvRequests.PageIndex, this.gvCheckDeactivate.PageIndex, this.gvHistory.PageIndex, 0, "", "", "", e.SortExpression);
        }

        /// <summary>
        /// Opens the licence view with the raw hidden field value as id; Response.Redirect ends the
        /// current response.
        /// </summary>
        protected void lbLicenseInfo_Click(object sender, EventArgs e)
        {
            Response.Redirect("LicenseView.aspx?id=" + hfIdWASActivation.Value);
        }
    }
}
