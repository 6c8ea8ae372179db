using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web.SessionState;

/// <summary>
/// Settings and result of the multiple-selection popup (WebForm4n.aspx with MultipleSelection.ascx),
/// kept in Session["MultipleSelectionSettings"]. The popup lists the rows of SQLStatement, ticks
/// those whose CheckField is also in the rows of CheckSQLStatement, and hands back the RequestedField
/// of the ticked rows in Result as "selected#a; b".
/// </summary>
public class clMultipleSelection
{
	public string ConnectionStringName { get; set; }
	public string SQLStatement { get; set; }
	public string CheckSQLStatement { get; set; }
	public string DisplayField { get; set; }
	public string CheckField { get; set; }
	public string RequestedField { get; set; }
	public string Result { get; set; }

	/// <summary>
	/// Stores a new selection of projects (handing back their ProjectId) in the session, the
	/// projects of the user ticked. Projects of the configuration missing in tblProject are added
	/// there first.
	/// </summary>
	/// <param name="field">what is selected (projects only)</param>
	/// <param name="username">the user whose projects are ticked</param>
	/// <param name="session">the session of the opener</param>
	public static void PrepareMultipleSelection(string field, string username, HttpSessionState session)
	{
		LPWASInterface.LPWebFrontend lpwebfrontend = session["LPWebFrontend"] as LPWASInterface.LPWebFrontend;
		int idUser;
		using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString))
		{
			conn.Open();
			foreach (LpWeb.WebProject p in lpwebfrontend.projects)
			{
				SqlCommand cmd = new SqlCommand("INSERT INTO tblProject (ProjectId, Projectname) SELECT @ProjectId, @ProjectId"
					+ " WHERE NOT EXISTS (SELECT idProject FROM tblProject WHERE ProjectId=@ProjectId)", conn);
				cmd.Parameters.AddWithValue("@ProjectId", p.ProjectID);
				cmd.ExecuteNonQuery();
			}
			SqlCommand cmdUser = new SqlCommand("SELECT idUser FROM tblUser WHERE Username=@Username", conn);
			cmdUser.Parameters.AddWithValue("@Username", username);
			idUser = Convert.ToInt32(cmdUser.ExecuteScalar());
		}

		clMultipleSelection selection = new clMultipleSelection();
		selection.ConnectionStringName = "AS3";
		selection.RequestedField = "ProjectId";
		selection.DisplayField = "ProjectId";
		selection.CheckField = "ProjectId";
		selection.Result = "";
		selection.SQLStatement = "SELECT P.ProjectId FROM tblProject P ORDER BY P.ProjectId";
		// WebForm4n.aspx.cs (first commit) runs CheckSQLStatement as plain text, so only the integer id goes into it
		selection.CheckSQLStatement = "SELECT P.ProjectId FROM tblProject P INNER JOIN tblProjectUser PU ON PU.idxProject = P.idProject"
			+ " WHERE PU.idxUser = " + idUser;
		session["MultipleSelectionSettings"] = selection;
	}
}
