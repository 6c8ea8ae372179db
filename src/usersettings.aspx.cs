/*
 * Serves a settings form where the logged-in user, or with action=manage any chosen user, edits
 * grid row count, date format, language and default project. The record being edited lives in
 * lpwebfrontend.user4settings, and that object is read from the session on every request, so it
 * carries over between postbacks. On first load, Page_Load checks the session, picks the mode and
 * sets UserId, which loads the record and builds the two link URLs. It then fills labels, then
 * lists, then controls. On postback, Save copies the form values into that record and stores it
 * through dbp.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.XPath;

using PelteLin.NET;
using LPWASInterface;
using MKLanguageCollection;

public partial class UserSettings : System.Web.UI.Page
{
	/// <summary>
	/// One static logger is shared by all requests and is named after the declaring type,
	/// UserSettings.
	/// </summary>
	private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

	private string sUserID = "";

	/// <summary>
	/// Taken from Session["LPWebFrontend"] at the start of each Page_Load; all other members use it
	/// without a null check.
	/// </summary>
	LPWebFrontend lpwebfrontend;

	/// <summary>
	/// The setter replaces user4settings with the user looked up by ID. It reads bManageUser, so
	/// the mode must be set before UserId is assigned, or the links lose action=manage.
	/// </summary>
	private string UserId
	{
		get
		{
			return sUserID;
		}
		set
		{
			sUserID = value;
			lpwebfrontend.user4settings  = lpwebfrontend.Users.GetByID(sUserID);
			if (bManageUser)
			{
				hlChangePassword.NavigateUrl  = "ChangePassword.aspx?action=manage&idUser=" + sUserID;
				hlCustomizeViewAndModifyScreen.NavigateUrl  = "DisplayFields.aspx?action=manage&idUser=" + sUserID;
			}
			else
			{
				hlChangePassword.NavigateUrl  = "ChangePassword.aspx?idUser=" + sUserID;
				hlCustomizeViewAndModifyScreen.NavigateUrl  = "DisplayFields.aspx?idUser=" + sUserID;
			}
		}
	}

	#region Save
	private void Save()
	{
		int iRowCount = 0;

		try
		{
			// A base-10 parse, so "25" gives 25. Empty text or "abc" throws, is logged and sets
			// lblError visible, which blocks the block below so no field is written.
			iRowCount = Convert.ToInt32(TextBoxGridItemsCount.Text, 10);
		}
		catch (Exception e)
		{
			log.Error("Error converting " + TextBoxGridItemsCount.Text + " to int32: ", e);
			lblError.Text  = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "wrong.type", LanguageCollection.getTextForID(lpwebfrontend.Language, 79), LanguageCollection.getTextForID(lpwebfrontend.Language, 61));
			lblError.Visible  = true;
		}

		// Page_Load clears lblError on every request, so here it is visible only when the
		// conversion above failed.
		if (! lblError.Visible)
		{
			lpwebfrontend.user4settings .getFieldByName("GridRowCount").AsInteger  = iRowCount;
			lpwebfrontend.user4settings .getFieldByName("DateFormat").AsString  = ddlDateFormat.SelectedValue;
            // Both branches store the selected language. Menus are reloaded and labels refilled
            // only when the value actually changes, so the page text follows the change on this
            // same response.
            if (lpwebfrontend.user4settings.getFieldByName("Language").AsString != ddlLanguages.SelectedValue)
            {
                lpwebfrontend.user4settings.getFieldByName("Language").AsString = ddlLanguages.SelectedValue;
                lpwebfrontend.ReloadMenues();
                FillLabels();
            }
            else
            {
                lpwebfrontend.user4settings.getFieldByName("Language").AsString = ddlLanguages.SelectedValue;
            }
			lpwebfrontend.user4settings .getFieldByName("DefaultProject").AsString  = ddlDefaultProject.SelectedValue;
			//=======================
			//Perform insert
			//=======================
			if (lpwebfrontend.user4settings.storeInRecord(dbp))
			{
				lblInfo.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 281);
				lblInfo.Visible  = true;
			}
			else
			{
				lblError.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 282);
				lblError.Visible  = true;
			}
		}
	}
	#endregion

	private SJDBProperty dbp;

	#region Labels and Controls
	/// <summary>
	/// Each text comes from LanguageCollection by numeric ID in lpwebfrontend.Language, so calling
	/// this again after a language change redraws every caption.
	/// </summary>
	private void FillLabels()
	{
		log.Debug("UsrSets.FillLabels called");

		lblHeader.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 28);
		hlChangePassword.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 10);
		hlCustomizeViewAndModifyScreen.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 84);
		lblSubHeader.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 82);
		lblInformation.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 151);
		lbSave.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 72);
		lbCancel.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 34);
		lblGridItemsCount.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 79) + ":";
		lblDateFormat.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 81) + ":";
		lblReqInfo.Text  = " = " + LanguageCollection.getTextForID(lpwebfrontend.Language, 11);
		lblLanguage.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 206) + ":";
		lblDefaultProject.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 364);

		// Reuses the label text with its trailing colon removed, so the required-field message
		// names the field without punctuation.
		rfvGridItemsCount.ErrorMessage  = LPWASLanguageCollection.getErrorText(lpwebfrontend.Language, "specify.field", lblGridItemsCount.Text.Replace(":", ""));
	}

	private void FillCombos()
	{
		int iIndex;

		ddlLanguages.Items.Clear();
		ListItem myItem;
        // Value is the language's TagName and Text is its display Name, so the stored Language
        // field is compared against TagName.
        for (int i = 0; i < LanguageCollection.Languages.Count; i++)
		{
			myItem = new ListItem();
            myItem.Value  = LanguageCollection.Languages[i].TagName;
            myItem.Text = LanguageCollection.Languages[i].Name;
			ddlLanguages.Items.Add(myItem);
		}

		// In ASP.NET, setting SelectedValue to a value that is not in the list throws. The
		// exception is swallowed here and the default selection stays.
		try
		{
			ddlLanguages .SelectedValue  = lpwebfrontend.user4settings .getFieldByName("Language").AsString;
		}
		catch (Exception)
		{
		}

		lpwebfrontend.FillProjectCombo(ddlDefaultProject, true, false, false, lpwebfrontend.user4settings);
		// Index 0 is selected first, so an unknown or empty stored project still leaves a defined
		// selection when the next assignment throws.
		ddlDefaultProject.SelectedIndex  = 0;
		try
		{
			ddlDefaultProject .SelectedValue  = lpwebfrontend.user4settings .getFieldByName("DefaultProject").AsString;
		}
		catch (Exception)
		{
		}

		string sDay;
		string sMonth;
		string sYear;

		// Day and month are not zero-padded, so each option shows the current date in its own
		// order as a preview, while Value holds the format pattern that is saved.
		sDay = DateTime.Now .Day .ToString();
		sMonth = DateTime.Now .Month .ToString();
		sYear = DateTime.Now .Year .ToString();

		ddlDateFormat.Items.Clear();
		myItem = new ListItem();
		myItem.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 183) + ": " + sMonth + "/" + sDay + "/" + sYear;
		myItem.Value  = "MM/DD/YYYY";
		ddlDateFormat.Items.Add(myItem);

		myItem = new ListItem();
		myItem.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 184) + ": " + sDay + "/" + sMonth + "/" + sYear;
		myItem.Value  = "DD/MM/YYYY";
		ddlDateFormat.Items.Add(myItem);

		myItem = new ListItem();
		myItem.Text  = LanguageCollection.getTextForID(lpwebfrontend.Language, 185) + ": " + sDay + "." + sMonth + "." + sYear;
		myItem.Value  = "DD.MM.YYYY";
		ddlDateFormat.Items.Add(myItem);

		try
		{
			ddlDateFormat .SelectedValue  = lpwebfrontend.user4settings .getFieldByName("DateFormat").AsString;
		}
		catch (Exception)
		{
		}

        ddlUsers.Items.Clear();
        for (iIndex = 0; iIndex < lpwebfrontend.Users.Count; iIndex++)
		{
			// Each item uses the username as both text and value; ddlUsers_SelectedIndexChanged
			// looks users up by that value.
			ddlUsers.Items.Add(lpwebfrontend.Users[iIndex] .getFieldByName("Username").AsString);
		}
		// Unlike the lists above, this assignment is not guarded, so a username missing from Users
		// throws here.
		ddlUsers.SelectedValue  = lpwebfrontend.user4settings .getFieldByName("Username").AsString;
	}

	private void FillControls()
	{
		log.Debug("UsrSets.FillControls called");

		TextBoxGridItemsCount.Text  = lpwebfrontend.user4settings .getFieldByName("GridRowCount").AsString;

		// The "for user" caption appears only when the edited user has a username that differs
		// from the logged-in user's; otherwise it is blanked.
		if ((lpwebfrontend.user4settings .getFieldByName("Username").AsString != "") && (lpwebfrontend.user4settings .getFieldByName("Username").AsString != lpwebfrontend.userloggedin .getFieldByName("Username").AsString))
		{
			lblUser.Text  = " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 344) + " " + lpwebfrontend.user4settings .getFieldByName("Username").AsString;
		}
		else
		{
			lblUser.Text  = "";
		}
	}
	#endregion

	/// <summary>
	/// A plain instance field that is not kept across postbacks, so it falls back to false unless
	/// set again on the request.
	/// </summary>
	private bool bManageUser;

	protected void Page_Load(Object sender, EventArgs e)
	{
		lpwebfrontend  = (LPWebFrontend) Session["LPWebFrontend"];

		lblError.Visible  = false;
		lblError.Text  = "";
		lblInfo.Visible  = false;
		lblInfo.Text  = "";

		try
		{
			// A missing Session["Username"] makes ToString throw, and the general catch below then
			// sends the request to the login page too.
			if (Session["Username"].ToString() == "")
            {
                Server.Transfer("Login.aspx?timeout=true");
			}
		}
		catch (System.Threading.ThreadAbortException)
		{
			// Server.Transfer ends the request with ThreadAbortException. Rethrowing it keeps the
			// general catch from running a second transfer.
			throw;
		}
		catch (Exception)
		{
			//Redirect der Seite auf login.aspx, wenn Session abgelaufen ist
            Server.Transfer("Login.aspx?timeout=true");
		}

		log.Info("UserSettings.aspx");

		//Set Theme
		Master.Theme  = 2;

		Session["ShowLPWASSidebar"]  = "true";
        
		// The database property object is created once per session from the "AS3" connection
		// string and reused afterwards.
		dbp  = Session["dbp"] as SJDBProperty;
		if (dbp == null)
		{
            dbp = new SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
			Session["dbp"]  = dbp;
		}

		// Lists and controls are filled only on the first request; on postbacks the view state
		// keeps the user's edits for Save.
		if (! IsPostBack)
		{
			if (Request.Params["action"] == "manage")
			{
				bManageUser = true;
				ddlUsers.Visible  = true;
			}
			else
			{
				bManageUser = false;
				ddlUsers.Visible  = false;
			}
			UserId = Request.Params["idUser"];

			FillLabels();
			FillCombos();
			FillControls();

		}
	}

	protected void lbSave_Click(object sender, EventArgs e)
	{
		log.Debug("UsrSets.Save called");

		Save ();
	}

	protected void lbCancel_Click(object sender, EventArgs e)
	{
		log.Debug("UsrSets.Cancel called");

		Server.Transfer("Tools.aspx");
	}

	protected void ddlUsers_SelectedIndexChanged(object sender, EventArgs e)
	{
		log.Debug("UsrSets.SelectedIndexChanged called");

		// Set before UserId because the setter reads it when building the manage links.
		bManageUser = true;
		lpwebfrontend.user4settings  = lpwebfrontend.Users.GetByUsername(ddlUsers.SelectedValue);
		// Assigning the idUser of the selected record runs the setter, which loads the user again
		// by ID and rebuilds both links.
		UserId = lpwebfrontend.user4settings .getFieldByName("idUser").AsString;

		if ((lpwebfrontend.user4settings .getFieldByName("Username").AsString != "") && (lpwebfrontend.user4settings .getFieldByName("Username").AsString != lpwebfrontend.userloggedin .getFieldByName("Username").AsString))
		{
			lblUser.Text  = " " + LanguageCollection.getTextForID(lpwebfrontend.Language, 344) + " " + lpwebfrontend.user4settings .getFieldByName("Username").AsString;
		}
		else
		{
			lblUser.Text  = "";
		}
		FillCombos();
		FillControls();
	}
}
