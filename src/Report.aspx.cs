/*
 * Builds and shows one of several activation, request, customer-address and license-file reports
 * in a paged, sortable grid, and can export the current result as a spreadsheet. Page_Load reads
 * the session's LPWebFrontend object and checks the user's report right. It then builds the
 * per-user SQL texts with InitAttributes and, on first load, picks the report from the
 * "openreport" query parameter and calls DoSearch. DoSearch must call Search before FillGrid.
 * Search turns the date boxes, the field/condition/value filter, the project, customer name and
 * entry key into one SQL fragment in sSearchCondition. FillGrid merges that fragment and the sort
 * expression into the chosen SQL through lpwebfrontend, fills a DataTable and binds it. State
 * carried between requests lives in the session object (iReport, ReportCollection, export SQL and
 * fields), the hidden report ID field and ViewState's sort expression; every other field is
 * rebuilt on each request.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using AjaxPro;

public partial class Report : System.Web.UI.Page, IRequiresSessionState
{
    /// <summary>
    /// Report codes, stored in lpwebfrontend.iReport so the choice survives postbacks; they select
    /// the SQL text, the grid field list and the connector that prepareSearchCondition writes
    /// first. Search also compares lpwebfrontend.iViewAndModify against them. Zero means no report
    /// is open, and DoSearch and FillLabels then leave the grid header untouched.
    /// </summary>
    const int REPORT_NO = 0;    //no report opened
    const int REPORT_ACTIVATIONS = 1;
    const int REPORT_ADRESS_LIST = 2;
    const int REPORT_ERRONEOUS_ACTIVATIONS = 3;
    const int REPORT_LOCKED_LICENCES = 4;
    const int REPORT_LICENCE_VERIFICATION_CHECKS = 5;
    const int REPORT_MOVED_LICENCES = 6;
    const int REPORT_SUCCESSFUL_ACTIVATIONS = 7;
    const int REPORT_REQUESTS = 8;
    const int REPORT_ERRONEOUS_REQUESTS = 9;
    const int REPORT_SUCCESSFUL_REQUESTS = 10;
    const int REPORT_REACTIVATIONS = 11;
    const int REPORT_REUSED_ACTIVATIONS = 12;
    const int REPORT_LICENSE_FILES = 13;

    /// <summary>
    /// Built per page instance from the "AS3" connection string and handed to each SqlDataAdapter;
    /// the adapter's Fill opens the connection if it is closed and closes it again afterwards.
    /// </summary>
    private System.Data.SqlClient.SqlConnection sqlConn = new System.Data.SqlClient.SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
    /// <summary>
    /// SQL fragment built by Search. It is either empty or starts with the " AND " or " WHERE "
    /// connector chosen by prepareSearchCondition, followed by clauses joined with " AND ". It is
    /// rebuilt on every request because page fields do not outlive the request.
    /// </summary>
    private string sSearchCondition;
    /// <summary>
    /// Readable text for the date range, built by Search from the start and end date boxes with
    /// localized captions.
    /// </summary>
    private string sStatus;
    /// <summary>
    /// SQL texts for each report, assigned by InitAttributes on every request; admins get
    /// unrestricted versions, other users versions joined to their own projects.
    /// </summary>
    private string sActivationsSQL;
    private string sRequestsSQL;
    private string sErroneousActivationsSQL;
    private string sErroneousRequestsSQL;
    private string sSuccessfulActivationsSQL;
    private string sSuccessfulRequestsSQL;
    private string sMovedLicencesSQL;
    private string sLicenceVerificationChecksSQL;
    private string sAddressListSQL;
    private string sLockedLicencesSQL;
    private string sReusedKeysSQL;
    private string sReactivationsSQL;


    /// <summary>
    /// Session-held front-end object taken from Session["LPWebFrontend"]. It carries the logged-in
    /// user, language, selected report code, report collection and the SQL and fields kept for
    /// export.
    /// </summary>
    private LPWASInterface.LPWebFrontend lpwebfrontend;
    private System.Data.SqlClient.SqlDataAdapter sqlData;
    /// <summary>
    /// Wrapper around the gvReports grid, created anew by FillGrid; it holds the field list that
    /// drives column generation and the search-field combo.
    /// </summary>
    private BrimeVik.GridViewFrame gvReport;
    private DataTable dtReport;
    /// <summary>
    /// Number of grid builds in this request. FillGrid only works while it is zero, so a second
    /// call in the same request returns without touching the grid; a new page instance per request
    /// starts it at zero again.
    /// </summary>
    private int iReqCount;
    /// <summary>
    /// Row count of the last filled table, which is the total across all pages because paging is
    /// done by the grid over the full table; shown in the grid header.
    /// </summary>
    private int iRecordCount;
    /// <summary>
    /// Report state registered in lpwebfrontend.ReportCollection under its ID; on postbacks it is
    /// found again through the ID kept in hfReportId.
    /// </summary>
    private LPWASInterface.LPWASReportData reportData;
    /// <summary>
    /// Database property object cached in Session["dbp"] and passed to the spreadsheet generator.
    /// </summary>
    private PelteLin.NET.SJDBProperty dbp;
    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// generates a new, unique ID for a new report
    /// </summary>
    /// <returns></returns>
    private string NewReportID()
    {
        string sNewID = "";

        int iPos;
        Random rnd = new Random();
        for (int i = 0; i < 4; ++i)
        {
            iPos = rnd.Next(25);
            sNewID += LPWASInterface.LPWebFrontend.GetLetterByPosition(iPos).ToUpper();
        }
        return sNewID;
    }

    /// <summary>
    /// Order matters: Search sets sSearchCondition, which FillGrid reads. The header shows the
    /// report name and record count only when a report is open.
    /// </summary>
    private void DoSearch()
    {
        Search();
        FillGrid(0, "");
        if (lpwebfrontend.iReport != 0)
            lblGridHeader.Text = reportData.ReportName + " (" + iRecordCount + ")";
    }

    /// <summary>
    /// Logs and hands the work to lpwebfrontend. FillGrid passes whether the requested page index
    /// differs from the grid's current one, so a sort back to page 0 from a later page counts as a
    /// page change.
    /// </summary>
    private string IntegrateSearchNSortInSQL(string sql, string search, string expression, bool pageIndexChanged)
    {
        log.Debug("Report.IntegrateSearchNSortInSQL called");
        return lpwebfrontend.IntegrateSearchNSortInSQL(sql, search, expression, pageIndexChanged);
    }

    /// <summary>
    /// Builds every report's SQL for the current user. The admin branch reads all rows. The other
    /// branch adds inner joins from the project column through tblProject, tblProjectUser and
    /// tblUser to the logged-in username, so only rows of projects linked to that user remain. The
    /// username is embedded as a literal with single quotes doubled. Whether a text already has a
    /// WHERE decides the connector prepareSearchCondition writes first: the request and
    /// address-list texts have none, all others do.
    /// </summary>
    private void InitAttributes()
    {
        // Activation columns plus the linked request and history. RequestTime is converted with
        // SQL Server style 120 (yyyy-mm-dd hh:mi:ss), and H.Result is aliased tblHistory_Result so
        // the grid can tell it apart from R.Result; Search maps a field value with that prefix
        // back to H.Result.
        string sActivationFields = "A.idWASActivation, A.Projectname, A.ModuleID, A.Keytype, A.Entrykey, A.IsLocked, A.Tries, A.MaxTries, A.CheckLicenceDays, A.ExternalGroup, A.ExternalID, A.Created, R.idWASRequest, CONVERT(varchar, R.RequestTime, 120) AS RequestTime, R.Result, H.idHistory, H.Result AS tblHistory_Result, A.Notice, A.Reseller ";
        // Request columns plus the history result (same alias) and the activation's notice and ID,
        // shared by all request-style reports.
        string sRequestFields = "R.idWASRequest, R.Projectname, R.LicenceID, R.eMail, R.TheKey, R.FileVersion, R.FileDate, R.LPVersion, R.OEMName, R.RunNo, R.IPAddress, R.Hostname, R.Created, R.Customername, R.ModuleID, R.RequestTime, R.Requesttype, R.Result, R.Reseller, R.AppVersion, H.Result AS tblHistory_Result, A.Notice, A.idWASActivation, R.CallerType ";

        // The IsAdministrator flag of the logged-in user decides between unrestricted and
        // user-restricted SQL.
        if (lpwebfrontend.userloggedin.getFieldByName("IsAdministrator").AsBoolean)
        {
            // LEFT JOINs keep activations that have no history or request, with RequestTime null.
            // The correlated subquery keeps only the joined row whose request time equals the
            // latest request time of that activation. For example, an activation with requests at
            // 10:00 and 12:00 yields only the 12:00 row, while one with no requests yields a
            // single row with null request columns.
            sActivationsSQL = "SELECT " + sActivationFields + " FROM tblWASActivation A LEFT JOIN tblHistory H ON A.idWASActivation = H.idxWASActivation LEFT JOIN tblWASRequest R ON H.idxWASRequest = R.idWASRequest WHERE (R.RequestTime is null OR R.RequestTime = (SELECT max(R2.RequestTime) FROM tblWASRequest R2 INNER JOIN tblHistory H2 ON R2.idWASRequest = H2.idxWASRequest INNER JOIN tblWASActivation A2 ON H2.idxWASActivation = A2.idWASActivation WHERE A2.idWASActivation=A.idWASActivation)) ORDER BY R.RequestTime DESC";

            // Same latest-request rows, kept only when the request result is non-zero or the
            // history result is above 100; both parts need non-null values, so activations without
            // requests drop out.
            sErroneousActivationsSQL = "SELECT " + sActivationFields + " FROM tblWASActivation A LEFT JOIN tblHistory H ON A.idWASActivation = H.idxWASActivation LEFT JOIN tblWASRequest R ON H.idxWASRequest = R.idWASRequest WHERE (R.RequestTime is null OR R.RequestTime = (SELECT max(R2.RequestTime) FROM tblWASRequest R2 INNER JOIN tblHistory H2 ON R2.idWASRequest = H2.idxWASRequest INNER JOIN tblWASActivation A2 ON H2.idxWASActivation = A2.idWASActivation WHERE A2.idWASActivation=A.idWASActivation)) AND ((R.Result<>0 AND R.Result is not null) OR (H.Result>100 AND H.Result is not null)) ORDER BY R.RequestTime DESC";

            // Latest-request rows with Keytype other than 3, request result exactly 0 and history
            // result below 100. Both results must be non-null, so activations without any request
            // are not listed here.
            sSuccessfulActivationsSQL = "SELECT " + sActivationFields + " FROM tblWASActivation A LEFT JOIN tblHistory H ON A.idWASActivation = H.idxWASActivation LEFT JOIN tblWASRequest R ON H.idxWASRequest = R.idWASRequest WHERE (R.RequestTime is null OR R.RequestTime = (SELECT max(R2.RequestTime) FROM tblWASRequest R2 INNER JOIN tblHistory H2 ON R2.idWASRequest = H2.idxWASRequest INNER JOIN tblWASActivation A2 ON H2.idxWASActivation = A2.idWASActivation WHERE A2.idWASActivation=A.idWASActivation)) AND (A.Keytype<>3 AND (R.Result=0 AND R.Result is not null) AND (H.Result<100 AND H.Result is not null)) ORDER BY R.RequestTime DESC";

            // One row per request/history link; the INNER JOIN drops requests without history,
            // while the LEFT JOIN keeps links whose activation is missing.
            sRequestsSQL = "SELECT " + sRequestFields + " FROM tblWASRequest R INNER JOIN tblHistory H ON R.idWASRequest=H.idxWASRequest LEFT JOIN tblWASActivation A ON H.idxWASActivation=A.idWASActivation ORDER BY R.RequestTime DESC";

            // Error filter as for activations, but over every request rather than only the latest,
            // and only where an activation row exists.
            sErroneousRequestsSQL = "SELECT " + sRequestFields + " FROM tblWASRequest R INNER JOIN tblHistory H ON R.idWASRequest=H.idxWASRequest INNER JOIN tblWASActivation A ON H.idxWASActivation=A.idWASActivation WHERE ((R.Result<>0 AND R.Result is not null) OR (H.Result>100 AND H.Result is not null)) ORDER BY R.RequestTime DESC";

            // Unlike the successful-activations text, a null request or history result counts as
            // success here, so request rows with missing results are included.
            sSuccessfulRequestsSQL = "SELECT " + sRequestFields + " FROM tblWASRequest R INNER JOIN tblHistory H ON R.idWASRequest=H.idxWASRequest INNER JOIN tblWASActivation A ON H.idxWASActivation=A.idWASActivation WHERE (A.Keytype<>3 AND (R.Result=0 OR R.Result is null) AND (H.Result<100 OR H.Result is null)) ORDER BY R.RequestTime DESC";


            // Starts from Keytype 3 activations and lists every linked request of request type 4
            // or 5, one row per history link.
            sMovedLicencesSQL = "SELECT " + sRequestFields + " FROM tblWASActivation A INNER JOIN tblHistory H ON A.idWASActivation=H.idxWASActivation INNER JOIN tblWASRequest R ON H.idxWASRequest=R.idWASRequest WHERE (A.Keytype=3 AND (R.Requesttype=4 OR R.Requesttype=5)) ORDER BY R.RequestTime DESC";

            // The request-type-4 subset of the moved-licences filter.
            sLicenceVerificationChecksSQL = "SELECT " + sRequestFields + " FROM tblWASActivation A INNER JOIN tblHistory H ON A.idWASActivation=H.idxWASActivation INNER JOIN tblWASRequest R ON H.idxWASRequest=R.idWASRequest WHERE (A.Keytype=3 AND Requesttype=4) ORDER BY R.RequestTime DESC";

            // Column list comes from GetTblCustomerInfoFields with alias C; this text is identical
            // in both branches, so the address list is not narrowed to the user's projects.
            sAddressListSQL = "SELECT " + lpwebfrontend.GetTblCustomerInfoFields("C", false) + " FROM tblCustomerInfo C ORDER BY C.CompanyName, C.LastName, C.FirstName";

            // DISTINCT collapses identical joined rows that the history links would otherwise
            // repeat.
            sLockedLicencesSQL = "SELECT DISTINCT " + sRequestFields + " FROM tblWASActivation A INNER JOIN tblHistory H ON A.idWASActivation=H.idxWASActivation INNER JOIN tblWASRequest R ON H.idxWASRequest=R.idWASRequest WHERE A.IsLocked=1 and A.Keytype<>3 ORDER BY R.RequestTime DESC";

            // Successful Keytype 2 requests whose activation ID is in the subquery. The subquery
            // groups successful Keytype 2 activations by the (instcode, code) pair from
            // tblInstCode, keeps pairs seen more than once, and takes the highest activation ID
            // per pair. For example, activations 5, 8 and 9 sharing one pair list only activation
            // 9.
            sReactivationsSQL = "SELECT distinct " + sRequestFields + " FROM tblWASActivation A INNER JOIN tblHistory H ON A.idWASActivation=H.idxWASActivation INNER JOIN tblWASRequest R ON H.idxWASRequest=R.idWASRequest WHERE (A.Keytype=2 AND (R.Result=0 OR R.Result is null) AND (H.Result<100 OR H.Result is null) AND A.idWASActivation IN (SELECT max(A2.idWASActivation) FROM tblInstCode I2 INNER JOIN tblWASRequest R2 ON R2.idWASRequest=I2.idxWASRequest INNER JOIN tblHistory H2 ON R2.idWASRequest=H2.idxWASRequest INNER JOIN tblWASActivation A2 ON H2.idxWASActivation=A2.idWASActivation WHERE (A2.Keytype=2 AND (R2.Result=0 OR R2.Result is null) AND (H2.Result<100 OR H2.Result is null)) GROUP BY I2.instcode, I2.code HAVING count(*)>1)) ORDER BY R.RequestTime DESC";

            // Same duplicate detection as the reactivations text, for Keytype 1: for each
            // (instcode, code) pair used more than once, only the highest activation ID is
            // reported.
            sReusedKeysSQL = "SELECT distinct " + sRequestFields + " FROM tblWASActivation A INNER JOIN tblHistory H ON A.idWASActivation=H.idxWASActivation INNER JOIN tblWASRequest R ON H.idxWASRequest=R.idWASRequest WHERE (A.Keytype=1 AND (R.Result=0 OR R.Result is null) AND (H.Result<100 OR H.Result is null) AND A.idWASActivation IN (SELECT max(A2.idWASActivation) FROM tblInstCode I2 INNER JOIN tblWASRequest R2 ON R2.idWASRequest=I2.idxWASRequest INNER JOIN tblHistory H2 ON R2.idWASRequest=H2.idxWASRequest INNER JOIN tblWASActivation A2 ON H2.idxWASActivation=A2.idWASActivation WHERE (A2.Keytype=1 AND (R2.Result=0 OR R2.Result is null) AND (H2.Result<100 OR H2.Result is null)) GROUP BY I2.instcode, I2.code HAVING count(*)>1)) ORDER BY R.RequestTime DESC";
        }
        else
        {
            // Same latest-request activations query as the admin one, with the project/user joins
            // inserted before the LEFT JOINs so only activations of the user's projects are read.
            sActivationsSQL = "SELECT " + sActivationFields + " FROM tblWASActivation A inner join tblProject P on P.ProjectId = A.Projectname inner join tblProjectUser PU on PU.idxProject = P.idProject inner join tblUser U on U.idUser = Pu.idxUser and U.Username = '" + lpwebfrontend.userloggedin.getFieldByName("Username").AsString.Replace("'", "''") + "' LEFT JOIN tblHistory H ON A.idWASActivation = H.idxWASActivation LEFT JOIN tblWASRequest R ON H.idxWASRequest = R.idWASRequest WHERE (R.RequestTime is null OR R.RequestTime = (SELECT max(R2.RequestTime) FROM tblWASRequest R2 INNER JOIN tblHistory H2 ON R2.idWASRequest = H2.idxWASRequest INNER JOIN tblWASActivation A2 ON H2.idxWASActivation = A2.idWASActivation WHERE A2.idWASActivation=A.idWASActivation)) ORDER BY R.RequestTime DESC";

            // User-restricted copy of the erroneous-activations text; filter conditions are
            // unchanged.
            sErroneousActivationsSQL = "SELECT " + sActivationFields + " FROM tblWASActivation A inner join tblProject P on P.ProjectId = A.Projectname inner join tblProjectUser PU on PU.idxProject = P.idProject inner join tblUser U on U.idUser = Pu.idxUser and U.Username = '" + lpwebfrontend.userloggedin.getFieldByName("Username").AsString.Replace("'", "''") + "' LEFT JOIN tblHistory H ON A.idWASActivation = H.idxWASActivation LEFT JOIN tblWASRequest R ON H.idxWASRequest = R.idWASRequest WHERE (R.RequestTime is null OR R.RequestTime = (SELECT max(R2.RequestTime) FROM tblWASRequest R2 INNER JOIN tblHistory H2 ON R2.idWASRequest = H2.idxWASRequest INNER JOIN tblWASActivation A2 ON H2.idxWASActivation = A2.idWASActivation WHERE A2.idWASActivation=A.idWASActivation)) AND ((R.Result<>0 AND R.Result is not null) OR (H.Result>100 AND H.Result is not null)) ORDER BY R.RequestTime DESC";

            // User-restricted copy of the successful-activations text.
            sSuccessfulActivationsSQL = "SELECT " + sActivationFields + " FROM tblWASActivation A inner join tblProject P on P.ProjectId = A.Projectname inner join tblProjectUser PU on PU.idxProject = P.idProject inner join tblUser U on U.idUser = Pu.idxUser and U.Username = '" + lpwebfrontend.userloggedin.getFieldByName("Username").AsString.Replace("'", "''") + "' LEFT JOIN tblHistory H ON A.idWASActivation = H.idxWASActivation LEFT JOIN tblWASRequest R ON H.idxWASRequest = R.idWASRequest WHERE (R.RequestTime is null OR R.RequestTime = (SELECT max(R2.RequestTime) FROM tblWASRequest R2 INNER JOIN tblHistory H2 ON R2.idWASRequest = H2.idxWASRequest INNER JOIN tblWASActivation A2 ON H2.idxWASActivation = A2.idWASActivation WHERE A2.idWASActivation=A.idWASActivation)) AND (A.Keytype<>3 AND (R.Result=0 AND R.Result is not null) AND (H.Result<100 AND H.Result is not null)) ORDER BY R.RequestTime DESC";

            // Here the project join uses R.Projectname, because A is only LEFT-joined in this
            // query.
            sRequestsSQL = "SELECT " + sRequestFields + " FROM tblWASRequest R INNER JOIN tblHistory H ON R.idWASRequest=H.idxWASRequest LEFT JOIN tblWASActivation A ON H.idxWASActivation=A.idWASActivation inner join tblProject P on P.ProjectId = R.Projectname inner join tblProjectUser PU on PU.idxProject = P.idProject inner join tblUser U on U.idUser = Pu.idxUser and U.Username = '" + lpwebfrontend.userloggedin.getFieldByName("Username").AsString.Replace("'", "''") + "' ORDER BY R.RequestTime DESC";

            // User-restricted erroneous requests; the project is matched through the inner-joined
            // activation.
            sErroneousRequestsSQL = "SELECT " + sRequestFields + " FROM tblWASRequest R INNER JOIN tblHistory H ON R.idWASRequest=H.idxWASRequest INNER JOIN tblWASActivation A ON H.idxWASActivation=A.idWASActivation inner join tblProject P on P.ProjectId = A.Projectname inner join tblProjectUser PU on PU.idxProject = P.idProject inner join tblUser U on U.idUser = Pu.idxUser and U.Username = '" + lpwebfrontend.userloggedin.getFieldByName("Username").AsString.Replace("'", "''") + "' WHERE ((R.Result<>0 AND R.Result is not null) OR (H.Result>100 AND H.Result is not null)) ORDER BY R.RequestTime DESC";

            // User-restricted successful requests, with the null-as-success rule of the admin
            // version.
            sSuccessfulRequestsSQL = "SELECT " + sRequestFields + " FROM tblWASRequest R INNER JOIN tblHistory H ON R.idWASRequest=H.idxWASRequest INNER JOIN tblWASActivation A ON H.idxWASActivation=A.idWASActivation inner join tblProject P on P.ProjectId = A.Projectname inner join tblProjectUser PU on PU.idxProject = P.idProject inner join tblUser U on U.idUser = Pu.idxUser and U.Username = '" + lpwebfrontend.userloggedin.getFieldByName("Username").AsString.Replace("'", "''") + "' WHERE (A.Keytype<>3 AND (R.Result=0 OR R.Result is null) AND (H.Result<100 OR H.Result is null)) ORDER BY R.RequestTime DESC";


            // User-restricted moved licences; the project joins sit between tblWASActivation and
            // the history join.
            sMovedLicencesSQL = "SELECT " + sRequestFields + " FROM tblWASActivation A inner join tblProject P on P.ProjectId = A.Projectname inner join tblProjectUser PU on PU.idxProject = P.idProject inner join tblUser U on U.idUser = Pu.idxUser and U.Username = '" + lpwebfrontend.userloggedin.getFieldByName("Username").AsString.Replace("'", "''") + "' INNER JOIN tblHistory H ON A.idWASActivation=H.idxWASActivation INNER JOIN tblWASRequest R ON H.idxWASRequest=R.idWASRequest WHERE (A.Keytype=3 AND (R.Requesttype=4 OR R.Requesttype=5)) ORDER BY R.RequestTime DESC";

            // User-restricted verification checks, same join layout as the moved-licences text.
            sLicenceVerificationChecksSQL = "SELECT " + sRequestFields + " FROM tblWASActivation A inner join tblProject P on P.ProjectId = A.Projectname inner join tblProjectUser PU on PU.idxProject = P.idProject inner join tblUser U on U.idUser = Pu.idxUser and U.Username = '" + lpwebfrontend.userloggedin.getFieldByName("Username").AsString.Replace("'", "''") + "' INNER JOIN tblHistory H ON A.idWASActivation=H.idxWASActivation INNER JOIN tblWASRequest R ON H.idxWASRequest=R.idWASRequest WHERE (A.Keytype=3 AND Requesttype=4) ORDER BY R.RequestTime DESC";

            // Same unrestricted address-list text as for administrators.
            sAddressListSQL = "SELECT " + lpwebfrontend.GetTblCustomerInfoFields("C", false) + " FROM tblCustomerInfo C ORDER BY C.CompanyName, C.LastName, C.FirstName";

            // User-restricted locked licences.
            sLockedLicencesSQL = "SELECT DISTINCT " + sRequestFields + " FROM tblWASActivation A inner join tblProject P on P.ProjectId = A.Projectname inner join tblProjectUser PU on PU.idxProject = P.idProject inner join tblUser U on U.idUser = Pu.idxUser and U.Username = '" + lpwebfrontend.userloggedin.getFieldByName("Username").AsString.Replace("'", "''") + "' INNER JOIN tblHistory H ON A.idWASActivation=H.idxWASActivation INNER JOIN tblWASRequest R ON H.idxWASRequest=R.idWASRequest WHERE A.IsLocked=1 and A.Keytype<>3 ORDER BY R.RequestTime DESC";

            // The user restriction appears twice: in the outer query and, with P2/PU2/U2, in the
            // subquery. Duplicate (instcode, code) pairs are therefore counted only among
            // activations of the user's projects.
            sReactivationsSQL = "SELECT distinct " + sRequestFields + " FROM tblWASActivation A inner join tblProject P on P.ProjectId = A.Projectname inner join tblProjectUser PU on PU.idxProject = P.idProject inner join tblUser U on U.idUser = Pu.idxUser and U.Username = '" + lpwebfrontend.userloggedin.getFieldByName("Username").AsString.Replace("'", "''") + "' INNER JOIN tblHistory H ON A.idWASActivation=H.idxWASActivation INNER JOIN tblWASRequest R ON H.idxWASRequest=R.idWASRequest WHERE (A.Keytype=2 AND (R.Result=0 OR R.Result is null) AND (H.Result<100 OR H.Result is null) AND A.idWASActivation IN (SELECT max(A2.idWASActivation) FROM tblInstCode I2 INNER JOIN tblWASRequest R2 ON R2.idWASRequest=I2.idxWASRequest INNER JOIN tblHistory H2 ON R2.idWASRequest=H2.idxWASRequest INNER JOIN tblWASActivation A2 ON H2.idxWASActivation=A2.idWASActivation inner join tblProject P2 on P2.ProjectId = A2.Projectname inner join tblProjectUser PU2 on PU2.idxProject = P2.idProject inner join tblUser U2 on U2.idUser = Pu2.idxUser and U2.Username = '" + lpwebfrontend.userloggedin.getFieldByName("Username").AsString.Replace("'", "''") + "' WHERE (A2.Keytype=2 AND (R2.Result=0 OR R2.Result is null) AND (H2.Result<100 OR H2.Result is null)) GROUP BY I2.instcode, I2.code HAVING count(*)>1)) ORDER BY R.RequestTime DESC";

            // User-restricted reused keys, built the same way as the reactivations text with
            // Keytype 1.
            sReusedKeysSQL = "SELECT distinct " + sRequestFields + " FROM tblWASActivation A inner join tblProject P on P.ProjectId = A.Projectname inner join tblProjectUser PU on PU.idxProject = P.idProject inner join tblUser U on U.idUser = Pu.idxUser and U.Username = '" + lpwebfrontend.userloggedin.getFieldByName("Username").AsString.Replace("'", "''") + "' INNER JOIN tblHistory H ON A.idWASActivation=H.idxWASActivation INNER JOIN tblWASRequest R ON H.idxWASRequest=R.idWASRequest WHERE (A.Keytype=1 AND (R.Result=0 OR R.Result is null) AND (H.Result<100 OR H.Result is null) AND A.idWASActivation IN (SELECT max(A2.idWASActivation) FROM tblInstCode I2 INNER JOIN tblWASRequest R2 ON R2.idWASRequest=I2.idxWASRequest INNER JOIN tblHistory H2 ON R2.idWASRequest=H2.idxWASRequest INNER JOIN tblWASActivation A2 ON H2.idxWASActivation=A2.idWASActivation inner join tblProject P2 on P2.ProjectId = A2.Projectname inner join tblProjectUser PU2 on PU2.idxProject = P2.idProject inner join tblUser U2 on U2.idUser = Pu2.idxUser and U2.Username = '" + lpwebfrontend.userloggedin.getFieldByName("Username").AsString.Replace("'", "''") + "' WHERE (A2.Keytype=1 AND (R2.Result=0 OR R2.Result is null) AND (H2.Result<100 OR H2.Result is null)) GROUP BY I2.instcode, I2.code HAVING count(*)>1)) ORDER BY R.RequestTime DESC";
        }
    }

    /// <summary>
    /// Turns the user's stored DateFormat into a .NET format string for both calendar extenders:
    /// 'D' becomes 'd', 'Y' becomes 'y' and 'm' becomes 'M', since in .NET 'm' means minutes. For
    /// example "DD.mm.YYYY" becomes "dd.MM.yyyy".
    /// </summary>
    private void InitAjaxCalendar()
    {
        calStartDate.Format = lpwebfrontend.userloggedin.getFieldByName("DateFormat").AsString.Replace('D', 'd').Replace('Y', 'y').Replace('m', 'M');
        calEndDate.Format = lpwebfrontend.userloggedin.getFieldByName("DateFormat").AsString.Replace('D', 'd').Replace('Y', 'y').Replace('m', 'M');
    }

    /// <summary>
    /// AjaxPro method with read/write session access. It reads the session object itself instead of
    /// relying on the field that Page_Load sets.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public string GetCalendarDate()
    {
        try
        {
            lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];
            // Drops the last nine characters of the stored value, so a 19-character date-time
            // string yields its first 10 characters. Clearing sAjaxDate afterwards means each
            // stored value is returned only once. A null or too-short value throws and ends in the
            // catch block below.
            string sWrongDate = lpwebfrontend.sAjaxDate.Substring(0, lpwebfrontend.sAjaxDate.Length - 9);
            lpwebfrontend.sAjaxDate = "";

            return sWrongDate;
        }
        catch (Exception exc)
        {
            // Any failure, including a missing session object, is logged and reported to the
            // client as an empty string.
            log.Error("Error in GetCalendarDate (Ajax): ", exc);
            return "";
        }
    }

    /// <summary>
    /// Builds the grid once per request. It resets columns, sets the page size, picks the field
    /// list and SQL for the current report and merges in the search and sort. It then fills a
    /// DataTable with every matching row, adds the image column, binds the requested page, styles
    /// the grid, and records the SQL and filter values in reportData. Callers must run Search
    /// first, because the SQL is built from sSearchCondition.
    /// </summary>
    private void FillGrid(int pageIndex, string expression)
    {
        string sql = "";
        if (iReqCount == 0)
        {
            // Old columns are removed because GenerateColumns below rebuilds them from the new
            // field list.
            gvReports.Columns.Clear();

            gvReport = new BrimeVik.GridViewFrame(gvReports);
            gvReport.Grid.AllowPaging = true;
            // A positive GridRowCount on the user record sets the page size; zero or negative
            // falls back to 25 rows.
            if (lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger > 0)
                gvReport.Grid.PageSize = lpwebfrontend.userloggedin.getFieldByName("GridRowCount").AsInteger;
            else
                gvReport.Grid.PageSize = 25;

            switch (lpwebfrontend.iReport)
            {
                // The address list has no stored field list, so its fields are built here with
                // localized captions from text IDs. The Language field gets the LPLanguages
                // manipulation data, and eMail is built with 8 instead of 5 in the third argument.
                case REPORT_ADRESS_LIST:  //write data into grid for address list
                    log.Debug("Report.FillGrid REPORT_ADRESS_LIST");

                    BrimeVik.DataField dfCompanyName = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 192), "CompanyName", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfCompanyName);
                    BrimeVik.DataField dfFirstName = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 193), "FirstName", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfFirstName);
                    BrimeVik.DataField dfLastName = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 194), "LastName", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfLastName);
                    BrimeVik.DataField dfSalutation = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 195), "Salutation", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfSalutation);
                    BrimeVik.DataField dfAcademicTitle = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 196), "AcademicTitle", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfAcademicTitle);
                    BrimeVik.DataField dfJobTitle = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 197), "JobTitle", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfJobTitle);
                    BrimeVik.DataField dfStreetAddress1 = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 198), "StreetAddress1", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfStreetAddress1);
                    BrimeVik.DataField dfStreetAddress2 = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 199), "StreetAddress2", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfStreetAddress2);
                    BrimeVik.DataField dfZIP = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 200), "ZIP", 5, System.TypeCode.Int32);
                    gvReport.DataFields.Add(dfZIP);
                    BrimeVik.DataField dfCity = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 201), "City", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfCity);
                    BrimeVik.DataField dfState = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 202), "State", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfState);
                    BrimeVik.DataField dfCountry = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 203), "Country", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfCountry);
                    BrimeVik.DataField dfPhone1 = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 204), "Phone1", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfPhone1);
                    BrimeVik.DataField dfPhone2 = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 205), "Phone2", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfPhone2);
                    BrimeVik.DataField dfLanguage = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 206), "Language", 5, System.TypeCode.String);
                    dfLanguage.ManipulationData = lpwebfrontend.DataManipulation.LPLanguages;
                    gvReport.DataFields.Add(dfLanguage);
                    BrimeVik.DataField dfWebAddress = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 207), "WebAddress", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfWebAddress);
                    BrimeVik.DataField dfNewsletter1 = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 208), "Newsletter1", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfNewsletter1);
                    BrimeVik.DataField dfNewsletter2 = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 209), "Newsletter2", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfNewsletter2);
                    BrimeVik.DataField dfNewsletter3 = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 210), "Newsletter3", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfNewsletter3);
                    BrimeVik.DataField dfNewsletter4 = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 211), "Newsletter4", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfNewsletter4);
                    BrimeVik.DataField dfCustomer1 = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 212), "Customer1", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfCustomer1);
                    BrimeVik.DataField dfCustomer2 = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 213), "Customer2", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfCustomer2);
                    BrimeVik.DataField dfEntryKey = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 39), "EntryKey", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfEntryKey);
                    BrimeVik.DataField dfProject = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 85), "Projectname", 5, System.TypeCode.String);
                    gvReport.DataFields.Add(dfProject);
                    BrimeVik.DataField dfeMail = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 45), "eMail", 8, System.TypeCode.String);
                    gvReport.DataFields.Add(dfeMail);
                    // The SQL is merged and stored in SQL4Export so an export runs the same
                    // statement that fills the grid.
                    sql = IntegrateSearchNSortInSQL(sAddressListSQL, sSearchCondition, expression, (pageIndex != gvReports.PageIndex));
                    // The adapter only holds the statement here; the query runs at Fill further
                    // down.
                    sqlData = new System.Data.SqlClient.SqlDataAdapter(sql, sqlConn);
                    lpwebfrontend.SQL4Export = sql;
                    break;
                case REPORT_ACTIVATIONS:  //write data into grid for activations report
                case REPORT_ERRONEOUS_ACTIVATIONS:  //write data into grid for activations report
                case REPORT_SUCCESSFUL_ACTIVATIONS:  //write data into grid for activations report
                    log.Debug("Report.FillGrid REPORT_ACTIVATIONS");
                    // All three activation reports start from ActivationFields4Report.Clone; plain
                    // activations use it unchanged.
                    gvReport.DataFields = lpwebfrontend.ActivationFields4Report.Clone;
                    if (lpwebfrontend.iReport == REPORT_ACTIVATIONS)
                        sql = sActivationsSQL;
                    else
                    {
                        // Erroneous and successful activations get a Result column with the
                        // RequestResult mapping, inserted three places before the end. For
                        // example, with 12 fields it lands at index 9.
                        BrimeVik.DataField dfResult = new BrimeVik.DataField(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 69), "Result", 5, System.TypeCode.String);
                        dfResult.ManipulationData = lpwebfrontend.DataManipulation.RequestResult;
                        gvReport.DataFields.Insert(gvReport.DataFields.Count - 3, dfResult);
                        // The history result field takes the alias column name as both caption and
                        // field, with two false flags, and uses the HistoryResult mapping.
                        BrimeVik.DataField dfHistoryResult = new BrimeVik.DataField("tblHistory_Result", "tblHistory_Result", 5, System.TypeCode.String, false, false);
                        dfHistoryResult.ManipulationData = lpwebfrontend.DataManipulation.HistoryResult;
                        gvReport.DataFields.Add(dfHistoryResult);

                        // Only the erroneous and successful activation reports reach this point.
                        if (lpwebfrontend.iReport == REPORT_ERRONEOUS_ACTIVATIONS)
                            sql = sErroneousActivationsSQL;
                        else
                            sql = sSuccessfulActivationsSQL;
                    }

                    sql = IntegrateSearchNSortInSQL(sql, sSearchCondition, expression, (pageIndex != gvReports.PageIndex));
                    sqlData = new System.Data.SqlClient.SqlDataAdapter(sql, sqlConn);
                    lpwebfrontend.SQL4Export = sql;
                    break;
                case REPORT_REQUESTS:  //write data into grid for request report
                case REPORT_ERRONEOUS_REQUESTS:  //write data into grid for request report
                case REPORT_LOCKED_LICENCES:  //write data into grid for request report
                case REPORT_LICENCE_VERIFICATION_CHECKS:  
                case REPORT_MOVED_LICENCES:  
                case REPORT_SUCCESSFUL_REQUESTS:  
                case REPORT_REACTIVATIONS:
                case REPORT_REUSED_ACTIVATIONS:  
                    log.Debug("Report.FillGrid REPORT_REQUESTS");
                    // Every request-style report uses RequestFieldsDetail.Clone; only the SQL
                    // differs between them.
                    gvReport.DataFields = lpwebfrontend.RequestFieldsDetail.Clone;
                    // Maps each request-style report code to its SQL text from InitAttributes.
                    switch (lpwebfrontend.iReport)
                    {
                        case REPORT_REQUESTS:
                            sql = sRequestsSQL;
                            break;
                        case REPORT_ERRONEOUS_REQUESTS:
                            sql = sErroneousRequestsSQL;
                            break;
                        case REPORT_LOCKED_LICENCES:
                            sql = sLockedLicencesSQL;
                            break;
                        case REPORT_LICENCE_VERIFICATION_CHECKS:
                            sql = sLicenceVerificationChecksSQL;
                            break;
                        case REPORT_MOVED_LICENCES:
                            sql = sMovedLicencesSQL;
                            break;
                        case REPORT_SUCCESSFUL_REQUESTS:
                            sql = sSuccessfulRequestsSQL;
                            break;
                        case REPORT_REACTIVATIONS:
                            sql = sReactivationsSQL;
                            break;
                        case REPORT_REUSED_ACTIVATIONS:
                            sql = sReusedKeysSQL;
                            break;
                    }
                    // Same merge, adapter and export steps as the other report groups.
                    sql = IntegrateSearchNSortInSQL(sql, sSearchCondition, expression, (pageIndex != gvReports.PageIndex));
                    sqlData = new System.Data.SqlClient.SqlDataAdapter(sql, sqlConn);
                    lpwebfrontend.SQL4Export = sql;
                    break;
                // License-file SQL comes from lpwebfrontend.LicenseFileSQL, not from
                // InitAttributes.
                case REPORT_LICENSE_FILES:  //write data into grid for download of signed license files
                    log.Debug("Report.FillGrid REPORT_LICENSE_FILES");
                    gvReport.DataFields = lpwebfrontend.LicenseFileFields.Clone;
                    if (lpwebfrontend.iReport == REPORT_LICENSE_FILES)
                        sql = lpwebfrontend.LicenseFileSQL;
                    // For this report prepareSearchCondition falls to its default and opens the
                    // fragment with " WHERE ". Replacing that text with "AND" joins the fragment
                    // to the license-file SQL as further conditions.
                    sql = IntegrateSearchNSortInSQL(sql, sSearchCondition.Replace("WHERE", "AND"), expression, (pageIndex != gvReports.PageIndex));
                    sqlData = new System.Data.SqlClient.SqlDataAdapter(sql, sqlConn);
                    lpwebfrontend.SQL4Export = sql;
                    break;
            }

            // "%" in the project combo means all projects. Once a single project is chosen, the
            // Projectname column only repeats it, so it is hidden.
            if (ddlProjects.SelectedValue != "%")
                gvReport.DataFields["Projectname"].VisibleInGrid = false;
            else
                gvReport.DataFields["Projectname"].VisibleInGrid = true;
            // The search-field combo is filled only on first load, so the user's chosen field
            // survives postbacks. It lists visible fields only, so it must follow the visibility
            // setting above.
            if (!this.IsPostBack)
                FillGridFieldCombo();

            // The field list used for the grid is also kept in the session for export.
            if (gvReport.DataFields.Count > 1)
            {
                lpwebfrontend.DataFields4Export = gvReport.DataFields;
                dtReport = new DataTable("Report Activation");
                // Fill runs the full query and loads every matching row; the GridView then shows
                // only the page at pageIndex.
                sqlData.Fill(dtReport);
                // Every report except the address list gets the image column, built from the page
                // index and page size.
                switch (lpwebfrontend.iReport)
                {
                    case REPORT_ACTIVATIONS:
                    case REPORT_ERRONEOUS_ACTIVATIONS:
                    case REPORT_LOCKED_LICENCES:
                    case REPORT_LICENCE_VERIFICATION_CHECKS:
                    case REPORT_MOVED_LICENCES:
                    case REPORT_SUCCESSFUL_ACTIVATIONS:
                    case REPORT_ERRONEOUS_REQUESTS:
                    case REPORT_REQUESTS:
                    case REPORT_SUCCESSFUL_REQUESTS:
                    case REPORT_REACTIVATIONS:
                    case REPORT_REUSED_ACTIVATIONS:
                    case REPORT_LICENSE_FILES:
                        lpwebfrontend.AddImageColumn(dtReport, pageIndex, this.gvReport.Grid.PageSize);
                        break;
                }
                // Rows are counted before binding so DoSearch and FillLabels can show the total in
                // the header.
                iRecordCount = dtReport.Rows.Count;
                gvReport.Grid.DataSource = dtReport;
                gvReport.GenerateColumns();
                // The page index is set before DataBind so the requested page is the one rendered.
                gvReport.Grid.PageIndex = pageIndex;
                gvReport.Grid.DataBind();
            }


            gvReport.Grid.EditRowStyle.CssClass = "Basic_EditItem";
            gvReport.Grid.RowStyle.CssClass = "Basic_Item";
            gvReport.Grid.AlternatingRowStyle.CssClass = "Basic_AlternateItem";
            gvReport.Grid.HeaderStyle.CssClass = "Basic_Header";
            gvReport.Grid.FooterStyle.CssClass = "Basic_Footer";
            gvReport.Grid.PagerStyle.CssClass = "Basic_Pager";

            // The final SQL and the current filter values are kept in reportData for the
            // spreadsheet generator.
            reportData.SQL4Report = sql;
            SetReportFilter();

            // Marks the grid as built so further FillGrid calls in this request return without
            // work.
            ++iReqCount;
        }
    }


    /// <summary>
    /// Sets all captions from localized text IDs. The header takes reportData.ReportName, so
    /// Page_Load calls this after the report name is set and DoSearch has counted the rows.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("Report.FillLabels called");
        lblStartDate.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 51) + ":";
        lblEndDate.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 52) + ":";
        lblSearchField.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 113) + ":";
        lblSearchCreteria.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 48) + ":";
        lblSearchValue.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 115) + ":";

        lblProjectname.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 40) + ":";
        lblCustomername.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 38) + ":";
        lblEntrykey.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 39) + ":";

        lblHeader.Text = reportData.ReportName;
        lblSearchCreteriaHead.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 114);
        lbSearch.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 50);
        hlGenExport.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 56);
        lbGenerateReport.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 397);
        if (lpwebfrontend.iReport != 0)
            lblGridHeader.Text = reportData.ReportName + " (" + iRecordCount + ")";
    }

    /// <summary>
    /// The operator texts added here are the values Search reads and writes straight into SQL
    /// clauses, so renaming them changes the generated SQL.
    /// </summary>
    private void FillCombos()
    {
        log.Debug("Report.FillCombos called");
        this.ddlSearchCondition.Items.Clear();
        ddlSearchCondition.Items.Add("like");
        ddlSearchCondition.Items.Add("not like");
        ddlSearchCondition.Items.Add("=");
        ddlSearchCondition.Items.Add("<>");
        ddlSearchCondition.Items.Add("<");
        ddlSearchCondition.Items.Add(">");

        // The project combo is filled by lpwebfrontend; its value "%" is treated by FillGrid and
        // Search as all projects.
        lpwebfrontend.FillProjectCombo(ddlProjects, false, true, false);

        try
        {
            // Restores the last chosen project from the session object. If that value is not among
            // the items, the SelectedValue setter throws and the empty catch leaves the default
            // selection.
            this.ddlProjects.SelectedValue = lpwebfrontend.sProject;
        }
        catch
        {
        }
    }

    /// <summary>
    /// The empty first item means no field search; Search skips the field filter when this value is
    /// selected.
    /// </summary>
    private void FillGridFieldCombo()
    {
        log.Debug("Report.FillCombos called");
        ddlSearchField.Items.Clear();
        ListItem liEmpty = new ListItem();
        liEmpty.Value = "";
        liEmpty.Text = "";
        ddlSearchField.Items.Add(liEmpty);
        // Null entries are skipped, and only grid-visible fields are offered, with the field name
        // as value (read by Search) and the caption as text.
        for (int i = 0; i < gvReport.DataFields.Count; ++i)
        {
            if (gvReport.DataFields.Get(i) != null)
                if (gvReport.DataFields.Get(i).VisibleInGrid)
                {
                    ListItem li = new ListItem();
                    li.Value = gvReport.DataFields.Get(i).Field;
                    li.Text = gvReport.DataFields.Get(i).Caption;
                    ddlSearchField.Items.Add(li);
                }
        }
    }

    /// <summary>
    /// Rebuilds sSearchCondition from the page controls in a fixed order: start date, end date, the
    /// field/condition/value search, project, customer name, entry key. Each clause is preceded by
    /// a prepareSearchCondition call that writes the right connector. Date parse errors show a
    /// message and suppress every clause; errors in the field search show a message and skip only
    /// that clause.
    /// </summary>
    private void Search()
    {
        // A plain list of table names, not SQL; the project, customer-name and entry-key filters
        // test it by substring to choose the column prefix.
        string sSearch_Table;
        string sSearchStartDate = this.tbStartDate.Text.Trim();
        string sSearchEndDate = this.tbEndDate.Text.Trim();
        // new DateTime() is DateTime.MinValue, so an empty start box can never be later than the
        // end date in the check below.
        DateTime dtmStart = new DateTime();
        DateTime dtmEnd = new DateTime();
        sSearchCondition = "";
        sStatus = "";

        // Both address-list and unknown codes leave no request table in the list; the license-file
        // report takes the default empty list, so later project and entry-key filters fall to
        // their R. columns for it.
        switch (lpwebfrontend.iReport)
        {
            case REPORT_ADRESS_LIST:
                sSearch_Table = "tblCustomerInfo";
                break;
            case REPORT_ACTIVATIONS:
            case REPORT_ERRONEOUS_ACTIVATIONS:
            case REPORT_LOCKED_LICENCES:
            case REPORT_LICENCE_VERIFICATION_CHECKS:
            case REPORT_MOVED_LICENCES:
            case REPORT_SUCCESSFUL_ACTIVATIONS:
            case REPORT_REQUESTS:
            case REPORT_ERRONEOUS_REQUESTS:
            case REPORT_SUCCESSFUL_REQUESTS:
            case REPORT_REACTIVATIONS:
            case REPORT_REUSED_ACTIVATIONS:
                sSearch_Table = "tblWASActivation, tblWASRequest, tblHistory";
                break;
            default:
                sSearch_Table = "";
                break;
        }

        if (sSearchStartDate != "")
        {
            try
            {
                // Parsing uses the user's date format through lpwebfrontend; a failure shows a
                // localized wrong-type message naming the start-date caption.
                dtmStart = lpwebfrontend.GetDateFromFormated(sSearchStartDate);
            }
            catch (Exception exc)
            {
                log.Error("Error converting " + sSearchStartDate + " to date: ", exc);
                lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 59) + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 51), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 59));
                this.lblError.Visible = true;
            }
        }

        if (sSearchEndDate != "")
        {
            try
            {
                dtmEnd = lpwebfrontend.GetDateFromFormated(sSearchEndDate);
                // A start date after the end date is reported as an error, which blocks the whole
                // condition below.
                if (dtmStart > dtmEnd)
                {
                    this.lblError.Text = "'" + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 51) + "' " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 53) + " '" + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 52) + "'";
                    this.lblError.Visible = true;
                }
            }
            catch (Exception exc)
            {
                log.Error("Error converting " + sSearchEndDate + " to date: ", exc);
                lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 59) + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 52), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 59));
                this.lblError.Visible = true;
            }
        }


        // Page_Load clears lblError on every request, so only errors set earlier in this call stop
        // the condition from being built.
        if (this.lblError.Text == "")
        {
            // The status text joins the localized start and end captions with the raw box texts,
            // such as "<start caption> <start text> <end caption> <end text>".
            if (sSearchStartDate != "")
                sStatus = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 51) + " " + sSearchStartDate;

            if (sSearchEndDate != "")
                if (sSearchStartDate != "")
                    sStatus += " " + MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 52) + " " + sSearchEndDate;
                else
                    sStatus = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 52) + " " + sSearchEndDate;

            if (sSearchStartDate != "")
            {
                prepareSearchCondition();
                // The start bound is inclusive from the beginning of the given day.
                sSearchCondition += "R.RequestTime >= " + lpwebfrontend.GetSQLDate(dtmStart);
            }

            if (sSearchEndDate != "")
            {
                prepareSearchCondition();
                // The end bound is moved forward one day and compared with "<=", so requests
                // through the whole end day are included: an end date of day N gives R.RequestTime
                // <= day N+1.
                sSearchCondition += "R.RequestTime <= " + lpwebfrontend.GetSQLDate(dtmEnd.AddDays(1));
            }

            //Special search (ddlSearchField)
            string sField = ddlSearchField.SelectedValue.Trim();
            // The chosen value is a grid field name. It may carry a table prefix such as
            // "tblHistory_", which the branches below turn into a SQL alias.
            log.Debug("Report.Search for Field " + sField);
            if (sField != "")
            {
                // The value text goes through LPWebFrontend.ValidateString in the search click
                // handlers; the condition is one of the six operator texts from FillCombos.
                string sValue = this.TextBoxSearchValue.Text;
                string sCondition = ddlSearchCondition.SelectedValue;
                string sDBField;

                //set sDBField with table as prefix
                if (sField.StartsWith("tblWASActivation_"))
                {
                    // Strips the 17-character "tblWASActivation_" prefix. If another underscore
                    // remains, only the part after the first underscore becomes the column:
                    // "tblWASActivation_Keytype" gives "A.Keytype", and "X_Y" after the prefix
                    // gives "A.Y". sField keeps the stripped text for the type checks below.
                    sField = sField.Substring(17);

                    if (sField.IndexOf('_') != -1)
                        sDBField = "A." + (sField.Split('_'))[1];
                    else
                        sDBField = "A." + sField;
                }
                else if (sField.StartsWith("tblWASRequest_"))
                {
                    // Same rule for the 14-character "tblWASRequest_" prefix with alias R.
                    sField = sField.Substring(14);
                    if (sField.IndexOf('_') != -1)
                        sDBField = "R." + (sField.Split('_'))[1];
                    else
                        sDBField = "R." + sField;
                }
                else if (sField.StartsWith("tblHistory_"))
                {
                    // Same rule for the 11-character "tblHistory_" prefix; the alias column
                    // "tblHistory_Result" from the SQL becomes "H.Result".
                    sField = sField.Substring(11);
                    if (sField.IndexOf('_') != -1)
                        sDBField = "H." + (sField.Split('_'))[1];
                    else
                        sDBField = "H." + sField;
                }
                else if (sField.StartsWith("tblCustomerInfo_"))
                {
                    // Same rule for the 16-character "tblCustomerInfo_" prefix with alias C.
                    sField = sField.Substring(16);
                    if (sField.IndexOf('_') != -1)
                        sDBField = "C." + (sField.Split('_'))[1];
                    else
                        sDBField = "C." + sField;
                }
                else if (lpwebfrontend.iReport == REPORT_ADRESS_LIST)
                    sDBField = "C." + sField;
                else if (sField.ToLower() == "keytype"
                    || sField.ToLower() == "islocked"
                    || sField.ToLower() == "tries"
                    || sField.ToLower() == "maxtries"
                    || sField.ToLower() == "checklicencedays"
                    || sField.ToLower() == "externalgroup"
                    || sField.ToLower() == "externalid"
                    || sField.ToLower() == "entrykey"
                    || sField.ToLower() == "created"
                    || (sField.ToLower() == "reseller" && (lpwebfrontend.iReport == REPORT_ACTIVATIONS || lpwebfrontend.iReport == REPORT_ERRONEOUS_ACTIVATIONS || lpwebfrontend.iReport == REPORT_SUCCESSFUL_ACTIVATIONS)))
                    sDBField = "A." + sField;
                else
                    sDBField = "R." + sField;

                // Yes/no fields. An empty value matches empty-or-null, or with a negative operator
                // not-empty-or-not-null. Otherwise the text is mapped to 1 or 0 by
                // isStrYes/isStrNo, and unrecognised text shows a type error and adds no clause.
                if (sField == "IsLocked"
                   || sField == "Newsletter1"
                   || sField == "Newsletter2"
                   || sField == "Newsletter3"
                   || sField == "Newsletter4")
                {
                    if (sValue == "")
                    {
                        if (sCondition == "<>" || sCondition == "not like")
                        {
                            prepareSearchCondition();
                            sSearchCondition += "(" + sDBField + "!='' OR " + sDBField + " is not null)";
                        }
                        else
                        {
                            prepareSearchCondition();
                            // The operator is placed between the field and an empty string
                            // literal: "like" gives "(A.IsLocked like '' OR A.IsLocked is null)".
                            sSearchCondition += "(" + sDBField + " " + sCondition + " '' OR " + sDBField + " is null)";
                        }
                    }
                    else
                    {
                        if (PelteLin.NET.SWUtil.isStrYes(sValue))
                            sValue = "1";
                        else if (PelteLin.NET.SWUtil.isStrNo(sValue))
                            sValue = "0";
                        else
                        {
                            lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 35), MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 60));
                            this.lblError.Visible = true;
                        }

                        // After mapping, "=" and "like" both become "=" and "<>" and "not like"
                        // become "!=". "<" and ">" are appended as they stand, so "IsLocked",
                        // "yes", "=" gives "A.IsLocked=1" when isStrYes accepts "yes".
                        if (sValue == "1" || sValue == "0")
                        {
                            if (sCondition == "=" || sCondition == "like")
                            {
                                prepareSearchCondition();
                                sSearchCondition += sDBField + "=" + sValue;
                            }
                            else if (sCondition == "<>" || sCondition == "not like")
                            {
                                prepareSearchCondition();
                                sSearchCondition += sDBField + "!=" + sValue;
                            }
                            else
                            {
                                prepareSearchCondition();
                                sSearchCondition += sDBField + sCondition + sValue;
                            }
                        }
                    }
                }
                else if (sField == "Keytype" || sField == "Requesttype" || sField == "Result")
                {
                    try
                    {
                        if (sValue == "")
                        {
                            if (sCondition == "<>" || sCondition == "not like")
                            {
                                prepareSearchCondition();
                                sSearchCondition += "(" + sDBField + "!='' OR " + sDBField + " is not null)";
                            }
                            else
                            {
                                prepareSearchCondition();
                                sSearchCondition += "(" + sDBField + " " + sCondition + " '' OR " + sDBField + " is null)";
                            }
                        }
                        else
                        {
                            sValue = lpwebfrontend.GetSearchValueForUpdatedField(sField, sValue);

                            string sRes = "";
                            string sErr = "";

                            // Plain list items are compared with this field and collected in sRes.
                            // "name=value" items are compared with a column named by the pair and
                            // collected in sErr. Within each list, positive operators join with OR
                            // and negative ones with AND.
                            if (sValue.IndexOf(',') != -1)
                            {
                                for (int i = 0; i < sValue.Split(',').Length; i++)
                                {
                                    string sF = "";
                                    if (sValue.Split(',')[i].IndexOf("=") != -1)
                                    {
                                        // The column prefix for a "name=value" item comes from
                                        // GetFieldPrefix applied to the SQL text of the report in
                                        // lpwebfrontend.iViewAndModify, followed by the trimmed
                                        // name.
                                        switch (lpwebfrontend.iViewAndModify)
                                        {
                                            case REPORT_ACTIVATIONS:
                                                sF = lpwebfrontend.GetFieldPrefix(sActivationsSQL, sValue.Split(',')[i].Split('=')[0].Trim());
                                                break;
                                            case REPORT_ADRESS_LIST:
                                                sF = lpwebfrontend.GetFieldPrefix(sAddressListSQL, sValue.Split(',')[i].Split('=')[0].Trim());
                                                break;
                                            case REPORT_ERRONEOUS_ACTIVATIONS:
                                                sF = lpwebfrontend.GetFieldPrefix(sErroneousActivationsSQL, sValue.Split(',')[i].Split('=')[0].Trim());
                                                break;
                                            case REPORT_ERRONEOUS_REQUESTS:
                                                sF = lpwebfrontend.GetFieldPrefix(sErroneousRequestsSQL, sValue.Split(',')[i].Split('=')[0].Trim());
                                                break;
                                            case REPORT_LICENCE_VERIFICATION_CHECKS:
                                                sF = lpwebfrontend.GetFieldPrefix(sLicenceVerificationChecksSQL, sValue.Split(',')[i].Split('=')[0].Trim());
                                                break;
                                            case REPORT_LOCKED_LICENCES:
                                                sF = lpwebfrontend.GetFieldPrefix(sLockedLicencesSQL, sValue.Split(',')[i].Split('=')[0].Trim());
                                                break;
                                            case REPORT_MOVED_LICENCES:
                                                sF = lpwebfrontend.GetFieldPrefix(sMovedLicencesSQL, sValue.Split(',')[i].Split('=')[0].Trim());
                                                break;
                                            case REPORT_REACTIVATIONS:
                                                sF = lpwebfrontend.GetFieldPrefix(sReactivationsSQL, sValue.Split(',')[i].Split('=')[0].Trim());
                                                break;
                                            case REPORT_REQUESTS:
                                                sF = lpwebfrontend.GetFieldPrefix(sRequestsSQL, sValue.Split(',')[i].Split('=')[0].Trim());
                                                break;
                                            case REPORT_REUSED_ACTIVATIONS:
                                                sF = lpwebfrontend.GetFieldPrefix(sReusedKeysSQL, sValue.Split(',')[i].Split('=')[0].Trim());
                                                break;
                                            case REPORT_SUCCESSFUL_ACTIVATIONS:
                                                sF = lpwebfrontend.GetFieldPrefix(sSuccessfulActivationsSQL, sValue.Split(',')[i].Split('=')[0].Trim());
                                                break;
                                            case REPORT_SUCCESSFUL_REQUESTS:
                                                sF = lpwebfrontend.GetFieldPrefix(sSuccessfulRequestsSQL, sValue.Split(',')[i].Split('=')[0].Trim());
                                                break;
                                        }
                                        sF += sValue.Split(',')[i].Split('=')[0].Trim();
                                        int iUpdVal = Convert.ToInt32(sValue.Split(',')[i].Split('=')[1].Trim());

                                        // The connector between items matches the operator:
                                        // alternatives for "=" or "like", all-must-hold for "<>"
                                        // or "not like".
                                        if (sErr != "")
                                        {
                                            if (sCondition == "<>" || sCondition == "not like")
                                                sErr += " AND ";
                                            else
                                                sErr += " OR ";
                                        }

                                        if (sCondition == "=" || sCondition == "like")
                                        {
                                            // Repeated prepareSearchCondition calls before the
                                            // clause is appended add nothing after the first,
                                            // because the fragment already ends in a connector.
                                            prepareSearchCondition();
                                            sErr += sF + "=" + iUpdVal.ToString();
                                        }
                                        else if (sCondition == "<>" || sCondition == "not like")
                                        {
                                            prepareSearchCondition();
                                            sErr += sF + "!=" + iUpdVal.ToString();
                                        }
                                        else
                                            sErr += sF + sCondition + iUpdVal.ToString();
                                    }
                                    else
                                    {
                                        sF = sDBField;
                                        int iUpdVal = Convert.ToInt32(sValue.Split(',')[i]);

                                        if (sRes != "")
                                        {
                                            if (sCondition == "<>" || sCondition == "not like")
                                                sRes += " AND ";
                                            else
                                                sRes += " OR ";
                                        }
                                        // For example, a translated value "1,2" with "=" on Result
                                        // builds "R.Result=1 OR R.Result=2" here.
                                        if (sCondition == "=" || sCondition == "like")
                                        {
                                            prepareSearchCondition();
                                            sRes += sF + "=" + iUpdVal.ToString();
                                        }
                                        else if (sCondition == "<>" || sCondition == "not like")
                                        {
                                            prepareSearchCondition();
                                            sRes += sF + "!=" + iUpdVal.ToString();
                                        }
                                        else
                                            sRes += sF + sCondition + iUpdVal.ToString();
                                    }
                                }
                                // When both kinds of items exist the two groups are joined with
                                // OR; when only pairs exist, sErr is used alone. The whole group
                                // is wrapped in parentheses so it combines safely with the other
                                // AND-ed clauses.
                                if (sRes != "" && sErr != "")
                                    sRes = "(" + sRes + ") OR (" + sErr + ")";
                                else if (sRes == "")
                                    sRes = sErr;

                                prepareSearchCondition();
                                sSearchCondition += "(" + sRes + ")";
                            }
                            else
                            {
                                // Single value without commas: a non-integer throws and ends in
                                // the catch below.
                                int iIntVal = Convert.ToInt32(sValue);

                                if (sCondition == "=" || sCondition == "like")
                                {
                                    prepareSearchCondition();
                                    sSearchCondition += sDBField + "=" + iIntVal.ToString();
                                }
                                else if (sCondition == "<>" || sCondition == "not like")
                                {
                                    prepareSearchCondition();
                                    sSearchCondition += sDBField + "!=" + iIntVal.ToString();
                                }
                                else
                                {
                                    prepareSearchCondition();
                                    sSearchCondition += sDBField + sCondition + iIntVal.ToString();
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Logs the conversion failure and shows the extended wrong-type message
                        // with the field name.
                        log.Error("Error while searching for field " + sField + ": ", exc);
                        lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type.extended", sField, MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
                        this.lblError.Visible = true;
                    }
                }
                else if (sField == "Tries" || sField == "MaxTries" || sField == "Try" || sField == "RunNo" || sField == "FileVersion" || sField == "CheckLicenceDays" || sField == "Active")
                {
                    try
                    {
                        if (sValue == "")
                        {
                            if (sCondition == "<>" || sCondition == "not like")
                            {
                                prepareSearchCondition();
                                sSearchCondition += "(" + sDBField + "!='' OR " + sDBField + " is not null)";
                            }
                            else
                            {
                                prepareSearchCondition();
                                sSearchCondition += "(" + sDBField + " " + sCondition + " '' OR " + sDBField + " is null)";
                            }
                        }
                        else
                        {
                            int iNumber = Convert.ToInt32(sValue);

                            if (sCondition == "=" || sCondition == "like")
                            {
                                prepareSearchCondition();
                                sSearchCondition += sDBField + "=" + iNumber.ToString();
                            }
                            else if (sCondition == "<>" || sCondition == "not like")
                            {
                                prepareSearchCondition();
                                sSearchCondition += sDBField + "!=" + iNumber.ToString();
                            }
                            else
                            {
                                prepareSearchCondition();
                                sSearchCondition += sDBField + sCondition + iNumber.ToString();
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // A non-integer value is logged and reported as a wrong-type error; no
                        // clause is added for the field.
                        log.Error("Error while searching for field " + sField + ": ", exc);
                        if (sField == "Requesttype" || sField == "Result")
                        {
                            lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type.extended", sField, MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
                            this.lblError.Visible = true;
                        }
                        else
                        {
                            lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", sField, MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
                            this.lblError.Visible = true;
                        }
                    }
                }
                else if (sField == "ModuleID"
                    || sField == "eMail"
                    || sField == "Entrykey"
                    || sField == "LicenceID"
                    || sField == "TheKey"
                    || sField == "Customername"
                    || sField == "ExternalGroup"
                    || sField == "ExternalID"
                    || sField == "LPVersion"
                    || sField == "OEMname"
                    || sField == "Ticket"
                    || sField == "Hostname"
                    || sField == "IPAddress"
                    || sField == "CompanyName"
                    || sField == "FirstName"
                    || sField == "LastName"
                    || sField == "Salutation"
                    || sField == "AcademicTitle"
                    || sField == "JobTitle"
                    || sField == "StreetAddress1"
                    || sField == "StreetAddress2"
                    || sField == "ZIP"
                    || sField == "City"
                    || sField == "State"
                    || sField == "Country"
                    || sField == "Phone1"
                    || sField == "Phone2"
                    || sField == "Language"
                    || sField == "WebAddress"
                    || sField == "Customer1"
                    || sField == "Customer2"
                    || sField == "EntryKey"
                    || sField == "Reseller" 
                    || sField == "AppVersion")
                {
                    // LicenceID is entered in decimal and compared as upper-case hexadecimal text:
                    // "255" becomes "FF". Text that is not a decimal Int32 is logged and searched
                    // as typed.
                    if (sField == "LicenceID")
                    {
                        try
                        {
                            int iInt = Convert.ToInt32(sValue, 10);
                            sValue = Convert.ToString(iInt, 16).ToUpper();
                        }
                        catch (Exception exc)
                        {
                            log.Error("Error converting " + sValue + " to int32: ", exc);
                        }
                    }

                    // Text fields: an empty value matches empty-or-null, or with a negative
                    // operator not-empty-or-not-null.
                    if (sValue == "")
                    {
                        if (sCondition == "not like" || sCondition == "<>")
                        {
                            prepareSearchCondition();
                            sSearchCondition += "(" + sDBField + "!='' OR " + sDBField + " is not null)";
                        }
                        else
                        {
                            prepareSearchCondition();
                            sSearchCondition += "(" + sDBField + " " + sCondition + " '' OR " + sDBField + " is null)";
                        }
                    }
                    else if (sCondition == "=" || sCondition == "<>")
                    {
                        // Exact comparisons use a quoted literal with single quotes doubled.
                        if (sCondition == "<>")
                        {
                            prepareSearchCondition();
                            sSearchCondition += sDBField + " != '" + sValue.Replace("'", "''") + "'";
                        }
                        else
                        {
                            prepareSearchCondition();
                            sSearchCondition += sDBField + " = '" + sValue.Replace("'", "''") + "'";
                        }
                    }
                    else if (sCondition == "like" || sCondition == "not like")
                    {
                        // '*' acts as a wildcard and the value is wrapped in '%' on both sides
                        // unless already there: "ab*c" becomes "%ab%c%", searched as a substring.
                        sValue = sValue.Replace("*", "%");
                        if (!(sValue).EndsWith("%"))
                            sValue += "%";
                        if (!(sValue).StartsWith("%"))
                            sValue = "%" + sValue;

                        prepareSearchCondition();
                        sSearchCondition += sDBField + " " + sCondition + "('" + sValue.Replace("'", "''") + "')";
                    }
                    else
                    {
                        // "<" and ">" compare the quoted text as a string.
                        prepareSearchCondition();
                        sSearchCondition += sDBField + sCondition + "'" + sValue.Replace("'", "''") + "'";
                    }
                }
                else if (sField == "FileDate" || sField == "RequestTime" || sField == "Created" || sField == "NextCheckLicence")
                {
                    // Date fields. "=" matches the whole day as [day, day+1); "<>" matches outside
                    // that range; "<" and ">" compare against the start of the day. A parse
                    // failure shows a wrong-type message without logging and adds no clause.
                    try
                    {
                        if (sValue == "")
                        {
                            if (sCondition == "<>" || sCondition == "not like")
                            {
                                prepareSearchCondition();
                                sSearchCondition += "(" + sDBField + "!='' OR " + sDBField + " is not null)";
                            }
                            else
                            {
                                prepareSearchCondition();
                                // For an empty value every operator except the negative ones
                                // builds the same equals-empty-or-null test.
                                sSearchCondition += "(" + sDBField + "='' OR " + sDBField + " is null)";
                            }
                        }
                        else
                        {
                            DateTime dtmDate = lpwebfrontend.GetDateFromFormated(sValue);
                            DateTime dtmDateGE = dtmDate.AddDays(1);

                            if (sCondition == "=" || sCondition == "like")
                            {
                                prepareSearchCondition();
                                sSearchCondition += sDBField + ">=" + lpwebfrontend.GetSQLDate(dtmDate) + " AND " + sDBField + "<" + lpwebfrontend.GetSQLDate(dtmDateGE);
                            }
                            else if (sCondition == "<>" || sCondition == "not like")
                            {
                                prepareSearchCondition();
                                sSearchCondition += "(" + sDBField + "<" + lpwebfrontend.GetSQLDate(dtmDate) + " OR " + sDBField + ">=" + lpwebfrontend.GetSQLDate(dtmDateGE) + ")";
                            }
                            else
                            {
                                prepareSearchCondition();
                                sSearchCondition += sDBField + sCondition + lpwebfrontend.GetSQLDate(dtmDate);
                            }
                        }
                    }
                    catch
                    {
                        lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", sField, MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 59));
                        this.lblError.Visible = true;
                    }
                }
                else if (sField == "Projectname")
                {
                    // Project search. An empty value uses the empty-or-null tests. Otherwise
                    // findProjects is asked for projects matching the value under the chosen
                    // operator, and each found project ID is OR-ed as an exact match.
                    if (sValue == "")
                    {
                        if (sCondition == "not like" || sCondition == "<>")
                        {
                            prepareSearchCondition();
                            sSearchCondition += "(" + sDBField + "!='' OR " + sDBField + " is not null)";
                        }
                        else
                        {
                            prepareSearchCondition();
                            sSearchCondition += "(" + sDBField + " " + sCondition + " '' OR " + sDBField + " is null)";
                        }
                    }
                    else
                    {
                        ArrayList alProjects = null;
                        try
                        {
                            alProjects = lpwebfrontend.findProjects(sValue, sCondition);
                        }
                        catch (Exception exc)
                        {
                            log.Error("Error while searching for field " + sField + ": ", exc);
                        }

                        // With found projects the clause becomes "(field = 'ID1' OR field =
                        // 'ID2')". With none, the raw operator and quoted value are compared with
                        // the field instead.
                        if (alProjects.Count > 0)
                        {
                            prepareSearchCondition();
                            sSearchCondition += "(";
                            for (int i = 0; i < alProjects.Count; i++)
                            {
                                if (i > 0)
                                    sSearchCondition += " OR ";
                                sSearchCondition += sDBField + " = '" + (alProjects[i] as LpWeb.WebProject).ProjectID + "'";
                            }
                            sSearchCondition += ")";
                        }
                        else
                        {
                            prepareSearchCondition();
                            sSearchCondition += sDBField + " " + sCondition + " '" + sValue.Replace("'", "''") + "'";
                        }
                    }
                }
            }

            // Special search (ddlProjects)
            string sProject = ddlProjects.SelectedValue.Trim();
            // The project combo filter. "%" or empty means all projects. The prefix comes from the
            // table list: activation reports use A, the address list C, and the remaining reports
            // R.
            if (sProject != "" && sProject != "%")
            {
                log.Debug("Report.Search for Project");
                if (sSearch_Table.ToLower().IndexOf("tblwasactivation") != -1)
                {
                    prepareSearchCondition();
                    sSearchCondition += "A.Projectname like '" + sProject.Replace("'", "''") + "'";
                }
                else if (sSearch_Table.ToLower().IndexOf("tblcustomerinfo") != -1)
                {
                    prepareSearchCondition();
                    sSearchCondition += "C.Projectname like '" + sProject.Replace("'", "''") + "'";
                }
                else
                {
                    prepareSearchCondition();
                    sSearchCondition += "R.Projectname like '" + sProject.Replace("'", "''") + "'";
                }
            }

            //Special search (Customerame)
            string sCustomername = this.tbCustomername.Text.Trim();
            if (sCustomername != "")
            {
                log.Debug("Report.Search for Customername");
                // Customer names are searched as substrings, and only in reports whose table list
                // contains tblWASRequest; the address list and license files ignore the box.
                if (sSearch_Table.ToLower().IndexOf("tblwasrequest") != -1)
                {
                    prepareSearchCondition();
                    sSearchCondition += "R.Customername like '%" + sCustomername.Replace("'", "''") + "%'";
                }
            }

            //Special search (Entrykey)
            string sEntrykey = this.tbEntrykey.Text.Trim();
            // Entry keys are searched as substrings: A.Entrykey for activation and request
            // reports, C.EntryKey for the address list, R.TheKey otherwise.
            if (sEntrykey != "")
            {
                log.Debug("Report.Search for Entrykey");
                if (sSearch_Table.ToLower().IndexOf("tblwasactivation") != -1)
                {
                    prepareSearchCondition();
                    sSearchCondition += "A.Entrykey like '%" + sEntrykey.Replace("'", "''") + "%'";
                }
                else if (sSearch_Table.ToLower().IndexOf("tblcustomerinfo") != -1)
                {
                    prepareSearchCondition();
                    sSearchCondition += "C.EntryKey like '%" + sEntrykey.Replace("'", "''") + "%'";
                }
                else
                {
                    prepareSearchCondition();
                    sSearchCondition += "R.TheKey like '%" + sEntrykey.Replace("'", "''") + "%'";
                }
            }
        }
    }

    /// <summary>
    /// Writes the connector before the next clause. The first call picks " AND " for reports whose
    /// SQL already has a WHERE, and " WHERE " for the address list, plain requests and any other
    /// code. Later calls add " AND " unless the fragment already ends with "AND " or "WHERE ".
    /// Repeated calls before a clause therefore add only one connector, and once a clause such as
    /// "R.RequestTime &gt;= …" has been added, the next call adds " AND ".
    /// </summary>
    private void prepareSearchCondition()
    {
        log.Debug("Report.prepareSearchCondition called");
        if (sSearchCondition == "")
        {
            switch (lpwebfrontend.iReport)
            {
                case REPORT_ACTIVATIONS:
                case REPORT_ERRONEOUS_ACTIVATIONS:
                case REPORT_LOCKED_LICENCES:
                case REPORT_LICENCE_VERIFICATION_CHECKS:
                case REPORT_MOVED_LICENCES:
                case REPORT_SUCCESSFUL_ACTIVATIONS:
                case REPORT_ERRONEOUS_REQUESTS:
                case REPORT_SUCCESSFUL_REQUESTS:
                case REPORT_REACTIVATIONS:
                case REPORT_REUSED_ACTIVATIONS:
                    sSearchCondition += " AND ";
                    break;
                case REPORT_ADRESS_LIST:
                case REPORT_REQUESTS:
                    sSearchCondition += " WHERE ";
                    break;
                default:
                    sSearchCondition += " WHERE ";
                    break;
            }
        }
        else if (sSearchCondition.Substring(sSearchCondition.Length - 4, 4) != "AND " && sSearchCondition.Substring(sSearchCondition.Length - 6, 6) != "WHERE ")
            sSearchCondition += " AND ";
    }

    /// <summary>
    /// Runs before any control event on each request. It checks the session login and report right,
    /// and rebuilds the per-request state: the SQL texts, calendar formats and a cleared error
    /// label. On first load it creates the report data, opens the requested report and fills the
    /// labels; on postbacks it only looks the report data up again so the event handlers can use
    /// it.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Registers this page's AjaxMethod members with AjaxPro so the client script can call
        // GetCalendarDate.
        AjaxPro.Utility.RegisterTypeForAjax(typeof(Report));
        lpwebfrontend = (LPWASInterface.LPWebFrontend)Session["LPWebFrontend"];
        bool bUserRightSet = true;

        try
        {
            // An empty username sends the user to the login page. A missing session entry throws
            // and reaches the general catch, which does the same. A user without the "Reports"
            // right is sent to the tools page further down.
            if (Session["Username"].ToString() == "")
                Server.Transfer("Login.aspx?timeout=true");
            else if (!lpwebfrontend.userloggedin.getFieldByName("Reports").AsBoolean)
                bUserRightSet = false;
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Server.Transfer ends the request by throwing ThreadAbortException; rethrowing keeps
            // the general catch below from treating that as a missing session.
            throw;
        }
        catch
        {
            Server.Transfer("Login.aspx?timeout=true");
        }

        log.Info("Report.aspx");
        if (bUserRightSet == true)
        {
            // The database property object is created once per session and then reused from
            // Session["dbp"].
            dbp = Session["dbp"] as PelteLin.NET.SJDBProperty;
            if (dbp == null)
            {
                dbp = new PelteLin.NET.SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                Session["dbp"] = dbp;
            }

            Master.Theme = 0;

            // The SQL texts are instance fields and are lost after every request, so they must be
            // rebuilt here before any event handler calls Search or FillGrid.
            InitAttributes();
            InitAjaxCalendar();
            // Search treats a non-empty lblError as a parse error, so it is cleared here on each
            // request.
            lblError.Visible = false;
            lblError.Text = "";

            if (!Page.IsPostBack)
            {
                // A new report data object with a fresh four-letter ID is made when no grid has
                // been built yet in this request.
                if (iReqCount == 0)
                {
                    reportData = new LPWASInterface.LPWASReportData(NewReportID());
                }
                // The ID is kept in a hidden field so postbacks can find this report's data in the
                // session's ReportCollection again.
                hfReportId.Value = reportData.ID;
                lpwebfrontend.ReportCollection.add(reportData);
                lblGridHeader.Text = "";
                sSearchCondition = "";
                FillCombos();

                // The "openreport" query parameter selects the report. Each case sets the
                // localized report name and the report code, then runs the first search. An
                // unknown or missing value opens no report and runs no search.
                switch (Request.Params["openreport"])
                {
                    case "activation":
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 76);
                        lpwebfrontend.iReport = REPORT_ACTIVATIONS;
                        DoSearch();
                        break;
                    case "requests":
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 116);
                        lpwebfrontend.iReport = REPORT_REQUESTS;
                        DoSearch();
                        break;
                    case "addresslist":
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 214);
                        lpwebfrontend.iReport = REPORT_ADRESS_LIST;
                        // The address list hides the date range and customer-name controls; their
                        // boxes stay empty, so Search adds no date or customer-name clauses for
                        // it.
                        this.tbStartDate.Visible = false;
                        this.tbEndDate.Visible = false;
                        this.lblStartDate.Visible = false;
                        this.lblEndDate.Visible = false;
                        this.lblCustomername.Visible = false;
                        this.tbCustomername.Visible = false;
                        DoSearch();
                        break;
                    case "erractivations":
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 180);
                        lpwebfrontend.iReport = REPORT_ERRONEOUS_ACTIVATIONS;
                        DoSearch();
                        break;
                    case "errrequests":
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 292);
                        lpwebfrontend.iReport = REPORT_ERRONEOUS_REQUESTS;
                        DoSearch();
                        break;
                    case "lockedlicences":
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 128);
                        lpwebfrontend.iReport = REPORT_LOCKED_LICENCES;
                        DoSearch();
                        break;
                    case "licverchecks":
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 217);
                        lpwebfrontend.iReport = REPORT_LICENCE_VERIFICATION_CHECKS;
                        DoSearch();
                        break;
                    case "movedlics":
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 86);
                        lpwebfrontend.iReport = REPORT_MOVED_LICENCES;
                        DoSearch();
                        break;
                    case "succactivations":
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 179);
                        lpwebfrontend.iReport = REPORT_SUCCESSFUL_ACTIVATIONS;
                        DoSearch();
                        break;
                    case "succrequests":
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 137);
                        lpwebfrontend.iReport = REPORT_SUCCESSFUL_REQUESTS;
                        DoSearch();
                        break;
                    case "reactivations":
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 286);
                        lpwebfrontend.iReport = REPORT_REACTIVATIONS;
                        DoSearch();
                        break;
                    case "reusedactivations":
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 288);
                        lpwebfrontend.iReport = REPORT_REUSED_ACTIVATIONS;
                        DoSearch();
                        break;
                    case "licensefiles":
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 399);
                        lpwebfrontend.iReport = REPORT_LICENSE_FILES;
                        DoSearch();
                        break;
                    default:
                        reportData.ReportName = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 33);
                        lpwebfrontend.iReport = REPORT_NO;
                        break;
                }
                // Labels are filled after DoSearch so the grid header includes the record count.
                FillLabels();
            }
            else
                reportData = lpwebfrontend.ReportCollection[hfReportId.Value];
        }
        else
        {
            log.Debug("Access Denied!");
            // Users without the report right are transferred to the tools page with an
            // access-denied flag.
            Server.Transfer("Tools.aspx?access=denied");
        }
    }

    /// <summary>
    /// sSearchCondition does not survive between requests, so Search rebuilds it before the grid is
    /// filled for the new page. The sort expression from ViewState keeps the current order while
    /// paging.
    /// </summary>
    protected void gvReports_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        Search();
        FillGrid(e.NewPageIndex, ViewState["SortExpression"] as string ?? "");
    }

    /// <summary>
    /// Normalises the three free-text inputs with ValidateString and writes the results back into
    /// the boxes, so Search and the report filter read the cleaned text; then searches.
    /// </summary>
    protected void ButtonSearch_Click(object sender, EventArgs e)
    {
        log.Debug("Report.Search called");
        tbCustomername.Text = LPWASInterface.LPWebFrontend.ValidateString(tbCustomername.Text);
        tbEntrykey.Text = LPWASInterface.LPWebFrontend.ValidateString(tbEntrykey.Text);
        TextBoxSearchValue.Text = LPWASInterface.LPWebFrontend.ValidateString(TextBoxSearchValue.Text);
        DoSearch();
    }

    /// <summary>
    /// Same input cleaning and search as ButtonSearch_Click.
    /// </summary>
    protected void lbSearch_Click(object sender, EventArgs e)
    {
        log.Debug("Report.Search called");
        tbCustomername.Text = LPWASInterface.LPWebFrontend.ValidateString(tbCustomername.Text);
        tbEntrykey.Text = LPWASInterface.LPWebFrontend.ValidateString(tbEntrykey.Text);
        TextBoxSearchValue.Text = LPWASInterface.LPWebFrontend.ValidateString(TextBoxSearchValue.Text);
        DoSearch();
    }

    /// <summary>
    /// Runs DoSearch so gvReport and reportData reflect the current filters, then asks
    /// ASReportGenerator to write a spreadsheet named after the header text with spaces removed. On
    /// success the browser is redirected to the file's URL under the session's user directory; on
    /// failure a localized error is shown.
    /// </summary>
    protected void lbGenerateReport_Click(object sender, EventArgs e)
    {
        LPWASInterface.ASReportGenerator asReportGen = new LPWASInterface.ASReportGenerator();
        DoSearch();

        string sFilePath = Session["UserDirectory"].ToString() + lblHeader.Text.Replace(" ", "") + ".xlsx";

        if (asReportGen.GenerateReport(sFilePath, lblHeader.Text, this.gvReport, lpwebfrontend, dbp, this.ddlProjects.SelectedItem.Text, this.tbEntrykey.Text, this.tbStartDate.Text, this.tbEndDate.Text, this.ddlSearchField.SelectedValue, this.ddlSearchCondition.SelectedValue, this.TextBoxSearchValue.Text, this.tbCustomername.Text))
        {
            // The URL is built from the session ID and the same file name as the disk path, so
            // both use the header text with spaces removed.
            string sFileUrl = "pagecontent/UserDirectories/" + Session.SessionID + "/" + lblHeader.Text.Replace(" ", "") + ".xlsx";
            Response.Redirect(sFileUrl);
        }
        else
        {
            lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 398);
            lblError.Visible = true;
        }
    }

    /// <summary>
    /// A new sort always returns to the first page. The expression is kept in ViewState so later
    /// paging requests reuse it.
    /// </summary>
    protected void gvReports_Sorting(object sender, GridViewSortEventArgs e)
    {
        Search();
        ViewState["SortExpression"] = e.SortExpression;
        FillGrid(0, e.SortExpression);
    }

    /// <summary>
    /// Sets the filter to display on excell-reports
    /// </summary>
    private void SetReportFilter()
    {
        // Called by FillGrid after every grid build, so the spreadsheet header always shows the
        // project, entry key, date range, field search and customer name that produced the current
        // grid.
        log.Debug("Report.SetReportFilter called");
        reportData.RepFilterProject = this.ddlProjects.SelectedItem.Text;
        reportData.RepFilterEntryKey = this.tbEntrykey.Text;
        reportData.RepFilterFrom = this.tbStartDate.Text;
        reportData.RepFilterTo = this.tbEndDate.Text;
        reportData.RepFilterField = ddlSearchField.SelectedValue;
        reportData.RepFilterCondition = ddlSearchCondition.SelectedValue;
        reportData.RepFilterValue = TextBoxSearchValue.Text;
        reportData.RepFilterCustomername = tbCustomername.Text;
    }
}
