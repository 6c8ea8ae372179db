/*
 * Serves a logged-in user's table export as a CSV download link. Page_Load sends users without a
 * session user name to the login page, then picks the active tab from the "type" query value. The
 * browser then calls DoExport through AjaxPro. That call reads the SQL and field list held on the
 * session's LPWebFrontend object, formats the rows and writes the file under the configured export
 * folder. It returns the relative link and any error text joined by '#'.
 */
using log4net;
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BrimeVik;
using MKLanguageCollection;
using LPWASInterface;
using PelteLin.NET;
using AjaxPro;

public class GenerateExport : System.Web.UI.Page, IRequiresSessionState
{
    protected LPWASHeader header;
    protected LPWASTabulators tabs;
    protected System.Web.UI.WebControls.Label lblError;
    protected System.Web.UI.WebControls.Image ImageProgressbar;
    protected HtmlInputButton BtnDownload;
    protected HyperLink HyperLinkDown;
    protected TextBox TextBoxPath;
    protected System.Web.UI.WebControls.Label LabelStatus;
    protected HiddenField hfExportType;
    protected HtmlForm Form1;

    /// <summary>
    /// Loaded from Session["LPWebFrontend"] in Page_Load and again in DoExport, so each entry point
    /// reads the session's current object rather than relying on the other having run.
    /// </summary>
    private LPWebFrontend lpwebfrontend;

    /// <summary>
    /// One logger for the class, named after the declaring type found by reflection.
    /// </summary>
    private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Returns the profile that is stored per-user
    /// </summary>
    /// 
    protected new System.Web.Profile.DefaultProfile Profile
    {
        // Casts the context profile so page code gets the typed DefaultProfile.
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }

    /// <summary>
    /// Returns the application instance for the site
    /// </summary>
    protected new ASP.global_asax ApplicationInstance
    {
        // Casts the running application object to the site's global_asax type.
        get { return (ASP.global_asax)Context.ApplicationInstance; }
    }
    
