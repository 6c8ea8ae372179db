/*
 * Serves a page where a logged-in user changes a user record's password, language and date format,
 * and sets an email too when the record is "admin" and a password is required. Page_Load takes the
 * LPWebFrontend and a database handle from session, applies Disabling, and on first load sets
 * UserId, then FillLabels and FillControls. On save, checkInput and ValidatePassword decide
 * validity, the old password is checked against the stored one, and the new values are stored
 * before redirecting to Tools.aspx. All methods read and write the shared
 * lpwebfrontend.user4settings record, and validation failures are reported through lblError, whose
 * Visible flag is the validity result.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Collections.Generic;
using PelteLin.NET;
using LPWASInterface;

public partial class ChangePassword : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
	/// <summary>
	/// One logger for the page type; Debug lines trace each step of the password flow.
	/// </summary>
	private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	 
	protected System.Web.UI.WebControls.Image imgHeader;
	protected System.Web.UI.WebControls.Label lblHeader;
	protected System.Web.UI.WebControls.Label lblInformation;
	protected System.Web.UI.WebControls.Label lblSubHeader;
	protected System.Web.UI.WebControls.Label lblUser;
	protected System.Web.UI.WebControls.Label lblReqInfo;
	protected System.Web.UI.WebControls.DropDownList ddlUsers;
	protected System.Web.UI.WebControls.Label lblError;
	protected System.Web.UI.WebControls.Label lblInfo;
	protected System.Web.UI.WebControls.Label lblUsername;
	protected System.Web.UI.WebControls.Label lblUsernameTxt;
	protected System.Web.UI.WebControls.Label lblEmail;
	protected System.Web.UI.WebControls.TextBox tbEmail;
	protected System.Web.UI.HtmlControls.HtmlTableRow trEmail;
	protected System.Web.UI.WebControls.Label LabelOldPwd;
	protected System.Web.UI.WebControls.TextBox tbOldPassword;
	protected System.Web.UI.WebControls.Label LabelNewPwd;
	protected System.Web.UI.WebControls.TextBox tbNewPassword;
	protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidatorNewPassword;
	protected System.Web.UI.WebControls.Label LabelRep;
	protected System.Web.UI.WebControls.TextBox tbRepetition;
	protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidatorRepetition;
	protected System.Web.UI.HtmlControls.HtmlTableRow trLang1;
	protected System.Web.UI.WebControls.Label lblLanguage;
	protected System.Web.UI.WebControls.DropDownList ddlLanguages;
	protected System.Web.UI.HtmlControls.HtmlTableRow trLang2;
	protected System.Web.UI.WebControls.Label lblDateFormat;
	protected System.Web.UI.WebControls.DropDownList ddlDateFormat;
	protected System.Web.UI.HtmlControls.HtmlTableRow trDateFormat;
	protected System.Web.UI.WebControls.LinkButton lbSave;
	protected System.Web.UI.WebControls.LinkButton lbCancel;
	protected System.Web.UI.WebControls.HyperLink hlUserSettings2;
	protected System.Web.UI.WebControls.HyperLink hlCustomizeViewAndModifyScreen;

	/// <summary>
	/// Reloaded from session at the start of every request in Page_Load, so every other member
	/// relies on Page_Load having run first.
	/// </summary>
	private LPWebFrontend lpwebfrontend;
	/// <summary>
	/// A new page instance is built for each request, so this is false unless set on first load
	/// from action=manage or by the user dropdown handler; it must be set before UserId is assigned
	/// because the setter reads it.
	/// </summary>
	private bool bManageUser;

	protected new System.Web.Profile.DefaultProfile Profile
	{
		get { return ((System.Web.Profile.DefaultProfile)(Context.Profile)); }
	}
	
	protected new ASP.global_asax ApplicationInstance
	{
		get { return ((ASP.global_asax)(Context.ApplicationInstance)); }
	}
	
	public new ASMaster Master
	{
		get { return ((ASMaster)(base.Master)); }
	}
	
	string sUserID="";

	private string UserId
	{
		// Assigning reloads user4settings by ID and rebuilds both navigation links; for example,
		// ID 7 in manage mode gives "UserSettings.aspx?action=manage&idUser=7", otherwise
		// "UserSettings.aspx?idUser=7".
		set { sUserID = value; lpwebfrontend.user4settings=lpwebfrontend.Users.GetByID (sUserID);
			  if (bManageUser)
			  {
				  hlUserSettings2.NavigateUrl="UserSettings.aspx?action=manage&idUser="+sUserID;
				  hlCustomizeViewAndModifyScreen.NavigateUrl="DisplayFields.aspx?action=manage&idUser="+sUserID;
			  }
			  else
			  {
				  hlUserSettings2.NavigateUrl="UserSettings.aspx?idUser="+sUserID;
				  hlCustomizeViewAndModifyScreen.NavigateUrl="DisplayFields.aspx?idUser="+sUserID;
			  }
		}
		get { return sUserID; }
	}
	
	/// <summary>
	/// Taken from session or created in Page_Load; Save closes its connection in its finally block
	/// but leaves the object in session.
	/// </summary>
	private SJDBProperty dbp;

	/// <summary>
	/// Checks run in order: all three fields valid strings, then ValidatePassword, then new equals
	/// repetition, then the admin email rule; each failing branch writes its own message into
	/// lblError.
	/// </summary>
	private bool checkInput()
	{
		if (LPWebFrontend.IsValidString (tbOldPassword.Text) &&
			LPWebFrontend.IsValidString (tbNewPassword.Text) &&
			LPWebFrontend.IsValidString (tbRepetition.Text))
		{

			if (ValidatePassword (tbNewPassword.Text)) {

				if (tbNewPassword.Text == tbRepetition.Text)
				{
					// Only while a password is required and the edited record is "admin" must the
					// email box hold a valid address.
					if (lpwebfrontend.IsPasswordRequired &&
					    lpwebfrontend.user4settings.getFieldByName ("Username").AsString == "admin" &&
					    (!LPWebFrontend.IsValidString (tbEmail.Text) || !LPWebFrontend.IsEmail (tbEmail.Text))) {
						log.Debug ("ChngPwd: wrong email");
						lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 261);
						lblError.Visible = true;
					}
				}
				else
				{
					log.Debug ("ChngPwd: new password != repetition");
					lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 29);
					lblError.Visible = true;
				}
			}
		}
		else if (lblError.Text == "")
		{
			log.Debug ("ChngPwd: entries not valid");
			lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 31);
			lblError.Visible = true;
		}
		// Any branch above, including ValidatePassword, that showed an error makes this false.
		return !lblError.Visible;
	}

	private void Save ()
	{
		// Compared before the Language field is overwritten so menus and labels are rebuilt only
		// when needed.
		bool bLangChanged = false;
		try
		{
			if (checkInput ())
			{
				string sSql;
				string sUsername = lpwebfrontend.user4settings.getFieldByName ("Username").AsString;
				if (sUsername != null)
					sUsername = sUsername.Replace ("'", "''");
				sSql = "select Password from tblUser where Username='" + sUsername + "'";

				// Accepted when the stored password is null, found by appending a null test to the
				// same query, or when the typed old password passes CheckPassword against the
				// stored value.
				if (dbp.existsRecord (sSql + " and Password is null") || LPWebFrontend.CheckPassword (tbOldPassword.Text, dbp.getStr (sSql, "Password")))
				{
					string sPassword;
					sPassword = LPWebFrontend.HashPassword (tbNewPassword.Text);
					// Clearing this flag on the record keeps the user from being sent back here to
					// change the password again.
					lpwebfrontend.user4settings.getFieldByName ("ChangePassword").AsBoolean = false;
					lpwebfrontend.user4settings.getFieldByName ("Password").AsString = sPassword;
					if (lpwebfrontend.user4settings.getFieldByName ("Language").AsString != ddlLanguages.SelectedValue)
						bLangChanged = true;
					lpwebfrontend.user4settings.getFieldByName ("Language").AsString = ddlLanguages.SelectedValue;
					lpwebfrontend.user4settings.getFieldByName ("DateFormat").AsString = ddlDateFormat.SelectedValue;
					// Email is written only under the same admin condition that checkInput
					// enforced.
					if (lpwebfrontend.IsPasswordRequired &&
					    lpwebfrontend.user4settings.getFieldByName ("Username").AsString == "admin") {
						lpwebfrontend.user4settings.getFieldByName ("Email").AsString = tbEmail.Text;
					}
					// Only after a successful store is the required-password state lifted and the
					// sidebar and tabs turned back on.
					if (lpwebfrontend.user4settings.storeInRecord (dbp))
					{
						lpwebfrontend.IsPasswordRequired = false;
						if (bLangChanged)
						{
							// Menus and labels are rebuilt in the new language before leaving for
							// Tools.aspx.
							lpwebfrontend.ReloadMenues ();
							FillLabels ();
						}
						Session["EnableLPWASSidebar"]="true";
						Session["EnableLPWASTabs"]="true";
						Response.Redirect ("Tools.aspx");
					} // store in record
					else
					{
						lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 284);
						lblError.Visible = true;
					}
				} // exist old password
				else
				{
					log.Debug ("ChngPwd: old password not correct");
					lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 30);
					lblError.Visible = true;
				}
			} // check input
		} // try
		catch (Exception ex)
		{
			// Any exception is logged and shown with the same text as a failed store.
			log.Error ("ChangePassword.Save causes an exception:", ex);
			lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 284);
			lblError.Visible = true;
		}
		finally
		{
			// Closes the shared connection whether saving succeeded or not.
			if (dbp != null && dbp.Open)
				dbp.close();
		}
	}

	/// <summary>
	/// Loads the page from user4settings; called on first load and after choosing another user.
	/// </summary>
	private void FillControls ()
	{
		log.Debug("ChngPwd: FillControls");
		lblUsernameTxt.Text = lpwebfrontend.user4settings.getFieldByName ("Username").AsString;
		// lblUser names the edited user only when it differs from the logged-in user.
		if (lpwebfrontend.user4settings.getFieldByName ("Username").AsString != "" &&
	        lpwebfrontend.user4settings.getFieldByName ("Username").AsString != lpwebfrontend.userloggedin.getFieldByName ("Username").AsString)
			lblUser.Text = " "+MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 344)+" " + lpwebfrontend.user4settings.getFieldByName ("Username").AsString;
		else
			lblUser.Text = "";
	
		// fill user dropdownlist
		ddlUsers.Items.Clear ();
		// The dropdown lists every username, and the edited one is selected by value.
		for (int i = 0; i < lpwebfrontend.Users.Count; i++)
		{
			ddlUsers.Items.Add (lpwebfrontend.Users [i].getFieldByName ("Username").AsString);
		}
		ddlUsers.SelectedValue = lpwebfrontend.user4settings.getFieldByName ("Username").AsString;

		tbEmail.Text = lpwebfrontend.user4settings.getFieldByName ("eMail").AsString;

		// fill language dropdownlist
		ddlLanguages.Items.Clear ();
		for (int i = 0; i < MKLanguageCollection.LanguageCollection.Languages.Count; i++)
		{
			ListItem li = new ListItem ();
			// TagName is the stored Language value, Name is what the user sees.
			li.Value = MKLanguageCollection.LanguageCollection.Languages [i].TagName;
			li.Text = MKLanguageCollection.LanguageCollection.Languages [i].Name;
			ddlLanguages.Items.Add (li);
		}

		// Setting SelectedValue to a value not in the list throws, so an unknown stored language
		// leaves the first entry selected.
		try
		{
			ddlLanguages.SelectedValue = lpwebfrontend.user4settings.getFieldByName ("Language").AsString;
		}
		catch (Exception) { }

		// fill date format
		String sDay, sMonth, sYear;
		// Today's date is used as a sample; numbers are not zero-padded, so day 5 of month 3 shows
		// "3/5/" then the year in the first item.
		sDay = DateTime.Now.Day.ToString ();
		sMonth = DateTime.Now.Month.ToString ();
		sYear = DateTime.Now.Year.ToString ();

		ddlDateFormat.Items.Clear ();

		ListItem li1 = new ListItem ();
		li1.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 183) + ": " + sMonth + "/" + sDay + "/" + sYear;
		// These fixed values are what Save writes to DateFormat, whatever the displayed sample.
		li1.Value = "MM/DD/YYYY";
		ddlDateFormat.Items.Add (li1);

		ListItem li2 = new ListItem ();
		li2.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 184) + ": " + sDay + "/" + sMonth + "/" + sYear;
		li2.Value = "DD/MM/YYYY";
		ddlDateFormat.Items.Add (li2);

		ListItem li3 = new ListItem ();
		li3.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 185) + ": " + sDay + "." + sMonth + "." + sYear;
		li3.Value = "DD.MM.YYYY";
		ddlDateFormat.Items.Add (li3);

		try
		{
			// As with language, an unmatched stored format is ignored and the first item stays
			// selected.
			ddlDateFormat.SelectedValue = lpwebfrontend.user4settings.getFieldByName ("DateFormat").AsString;
		}
		catch (Exception) { }

	}

	/// <summary>
	/// Sets every caption from the current language; rerun by Save when the language changes.
	/// </summary>
	private void FillLabels ()
	{
		log.Debug("ChngPwd: FillLabels");

		lblHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 28);
		hlUserSettings2.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 82);
		hlCustomizeViewAndModifyScreen.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 84);
		LabelOldPwd.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 23) + ":";
		LabelNewPwd.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 24) + ":";
		LabelRep.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 25) + ":";
		lblUsername.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 1) + ":";
		lblSubHeader.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 22);
		lblReqInfo.Text = "=" + MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 11);
		lblEmail.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 45)+":";
		lbSave.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 72);
		lbCancel.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 34);
		RequiredFieldValidatorNewPassword.ErrorMessage = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 27);
		RequiredFieldValidatorRepetition.ErrorMessage = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 27);
		lblInformation.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 144);
		lblLanguage.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 206) + ":";
		lblDateFormat.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 81) + ":";
	}

	/// <summary>
	/// Runs on every request, before first-load filling, so the session flags and row visibility
	/// follow IsPasswordRequired each time.
	/// </summary>
	private void Disabling ()
	{
		// While a password is required the user cannot navigate to the other settings pages.
		hlUserSettings2.Enabled = !lpwebfrontend.IsPasswordRequired;
		hlCustomizeViewAndModifyScreen.Enabled = !lpwebfrontend.IsPasswordRequired;
		if (lpwebfrontend.IsPasswordRequired)
		{
			Session["EnableLPWASSidebar"]="false";
			Session["EnableLPWASTabs"]="false";
			// Removing the display style shows language and date rows only during the forced
			// change.
			trLang1.Style.Remove ("display");
			trLang2.Style.Remove ("display");
			trDateFormat.Style.Remove ("display");
		}
		else
		{
			Session["EnableLPWASSidebar"]="true";
			Session["EnableLPWASTabs"]="true";
			trLang1.Style.Add ("display", "none");
			trLang2.Style.Add ("display", "none");
			trDateFormat.Style.Add ("display", "none");
		}
		// The email row is shown only when the stored Email is empty or null.
		if (string.IsNullOrEmpty (lpwebfrontend.user4settings.getFieldByName ("Email").AsString))
		{
			trEmail.Style.Clear ();
		}
		else
		{
			trEmail.Style.Add ("display", "none");
		}
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		// The whole page depends on this session object; it is cast, not checked.
		lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

		// Cleared here so checkInput and ValidatePassword start from a hidden, empty error.
		lblError.Visible = false;
		lblError.Text = "";
		lblInfo.Visible = false;
		lblInfo.Text = "";

		// check whether we are logged in, else do a redirect to the login page
		try
		{
			// A missing Username entry throws and is caught below, so both cases go to the login
			// page.
			if (Session["Username"].ToString () == "")
				Server.Transfer ("Login.aspx?timeout=true");
		}
		catch (Exception)
		{
			Server.Transfer ("Login.aspx?timeout=true");
		}
		log.Info("ChangePassword.aspx");
		Master.Theme=2;
		Session["ShowLPWASSidebar"]="true";

		// The handle is kept in session so later requests reuse it.
		dbp = Session["dbp"] as SJDBProperty;
		if (dbp == null)
		{
			dbp = new SJDBProperty ("",ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
			Session["dbp"] = dbp;
		}

		// Disabling runs before UserId is assigned, so on first load it reads whatever
		// user4settings the session already holds.
		Disabling ();
		if (!Page.IsPostBack)
		{
			// action=manage shows the user dropdown and makes UserId build manage-mode links.
			if (Request.Params["action"] == "manage")
			{
				bManageUser = true;
				ddlUsers.Visible = true;
			}
			else {
				bManageUser = false;
				ddlUsers.Visible = false;
			}
			UserId = Request.Params["idUser"];
			FillLabels ();
			FillControls ();
		}
	}

	/// <summary>
	/// Save does all validation and storing; this only logs and delegates.
	/// </summary>
	protected void lbSave_Click(object sender, EventArgs e)
	{
		log.Debug ("ChngPwd.Save called");
		Save ();
	}

	protected void lbCancel_Click(object sender, EventArgs e)
	{
		log.Debug ("ChngPwd.Cancel called");
		// While a password is required, Cancel refuses to leave and shows an error instead.
		if (!lpwebfrontend.IsPasswordRequired)
		{
			Server.Transfer ("Tools.aspx");
		}
		else
		{
			lblError.Text = LPWASLanguageCollection.getErrorText (lpwebfrontend.Language, "specify.field", MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 2));
			lblError.Visible = true;
		}
	}
	protected void lbLogout_Click(object sender, EventArgs e)
	{
		log.Debug ("Logout");
		// The session is abandoned before transferring, so the next request starts logged out.
		Session.Abandon();
		Server.Transfer ("Login.aspx");
	}

	protected void ddlUsers_SelectedIndexChanged(object sender, EventArgs e)
	{
		log.Debug ("ChngPwd.Userlist changed");
		// Set before UserId so the rebuilt links use the manage form.
		bManageUser = true;
		// Looked up by username first, then UserId reloads the same record by its idUser.
		lpwebfrontend.user4settings = lpwebfrontend.Users.GetByUsername (ddlUsers.SelectedValue);
		UserId = lpwebfrontend.user4settings.getFieldByName ("idUser").AsString;
		if (lpwebfrontend.user4settings.getFieldByName ("Username").AsString != "" &&
	        lpwebfrontend.user4settings.getFieldByName ("Username").AsString != lpwebfrontend.userloggedin.getFieldByName ("Username").AsString)
			lblUser.Text = " "+MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 344)+" " + lpwebfrontend.user4settings.getFieldByName ("Username").AsString;
		else
			lblUser.Text = "";

		// Refills all controls, including lblUsernameTxt, which ValidatePassword later reads.
		FillControls ();
	}

	/// <summary>
	/// Returns false and sets lblError when the value is shorter than 5 characters or contains the
	/// username ignoring case; for example "abcd" fails on length, and "MyBob12" fails for user
	/// "bob".
	/// </summary>
	private bool ValidatePassword (string Value) {
		log.Debug ("ChngPwd: ValidatePassword");
		bool isOk = true;
		if (Value.Length < 5) {
			lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 145);
			lblError.Visible = true;
			isOk = false;
		} else {
			// An empty username label skips the containment test; LastIndexOf not being -1 means
			// the name appears anywhere in the value.
			if (!string.IsNullOrEmpty (lblUsernameTxt.Text) &&
			    Value.ToLower ().LastIndexOf (lblUsernameTxt.Text.ToLower ()) != -1) {
				lblError.Text = MKLanguageCollection.LanguageCollection.getTextForID (lpwebfrontend.Language, 146);
				lblError.Visible = true;
				isOk = false;
			}
		}
		return isOk;
	}

}
