using System;
using System.Configuration;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using log4net;
using PelteLin.NET;
using LpWeb;
using MKLanguageCollection;

namespace LPWASInterface
{
	/// <summary>
	/// Everything a logged-in user works with, kept per session in Session["LPWebFrontend"]:
	/// the user, the texts' language, the menus filtered by the user's rights, the projects and
	/// the helpers the pages share.
	/// </summary>
	public class LPWebFrontend
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Language of the texts as long as the user has chosen none.
		/// </summary>
		private const string DEFAULT_LANGUAGE = "english";

		/// <summary>
		/// Stands in a settings page's password boxes for a stored password, which is not sent to the page.
		/// </summary>
		public const string PASSWORD_MASK = "********";

		public LPWebFrontend()
		{
		}

		#region User and session

		private LPWASUser usrLoggedIn;
		private LPWASUser usr4Settings;
		private LPWASUsers colUsers;
		private bool bPasswordRequired;
		private SJDBProperty dbp;

		public LPWASUser userloggedin
		{
			get { return usrLoggedIn; }
			set { usrLoggedIn = value; }
		}

		/// <summary>
		/// The user whose settings the settings pages show: the logged-in user or, for an
		/// administrator, the one chosen.
		/// </summary>
		public LPWASUser user4settings
		{
			get { return usr4Settings; }
			set { usr4Settings = value; }
		}

		/// <summary>
		/// All users; read again from tblUser after it was set to null.
		/// </summary>
		public LPWASUsers Users
		{
			get
			{
				if (colUsers == null)
				{
					LPWASUsers users = new LPWASUsers();
					if (dbp == null)
						dbp = new SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
					try
					{
						dbp.open("", "");
						if (users.readCollFromDB(dbp, "select * from tblUser"))
						{
							colUsers = users;
							// the logged-in user is the one in the list, so the settings pages change him
							if (usrLoggedIn != null)
								usrLoggedIn = users.GetByID(usrLoggedIn.getFieldByName("idUser").AsString);
						}
					}
					catch (Exception ex)
					{
						log.Error("LPWebFrontend.Users: ", ex);
					}
					finally
					{
						if (dbp.Open)
							dbp.close();
					}
				}
				return colUsers;
			}
			set { colUsers = value; }
		}

		/// <summary>
		/// Tag of the logged-in user's language in the language file.
		/// </summary>
		public string Language
		{
			get
			{
				if (usrLoggedIn == null || string.IsNullOrEmpty(usrLoggedIn.getFieldByName("Language").AsString))
					return DEFAULT_LANGUAGE;
				return usrLoggedIn.getFieldByName("Language").AsString;
			}
		}

		/// <summary>
		/// True while the user has to choose a new password before working on.
		/// </summary>
		public bool IsPasswordRequired
		{
			get { return bPasswordRequired; }
			set { bPasswordRequired = value; }
		}

		private LPWASDataManipulation dataManipulation;

		public LPWASDataManipulation DataManipulation
		{
			get
			{
				if (dataManipulation == null)
					dataManipulation = new LPWASDataManipulation(this);
				return dataManipulation;
			}
		}

		private WebProjects colProjects = new WebProjects();

		public WebProjects projects
		{
			get { return colProjects; }
		}

		#endregion

		#region Menus

		private LPWASMenuItems miTools;
		private LPWASMenuItems miManage;
		private LPWASMenuItems miReports;

		public LPWASMenuItems ToolsMenu
		{
			get
			{
				if (miTools == null)
					ReloadMenues();
				return miTools;
			}
		}

		public LPWASMenuItems ManageMenu
		{
			get
			{
				if (miManage == null)
					ReloadMenues();
				return miManage;
			}
		}

		public LPWASMenuItems ReportsMenu
		{
			get
			{
				if (miReports == null)
					ReloadMenues();
				return miReports;
			}
		}

