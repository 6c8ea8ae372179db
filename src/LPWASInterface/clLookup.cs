using System;
using System.Collections;
using System.Web.SessionState;
using BrimeVik;
using MKLanguageCollection;

namespace LPWASInterface
{
	/// <summary>
	/// Settings and result of the lookup popup (lookup.aspx), kept in Session["LookupSettings"].
	/// The popup lists the rows of SQLStatement (searched through @Lookup), hands back the
	/// RequestedField of the picked row in Result, or marks a new entry typed into Rows with the
	/// RequestedField "newitem".
	/// </summary>
	public class clLookup
	{
		/// <summary>
		/// The tblCustomerInfo columns of the new-customer rows, in the order of Rows.
		/// </summary>
		public static readonly string[] NewCustomerFields = { "CompanyName", "FirstName", "LastName", "eMail" };

		public string RequestedField { get; set; }
		public string DisplayField { get; set; }
		public string Result { get; set; }
		public string DisplayResult { get; set; }
		public string AddImageURL { get; set; }
		public string AddText { get; set; }
		public DataFields SearchFields { get; set; }
		public string ConnectionStringName { get; set; }
		public string SQLStatement { get; set; }
		public int Theme { get; set; }
		public ArrayList Columns { get; set; }
		public ArrayList Rows { get; set; }

		/// <summary>
		/// Stores a new lookup in the session: "key" looks up an entry key of tblWASActivation,
		/// anything else a customer (with a row for entering a new one).
		/// </summary>
		/// <param name="field">what is looked up</param>
		/// <param name="session">the session of the opener</param>
		/// <param name="theme">1 blue, 2 red, else plain</param>
		public static void PrepareLookup(string field, HttpSessionState session, int theme)
		{
			string language = (session["LPWebFrontend"] as LPWebFrontend).Language;
			clLookup lookup = new clLookup();
			lookup.Theme = theme;
			lookup.ConnectionStringName = "AS3";
			lookup.SearchFields = new DataFields();
			if (field == "key")
			{
				lookup.RequestedField = "EntryKey";
				lookup.DisplayField = "EntryKey";
				lookup.SQLStatement = "SELECT EntryKey, Projectname, ModuleId FROM tblWASActivation WHERE EntryKey LIKE @Lookup OR Projectname LIKE @Lookup ORDER BY EntryKey";
				lookup.SearchFields.Add(new DataField(LanguageCollection.getTextForID(language, 39), "EntryKey", DataField.ControlType_Link, TypeCode.String, true, true, "", "lookup.aspx", false));
				lookup.SearchFields.Add(new DataField(LanguageCollection.getTextForID(language, 85), "Projectname", DataField.ControlType_Label, TypeCode.String));
				lookup.SearchFields.Add(new DataField(LanguageCollection.getTextForID(language, 46), "ModuleId", DataField.ControlType_Label, TypeCode.String));
			}
			else
			{
				lookup.RequestedField = "idCustomerInfo";
				lookup.DisplayField = "CompanyName";
				lookup.SQLStatement = "SELECT idCustomerInfo, CompanyName, FirstName, LastName, eMail FROM tblCustomerInfo WHERE CompanyName LIKE @Lookup OR LastName LIKE @Lookup OR eMail LIKE @Lookup ORDER BY CompanyName";
				lookup.SearchFields.Add(new DataField("idCustomerInfo", "idCustomerInfo", DataField.ControlType_Label, TypeCode.Int32, false, true));
				lookup.SearchFields.Add(new DataField(LanguageCollection.getTextForID(language, 192), "CompanyName", DataField.ControlType_Link, TypeCode.String, true, true, "", "lookup.aspx", false));
				lookup.SearchFields.Add(new DataField(LanguageCollection.getTextForID(language, 193), "FirstName", DataField.ControlType_Label, TypeCode.String));
				lookup.SearchFields.Add(new DataField(LanguageCollection.getTextForID(language, 194), "LastName", DataField.ControlType_Label, TypeCode.String));
				lookup.SearchFields.Add(new DataField(LanguageCollection.getTextForID(language, 45), "eMail", DataField.ControlType_Label, TypeCode.String));

				lookup.AddText = LanguageCollection.getTextForID(language, 403);
				lookup.Columns = new ArrayList();
				lookup.Columns.Add(new ddmbColumn("caption", "120px", ddmbColumn.Type_Label, "", ""));
				lookup.Columns.Add(new ddmbColumn("value", "auto", ddmbColumn.Type_TextBox, "width: 200px;", "maxlength=\"255\""));
				lookup.Rows = new ArrayList();
				int[] captions = { 192, 193, 194, 45 };
				for (int i = 0; i < captions.Length; i++)
				{
					lookup.Rows.Add(new ddmbRow(new string[] { LanguageCollection.getTextForID(language, captions[i]) + ":", "" }));
				}
			}
			session["LookupSettings"] = lookup;
		}
	}
}
