/*
 * Signs a user in against tblUser in the AS3 database and sets up the session for the rest of the
 * site. Page_Load shows a timeout or logout notice and fills the captions. btnLogin_Click asks
 * CheckUser for a user id, which requires a matching password and an active account. It then
 * builds an LPWebFrontend for that user, reads the projects from the service configuration and
 * creates a per-session work directory. Finally it stores these in the session and redirects to
 * the password change page or to Tools.aspx.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

using LPWASInterface;


public class Login : System.Web.UI.Page
{

    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    protected System.Web.UI.WebControls.Label lblHeader;
    protected System.Web.UI.WebControls.Label lblUsername;
    protected System.Web.UI.WebControls.TextBox tbUsername;
    protected System.Web.UI.WebControls.Label lblPassword;
    protected System.Web.UI.WebControls.TextBox tbPassword;
    protected System.Web.UI.WebControls.Button btnLogin;
    protected System.Web.UI.WebControls.Label lblInfo;
    protected System.Web.UI.WebControls.Label lblError;

    /// <summary>
    /// No user or language is known before login, so every caption on this page comes from the
    /// English texts.
    /// </summary>
    private const string LANGUAGE = "english";

    /// <summary>
    /// Id of the active user with this name and password, null when there is none. An empty
    /// password lets in an account whose password was reset or never set.
    /// </summary>
    private string CheckUser(string username, string password)
    {
        string sIdUser = null;
        SqlConnection as3conn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
        try
        {
            SqlCommand userCommand = new SqlCommand("select idUser, Password, IsActive from tblUser where Username=@Username", as3conn);
            userCommand.Parameters.AddWithValue("@Username", username);
            as3conn.Open();
            SqlDataReader reader = userCommand.ExecuteReader();
            // Only the first row with this name is read; when there is none, sIdUser stays null
            // and the login is refused.
            if (reader.Read())
            {
                // A NULL stored password is passed to CheckPassword as an empty string.
                string sStored = reader.IsDBNull(1) ? "" : reader.GetValue(1).ToString();
                // A NULL IsActive counts as inactive, so such an account is refused even with the
                // right password.
                bool bActive = !reader.IsDBNull(2) && Convert.ToBoolean(reader.GetValue(2));
                bool bPasswordOk = LPWebFrontend.CheckPassword(password, sStored);
                if (bPasswordOk && bActive)
                    sIdUser = reader.GetValue(0).ToString();
                else
                    log.Info("Login refused for user " + username + (bActive ? "" : " (inactive)"));
            }
            // The reader is closed first so the same open connection can run the LastLogin update.
            reader.Close();

            if (sIdUser != null)
            {
                SqlCommand lastLoginCommand = new SqlCommand("update tblUser set LastLogin=@LastLogin where idUser=@idUser", as3conn);
                lastLoginCommand.Parameters.AddWithValue("@LastLogin", DateTime.Now);
                lastLoginCommand.Parameters.AddWithValue("@idUser", sIdUser);
                lastLoginCommand.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            // Any database error, including one in the LastLogin update after a good password,
            // makes the result null and so refuses the login.
            log.Error("Login.CheckUser: ", ex);
            sIdUser = null;
        }
        finally
        {
            as3conn.Close();
        }
        return sIdUser;
    }

    private void FillLabels()
    {
        lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID(LANGUAGE, 3000); // Log in
        lblUsername.Text = MKLanguageCollection.LanguageCollection.getTextForID(LANGUAGE, 1) + ":";
        lblPassword.Text = MKLanguageCollection.LanguageCollection.getTextForID(LANGUAGE, 2) + ":";
        btnLogin.Text = MKLanguageCollection.LanguageCollection.getTextForID(LANGUAGE, 3000); // Log in
    }

    #region Events

    protected void Page_Load(object sender, EventArgs e)
    {
        log.Info("Login.aspx");
        // Both messages are hidden on every request, so a notice or error shows only on the
        // request that set it.
        lblError.Visible = false;
        lblInfo.Visible = false;
        if (!IsPostBack)
        {
            if (Request.Params["timeout"] == "true")
            {
                lblInfo.Text = MKLanguageCollection.LanguageCollection.getTextForID(LANGUAGE, 3002); // Your session has ended, please log in again.
                lblInfo.Visible = true;
            }
            else if (Request.Params["fromLogout"] == "true")
            {
                lblInfo.Text = MKLanguageCollection.LanguageCollection.getTextForID(LANGUAGE, 3003); // You have been logged out.
                lblInfo.Visible = true;
            }
        }
        // Runs on postbacks too, so the captions are set on every request.
        FillLabels();
    }

    protected void btnLogin_Click(object sender, EventArgs e)
    {
        log.Debug("Login.Login called");

        // The user name is trimmed but the password is passed exactly as typed.
        string sIdUser = CheckUser(tbUsername.Text.Trim(), tbPassword.Text);
        if (sIdUser == null)
        {
            lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID(LANGUAGE, 3001); // Wrong user name or password.
            lblError.Visible = true;
            return;
        }

        LPWebFrontend lpwebfrontend = new LPWebFrontend();
        lpwebfrontend.userloggedin = lpwebfrontend.Users.GetByID(sIdUser);
        lpwebfrontend.user4settings = lpwebfrontend.userloggedin;
        // A password change is forced when the account's ChangePassword flag is set or it has no
        // stored password.
        lpwebfrontend.IsPasswordRequired = lpwebfrontend.userloggedin.getFieldByName("ChangePassword").AsBoolean
            || lpwebfrontend.userloggedin.getFieldByName("Password").Null;

        int rval = lpwebfrontend.projects.readFromXML(PelteLin.NET.SWUtil.getAppConfig("LicProtectorWSConfig", "licprotectorws.config", true));
        // A read error is only logged; the login goes on with whatever projects were read.
        if (rval > 0)
            log.Error("Login: the projects could not be read, error " + rval);

        // For session id "abc" this gives …/pagecontent/UserDirectories/abc plus a trailing
        // separator, so file names can be appended directly; CreateDirectory does nothing when the
        // directory already exists.
        string sUserDirectory = Path.Combine(Server.MapPath("pagecontent/UserDirectories"), Session.SessionID) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(sUserDirectory);

        Session["Username"] = lpwebfrontend.userloggedin.getFieldByName("Username").AsString;
        // These session values must be set before the redirect, because the target pages read
        // them.
        Session["LPWebFrontend"] = lpwebfrontend;
        Session["UserDirectory"] = sUserDirectory;

        if (lpwebfrontend.IsPasswordRequired)
            Response.Redirect("ChangePassword.aspx?idUser=" + sIdUser);
        else
            Response.Redirect("Tools.aspx");
    }

    #endregion

}
