/*
 * Backs an ASP.NET page that edits the company information record: its name, an uploaded logo
 * image and, on hosting installations, a hosting package. Page_Load checks the session user and
 * keeps one SJDBProperty object per session. On first load it reads tblCompanyInformation into
 * compInfo, stores it in Session["CompanyInformation"] and fills the labels, form and dropdown. On
 * postback it only restores compInfo from the session, so the click handlers work on that session
 * copy. Save copies form values into compInfo and writes it through dbp, opening and closing the
 * connection around the call; Upload and DeleteImage change only the Logo field, call Save(true)
 * and redirect back here so the page reloads.
 */
using log4net;
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MKLanguageCollection;
using LPWASInterface;
using PelteLin.NET;

using System.IO;

/// <summary>
/// In this page the information about the company is edited.
/// </summary>
public partial class CompanyInformationView : System.Web.UI.Page
{
    /// <summary>
    /// One logger for the whole class, named after the declaring type.
    /// </summary>
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Connection object kept in Session["dbp"] and assigned in Page_Load for permitted users, so
    /// Save, Upload and DeleteImage rely on Page_Load having run first in the same request.
    /// </summary>
    private PelteLin.NET.SJDBProperty dbp;
    private LPWebFrontend lpwebfrontend;
    /// <summary>
    /// Record being edited; null when the first-load read fails, and on postbacks taken back from
    /// Session["CompanyInformation"].
    /// </summary>
    private CompanyInformation compInfo;

    /// <summary>
    /// Fills the labels in the page with language specific texts.
    /// </summary>
    private void FillLabels()
    {
        log.Debug(@"CompInfo.FillLabels called");
        // Every text is looked up by numeric ID in the user's language; field labels get a
        // trailing colon, which Upload strips again when naming the logo field in an error.
        this.lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(
                                    lpwebfrontend.Language, 28);
        this.lblSubHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(
                                lpwebfrontend.Language, 417);
        this.lblReqInfo.Text = "=" + MKLanguageCollection.LanguageCollection.getTextForID(
                                lpwebfrontend.Language, 11);
        this.lbSave.Text = MKLanguageCollection.LanguageCollection.getTextForID(
                                lpwebfrontend.Language, 72);
        this.lbCancel.Text = MKLanguageCollection.LanguageCollection.getTextForID(
                                lpwebfrontend.Language, 34);
        lblInformation.Text = MKLanguageCollection.LanguageCollection.getTextForID(
                                        lpwebfrontend.Language, 419);
        lblCompanyName.Text = MKLanguageCollection.LanguageCollection.getTextForID(
                                        lpwebfrontend.Language, 192) + ":";
        lblLogo.Text = MKLanguageCollection.LanguageCollection.getTextForID(
                                        lpwebfrontend.Language, 415) + ":";
        lblHostingPackage.Text = MKLanguageCollection.LanguageCollection.getTextForID(
                                        lpwebfrontend.Language, 416) + ":";
    }

    /// <summary>
    /// Fill the form in the page with data
    /// </summary>
    private void FillForm()
    {
        tbCompanyName.Text = compInfo.getFieldByName("CompanyName").AsString;
        // An empty Logo shows the upload row and hides the image row, otherwise the reverse.
        if (String.IsNullOrEmpty(compInfo.getFieldByName("Logo").AsString))
        {
            trUplLogo.Visible = true;
            trImgLogo.Visible = false;
        }
        else
        {
            trUplLogo.Visible = false;
            trImgLogo.Visible = true;
            // Logo holds only a file name, and the folder prefix here matches the one Upload
            // writes to and DeleteImage deletes from.
            imgCompanyLogo.ImageUrl = "pagecontent/img/" + compInfo.getFieldByName("Logo").AsString;
        }
    }

