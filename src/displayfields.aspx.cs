/*
 * Lets a user choose which columns show in two lists, activations and requests, by ticking
 * checkboxes, and stores each choice as a list of numeric IDs on a user record. On the first
 * request Page_Load gets the session objects and fills every label with localized text. It then
 * fills the user drop-down and ticks each box whose label text equals the text looked up for a
 * stored ID. The same number serves as both the stored field ID and the text ID of the matching
 * label, which lets the check passes map IDs back to boxes. When the drop-down is visible
 * (action=manage), settings are read from and written to user4settings; otherwise they belong to
 * the logged-in user. Save rebuilds both ID lists from the boxes and writes them with
 * storeInRecord through the session's SJDBProperty.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using MKLanguageCollection;
using PelteLin.NET;
using LPWASInterface;

/// <summary>
/// Implementing IRequiresSessionState gives the page read-write session access, which it needs for
/// the LPWebFrontend object, the login check and the cached SJDBProperty.
/// </summary>
public class DisplayFields : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
	protected Image imgHeader;
	protected Label lblHeader;
	protected Label lblInformation;
	protected Label lblError;
	protected Label lblInfo;
	protected Label lblHeaderAct;
	protected Label lblUser;
	protected DropDownList ddlUsers;
	protected Label lblCheckLicenceDays;
	protected CheckBox chkCheckLicenceDays;
	protected Label lblExternalGroup;
	protected CheckBox chkExternalGroup;
	protected Label lblIsLocked;
	protected CheckBox chkIsLocked;
	protected Label lblMaxTries;
	protected CheckBox chkMaxTries;
	protected Label lblProjectnameAct;
	protected CheckBox chkProjectnameAct;
	protected Label lblEntrykey;
	protected CheckBox chkEntrykey;
	protected Label lblExternalID;
	protected CheckBox chkExternalID;
	protected Label lblKeytype;
	protected CheckBox chkKeytype;
	protected Label lblModuleIDAct;
	protected CheckBox chkModuleIDAct;
	protected Label lblTries;
	protected CheckBox chkTries;
	protected Label lblCustomerNameAct;
	protected CheckBox chkCustomerNameAct;
	protected Label lblEmailAct;
	protected CheckBox chkEmailAct;
	protected Label lblCreated;
	protected CheckBox chkCreated;
	protected Label lblResellerAct;
	protected CheckBox chkResellerAct;
	protected Label lblSubHeader;
	protected Label lblUser2;
	protected Label lblCustomername;
	protected CheckBox chkCustomername;
	protected Label lblFileDate;
	protected CheckBox chkFileDate;
	protected Label lblLicenceID;
	protected CheckBox chkLicenceID;
	protected Label lblOEMname;
	protected CheckBox chkOEMname;
	protected Label lblRequesttype;
	protected CheckBox chkRequesttype;
	protected Label lblEMail;
	protected CheckBox chkEMail;
	protected Label lblFileVersion;
	protected CheckBox chkFileVersion;
	protected Label lblLPVersion;
	protected CheckBox chkLPVersion;
	protected Label lblProjectname;
	protected CheckBox chkProjectname;
	protected Label lblResult;
	protected CheckBox chkResult;
	protected Label lblTheKey;
	protected CheckBox chkTheKey;
	protected Label lblIPAddress;
	protected CheckBox chkIPAddress;
	protected Label lblModuleID;
	protected CheckBox chkModuleID;
	protected Label lblRequestTime;
	protected CheckBox chkRequestTime;
	protected Label lblRunNo;
	protected CheckBox chkRunNo;
	protected Label lblReseller;
	protected CheckBox chkReseller;
	protected Label lblVersion;
	protected CheckBox chkVersion;
	protected Label lblCallerType;
	protected CheckBox chkCallerType;
	protected LinkButton lbSave;
	protected LinkButton lbCancel;
	protected HyperLink hlChangePassword;
	protected HyperLink hlUserSettings2;

	private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	/// <summary>
	/// Backing value for UserId; it stays empty until Page_Load or the drop-down handler assigns
	/// it.
	/// </summary>
	private string sUserID = "";
	/// <summary>
	/// Taken from Session on every request; its user4settings and userloggedin records are what the
	/// checkboxes are read from and written to.
	/// </summary>
	private LPWebFrontend lpwebfrontend;
	/// <summary>
	/// Lives for one request only: it is set in the first-load branch of Page_Load or in
	/// ddlUsers_SelectedIndexChanged, and the UserId setter reads it to choose link URLs; on other
	/// postbacks it is false.
	/// </summary>
	private bool bManageUser;
	/// <summary>
	/// Reused from Session["dbp"] so all requests in a session share one instance; Save passes it
	/// to storeInRecord.
	/// </summary>
	private SJDBProperty dbp;

	protected System.Web.Profile.DefaultProfile Profile
	{
		get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
	}
	protected ASP.global_asax ApplicationInstance
	{
		get { return (ASP.global_asax)this.Context.ApplicationInstance; }
	}
	/// <summary>
	/// Hides Page.Master with a typed version so Page_Load can set ASMaster.Theme without a cast.
	/// </summary>
	public new ASMaster Master
	{
		get { return (ASMaster)base.Master; }
	}
	/// <summary>
	/// Setting the ID has side effects: it reloads user4settings from the Users collection and
	/// rewrites both hyperlinks, so bManageUser must be decided before it is assigned.
	/// </summary>
	private string UserId
	{
		get
		{ return sUserID; }
		set
		{
			sUserID = value; 

			// GetByID receives whatever idUser the query string carried, which is null when the
			// parameter is absent.
			lpwebfrontend.user4settings = lpwebfrontend.Users.GetByID(sUserID);
			
			// In manage mode the links carry action=manage, so idUser 7 gives
			// ChangePassword.aspx?action=manage&idUser=7; otherwise ChangePassword.aspx?idUser=7.
			if ( bManageUser )
			{
				hlChangePassword.NavigateUrl="ChangePassword.aspx?action=manage" + "&idUser=" + sUserID;
				hlUserSettings2.NavigateUrl="UserSettings.aspx?action=manage" + "&idUser=" + sUserID;
			}
			else
			{	
				hlChangePassword.NavigateUrl="ChangePassword.aspx" + "?idUser=" + sUserID;
				hlUserSettings2.NavigateUrl="UserSettings.aspx" + "?idUser=" + sUserID;
			}
		}
	}
	/// <summary>
	/// Builds the two ID lists from the checkboxes, stores them on one user record, and reports the
	/// outcome in lblInfo or lblError. Each ID equals the text ID of its label, so the check passes
	/// can map it back. IDs are added in the order of these if blocks, not form order: ticking only
	/// Entrykey and IsLocked gives [39, 35].
	/// </summary>
	private void Save()
	{
		ArrayList FieldList = new ArrayList();

		//write the checked fields for activations to list
		if (chkCheckLicenceDays.Checked)
		{
			FieldList.Add(71);
		}
		if (chkEntrykey.Checked)
		{
			FieldList.Add(39);
		}
		if (chkExternalGroup.Checked)
		{
			FieldList.Add(87);
		}
		if (chkExternalID.Checked)
		{
			FieldList.Add(88);
		}
		if (chkIsLocked.Checked)
		{
			FieldList.Add(35);
		}
		if (chkKeytype.Checked)
		{
			FieldList.Add(37);
		}
		if (chkMaxTries.Checked)
		{
			FieldList.Add(36);
		}
		if (chkModuleIDAct.Checked)
		{
			FieldList.Add(46);
		}
		if (chkProjectnameAct.Checked)
		{
			FieldList.Add( 85);
		}
		if (chkTries.Checked)
		{
			FieldList.Add(70);
		}
		if (chkCustomerNameAct.Checked)
		{
			FieldList.Add(38);
		}
		if (chkEmailAct.Checked)
		{
			FieldList.Add( 45);
		}
		if (chkCreated.Checked)
		{
			FieldList.Add(89);
		}
		if (chkResellerAct.Checked)
		{
			FieldList.Add(492);
		}
		
		log.Debug("DispFlds.Save: Activations wrote to List");
		// Some numbers (38, 39, 45, 46, 85, 492) appear in both lists, which works because each
		// list goes into its own field.
		ArrayList RequestFieldList = new ArrayList();

		//write the checked fields for requests to list
		if (chkRequestTime.Checked)
		{
			RequestFieldList.Add(100);
		}
		if (chkCustomername.Checked)
		{
			RequestFieldList.Add(38);
		}
		if (chkEMail.Checked)
		{
			RequestFieldList.Add(45);
		}
		if (chkFileDate.Checked)
		{
			RequestFieldList.Add( 96);
		}
		if (chkFileVersion.Checked)
		{
			RequestFieldList.Add(95);
		}
		if (chkIPAddress.Checked)
		{
			RequestFieldList.Add(47);
		}
		if (chkLicenceID.Checked)
		{
			RequestFieldList.Add(44);
		}
		if (chkLPVersion.Checked)
		{
			RequestFieldList.Add(97);
		}
		if (chkModuleID.Checked)
		{
			RequestFieldList.Add(46);
		}
		if (chkOEMname.Checked)
		{
			RequestFieldList.Add(98);
		}
		if (chkProjectname.Checked)
		{
			RequestFieldList.Add(85);
		}
		if (chkRequesttype.Checked)
		{
			RequestFieldList.Add( 68);
		}
		if (chkResult.Checked)
		{
			RequestFieldList.Add(69);
		}
		if (chkRunNo.Checked)
		{
			RequestFieldList.Add(99);
		}
		if (chkTheKey.Checked)
		{
			RequestFieldList.Add(39);
		}
		if (chkReseller.Checked)
		{
			RequestFieldList.Add(492);
		}
		if (chkVersion.Checked)
		{
			RequestFieldList.Add(493);
		}
		if (chkCallerType.Checked)
		{
			RequestFieldList.Add(496);
		}
		
		log.Debug("DispFlds.Save: Requests wrote to List");
		// save fields to database
		bool result;
		// ddlUsers.Visible acts as the manage-mode flag here because bManageUser is false again on
		// a postback; the control keeps Visible across postbacks through view state.
		if (ddlUsers.Visible)
		{
			// fields for selected user saved to database
			lpwebfrontend.user4settings.getFieldByName("DisplayFieldsWASActivation").AsString = 
				LPWebFrontend.ArrayList2String(FieldList,";");
			// ArrayList2String and String2ArrayList in the check passes use the same ';'
			// separator, so the two must stay in step.
			lpwebfrontend.user4settings.getFieldByName("DisplayFieldsWASRequest").AsString = 
				LPWebFrontend.ArrayList2String(RequestFieldList,";");
			// storeInRecord reports success as a bool; any exception from it is not caught in this
			// method.
			result = lpwebfrontend.user4settings.storeInRecord(this.dbp);
		}
		else
		{	
			// fields for logged in user saved to database
			lpwebfrontend.userloggedin.getFieldByName("DisplayFieldsWASActivation").AsString = 
				LPWebFrontend.ArrayList2String(FieldList,";");
			lpwebfrontend.userloggedin.getFieldByName("DisplayFieldsWASRequest").AsString = 
				LPWebFrontend.ArrayList2String(RequestFieldList,";");
			result = lpwebfrontend.userloggedin.storeInRecord(this.dbp);
		}
		// The boxes keep the ticks the user made in either case, and on failure the new strings
		// stay set on the in-memory record. DisplayFieldsChanged runs only after a successful
		// store.
		if (result)
		{
			log.Debug("DispFlds.Save successful!");
			lblInfo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,281);
			lblInfo.Visible = true;
			
			lpwebfrontend.DisplayFieldsChanged();
		}
		else
		{
			log.Debug("DispFlds.Save failed!");
			lblError.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,282);
			lblError.Visible = true;
		}
	}
	/// <summary>
	/// Shows the caption only when the target user has a name that differs from the logged-in
	/// user's. It then lists every user's name in the drop-down and selects the target user.
	/// </summary>
	private void FillCombos()
	{		
		log.Debug("DispFlds.FillCombos");
		if ( lpwebfrontend.user4settings.getFieldByName("Username").AsString != "" 
			&& lpwebfrontend.user4settings.getFieldByName("Username").AsString != lpwebfrontend.userloggedin.getFieldByName("Username").AsString)
		{
			lblUser.Text=" "+LanguageCollection.getTextForID(lpwebfrontend.Language,344)+ " " +
				lpwebfrontend.user4settings.getFieldByName("Username").AsString;
			lblUser2.Text=" "+LanguageCollection.getTextForID(lpwebfrontend.Language,344)+ " " +
				lpwebfrontend.user4settings.getFieldByName("Username").AsString;
		}
		else
		{
			lblUser.Text="";
			lblUser2.Text="";
		}

		// Cleared first so a repeated call doesn't add duplicate entries.
		ddlUsers.Items.Clear();
		for(int i =0; i<lpwebfrontend.Users.Count;i++)
		{
			// Items.Add(string) gives each item the same text and value, which is why
			// SelectedValue can be set with a username below.
			ddlUsers.Items.Add(lpwebfrontend.Users[i].getFieldByName("Username").AsString);
		}

		// When items are present, a username not in the list makes the SelectedValue setter throw
		// ArgumentOutOfRangeException.
		ddlUsers.SelectedValue = (lpwebfrontend.user4settings.getFieldByName("Username").AsString);
	}	
	/// <summary>
	/// Header, link and button texts; all are looked up in the session's current Language.
	/// </summary>
	private void FillLabels()
	{
		log.Debug("DispFlds.FillLabels");
		lblHeader.Text=LanguageCollection.getTextForID(lpwebfrontend.Language,28)+"";
		hlChangePassword.Text=LanguageCollection.getTextForID(lpwebfrontend.Language,10);
		hlUserSettings2.Text=LanguageCollection.getTextForID(lpwebfrontend.Language,82);
		lbSave.Text=LanguageCollection.getTextForID(lpwebfrontend.Language,72);
		lbCancel.Text=LanguageCollection.getTextForID(lpwebfrontend.Language,34);
	}
	/// <summary>
	/// Each text here is the localized text plus ':'. CheckTheBoxesActivation compares against
	/// exactly this form, so a changed suffix or ID must also change there and in Save.
	/// </summary>
	private void FillLabelsActivation()
	{
		log.Debug("DispFlds.FillLabelsActivation");
		lblHeaderAct.Text=LanguageCollection.getTextForID(lpwebfrontend.Language,149);
		lblInformation.Text=LanguageCollection.getTextForID(lpwebfrontend.Language,148);
		lblCheckLicenceDays.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,71)+":";
		lblProjectnameAct.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,85)+":";
		lblExternalGroup.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,87)+":";
		lblModuleIDAct.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,46)+":";
		lblExternalID.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,88)+":";
		lblKeytype.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,37)+":";
		lblEntrykey.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,39)+":";
		lblIsLocked.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,35)+":";
		lblTries.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,70)+":";
		lblMaxTries.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,36)+":";
		lblCustomerNameAct.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,38)+":";
		lblEmailAct.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,45)+":";
		lblCreated.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,89)+":";
		lblResellerAct.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,492)+":";
	}
	/// <summary>
	/// Same pattern for the request labels; lblSubHeader has no ':' and is never compared.
	/// </summary>
	private void FillLabelsRequest()
	{
		log.Debug("DispFlds.FillLabelsRequest");
		lblSubHeader.Text=LanguageCollection.getTextForID(lpwebfrontend.Language,147);
		lblModuleID.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,46)+":";
		lblProjectname.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,85)+":";
		lblIPAddress.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,47)+":";
		lblLicenceID.Text=LanguageCollection.getTextForID(lpwebfrontend.Language,44)+":";
		lblRequestTime.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,100)+":";
		lblEMail.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,45)+":";
		lblTheKey.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,39)+":";
		lblRequesttype.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,68)+":";
		lblFileVersion.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,95)+":";
		lblResult.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,69)+":";
		lblFileDate.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,96)+":";
		lblLPVersion.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,97)+":";
		lblCustomername.Text= LanguageCollection.getTextForID(lpwebfrontend.Language,38)+":";
		lblOEMname.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,98)+":";
		lblRunNo.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,99)+":";				
		lblReseller.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,492)+":";
		lblVersion.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,493)+":";
		lblCallerType.Text = LanguageCollection.getTextForID(lpwebfrontend.Language,496)+":";
	}
	/// <summary>
	/// Must run after FillLabelsActivation and FillLabelsRequest, because the matching compares
	/// against label texts. Clearing first unticks boxes for IDs that are no longer stored, as
	/// after switching users.
	/// </summary>
	private void CheckTheBoxes()
	{
		log.Debug("DispFlds.CheckTheBoxes");
		UncheckTheBoxes();
		CheckTheBoxesActivation();
		CheckTheBoxesRequest();
	}
	/// <summary>
	/// Resets every activation and request checkbox, so the later passes only ever set boxes to
	/// true.
	/// </summary>
	private void UncheckTheBoxes()
	{
		log.Debug("DispFlds.UncheckTheBoxes");
		chkCheckLicenceDays.Checked = false;
		chkEntrykey.Checked = false;
		chkExternalGroup.Checked = false;
		chkExternalID.Checked = false;
		chkIsLocked.Checked = false;
		chkKeytype.Checked = false;
		chkMaxTries.Checked = false;
		chkModuleIDAct.Checked = false;
		chkProjectnameAct.Checked = false;
		chkTries.Checked = false;
		chkCustomerNameAct.Checked = false;
		chkEmailAct.Checked = false;
		
		chkRequestTime.Checked = false;
		chkCustomername.Checked = false;
		chkEMail.Checked = false;
		chkCreated.Checked = false;
		chkFileDate.Checked = false;
		chkFileVersion.Checked = false;
		chkIPAddress.Checked = false;
		chkLicenceID.Checked = false;
		chkLPVersion.Checked = false;
		chkModuleID.Checked = false;
		chkOEMname.Checked = false;
		chkProjectname.Checked = false;
		chkRequesttype.Checked = false;
		chkResult.Checked = false;
		chkRunNo.Checked = false;
		chkTheKey.Checked = false;
		chkReseller.Checked = false;
		chkVersion.Checked = false;
		chkCallerType.Checked = false;
		chkResellerAct.Checked = false;
	}
	/// <summary>
	/// Reads the activation ID list of the record being edited and ticks the box whose label equals
	/// the localized text for each ID. For example, a stored 35 becomes getTextForID(Language, 35)
	/// + ":", which is exactly lblIsLocked.Text, so chkIsLocked is ticked.
	/// </summary>
	private void CheckTheBoxesActivation()
	{
		log.Debug("DispFlds.CheckTheBoxesActivation");
		string FieldName = "";

		// read list of fields for actvations displayed
		ArrayList FieldList;
		// Same manage-mode test as Save, so reading and writing use the same user record.
		if (ddlUsers.Visible)
		{
			// fields for selected user
			FieldList = LPWebFrontend.String2ArrayList( 
				lpwebfrontend.user4settings.getFieldByName("DisplayFieldsWASActivation")
      .AsString,";");
		}
		else
		{
			// fields for logged in user
			FieldList = LPWebFrontend.String2ArrayList( 	
				lpwebfrontend.userloggedin.getFieldByName("DisplayFieldsWASActivation").AsString,";");
		}
		
		// check all items which are in the displayed fields
		for (int i=0;i<FieldList.Count;i++)
		{
			// A non-numeric entry or a failed lookup gives an empty name. Every compared label
			// ends with ':', so an empty name matches no box and the entry is skipped.
			try
			{
                FieldName = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(FieldList[i])) + ":";
			}
			catch (Exception)
			{
				FieldName = "";
			}
			// Matching is by text, not ID, and the first equal label in this chain wins; two IDs
			// whose texts coincide tick the same box.
			if (FieldName == lblCheckLicenceDays.Text)
			{
				chkCheckLicenceDays.Checked = true;
			}
			else if (FieldName == lblEntrykey.Text)
			{
				chkEntrykey.Checked = true;
			}
			else if (FieldName == lblExternalGroup.Text)
			{
				chkExternalGroup.Checked = true;
			}
			else if (FieldName == lblExternalID.Text)
			{
				chkExternalID.Checked = true;
			}
			else if (FieldName == lblIsLocked.Text)
			{
				chkIsLocked.Checked = true;
			}
			else if (FieldName == lblKeytype.Text)
			{
				chkKeytype.Checked = true;
			}
			else if (FieldName == lblMaxTries.Text)
			{
				chkMaxTries.Checked = true;
			}
			else if (FieldName == lblModuleIDAct.Text)
			{
				chkModuleIDAct.Checked = true;
			}
			else if (FieldName == lblProjectnameAct.Text)
			{
				chkProjectnameAct.Checked = true;
			}
			else if (FieldName == lblTries.Text)
			{
				chkTries.Checked = true;
			}

			else if (FieldName == lblCustomerNameAct.Text)
			{
				chkCustomerNameAct.Checked = true;
			}
			else if (FieldName == lblEmailAct.Text)
			{
				chkEmailAct.Checked = true;
			}
			else if (FieldName == lblCreated.Text)
			{
				chkCreated.Checked = true;
			}
			else if(FieldName == lblResellerAct.Text)
			{
				chkResellerAct.Checked = true;
			}
		}
	}
	/// <summary>
	/// Same procedure as CheckTheBoxesActivation, applied to the DisplayFieldsWASRequest list and
	/// the request labels.
	/// </summary>
	private void CheckTheBoxesRequest()
	{
		log.Debug("DispFlds.CheckTheBoxesRequest");
		string FieldName = "";
		
		// read list of fields for requests displayed
		ArrayList FieldList;
		if (ddlUsers.Visible)
		{
			// fields for selected user
			FieldList = LPWebFrontend.String2ArrayList(
				lpwebfrontend.user4settings.getFieldByName("DisplayFieldsWASRequest").AsString,";");
		}
		else
		{
			// fields for logged in user
			FieldList = LPWebFrontend.String2ArrayList( 	
				lpwebfrontend.userloggedin.getFieldByName("DisplayFieldsWASRequest").AsString,";");
		}

		// check all items which are in the displayed fields
		for (int i=0;i<FieldList.Count;i++)
		{
			try
			{
                FieldName = LanguageCollection.getTextForID(lpwebfrontend.Language, Convert.ToInt32(FieldList[i])) + ":";
			}
			catch (Exception)
			{
				FieldName = "";
			}
			if (FieldName == lblRequestTime.Text)
			{
				chkRequestTime.Checked = true;
			}
			else if (FieldName == lblCustomername.Text)
			{
				chkCustomername.Checked = true;
			}
			else if (FieldName == lblEMail.Text)
			{
				chkEMail.Checked = true;
			}
			else if (FieldName == lblFileDate.Text)
			{
				chkFileDate.Checked = true;
			}

			else if (FieldName == lblFileVersion.Text)
			{
				chkFileVersion.Checked = true;
			}
			else if (FieldName == lblIPAddress.Text)
			{
				chkIPAddress.Checked = true;
			}
			else if (FieldName == lblLicenceID.Text)
			{
				chkLicenceID.Checked = true;
			}
			else if (FieldName == lblLPVersion.Text)
			{
				chkLPVersion.Checked = true;
			}

			else if (FieldName == lblModuleID.Text)
			{
				chkModuleID.Checked = true;
			}
			else if (FieldName == lblOEMname.Text)
			{
				chkOEMname.Checked = true;
			}
			else if (FieldName == lblProjectname.Text)
			{
				chkProjectname.Checked = true;
			}
			else if (FieldName == lblRequesttype.Text)
			{
				chkRequesttype.Checked = true;
			}

			else if (FieldName ==lblResult.Text )
			{ 
				chkResult.Checked = true;
			}
			else if (FieldName == lblRunNo.Text)
			{
				chkRunNo.Checked = true;
			}
			else if (FieldName == lblTheKey.Text)
			{
				chkTheKey.Checked = true;
			}
			else if (FieldName == lblReseller.Text)
			{
				chkReseller.Checked = true;
			}		
			else if (FieldName == lblVersion.Text)
			{
				chkVersion.Checked = true;
			}
			else if (FieldName == lblCallerType.Text)
			{
				chkCallerType.Checked = true;
			}
		}
	}

   /// <summary>
   /// Runs on every request: it loads the session objects, resets messages, checks the login, sets
   /// the theme and database handle, and builds the form on the first request only.
   /// </summary>
   protected void Page_Load(object sender, System.EventArgs e)
	{
		// get objects from session
		lpwebfrontend = (LPWebFrontend) Session["LPWebFrontend"];
		// initialize various items
		lblError.Visible = false;
		// Messages are reset on every request so only the outcome of the current action shows.
		lblError.Text = "";
		lblInfo.Visible = false;
		lblInfo.Text = "";

		try
		{
			// A missing Session["Username"] makes ToString throw, and the general catch turns that
			// into the same login transfer that an empty name gets.
			if (Session["Username"].ToString()=="")
			{
				Server.Transfer("Login.aspx?timeout=true");
			}
		}
		catch (System.Threading.ThreadAbortException)
		{
			// Server.Transfer ends the response by raising ThreadAbortException; rethrowing keeps
			// the general catch below from catching it and transferring a second time.
			throw;
		}
		catch(Exception)
		{
			Server.Transfer("Login.aspx?timeout=true");
		}

		log.Info("DisplayFields.aspx");

		Master.Theme = 2;
		Session["ShowLPWASSidebar"] = "true";

		// One SJDBProperty per session, created from the AS3 connection string on first use.
		this.dbp = Session["dbp"] as SJDBProperty;
		if (this.dbp == null)
		{
			this.dbp = new SJDBProperty("", System.Configuration.ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
			Session["dbp"] = this.dbp;
		}

		// The form is built on the first request only. On postbacks the labels, drop-down items
		// and visibility come back from view state and the ticks from the posted form, so Save
		// sees what the user chose.
		if (!IsPostBack)
		{
			// Only action=manage shows the drop-down and uses manage-style links. Any other or
			// missing value makes Save and the check passes use the logged-in user's record.
			if (Request.Params["action"]=="manage")
			{
				bManageUser = true;	
				ddlUsers.Visible = true;
			}
			else
			{
				bManageUser = false;
				ddlUsers.Visible = false;
			}
			// Assigned after bManageUser so the setter builds matching link URLs; it also loads
			// user4settings, which FillCombos reads next.
			UserId=Request.Params["idUser"];			

			// Order matters: the labels must hold their texts before CheckTheBoxes compares
			// against them.
			FillLabels();
			FillCombos();
			FillLabelsActivation();
			FillLabelsRequest();
			CheckTheBoxes();
		}
	}
	/// <summary>
	/// Save reads the boxes as posted, because Page_Load does not rebuild them on postbacks.
	/// </summary>
	protected void lbSave_Click(object sender, System.EventArgs e)
	{
		log.Debug("DispFlds.Save called");
		Save();
	}
	protected void lbCancel_Click(object sender, System.EventArgs e)
	{
		log.Debug("DispFlds.Cancel called");
		// Leaves without saving, so any ticks changed on this page are dropped.
		Server.Transfer("Tools.aspx");
	}

	/// <summary>
	/// Switches the edited user to the drop-down choice and reloads the boxes from that user's
	/// stored lists. It runs on a postback, so it relies on the labels keeping the texts set on the
	/// first request.
	/// </summary>
	protected void ddlUsers_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		log.Debug("DispFlds.Userlist changed");
		// Set before UserId so the setter writes the action=manage URLs; on this postback the
		// field would otherwise be false.
		this.bManageUser = true;

		// Looking up by username works because the drop-down values are usernames; the UserId
		// setter then loads the same user again by its idUser.
		this.lpwebfrontend.user4settings = this.lpwebfrontend.Users.GetByUsername(this.ddlUsers.SelectedValue);
		this.UserId = this.lpwebfrontend.user4settings.getFieldByName("idUser").AsString;

		// Same caption rule as FillCombos: the caption is empty when users edit their own
		// settings.
		if ( this.lpwebfrontend.user4settings.getFieldByName("Username").AsString != "" 
			&& this.lpwebfrontend.user4settings.getFieldByName("Username").AsString != lpwebfrontend.userloggedin.getFieldByName("Username").AsString)
		{
			lblUser.Text=" "+LanguageCollection.getTextForID(lpwebfrontend.Language,344)+ " " + 
				lpwebfrontend.user4settings.getFieldByName("Username").AsString;
			lblUser2.Text=" "+LanguageCollection.getTextForID(lpwebfrontend.Language,344)+ " " +
				lpwebfrontend.user4settings.getFieldByName("Username").AsString;
		}
		else
		{
			lblUser.Text="";
			lblUser2.Text="";
		}
		// ddlUsers is visible here, so both passes read user4settings, which now holds the newly
		// chosen user.
		CheckTheBoxes();
	}
}
