/*
 * On application start, configures log4net from a configured file, runs a database check, stores a
 * new WSWorker in application state and deletes older per-session user directories under
 * pagecontent/UserDirectories. Each new session gets an empty "UserDirectory" value, and when a
 * session ends the subdirectory named after its session ID is deleted. Logging is configured first
 * so the later steps can log, and failures in setup or cleanup are caught so startup goes on.
 */
using System;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.IO;
using log4net;
using log4net.Config;
using System.Timers;
using PelteLin.NET;
using LpWeb;

namespace LPWASInterface
{
	/// <summary>
	/// Application-Klasse
	/// </summary>
	public class GlobalClass :  System.Web.HttpApplication
	{
		public WSWorker wsworker;

        // logging
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


		private void Application_Start(object sender, System.EventArgs e)
		{
			// A failure in log configuration or the database check is logged here and does not
			// stop worker creation or the directory sweep.
			try
			{
				// get LogConfig
				string logconfigpath = SWUtil.getAppConfig("LogConfig", "log.config", true);
				FileInfo fileconfig = new FileInfo(logconfigpath);
				// Configure log
				XmlConfigurator.Configure(fileconfig);

				log.Debug("---------------------------------------");
				log.Debug("LicenceProtector WebService started...");
				log.Debug("checking database...");
                // A failed check is only logged; startup continues without it.
                if (!DatabaseUpdater.CheckDatabase())
                {
                    log.Debug("...failed!");
                }               
			}
			catch(Exception ex)
			{
                log.Error("Error in Applikation.Start: ", ex);
			}

			// make sure that an application instance of WSWorker is running
			log.Debug("creating WSWorker...");
			
			// NEW reference to the new WSWorker instance
			this.wsworker = new WSWorker();
			// Either branch leaves Application["wsworker"] pointing to the instance created just
			// above.
			if(Application["wsworker"]==null)
			{
				Application.Add("wsworker",this.wsworker);
			}
			else
			{
				Application["wsworker"] = this.wsworker;
			}

            // clear user directories
            try {
                String userDirectoryRoot = Server.MapPath("pagecontent/UserDirectories/");
                
                // Session_End deletes one session's directory, and this sweep removes older ones
                // that remain.
                DirectoryInfo[] userDirectories = new DirectoryInfo(userDirectoryRoot).GetDirectories();
                if ( userDirectories.Length > 0) {
                    log.Debug("try to clear user directory...");
                    for(int i=0; i<userDirectories.Length; i++) {
                        // keep entries from today
                        if(userDirectories[i].LastAccessTime.Year >= System.DateTime.Now.Year
                            && userDirectories[i].LastAccessTime.Month >= System.DateTime.Now.Month
                            && userDirectories[i].LastAccessTime.Day >= System.DateTime.Now.Day) {
                            // A directory is kept when its last-access year, month and day are
                            // each at least the current year, month and day; every other directory
                            // is deleted recursively.
                            continue;
                        }
                        // remove old entries
                        Directory.Delete(userDirectories[i].FullName, true);
                    }
                }
            }
            catch (Exception ex) {
            }
        }
        

		private void Application_End(object sender, System.EventArgs e)
		{  }

		private void Application_Error(object sender, System.EventArgs e)
		{

		}

		private void Session_Start(object sender, System.EventArgs e)
		{
			// Code that runs when a new session is started
			log.Debug("Session in LicenceProtector WebService started...");

			// Starts empty; Session_End does not read this value and deletes by session ID
			// instead.
			Session.Add("UserDirectory", "");
		}

		private void Session_End(object sender, System.EventArgs e)
		{
			log.Debug("Session in LicenceProtector WebService ends...");

            try
            {
                // Built from the application root instead of Server.MapPath, since Session_End
                // runs without a current request.
                string sessionDir = HttpRuntime.AppDomainAppPath + "/pagecontent/UserDirectories/" + Session.SessionID + "/";
                
                    if(Directory.Exists(sessionDir))
                {
                    Directory.Delete(sessionDir, true);
                }
            }
            catch (Exception ex)
            {
                // Logged here so a failed delete does not escape the session end event.
                log.Error("Error in Session_End: ", ex);
            }
		}
	}
}