		/// <summary>
		/// Builds the menus again in the user's language and rights (after either changed).
		/// </summary>
		public void ReloadMenues()
		{
			log.Debug("LPWebFrontend.ReloadMenues called");

			string sIdUser = usrLoggedIn.getFieldByName("idUser").AsString;

			miTools = new LPWASMenuItems();
			AddMenuItem(miTools, "", "UserSettings.aspx?idUser=" + sIdUser, "", 82, 151);
			AddMenuItem(miTools, "", "ChangePassword.aspx?idUser=" + sIdUser, "", 22, 144);
			AddMenuItem(miTools, "", "DisplayFields.aspx?idUser=" + sIdUser, "", 84, 148);
			AddMenuItem(miTools, "", "EmailSettings.aspx", "", 349, 350);
			AddMenuItem(miTools, "IsAdministrator", "ManageUsers.aspx", "", 221, 270);
			AddMenuItem(miTools, "IsAdministrator", "SecuritySettings.aspx", "", 391, 393);
			AddMenuItem(miTools, "CreateKeys", "ManageCustomers.aspx", "", 401, 402);
			AddMenuItem(miTools, "CreateKeys", "AddKey.aspx", "", 276, 278);
			AddMenuItem(miTools, "CreateKeys", "AddActivationRequest.aspx", "", 257, 259);
			AddMenuItem(miTools, "CreateKeys", "CreateSerialnumber.aspx", "", 320, 321);
			AddMenuItem(miTools, "CreateKeys", "CreateAdditionalKey.aspx", "", 322, 323);
			AddMenuItem(miTools, "CreateKeys", "CompanyInformationView.aspx", "", 417, 419);
			AddMenuItem(miTools, "Tools", "Import.aspx", "", 9, 263);
			AddMenuItem(miTools, "Tools", "RestartService.aspx", "", 298, 299);
			AddMenuItem(miTools, "Tools", "Tools.aspx?action=logfile", "_blank", 302, 0);
			if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["BackupPath"]))
				AddMenuItem(miTools, "Tools", "Tools.aspx?action=backup", "_blank", 3004, 0); // Download database backup

			miManage = new LPWASMenuItems();
			AddMenuItem(miManage, "ViewAndModify", "ManageActivations.aspx?showgrid=requests", "", 116, 0);
			AddMenuItem(miManage, "ViewAndModify", "ManageActivations.aspx?showgrid=activations", "", 76, 0);
			AddMenuItem(miManage, "ViewAndModify", "ManageActivations.aspx?showgrid=licencefiles", "", 399, 0);

			miReports = new LPWASMenuItems();
			string[] reports = { "activation", "requests", "addresslist", "erractivations", "errrequests", "lockedlicences", "licverchecks",
				"movedlics", "succactivations", "succrequests", "reactivations", "reusedactivations", "licensefiles" };
			int[] reportNames = { 76, 116, 214, 180, 292, 128, 217, 86, 179, 137, 286, 288, 399 };
			for (int i = 0; i < reports.Length; i++)
				AddMenuItem(miReports, "Reports", "Report.aspx?openreport=" + reports[i], "", reportNames[i], 0);
		}

		/// <summary>
		/// Adds the item when the user has the right (a tblUser column; "" for every user).
		/// </summary>
		private void AddMenuItem(LPWASMenuItems items, string right, string url, string target, int textId, int descriptionId)
		{
			if (right != "" && !usrLoggedIn.getFieldByName(right).AsBoolean)
				return;
			string description = descriptionId == 0 ? "" : LanguageCollection.getTextForID(Language, descriptionId);
			items.Add(new LPWASMenuItem(LanguageCollection.getTextForID(Language, textId), url, target, description));
		}

		#endregion

		#region Page helpers

		/// <summary>
		/// Virtual path of the application without a closing slash ("" at the site's root).
		/// </summary>
		public string ApplicationPath
		{
			get { return HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/'); }
		}

		public static string HelpLink
		{
			get { return "help/index.htm"; }
		}

		/// <summary>
		/// Gives the page's script the client ids of the server controls: ClientIds['ID'].
		/// </summary>
		public void PrepareJSWithClientIds(Page page)
		{
			StringBuilder sbScript = new StringBuilder("var ClientIds = {};\n");
			AddClientIds(page, sbScript);
			page.ClientScript.RegisterClientScriptBlock(typeof(LPWebFrontend), "ClientIds", sbScript.ToString(), true);
		}

		private static void AddClientIds(Control parent, StringBuilder sbScript)
		{
			foreach (Control control in parent.Controls)
			{
				if (!string.IsNullOrEmpty(control.ID))
					sbScript.Append("if (!ClientIds['" + control.ID + "']) ClientIds['" + control.ID + "'] = '" + control.ClientID + "';\n");
				if (control.HasControls())
					AddClientIds(control, sbScript);
			}
		}

		#endregion

		#region Input checks

		private static readonly Regex rxInvalidChars = new Regex(@"[\x00-\x1F\x7F]");
		private static readonly Regex rxEmail = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

		/// <summary>
		/// The input without line breaks, tabs and other control characters, trimmed.
		/// </summary>
		public static string ValidateString(string s)
		{
			if (s == null)
				return "";
			return rxInvalidChars.Replace(s, "").Trim();
		}

		/// <summary>
		/// False when the input holds line breaks, tabs or other control characters.
		/// </summary>
		public static bool IsValidString(string s)
		{
			return s != null && !rxInvalidChars.IsMatch(s);
		}

		public static bool IsEmail(string s)
		{
			return s != null && rxEmail.IsMatch(s.Trim());
		}

		/// <summary>
		/// A salted PBKDF2 hash of the password for tblUser: "salt:hash", both base64.
		/// </summary>
		public static string HashPassword(string password)
		{
			byte[] salt = new byte[16];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(salt);
			return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(DerivePassword(password, salt));
		}

		/// <summary>
		/// Whether the password matches the one stored in tblUser. An empty password matches only an
		/// empty one; a hash stored before salting (SHA-1, hex) is still read.
		/// </summary>
		public static bool CheckPassword(string password, string stored)
		{
			if (password == "" || stored == "")
				return password == stored;
			int i = stored.IndexOf(':');
			if (i < 0)
				return String.Equals(stored, FormsAuthentication.HashPasswordForStoringInConfigFile(password, "sha1"), StringComparison.OrdinalIgnoreCase);
			byte[] expected = Convert.FromBase64String(stored.Substring(i + 1));
			byte[] actual = DerivePassword(password, Convert.FromBase64String(stored.Substring(0, i)));
			int diff = expected.Length ^ actual.Length;
			for (int j = 0; j < expected.Length && j < actual.Length; j++)
				diff |= expected[j] ^ actual[j];
			return diff == 0;
		}

		private static byte[] DerivePassword(string password, byte[] salt)
		{
			using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, 100000, HashAlgorithmName.SHA256))
				return pbkdf2.GetBytes(32);
		}

		#endregion

		#region Grids and lookup (ManageCustomers, ManageCustomer, lookup and the key pages)

		private string sLastSortExpression = "";
		private string sLastSortDirection = "ASC";
		private static readonly Regex rxSortExpression = new Regex(@"^[\w.]+$");

		/// <summary>
		/// The grid's SQL with the search condition (" WHERE ..." or " AND ...") put before its
		/// ORDER BY, and ordered by the column clicked: clicking the same column again on the same
		/// page turns the direction round.
		/// </summary>
		public string IntegrateSearchNSortInSQL(string sql, string search, string expression, bool pageIndexChanged)
		{
			int iOrderBy = sql.LastIndexOf(" ORDER BY ", StringComparison.OrdinalIgnoreCase);
			string sSelect = iOrderBy < 0 ? sql : sql.Substring(0, iOrderBy);
			string sOrderBy = iOrderBy < 0 ? "" : sql.Substring(iOrderBy);
			if (!string.IsNullOrEmpty(search))
				sSelect += " " + search.Trim();
			if (!string.IsNullOrEmpty(expression) && rxSortExpression.IsMatch(expression))
			{
				if (expression == sLastSortExpression && !pageIndexChanged)
					sLastSortDirection = sLastSortDirection == "ASC" ? "DESC" : "ASC";
				else if (expression != sLastSortExpression)
					sLastSortDirection = "ASC";
				sLastSortExpression = expression;
				sOrderBy = " ORDER BY " + expression + " " + sLastSortDirection;
			}
			return sSelect + sOrderBy;
		}

		/// <summary>
		/// The customer picked in the lookup popup as "id#company name" ("" when none was picked);
		/// a new customer typed into the popup is stored first.
		/// </summary>
		public static string HandleCustomerLookupResult(System.Web.SessionState.HttpSessionState session)
		{
			clLookup lookup = session["LookupSettings"] as clLookup;
			if (lookup == null)
				return "";
			if (lookup.RequestedField == "newitem")
			{
				LPWebFrontend lpwebfrontend = session["LPWebFrontend"] as LPWebFrontend;
				CustomerInfo customer = new CustomerInfo();
				customer.initObject(new CustomerInfos());
				for (int i = 0; i < clLookup.NewCustomerFields.Length; i++)
					customer.getFieldByName(clLookup.NewCustomerFields[i]).AsString = ValidateString((lookup.Rows[i] as ddmbRow).Values[1].Value);
				SJDBProperty dbp = new SJDBProperty("", ConfigurationManager.ConnectionStrings[lookup.ConnectionStringName].ConnectionString);
				try
				{
					dbp.open("", "");
					dbp.CurrentUser = lpwebfrontend.userloggedin.getFieldByName("Username").AsString;
					if (!customer.storeInRecord(dbp))
						return "";
				}
				catch (Exception ex)
				{
					log.Error("LPWebFrontend.HandleCustomerLookupResult: ", ex);
					return "";
				}
				finally
				{
					if (dbp.Open)
						dbp.close();
				}
				lookup.RequestedField = "idCustomerInfo";
				lookup.Result = customer.getFieldByName("idCustomerInfo").AsString;
				lookup.DisplayResult = customer.getFieldByName("CompanyName").AsString;
			}
			if (string.IsNullOrEmpty(lookup.Result))
				return "";
			return lookup.Result + "#" + lookup.DisplayResult;
		}

		/// <summary>
		/// The date (and time) in a format such as the users' DateFormat "DD/MM/YYYY".
		/// </summary>
		public string GetFormatedDateString(DateTime dt, string format)
		{
			return MKDataManipulation.ManipulationItem.FormateDate(dt, format, false);
		}

		/// <summary>
		/// The English text of a request's result code (the LPWebConstants.lpw* codes).
		/// </summary>
		public static string GetRequestResultString(string returncode, int requesttype)
		{
			return new LPWebFrontend().DataManipulation.RequestResult.DB2DisplayValue(returncode, requesttype.ToString());
		}

		#endregion

		#region User administration and settings (ManageUser, UserSettings, DisplayFields)

		/// <summary>
		/// Fills the list with the projects the logged-in user may see (value the project id).
		/// </summary>
		public string FillProjectCombo(System.Web.UI.WebControls.DropDownList ddl, bool addEmpty, bool addAll, bool selectDefault)
		{
			return FillProjectCombo(ddl, addEmpty, addAll, selectDefault, usrLoggedIn);
		}

		/// <summary>
		/// Fills the list with the projects the user may see: all for an administrator, else the
		/// ones assigned; first an empty entry and an entry "%" for all projects when asked for,
		/// and the user's default project selected when asked for.
		/// </summary>
		/// <returns>"" or the error text</returns>
		public string FillProjectCombo(System.Web.UI.WebControls.DropDownList ddl, bool addEmpty, bool addAll, bool selectDefault, LPWASUser user)
		{
			try
			{
				ddl.Items.Clear();
				if (addEmpty)
					ddl.Items.Add(new System.Web.UI.WebControls.ListItem("", ""));
				if (addAll)
					ddl.Items.Add(new System.Web.UI.WebControls.ListItem("*", "%"));
				foreach (WebProject p in projects)
				{
					if (user.getFieldByName("IsAdministrator").AsBoolean || user.GetProjectByProjectId(p.ProjectID) != null)
						ddl.Items.Add(new System.Web.UI.WebControls.ListItem(string.IsNullOrEmpty(p.ProjectDescription) ? p.ProjectID : p.ProjectDescription, p.ProjectID));
				}
				if (selectDefault && ddl.Items.FindByValue(user.getFieldByName("DefaultProject").AsString) != null)
					ddl.SelectedValue = user.getFieldByName("DefaultProject").AsString;
			}
			catch (Exception ex)
			{
				log.Error("LPWebFrontend.FillProjectCombo: ", ex);
				return ex.Message;
			}
			return "";
		}

		/// <summary>
		/// The user chose other columns for the View &amp; Modify grids: the logged-in user takes
		/// the columns chosen for him on the administrator's list of users.
		/// </summary>
		public void DisplayFieldsChanged()
		{
			if (usr4Settings != null && usr4Settings != usrLoggedIn
				&& usr4Settings.getFieldByName("idUser").AsString == usrLoggedIn.getFieldByName("idUser").AsString)
			{
				usrLoggedIn.getFieldByName("DisplayFieldsWASActivation").AsString = usr4Settings.getFieldByName("DisplayFieldsWASActivation").AsString;
				usrLoggedIn.getFieldByName("DisplayFieldsWASRequest").AsString = usr4Settings.getFieldByName("DisplayFieldsWASRequest").AsString;
			}
		}

		public static string ArrayList2String(System.Collections.ArrayList list, string separator)
		{
			string[] items = new string[list.Count];
			for (int i = 0; i < list.Count; i++)
				items[i] = list[i].ToString();
			return string.Join(separator, items);
		}

		public static System.Collections.ArrayList String2ArrayList(string s, string separator)
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			if (!string.IsNullOrEmpty(s))
				list.AddRange(s.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries));
			return list;
		}

		// CompanyInformationView

		/// <summary>
		/// True when the site runs as a hosting installation (appSetting "Hosting"): then the
		/// company's hosting package is shown.
		/// </summary>
		public bool IsHosting
		{
			get { return SWUtil.isStrYes(ConfigurationManager.AppSettings["Hosting"]); }
		}

		/// <summary>
		/// Puts a frame round a form's table.
		/// </summary>
		public static void SurroundTable(System.Web.UI.HtmlControls.HtmlTable table)
		{
			table.Style["border"] = "1px solid #1f4e8c";
			table.CellPadding = 4;
		}

		#endregion

		#region Reports (Reports, Report)

		private LPWASReportCollection colReports = new LPWASReportCollection();
		private int iReportOpened;
		private string sReportProject = "";

		/// <summary>
		/// The reports opened in this session, by the ID Report.aspx keeps in the page.
		/// </summary>
		public LPWASReportCollection ReportCollection
		{
			get { return colReports; }
		}

		/// <summary>
		/// The kind of report shown last (Report.aspx's REPORT_... constants, 0 for none).
		/// </summary>
		public int iReport
		{
			get { return iReportOpened; }
			set { iReportOpened = value; }
		}

		/// <summary>
		/// The project chosen on Reports.aspx, preselected by the report opened next.
		/// </summary>
		public string sProject
		{
			get { return sReportProject; }
			set { sReportProject = value; }
		}

		private static readonly string[] tblCustomerInfoFields = { "idCustomerInfo", "CompanyName", "Salutation", "AcademicTitle",
			"JobTitle", "FirstName", "LastName", "StreetAddress1", "StreetAddress2", "ZIP", "City", "State", "Country", "Phone1",
			"Phone2", "eMail", "Language", "WebAddress", "CustomerNumber", "Projectname", "EntryKey", "Newsletter1", "Newsletter2",
			"Newsletter3", "Newsletter4", "Customer1", "Customer2" };

		/// <summary>
		/// The columns of tblCustomerInfo for a select list: "C.CompanyName, ..." for the alias C,
		/// with tablePrefix each named tblCustomerInfo_&lt;column&gt;.
		/// </summary>
		public string GetTblCustomerInfoFields(string alias, bool tablePrefix)
		{
			string[] fields = new string[tblCustomerInfoFields.Length];
			for (int i = 0; i < fields.Length; i++)
				fields[i] = alias + "." + tblCustomerInfoFields[i] + (tablePrefix ? " AS tblCustomerInfo_" + tblCustomerInfoFields[i] : "");
			return string.Join(", ", fields);
		}

		/// <summary>
		/// The columns of the activation reports (the columns of their SQL); the key links to
		/// EditKey.aspx. Report.aspx puts the result before the last three.
		/// </summary>
		public BrimeVik.DataFields ActivationFields4Report
		{
			get
			{
				int[] textIds = { 39, 85, 46, 37, 35, 70, 36, 71, 87, 88, 89, 100, 252, 492 };
				string[] names = { "Entrykey", "Projectname", "ModuleID", "Keytype", "IsLocked", "Tries", "MaxTries", "CheckLicenceDays",
					"ExternalGroup", "ExternalID", "Created", "RequestTime", "Notice", "Reseller" };
				MKDataManipulation.ManipulationField[] manipulations = { null, null, null, DataManipulation.KeyType, DataManipulation.IsLocked, null,
					DataManipulation.MaxTries, null, null, null, DataManipulation.DateTime, DataManipulation.DateTime, null, null };
				BrimeVik.DataFields fields = new BrimeVik.DataFields();
				fields.Add(new BrimeVik.DataField("idWASActivation", "idWASActivation", BrimeVik.DataField.ControlType_Label, TypeCode.Int32, false, true));
				for (int i = 0; i < names.Length; i++)
				{
					BrimeVik.DataField df = new BrimeVik.DataField(LanguageCollection.getTextForID(Language, textIds[i]), names[i],
						i == 0 ? BrimeVik.DataField.ControlType_Link : BrimeVik.DataField.ControlType_Label, TypeCode.String, true, false, "", i == 0 ? "EditKey.aspx" : "", false);
					if (manipulations[i] != null)
						df.ManipulationData = manipulations[i];
					fields.Add(df);
				}
				return fields;
			}
		}

		/// <summary>
		/// The letter at the position in the alphabet ("a" for 0).
		/// </summary>
		public static string GetLetterByPosition(int pos)
		{
			return ((char)('a' + pos % 26)).ToString();
		}

		#endregion

		#region Keys and modules (key generator)

		/// <summary>
		/// The module ID of a module list entry ("&lt;ID&gt; - &lt;name&gt;", as FillModuleCombo writes it).
		/// </summary>
		public static string AcquireModuleID(string s)
		{
			if (s == null)
				return "";
			int i = s.IndexOf(" - ");
			return (i >= 0 ? s.Substring(0, i) : s).Trim();
		}

		/// <summary>
		/// The installation code list for one code of a type: position i of the ';'-list holds
		/// the code of type i.
		/// </summary>
		public static string InstCodeString(string instCode, string instCodeType)
		{
			int iType;
			if (!Int32.TryParse(instCodeType, out iType) || iType < 1)
				iType = 1;
			return new string(';', iType - 1) + instCode;
		}

		public static string String2EmailBody(string s)
		{
			return DraveMex.clValidate.ValidateEmailBody(s);
		}

		#endregion

		#region Licence files (LicenseView, ModuleView, DataView)

		private static readonly Regex rxInstCode = new Regex(@"^[0-9A-Fa-f]{8}$");

		/// <summary>
		/// True for an installation code of 8 hexadecimal digits.
		/// </summary>
		public static bool IsValidInstCode(string s)
		{
			return s != null && rxInstCode.IsMatch(s.Trim());
		}

		/// <summary>
		/// The date typed in the user's date format (DateTime.MinValue when it is none).
		/// </summary>
		public DateTime GetDateFromFormated(string s)
		{
			string format = usrLoggedIn.getFieldByName("DateFormat").AsString.Replace('D', 'd').Replace('Y', 'y').Replace('m', 'M');
			DateTime date;
			if (!DateTime.TryParseExact(s, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
				return DateTime.MinValue;
			return date;
		}

		/// <summary>
		/// Fills the list with the modules of the project (value the module ID; text the ID and/or
		/// the name, "&lt;ID&gt; - &lt;name&gt;" with both).
		/// </summary>
		public void FillModuleCombo(System.Web.UI.WebControls.DropDownList ddl, WebProject project, bool showId, bool showName)
		{
			ddl.Items.Clear();
			foreach (clModule module in project.Modules)
			{
				string text = module.ModuleNumber;
				if (showName)
					text = showId ? module.ModuleNumber + " - " + module.ModuleName : module.ModuleName;
				ddl.Items.Add(new System.Web.UI.WebControls.ListItem(text, module.ModuleNumber));
			}
		}

		#endregion

		#region View & Modify (ManageActivations, GenerateExport, EditKey, EditActivationRequest)

		private int iViewAndModifyGrid;
		private string sViewAndModifyGrid = "";
		private string sViewAndModifyName = "";
		private string sSearchStatus = "";
		private string sCalendarDate = "";
		private string sSearchCustomername = "";
		private string sSearchEntrykey = "";
		private string sSearchValue = "";
		private int iSearchProject;
		private int iSearchField;
		private int iSearchCondition;
		private int iSortDirection;
		private int iSortOrder;
		private string sSQL4Export = "";
		private BrimeVik.DataFields dfsExport;
		private string sErrorString = "";

		/// <summary>
		/// The grid ManageActivations shows: 0 requests, 1 activations, 2 licence files.
		/// </summary>
		public int iViewAndModify
		{
			get { return iViewAndModifyGrid; }
			set { iViewAndModifyGrid = value; }
		}

		public string sShowGrid
		{
			get { return sViewAndModifyGrid; }
			set { sViewAndModifyGrid = value; }
		}

		public string sCurrentViewAndModifyName
		{
			get { return sViewAndModifyName; }
			set { sViewAndModifyName = value; }
		}

		public string sStatus
		{
			get { return sSearchStatus; }
			set { sSearchStatus = value; }
		}

		public string sOrgStatus
		{
			get { return ""; }
		}

		public string sAjaxDate
		{
			get { return sCalendarDate; }
			set { sCalendarDate = value; }
		}

		public string sShowCustomername
		{
			get { return sSearchCustomername; }
			set { sSearchCustomername = value; }
		}

		public string sShowEntrkey
		{
			get { return sSearchEntrykey; }
			set { sSearchEntrykey = value; }
		}

		public string sShowSearchvalue
		{
			get { return sSearchValue; }
			set { sSearchValue = value; }
		}

		public int iShowProject
		{
			get { return iSearchProject; }
			set { iSearchProject = value; }
		}

		public int iShowSearchfield
		{
			get { return iSearchField; }
			set { iSearchField = value; }
		}

		public int iShowCondition
		{
			get { return iSearchCondition; }
			set { iSearchCondition = value; }
		}

		public int iShowDirection
		{
			get { return iSortDirection; }
			set { iSortDirection = value; }
		}

		public int iShowOrder
		{
			get { return iSortOrder; }
			set { iSortOrder = value; }
		}

		/// <summary>
		/// The SQL of the grid shown last, for the CSV export.
		/// </summary>
		public string SQL4Export
		{
			get { return sSQL4Export; }
			set { sSQL4Export = value; }
		}

		/// <summary>
		/// The columns of the grid shown last, for the CSV export.
		/// </summary>
		public BrimeVik.DataFields DataFields4Export
		{
			get { return dfsExport; }
			set { dfsExport = value; }
		}

		public string ErrorString
		{
			get { return sErrorString; }
			set { sErrorString = value; }
		}

		/// <summary>
		/// The key with its customer and the time of its last request.
		/// </summary>
		private const string ACTIVATION_FROM = " FROM tblWASActivation A"
			+ " LEFT JOIN tblCustomerInfoWASActivation CIA ON CIA.idxWASActivation = A.idWASActivation"
			+ " LEFT JOIN tblCustomerInfo CI ON CI.idCustomerInfo = CIA.idxCustomerInfo"
			+ " LEFT JOIN (SELECT H.idxWASActivation, MAX(R.RequestTime) AS RequestTime FROM tblHistory H"
			+ " INNER JOIN tblWASRequest R ON R.idWASRequest = H.idxWASRequest GROUP BY H.idxWASActivation) LR ON LR.idxWASActivation = A.idWASActivation";

		/// <summary>
		/// The keys; the search is appended as " AND ...".
		/// </summary>
		public string ActivationsSQL
		{
			get { return "SELECT A.*, CI.CompanyName, CI.eMail, LR.RequestTime" + ACTIVATION_FROM + " WHERE 1=1 ORDER BY A.Created DESC"; }
		}

		/// <summary>
		/// The licence files with their keys; the search is appended as " AND ...".
		/// </summary>
		public string LicenseFileSQL
		{
			get
			{
				return "SELECT LVS.idLicValueSet, LVS.LVSName, A.*, CI.CompanyName, CI.eMail, LR.RequestTime" + ACTIVATION_FROM
					+ " INNER JOIN tblLVSActivation LVSA ON LVSA.idxWASActivation = A.idWASActivation"
					+ " INNER JOIN tblLicValueSet LVS ON LVS.idLicValueSet = LVSA.idxLicValueSet"
					+ " LEFT JOIN tblWASRequest R ON R.idWASRequest = (SELECT MAX(H3.idxWASRequest) FROM tblHistory H3 WHERE H3.idxWASActivation = A.idWASActivation)" // the key's last request, for Report.aspx's filters
					+ " WHERE 1=1" + (usrLoggedIn.getFieldByName("IsAdministrator").AsBoolean ? "" : " AND A.Projectname IN (SELECT P.ProjectId FROM tblProject P"
					+ " INNER JOIN tblProjectUser PU ON PU.idxProject = P.idProject WHERE PU.idxUser = " + usrLoggedIn.getFieldByName("idUser").AsInteger + ")") // a non-administrator's projects; Report.aspx and ManageActivations (first commit) run this as text, so only the integer id goes in
					+ " ORDER BY A.Created DESC";
			}
		}

		/// <summary>
		/// The requests with the result of their history entry; the search is appended as " WHERE ...".
		/// </summary>
		public string RequestsSQL4VnM
		{
			get { return "SELECT R.*, H.Result AS tblHistory_Result FROM tblWASRequest R LEFT JOIN tblHistory H ON H.idxWASRequest = R.idWASRequest ORDER BY R.RequestTime DESC"; }
		}

		/// <summary>
		/// The requests made with one key.
		/// </summary>
		public string RequestsSQL4EditAct(string idWASActivation)
		{
			return "SELECT R.*, H.Result AS tblHistory_Result FROM tblWASRequest R INNER JOIN tblHistory H ON H.idxWASRequest = R.idWASRequest"
				+ " WHERE H.idxWASActivation = " + Convert.ToInt32(idWASActivation) + " ORDER BY R.RequestTime DESC";
		}

		// The columns DisplayFields offers (by their text ids) and their names in the search.
		private static readonly int[] activationFieldIds = { 71, 39, 87, 88, 35, 37, 36, 46, 85, 70, 38, 45, 89, 492 };
		private static readonly string[] activationFieldNames = { "CheckLicenceDays", "Entrykey", "ExternalGroup", "ExternalID", "IsLocked",
			"Keytype", "MaxTries", "ModuleID", "Projectname", "Tries", "Customername", "eMail", "Created", "Reseller" };
		private static readonly int[] requestFieldIds = { 100, 38, 45, 96, 95, 47, 44, 97, 46, 98, 85, 68, 69, 99, 39, 492, 493, 496 };
		private static readonly string[] requestFieldNames = { "RequestTime", "Customername", "eMail", "FileDate", "FileVersion", "IPAddress",
			"LicenceID", "LPVersion", "ModuleID", "OEMname", "Projectname", "Requesttype", "Result", "RunNo", "TheKey", "Reseller", "AppVersion", "CallerType" };

		/// <summary>
		/// The column of tblWASActivation or tblWASRequest behind a text id of DisplayFields ("" for none).
		/// </summary>
		public string GetDBFieldName(string id, string table)
		{
			int i = Array.IndexOf(table == "tblWASActivation" ? activationFieldIds : requestFieldIds, Convert.ToInt32(id));
			if (i < 0)
				return "";
			return table == "tblWASActivation" ? activationFieldNames[i] : requestFieldNames[i];
		}

		/// <summary>
		/// The keys' columns as the user chose them in DisplayFields; the key links to EditKey.aspx.
		/// </summary>
		public BrimeVik.DataFields ActivationFields
		{
			get
			{
				BrimeVik.DataFields fields = new BrimeVik.DataFields();
				fields.Add(new BrimeVik.DataField("idWASActivation", "idWASActivation", BrimeVik.DataField.ControlType_Label, TypeCode.Int32, false, true));
				AddDisplayFields(fields, "tblWASActivation");
				fields.Add(NewImageLinkField("EditKey.aspx"));
				return fields;
			}
		}

		/// <summary>
		/// The licence files: their name links to LicenseView.aspx, then the keys' columns.
		/// </summary>
		public BrimeVik.DataFields LicenseFileFields
		{
			get
			{
				BrimeVik.DataFields fields = new BrimeVik.DataFields();
				fields.Add(new BrimeVik.DataField("idLicValueSet", "idLicValueSet", BrimeVik.DataField.ControlType_Label, TypeCode.Int32, false, true));
				fields.Add(new BrimeVik.DataField("idWASActivation", "idWASActivation", BrimeVik.DataField.ControlType_Label, TypeCode.Int32, false, true));
				fields.Add(new BrimeVik.DataField(LanguageCollection.getTextForID(Language, 400), "LVSName", BrimeVik.DataField.ControlType_Link, TypeCode.String, true, false, "", "LicenseView.aspx", false));
				AddDisplayFields(fields, "tblWASActivation");
				fields.Add(NewImageLinkField("LicenseView.aspx"));
				return fields;
			}
		}

		/// <summary>
		/// The requests' columns as the user chose them in DisplayFields, linked to EditActivationRequest.aspx.
		/// </summary>
		public BrimeVik.DataFields RequestFields
		{
			get
			{
				BrimeVik.DataFields fields = new BrimeVik.DataFields();
				fields.Add(new BrimeVik.DataField("idWASRequest", "idWASRequest", BrimeVik.DataField.ControlType_Label, TypeCode.Int32, false, true));
				AddDisplayFields(fields, "tblWASRequest");
				fields.Add(NewImageLinkField("EditActivationRequest.aspx"));
				return fields;
			}
		}

		/// <summary>
		/// The requests of one key (EditKey.aspx).
		/// </summary>
		public BrimeVik.DataFields RequestFieldsDetail
		{
			get { return RequestFields; }
		}

		/// <summary>
		/// Adds the columns of the user's DisplayFields, and Projectname hidden when not chosen (the
		/// grid shows it for all projects).
		/// </summary>
		private void AddDisplayFields(BrimeVik.DataFields fields, string table)
		{
			System.Collections.ArrayList ids = String2ArrayList(usrLoggedIn.getFieldByName(table == "tblWASActivation" ? "DisplayFieldsWASActivation" : "DisplayFieldsWASRequest").AsString, ";");
			foreach (string id in ids)
			{
				string field = GetDBFieldName(id, table);
				if (field == "" || fields[field] != null)
					continue;
				if (table == "tblWASActivation" && field == "Customername")
					field = "CompanyName";
				int type = field == "eMail" ? BrimeVik.DataField.ControlType_Email : BrimeVik.DataField.ControlType_Label;
				string url = "";
				if (table == "tblWASActivation" && field == "Entrykey")
				{
					type = BrimeVik.DataField.ControlType_Link;
					url = "EditKey.aspx";
				}
				BrimeVik.DataField df = new BrimeVik.DataField(LanguageCollection.getTextForID(Language, Convert.ToInt32(id)), field, type, TypeCode.String, true, false, "", url, false);
				MKDataManipulation.ManipulationField mf = null;
				switch (field)
				{
					case "Created":
					case "RequestTime":
					case "FileDate":
						mf = DataManipulation.DateTime;
						break;
					case "Keytype":
						mf = DataManipulation.KeyType;
						break;
					case "IsLocked":
						mf = DataManipulation.IsLocked;
						break;
					case "MaxTries":
						mf = DataManipulation.MaxTries;
						break;
					case "Requesttype":
						mf = DataManipulation.RequestType;
						break;
					case "Result":
						mf = DataManipulation.RequestResult;
						break;
					case "LicenceID":
						mf = DataManipulation.Hex2Integer;
						break;
					case "CallerType":
						mf = DataManipulation.CallerType;
						break;
				}
				if (mf != null)
					df.ManipulationData = mf;
				fields.Add(df);
			}
			if (fields["Projectname"] == null)
				fields.Add(new BrimeVik.DataField(LanguageCollection.getTextForID(Language, 85), "Projectname", BrimeVik.DataField.ControlType_Label, TypeCode.String, false, false));
		}

		/// <summary>
		/// The icon column AddImageColumn fills, linked to the row's page.
		/// </summary>
		private BrimeVik.DataField NewImageLinkField(string url)
		{
			return new BrimeVik.DataField("", "Image", url, "pagecontent/img/grid_column/", DataManipulation.Image);
		}

		/// <summary>
		/// Adds the column "Image" with the icon of each row: a failed request, a locked key or else
		/// the history.
		/// </summary>
		public void AddImageColumn(System.Data.DataTable dt, int pageIndex, int pageSize)
		{
			if (!dt.Columns.Contains("Image"))
				dt.Columns.Add("Image", typeof(string));
			foreach (System.Data.DataRow row in dt.Rows)
			{
				string sImage = "4";
				if (dt.Columns.Contains("Result") && !(row["Result"] is DBNull) && Convert.ToInt32(row["Result"]) != 0)
					sImage = "1";
				else if (dt.Columns.Contains("IsLocked") && !(row["IsLocked"] is DBNull) && Convert.ToBoolean(row["IsLocked"]))
					sImage = "2";
				row["Image"] = sImage;
			}
		}

		/// <summary>
		/// Shows the project's number of tries for the keys that have none of their own.
		/// </summary>
		public void UpdateMaxTries(System.Data.DataTable dt)
		{
			if (!dt.Columns.Contains("MaxTries"))
				return;
			foreach (System.Data.DataRow row in dt.Rows)
			{
				if (!(row["MaxTries"] is DBNull))
					continue;
				string sMaxTries = getMaxTries(row["Projectname"].ToString(), row["Keytype"] is DBNull ? 0 : Convert.ToInt32(row["Keytype"]));
				if (sMaxTries != "")
					row["MaxTries"] = Convert.ToInt32(sMaxTries);
			}
		}

		/// <summary>
		/// The number of tries the project allows a key of this type ("-1" unlimited, "" for an unknown project).
		/// </summary>
		public string getMaxTries(string projectname, int keyType)
		{
			WebProject project = projects.getProjectByIdOrDesc(projectname);
			if (project == null)
				return "";
			if (keyType == LPWebConstants.ACTIVATIONKEYTYPE_CHECKKEY)
				return (project.CheckActivationKeys ? project.NoOfAllowedKeyOccur : -1).ToString();
			return (project.CheckEntries ? project.NoOfAllowedEntryOccur : -1).ToString();
		}

		public string GetSQLDate(DateTime dt)
		{
			return SWUtil.getDateToMSSQLStr(dt);
		}

		public static string BoolToSQL(bool b)
		{
			return b ? "1" : "0";
		}

		/// <summary>
		/// The codes whose text contains the value typed for a coded field (the value itself when it
		/// is a number or matches none).
		/// </summary>
		public string GetSearchValueForUpdatedField(string field, string value)
		{
			MKDataManipulation.ManipulationField mf = null;
			switch (field)
			{
				case "Keytype":
					mf = DataManipulation.KeyType;
					break;
				case "Requesttype":
					mf = DataManipulation.RequestType;
					break;
				case "tblWASRequest_Result":
					mf = DataManipulation.RequestResult;
					break;
				case "tblHistory_Result":
					mf = DataManipulation.HistoryResult;
					break;
			}
			int i;
			if (mf == null || Int32.TryParse(value, out i))
				return value;
			return mf.Display2DBValue(value);
		}

		/// <summary>
		/// The table alias the SQL puts before the field ("A." for "A.Field"; "" when none).
		/// </summary>
		public string GetFieldPrefix(string sql, string field)
		{
			Match m = Regex.Match(sql, @"(\w+)\." + Regex.Escape(field) + @"\b", RegexOptions.IgnoreCase);
			return m.Success ? m.Groups[1].Value + "." : "";
		}

		/// <summary>
		/// The projects whose ID or description meets the condition (like: contains, * a wildcard).
		/// </summary>
		public WebProjects findProjects(string value, string condition)
		{
			Regex rxLike = new Regex(Regex.Escape(value).Replace(@"\*", ".*").Replace("%", ".*"), RegexOptions.IgnoreCase);
			WebProjects found = new WebProjects();
			foreach (WebProject p in projects)
			{
				bool bMatch;
				switch (condition)
				{
					case "like":
					case "not like":
						bMatch = rxLike.IsMatch(p.ProjectID) || rxLike.IsMatch(p.ProjectDescription ?? "");
						break;
					case "<":
						bMatch = string.Compare(p.ProjectID, value, true) < 0;
						break;
					case ">":
						bMatch = string.Compare(p.ProjectID, value, true) > 0;
						break;
					default:
						bMatch = string.Compare(p.ProjectID, value, true) == 0 || string.Compare(p.ProjectDescription, value, true) == 0;
						break;
				}
				if (bMatch != (condition == "not like" || condition == "<>"))
					found.Add(p);
			}
			return found;
		}

		/// <summary>
		/// Writes the table as CSV (';' between the values, the captions first).
		/// </summary>
		public void Export(System.Data.DataTable dt, string path)
		{
			using (System.IO.StreamWriter writer = new System.IO.StreamWriter(path, false, Encoding.UTF8))
			{
				string[] values = new string[dt.Columns.Count];
				for (int i = 0; i < dt.Columns.Count; i++)
					values[i] = CsvValue(dt.Columns[i].Caption);
				writer.WriteLine(string.Join(";", values));
				foreach (System.Data.DataRow row in dt.Rows)
				{
					for (int i = 0; i < dt.Columns.Count; i++)
						values[i] = CsvValue(row[i].ToString());
					writer.WriteLine(string.Join(";", values));
				}
			}
		}

		private static string CsvValue(string s)
		{
			if (s.IndexOfAny(new char[] { ';', '"', '\r', '\n' }) < 0)
				return s;
			return "\"" + s.Replace("\"", "\"\"") + "\"";
		}

		private static readonly string[] tblAnswerFields = { "idAnswer", "idxWASRequest", "SentKey", "Keytype", "IsAcknowledged", "Created" };
		private static readonly string[] tblInstCodeFields = { "idInstCode", "idxWASRequest", "Code", "InstCode", "Created" };
		private static readonly string[] tblWASRequestFields = { "idWASRequest", "RequestTime", "Requesttype", "Result", "Projectname", "ModuleID",
			"TheKey", "Customername", "eMail", "LicenceID", "Hostname", "IPAddress", "OEMName", "LPVersion", "FileVersion", "FileDate", "RunNo",
			"Reseller", "AppVersion", "CallerType", "Created", "CreatedBy" };

		/// <summary>
		/// The columns of a table for a select list with the alias, with tablePrefix each named
		/// &lt;table&gt;_&lt;column&gt;.
		/// </summary>
		private static string GetTblFields(string table, string[] columns, string alias, bool tablePrefix)
		{
			string[] fields = new string[columns.Length];
			for (int i = 0; i < fields.Length; i++)
				fields[i] = alias + "." + columns[i] + (tablePrefix ? " AS " + table + "_" + columns[i] : "");
			return string.Join(", ", fields);
		}

		public string GetTblAnswerFields(string alias)
		{
			return GetTblFields("tblAnswer", tblAnswerFields, alias, false);
		}

		public string GetTblInstCodeFields(string alias, bool tablePrefix)
		{
			return GetTblFields("tblInstCode", tblInstCodeFields, alias, tablePrefix);
		}

		public string GetTblWASRequestFields(string alias, bool tablePrefix)
		{
			return GetTblFields("tblWASRequest", tblWASRequestFields, alias, tablePrefix);
		}

		#endregion

		#region Keys (AddKey, CreateSerialnumber, CreateAdditionalKey, AddActivationRequest)

		/// <summary>
		/// The module list of AddKey.aspx, kept between its Ajax calls and postbacks.
		/// </summary>
		public System.Web.UI.WebControls.DropDownList ddlModules { get; set; }

		/// <summary>
		/// The presets of CreateAdditionalKey.aspx (pagecontent/AdditionalKeys.xml), read once.
		/// </summary>
		public LPWASKeyDefinitions kdFields { get; set; }

		/// <summary>
		/// Version of the site, sent with the requests made by hand.
		/// </summary>
		public string Version
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}

		/// <summary>
		/// The key of a key generator answer ("KEY&lt;br/&gt;..."): its first line.
		/// </summary>
		public static string AcquireKey(string s)
		{
			if (s == null)
				return "";
			int i = s.IndexOf("<br/>");
			return (i >= 0 ? s.Substring(0, i) : s).Trim();
		}

		/// <summary>
		/// Fills the list with installation code types (value the type, text its name, with
		/// showType "&lt;type&gt; - &lt;name&gt;"): the project's types, all nine when allTypes is
		/// set or the project names none, and first type 0 (no copy protection) with addNone.
		/// </summary>
		public void FillInstCodeCombo(System.Web.UI.WebControls.DropDownList ddl, WebProject project, bool showType, bool addNone, bool allTypes)
		{
			ddl.Items.Clear();
			System.Collections.ArrayList types = new System.Collections.ArrayList();
			if (addNone)
				types.Add(0);
			if (allTypes || project.InstCodeTypes.Count == 0)
			{
				for (int i = 1; i <= 9; i++)
					types.Add(i);
			}
			else
			{
				foreach (object type in project.InstCodeTypes)
					types.Add(Convert.ToInt32(type));
			}
			foreach (int type in types)
			{
				string text = LanguageCollection.getTextForID(Language, 2550 + type);
				ddl.Items.Add(new System.Web.UI.WebControls.ListItem(showType ? type + " - " + text : text, type.ToString()));
			}
		}

		/// <summary>
		/// Fills the lists with the modules (FillModuleCombo) and, when one is given, the
		/// installation code types of the project, for a page's script that refills its lists:
		/// "&lt;value&gt;=&lt;text&gt;;..." for the modules, then "|" and the same for the types.
		/// </summary>
		public string DetermineModules(WebProject project, System.Web.UI.WebControls.DropDownList ddlModules, System.Web.UI.WebControls.DropDownList ddlInstCodeType, bool showId, bool showName)
		{
			FillModuleCombo(ddlModules, project, showId, showName);
			string ret = ListItems2String(ddlModules);
			if (ddlInstCodeType != null)
			{
				FillInstCodeCombo(ddlInstCodeType, project, true, false, false);
				ret += "|" + ListItems2String(ddlInstCodeType);
			}
			return ret;
		}

		private static string ListItems2String(System.Web.UI.WebControls.DropDownList ddl)
		{
			StringBuilder sb = new StringBuilder();
			foreach (System.Web.UI.WebControls.ListItem item in ddl.Items)
			{
				if (sb.Length > 0)
					sb.Append(';');
				sb.Append(item.Value).Append('=').Append(item.Text);
			}
			return sb.ToString();
		}

		#endregion
	}
}
