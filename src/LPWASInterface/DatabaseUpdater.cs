using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using log4net;

namespace LPWASInterface
{
	/// <summary>
	/// Creates the tables of the database (connection string AS3) at the application's start.
	/// </summary>
	public class DatabaseUpdater
	{
		// logging
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Applies App_Data/lpwas.sql when the tables are missing; an existing database is left as it is.
		/// Returns whether the database can be used.
		/// </summary>
		public static bool CheckDatabase()
		{
			SqlConnection conn = null;
			try
			{
				conn = new SqlConnection(ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
				conn.Open();
				if (TablesExist(conn))
				{
					log.Debug("database tables found.");
					return true;
				}

				string root = HttpRuntime.AppDomainAppPath;
				if (root == null)
				{
					root = AppDomain.CurrentDomain.BaseDirectory;
				}
				string scriptPath = Path.Combine(Path.Combine(root, "App_Data"), "lpwas.sql");
				log.Info("database tables missing, applying " + scriptPath);
				ApplyScript(conn, File.ReadAllText(scriptPath, Encoding.UTF8));
				log.Info("database created.");
				return TablesExist(conn);
			}
			catch (Exception ex)
			{
				log.Error("Error in DatabaseUpdater.CheckDatabase: ", ex);
				return false;
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
		}

		private static bool TablesExist(SqlConnection conn)
		{
			try
			{
				SqlCommand cmd = new SqlCommand("select count(*) from tblUser", conn);
				cmd.ExecuteScalar();
				return true;
			}
			catch (SqlException ex)
			{
				log.Debug("tblUser not readable: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Runs the script batch by batch (batches end at a line holding only GO), all in one transaction.
		/// Lines starting with -- are comments and are not sent.
		/// </summary>
		private static void ApplyScript(SqlConnection conn, string script)
		{
			SqlTransaction ta = conn.BeginTransaction();
			try
			{
				StringBuilder batch = new StringBuilder();
				foreach (string line in script.Replace("\r\n", "\n").Split('\n'))
				{
					if (line.Trim().StartsWith("--"))
					{
						continue;
					}
					if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
					{
						ExecuteBatch(conn, ta, batch.ToString());
						batch.Length = 0;
					}
					else
					{
						batch.Append(line).Append("\n");
					}
				}
				ExecuteBatch(conn, ta, batch.ToString());
				ta.Commit();
			}
			catch (Exception)
			{
				ta.Rollback();
				throw;
			}
		}

		private static void ExecuteBatch(SqlConnection conn, SqlTransaction ta, string batch)
		{
			if (batch.Trim().Length == 0)
			{
				return;
			}
			SqlCommand cmd = new SqlCommand(batch, conn, ta);
			cmd.ExecuteNonQuery();
		}
	}
}