    //wird beim Laden der Seite aufgerufen
    protected void Page_Load(object sender, System.EventArgs e)
    {
        //AJAX
        AjaxPro.Utility.RegisterTypeForAjax(typeof(GenerateExport));

        //Objekt lpwebfrontend aus der Session holen
        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

        //wenn User noch nicht eingeloggt Logout
        try
        {
            // A missing session entry makes ToString throw, which the general catch turns into the
            // same transfer as an empty name.
            if (Session["Username"].ToString() == "")
            {
                this.Server.Transfer("Login.aspx?timeout=true");
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Server.Transfer ends the request by raising ThreadAbortException; rethrowing it
            // keeps the general catch below from transferring a second time.
            throw;
        }
        catch (Exception)
        {
            this.Server.Transfer("Login.aspx?timeout=true");
        }

        // Stores the query value in the hidden field; it also decides the tab below.
        hfExportType.Value = Request.Params["type"];

        log.Info("GenerateExport.aspx");

        // "view" selects tab 1; any other value, including a missing one, selects tab 0.
        if (hfExportType.Value == "view")
            this.tabs.Initialize(1, false);
        else
            this.tabs.Initialize(0, false);

        // Button texts are set only on the first request, not on postbacks.
        if (!IsPostBack)
        {
            FillLabels();//Labels füllen
        }
    }


    #region Methoden

    /// <summary>
    /// Exportiert das Tabellenlayout in eine Datei, die entweder auf dem Server abgelegt wird, oder im Browser angezeigt wird
    /// type = report | activation | request
    /// </summary>
    private string ExportReport(string type)
    {
        #region declarations
        string sSQL = "";
        string sInfo = ""; //'WAS 5.3
        // Relative URL prefix for the returned link, while sExportPath is the file-system folder
        // the file is written to.
        string sDownLoadFile = "export/";
        string sExportPath = SWUtil.getAppConfig("exportpath", "export", true);
        string sDownLoadLink = "";

        System.Data.SqlClient.SqlConnection myConnection = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
        System.Data.SqlClient.SqlDataAdapter myDataAdapter = new System.Data.SqlClient.SqlDataAdapter();
        #endregion

        log.Debug("GenExport.ExportReport called");
        try
        {
            //Pfad muß immer mit Backslash enden
            if (sExportPath[sExportPath.Length - 1].ToString() != "\\")
            { sExportPath = sExportPath + "\\"; }
            System.IO.Directory.CreateDirectory(sExportPath);

            // Only "report" is tested against the argument; the activation and request branches
            // test lpwebfrontend.sShowGrid instead. Each file name ends in the user's Alias, so a
            // user's new export overwrites their previous one.
            if (type == "report")
            {
                sSQL = lpwebfrontend.SQL4Export;
                sDownLoadFile = sDownLoadFile + "Reportexport_" + lpwebfrontend.userloggedin.getFieldByName("Alias").AsString + ".csv";
                sInfo = sExportPath + "Reportexport_" + lpwebfrontend.userloggedin.getFieldByName("Alias").AsString + ".csv";
            }
            else if (lpwebfrontend.sShowGrid == "activation")
            {
                sSQL = lpwebfrontend.SQL4Export;
                sDownLoadFile = sDownLoadFile + "Activationexport_" + lpwebfrontend.userloggedin.getFieldByName("Alias").AsString + ".csv";
                sInfo = sExportPath + "Activationexport_" + lpwebfrontend.userloggedin.getFieldByName("Alias").AsString + ".csv";
            }
            else if (lpwebfrontend.sShowGrid == "request")
            {
                sSQL = lpwebfrontend.SQL4Export;
                sDownLoadFile = sDownLoadFile + "Requestexport_" + lpwebfrontend.userloggedin.getFieldByName("Alias").AsString + ".csv";
                sInfo = sExportPath + "Requestexport_" + lpwebfrontend.userloggedin.getFieldByName("Alias").AsString + ".csv";
            }
            

            myDataAdapter = new System.Data.SqlClient.SqlDataAdapter(sSQL, myConnection);
            System.Data.DataTable myDataTable = new System.Data.DataTable();
            myDataAdapter.Fill(myDataTable);
            //auf Filginforamtionen reagieren
            lpwebfrontend.DataFields4Export.Add(new DataField(LanguageCollection.getTextForID(lpwebfrontend.Language, 252), "Notice"
                , 1, System.TypeCode.String, true, false));

            lpwebfrontend.DataFields4Export.FormatDataTable(myDataTable, true);
            lpwebfrontend.DataFields4Export.ManipulateDataTable(myDataTable);

            // After CreateDirectory the folder normally exists and is written to directly;
            // otherwise sInfo is mapped as a path inside the web application.
            if (System.IO.Directory.Exists(sExportPath))
            {
                lpwebfrontend.Export(myDataTable, sInfo);
            }
            else
            {
                lpwebfrontend.Export(myDataTable, Server.MapPath(sInfo));
            }
            
            // The link is assigned only after the export call returns, so any exception leaves the
            // method returning an empty string.
            sDownLoadLink = sDownLoadFile;

        }
        catch (Exception ex)
        {
            log.Error("Error in ExportReport: ", ex);
            // The error is reported through the session object's ErrorString, which DoExport
            // appends to its result.
            lpwebfrontend.ErrorString = LanguageCollection.getTextForID(lpwebfrontend.Language, 66) + "\r\n" + ex.Message;
        }
        finally
        {
            // The adapter and connection are released whether or not the query or export
            // succeeded.
            myDataAdapter.Dispose();
            myConnection.Close();
            myConnection.Dispose();
        }

        return sDownLoadLink;
    }

    /// <summary>
    /// Entfernt Primär- und Fremdschlüsselfelder aus der DataTable
    /// </summary>
    /// <param name="dt"></param>
    private void RemovePKnFKFields(System.Data.DataTable dt)
    {
        // Walks backwards so RemoveAt does not shift the indices still to be visited. Captions are
        // lower-cased, so matches are case-insensitive substring hits.
        for (int i = dt.Columns.Count - 1; i >= 0; i--)
        {
            string sCaption = dt.Columns[i].Caption.ToLower();
            if (sCaption.IndexOf("idwasrequest") != -1
                || sCaption.IndexOf("idxwasrequest") != -1
                || sCaption.IndexOf("idwasactivation") != -1
                || sCaption.IndexOf("idxwasactivation") != -1
                || sCaption.IndexOf("idhistory") != -1
                || sCaption.IndexOf("idcustomerinfo") != -1)
            {
                dt.Columns.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Kopiert den Inhalt der ersten Tabelle eines DataSets in ein neues DataSet
    /// </summary>
    /// <param name="ds"></param>
    /// <param name="sType"></param>
    private System.Data.DataSet formatDataSet(System.Data.DataSet ds, string sType)
    {
        System.Data.DataSet newset = new System.Data.DataSet();
        newset.Tables.Clear();
        // Only the first table is passed to the DataTable overload, so the new set holds exactly
        // one table.
        newset.Tables.Add(formatDataSet(ds.Tables[0], sType));
        return newset;
    }

    /// <summary>
    /// Überprüfung der Felder anhand der Feldliste und bei Treffer modifikation des Zieldatensatzes.
    /// </summary>
    /// <param name="dt"></param>
    /// <param name="sType"></param>
    private System.Data.DataTable formatDataSet(System.Data.DataTable dt, string sType)
    {
        log.Debug("GenExport.formatDataSet called");
        System.Data.DataTable trgTable = new System.Data.DataTable();

        string sSkipFields = "";

        // alle Felder übernehmen in die neue Tabelle
        trgTable = dt.Copy();

        //Felder, die nicht in der Liste stehen, werden gelöscht
        for (int i = dt.Columns.Count - 1; i >= 0; i--)
        {
            // A column is kept only when its caption occurs in sSkipFields. The copy has the same
            // column order as dt, so index i names the same column in both.
            if (sSkipFields.IndexOf(dt.Columns[i].Caption) == -1)
            {
                trgTable.Columns.RemoveAt(i);
            }
        }
        
        return trgTable;
    }


    #region AjaxPro

    /// <summary>
    /// starts the export
    /// <returns></returns>
    /// </summary>
    [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
    public string DoExport(string type)
    {
        lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];
        // Cleared first so an error from an earlier call is not appended to this result.
        lpwebfrontend.ErrorString = "";

        // A success gives, for example, "export/Reportexport_abc.csv#". A failure gives "#"
        // followed by the error text.
        return ExportReport(type) + "#" + lpwebfrontend.ErrorString;
    }

    #endregion

    /// <summary>
    /// Texte der SPrache in die GUI schreiben.
    /// </summary>
    private void FillLabels()
    {
        log.Debug("GenExport.FillLabels called");
        // Text ID 57 in the session's language becomes the download button's caption.
        BtnDownload.Value = LanguageCollection.getTextForID(lpwebfrontend.Language, 57);
    }

    #endregion
}