    /// <summary>
    /// Fill the dropdownlists in the form
    /// </summary>
    private void FillCombos()
    {
        log.Debug(@"CompInfo.FillCombos called");
        try
        {
            if (lpwebfrontend.IsHosting)
            {
                trHostingPackage.Visible = true;
                ddlHostingPackage.Items.Clear();
                // Value "0" with empty text is the blank choice; values 1 to 10 show text IDs 2500
                // to 2509, so value n shows text 2499 + n, e.g. "3" shows text 2502.
                ListItem li = new ListItem("", "0");
                ddlHostingPackage.Items.Add(li);
                li = new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2500), "1");
                ddlHostingPackage.Items.Add(li);
                li = new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2501), "2");
                ddlHostingPackage.Items.Add(li);
                li = new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2502), "3");
                ddlHostingPackage.Items.Add(li);
                li = new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2503), "4");
                ddlHostingPackage.Items.Add(li);
                li = new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2504), "5");
                ddlHostingPackage.Items.Add(li);
                li = new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2505), "6");
                ddlHostingPackage.Items.Add(li);
                li = new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2506), "7");
                ddlHostingPackage.Items.Add(li);
                li = new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2507), "8");
                ddlHostingPackage.Items.Add(li);
                li = new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2508), "9");
                ddlHostingPackage.Items.Add(li);
                li = new ListItem(MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2509), "10");
                ddlHostingPackage.Items.Add(li);
                // A stored package with no matching item makes the SelectedValue setter throw, as
                // does a null compInfo; the catch below only logs it, and the Enabled line is then
                // skipped.
                ddlHostingPackage.SelectedValue = compInfo.getFieldByName("HostingPackage").AsInteger.ToString();
                // Only the user named "supervisor" may change the package; Save repeats this check
                // before copying the list value, so other users never store it.
                ddlHostingPackage.Enabled = (lpwebfrontend.userloggedin.getFieldByName("Username").AsString == "supervisor");
            }
            else
            {
                trHostingPackage.Visible = false;
            }
        }
        catch (Exception ec)
        {
            log.Error(@"Error while filling DropDownLists: ", ec);
        }
    }

    /// <summary>
    /// Save the data to the database
    /// </summary>
    private void Save(bool onlyLogo)
    {
        // Upload and DeleteImage pass true, so unsaved edits in the text box and list are not
        // written along with a logo change.
        if (!onlyLogo)
        {
            compInfo.getFieldByName("CompanyName").AsString = tbCompanyName.Text;
            if ((lpwebfrontend.IsHosting) && (lpwebfrontend.userloggedin.getFieldByName("Username").AsString == "supervisor"))
                compInfo.getFieldByName("HostingPackage").AsInteger = Convert.ToInt32(ddlHostingPackage.SelectedValue, 10);
        }
        try
        {
            dbp.open("", "");
            dbp.CurrentUser = lpwebfrontend.userloggedin.getFieldByName("Username").AsString;
            // A false return and an exception both end in the same save.failed message; only the
            // exception is logged.
            if (compInfo.storeInRecord(dbp))
            {
                lblInfo.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 421);
                lblInfo.Visible = true;
            }
            else
            {
                lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(
                            lpwebfrontend.Language, "save.failed");
                lblError.Visible = true;
            }

        }
        catch (Exception ec)
        {
            log.Error(@"CompanyInformationView.Save causes an exception: ", ec);
            lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(
                            lpwebfrontend.Language, "save.failed");
            lblError.Visible = true;
        }
        finally
        {
            // Closing only when open covers the case where open itself threw.
            if (dbp.Open)
            {
                dbp.close();
            }
        }
    }

    /// <summary>
    /// Upload the logo
    /// </summary>
    private void Upload()
    {
        string filename = uploadLogo.PostedFile.FileName;
        try
        {
            if (!String.IsNullOrEmpty(filename))
            {
                log.Debug(@"Upload file: " + filename);
                // Client paths may use forward slashes; turning them into backslashes lets
                // GetFileName keep only the last segment, e.g. "C:/pics/logo.PNG" gives
                // "logo.PNG".
                string fname = Path.GetFileName(filename.Replace('/', '\\'));
                // Lower-casing lets ".PNG" pass the allowed-extension list.
                string ext = Path.GetExtension(fname).ToLowerInvariant();
                if (!new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp" }.Contains(ext))
                {
                    throw new ArgumentException("Invalid upload file type: " + filename);
                }
                // The client's name supplies only the extension; the stored name is a new GUID in
                // 32-digit "N" form plus that extension, so uploads never overwrite each other.
                fname = Guid.NewGuid().ToString("N") + ext;
                // The full path gets a trailing separator so the StartsWith test below compares
                // whole folder names.
                string imgDir = Path.GetFullPath(Server.MapPath(".\\pagecontent\\img\\"));
                if (!imgDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    imgDir += Path.DirectorySeparatorChar;
                }
                string target = Path.GetFullPath(Path.Combine(imgDir, fname));
                // The target must lie inside imgDir and be longer than it; any failure here
                // reaches the catch and shows unexpected.error.
                if (String.IsNullOrEmpty(fname)
                    || !target.StartsWith(imgDir, StringComparison.OrdinalIgnoreCase)
                    || target.Length <= imgDir.Length)
                {
                    throw new ArgumentException("Invalid upload file name: " + filename);
                }

                uploadLogo.PostedFile.SaveAs(target);
                compInfo.getFieldByName("Logo").AsString = fname;
                // Saves only the new Logo value, then redirects so the page reloads as a first
                // load and shows the image row.
                Save(true);
                Response.Redirect("CompanyInformationView.aspx");
            }
            else
            {
                // No file chosen: specify.field names the logo label without its colon.
                log.Error(@"No upload file specified!");
                lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(
                                lpwebfrontend.Language, "specify.field", lblLogo.Text.Replace(":",""));
                lblError.Visible = true;
            }
        }
        catch (Exception ec)
        {
            log.Error(@"CompanyInformationView.Upload causes an exception: ", ec);
            lblError.Text = LPWASInterface.LPWASLanguageCollection.getErrorText(
                            lpwebfrontend.Language, "unexpected.error");
            lblError.Visible = true;
        }
    }

    private void DeleteImage()
    {
        try
        {
            // The file name comes from the stored Logo value with directory parts dropped by
            // GetFileName; Logo is cleared before the file is deleted and the record saved.
            string filename = Server.MapPath(".\\pagecontent\\img\\") + Path.GetFileName(compInfo.getFieldByName("Logo").AsString.Replace('/', '\\'));
            compInfo.getFieldByName("Logo").AsString = "";
            File.Delete(filename);
            Save(true);
            Response.Redirect("CompanyInformationView.aspx");
        } 
        catch (Exception) 
        {
        }
    }

    protected void Page_Init(object sender, System.EventArgs e)
    {
        LPWebFrontend.SurroundTable(tblCompanyInformation);
    }

    /// <summary>
    /// Page Load
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        lpwebfrontend = (LPWebFrontend)this.Session["LPWebFrontend"];
        CompanyInformations compInfos = new CompanyInformations();

        bool UserLoggedIn = true;
        lblError.Visible = false;
        lblInfo.Visible = false;
        lblError.Text = "";

        try
        {
            // Server.Transfer ends the request by throwing ThreadAbortException, which is rethrown
            // below so the general catch does not transfer a second time; a missing session entry
            // lands in that general catch instead.
            if (Session["Username"].ToString().Equals(""))
            {
                this.Server.Transfer("Login.aspx?timeout=true");
            }
            else
            {
                // Users whose CreateKeys flag is false are sent to Tools.aspx with access=denied.
                if (lpwebfrontend.userloggedin.getFieldByName("CreateKeys").AsBoolean == false)
                {
                    UserLoggedIn = false;
                }
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            throw;
        }
        catch (Exception)
        {
            this.Server.Transfer("Login.aspx?timeout=true");
        }

        log.Info(@"AddActivationRequest.aspx");

        if (UserLoggedIn)
        {
            Master.Theme = 2;
            this.Session["ShowLPWASSidebar"] = "true";
            // Created once per session from the "AS3" connection string and reused by later
            // requests.
            dbp = Session["dbp"] as PelteLin.NET.SJDBProperty;
            if (dbp == null) {
                dbp = new PelteLin.NET.SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                Session["dbp"] = dbp;
            }
            if (!IsPostBack)
            {
                try
                {
                    dbp.open("", "");
                    if (compInfos.readCollFromDB(dbp, "select * from tblCompanyInformation"))
                    {
                        // Exactly one row is used directly; zero or several rows give a new
                        // CompanyInformation passed the collection through initObject.
                        if (compInfos.Count == 1)
                        {
                            compInfo = compInfos[0] as CompanyInformation; 
                        }
                        else
                        {
                            compInfo = new CompanyInformation(); 
                            compInfo.initObject(compInfos);
                        }
                    }
                    else
                    {
                        // A failed read, like an exception, leaves compInfo null and shows text
                        // 420.
                        log.Error("No company information read.");
                        lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 420);
                        lblError.Visible = true;
                    }
                }
                catch (Exception ec)
                {
                    log.Error(@"CompanyInformationView.Page_Load causes an exception: ", ec);
                    lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 420);
                    lblError.Visible = true;
                }
                finally
                {
                    if (dbp.Open) dbp.close();
                }
                // Stored even when null, so postbacks can also see a null compInfo.
                Session["CompanyInformation"] = compInfo;
                FillLabels();
                // FillForm runs only with a record; FillCombos catches its own errors.
                if (compInfo != null)
                    FillForm();
                FillCombos();
            }
            else
            {
                // Control values survive in view state; only the record object must come back from
                // the session.
                compInfo = Session["CompanyInformation"] as CompanyInformation;
            }
        }
        else
        {
            log.Debug(@"Access Denied!");
            this.Server.Transfer("Tools.aspx?access=denied");
        }
    }

    /// <summary>
    /// Save
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void lbSave_Click(object sender, EventArgs e)
    {
        log.Debug(@"CompInfo.Send called");
        // Writes the name and, for the supervisor on hosting installations, the package.
        this.Save(false);
    }

    /// <summary>
    /// Cancel editing and return to the tools page
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void lbCancel_Click(object sender, EventArgs e)
    {
        log.Debug(@"CompInfo.Cancel called");
        // Leaves without calling Save, so nothing is written to the database.
        this.Response.Redirect("Tools.aspx");
    }

    protected void imgbtnUpload_Click(object sender, ImageClickEventArgs e)
    {
        log.Debug(@"CompInfo.Upload called");
        this.Upload();
    }
    protected void imgbtnDelete_Click(object sender, ImageClickEventArgs e)
    {
        log.Debug(@"CompInfo.Upload called");
        this.DeleteImage();
    }

}
