/*
 * Wraps a tblUser row and keeps the user's project assignments in an LPWASProjectUsers collection.
 * readProjects replaces that collection with the rows joined to tblProject for this idUser.
 * GetProjectByProjectId searches it in order. AddProject finds or inserts the tblProject row, then
 * appends an assignment that is not yet stored.
 */
using System;
using System.Data.SqlClient;
using PelteLin.NET;
using LpWeb;

namespace LPWASInterface
{
	/// <summary>
	/// A row of tblUser: a user of the admin site, with the projects assigned to him.
	/// </summary>
	public class LPWASUser : PelteLinObject
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private LPWASProjectUsers projects;

		public LPWASUser() : base()
		{
			// Starting with an empty collection lets Projects and GetProjectByProjectId work
			// before readProjects has run.
			projects = new LPWASProjectUsers();
		}

		public LPWASProjectUsers Projects
		{
			get
			{
				return projects;
			}
		}

		public bool readProjects(SJDBProperty dbp)
		{
			// The fresh collection drops the earlier rows, including unsaved ones from AddProject,
			// so a second read does not duplicate assignments.
			projects = new LPWASProjectUsers();
			return WSWorker.readCollFromDB(dbp, projects, "select PU.*, P.ProjectId from tblProjectUser PU inner join tblProject P on PU.idxProject = P.idProject where PU.idxUser = @id",
			                               new SqlParameter("@id", getFieldByName("idUser").AsInteger));
		}

		/// <summary>
		/// The assignment of this project, also when it is marked for deletion.
		/// </summary>
		public LPWASProjectUser GetProjectByProjectId(string projectId)
		{
			foreach (LPWASProjectUser pu in projects)
			{
				// The match is exact and case-sensitive, and the first matching row is returned.
				if (pu.getFieldByName("ProjectId").AsString.Equals(projectId))
				{
					return pu;
				}
			}
			return null;
		}

		/// <summary>
		/// Adds an assignment of the project (its tblProject row is made when missing); it is
		/// stored with Projects.
		/// </summary>
		public bool AddProject(WebProject project, SJDBProperty dbp)
		{
			bool retVal = false;
			SJQuery q = null;
			try
			{
				int idProject = 0;
				q = dbp.SJQuery;
				q.SQL = "select idProject from tblProject where ProjectId = @ProjectId";
				q.Statement.Parameters.AddWithValue("@ProjectId", project.ProjectID);
				q.open();
				if (q.ResultSet.Read())
				{
					idProject = Convert.ToInt32(q.ResultSet["idProject"]);
				}
				q.setFree();
				q = null;
				if (idProject <= 0)
				{
					q = dbp.SJQuery;
					q.SQL = "insert into tblProject (ProjectId, Projectname, Created, CreatedBy) values (@ProjectId, @ProjectId, @Created, @CreatedBy) " + dbp.addInsertStmtIDphrase();
					q.Statement.Parameters.AddWithValue("@ProjectId", project.ProjectID);
					q.Statement.Parameters.AddWithValue("@Created", DateTime.Now);
					q.Statement.Parameters.AddWithValue("@CreatedBy", dbp.CurrentUser);
					q.open();
					if (q.ResultSet.Read())
					{
						idProject = Convert.ToInt32(q.ResultSet["id"]);
					}
					q.setFree();
					q = null;
				}
				// If the insert returned no id, no assignment is added and the method returns
				// false.
				if (idProject > 0)
				{
					LPWASProjectUser pu = new LPWASProjectUser();
					pu.initObject(projects);
					projects.Add(pu);
					pu.getFieldByName("idxProject").AsInteger = idProject;
					pu.getFieldByName("idxUser").AsInteger = this.getFieldByName("idUser").AsInteger;
					pu.getFieldByName("ProjectId").AsString = project.ProjectID;
					retVal = true;
				}
			}
			catch (Exception e)
			{
				log.Error("AddProject(" + project.ProjectID + ") failed.", e);
				// q is set to null after each setFree, so only a query that was still open when
				// the exception was thrown is freed here. The exception is logged and the method
				// returns false.
				if (q != null)
				{
					q.setFree();
				}
			}
			return retVal;
		}
	}
}
