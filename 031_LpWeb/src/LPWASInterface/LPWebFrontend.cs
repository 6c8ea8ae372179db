using System;
using System.Configuration;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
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
							colUsers = users;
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
			AddMenuItem(miTools, "", "ChangePassword.aspx?idUser=" + sIdUser, "", 22, 0);
			AddMenuItem(miTools, "", "DisplayFields.aspx?idUser=" + sIdUser, "", 147, 0);
			AddMenuItem(miTools, "", "EmailSettings.aspx", "", 349, 0);
			AddMenuItem(miTools, "IsAdministrator", "ManageUsers.aspx", "", 221, 270);
			AddMenuItem(miTools, "IsAdministrator", "SecuritySettings.aspx", "", 391, 0);
			AddMenuItem(miTools, "CreateKeys", "ManageCustomers.aspx", "", 401, 0);
			AddMenuItem(miTools, "CreateKeys", "AddKey.aspx", "", 276, 278);
			AddMenuItem(miTools, "CreateKeys", "AddActivationRequest.aspx", "", 257, 259);
			AddMenuItem(miTools, "CreateKeys", "CreateSerialnumber.aspx", "", 320, 0);
			AddMenuItem(miTools, "CreateKeys", "CreateAdditionalKey.aspx", "", 322, 0);
			AddMenuItem(miTools, "CreateKeys", "CompanyInformationView.aspx", "", 417, 0);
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

		#endregion
	}
}
