/*
 * Exposes the licensing functions as ASP.NET web methods that log the caller's address, pass the
 * call to the WSWorker held in Application["wsworker"] and return its result. All real work and
 * all state shared between requests lives in that worker; this class only adapts requests and
 * results. Most methods catch exceptions and return code 3999, while Acknowledge, Refresh,
 * TestConfiguration and Version let exceptions reach the web service runtime. Every method expects
 * the worker to be in application state already, and only TestConfiguration checks for its
 * absence.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Reflection;
using log4net;
using PelteLin.NET;

namespace LpWeb
{
    /// <summary>
    /// class implementing the LP WAS
    /// </summary>
    [WebServiceAttribute(Namespace = "http://www.licensing-vendor.example/", Description = "LicenceProtector WebService", Name = "LicenceProtector-ASP.Net-WebService")]
    public class LpWs : System.Web.Services.WebService
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ASP.NET creates a new service instance for each web method call, so this start message
        /// is written once per request, not once per application.
        /// </summary>
        public LpWs()
        {
            log.Debug("-------------------------------------- LP WAS " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + " started...");
        }

        /// <summary>
        /// Runs the advanced activation in the worker and converts its LPAdvResult to the simpler
        /// LPResult this method returns.
        /// </summary>
        [WebMethod]
        public LPResult ActivateModule(LPRequest request)
        {
            LPResult lpresult = null;

            try
            {
                log.Debug("ActivateModule called from " + Context.Request.UserHostAddress.ToString() + "...");

                LPAdvResult result = ((WSWorker)Application["wsworker"]).ActivateModule(request, Context.Request.UserHostAddress.ToString());
                lpresult = result.ToLPResult();

                log.Debug("NewWebActivationState will be set to " + lpresult.NewWebActivationState);

            }
            catch (Exception ex)
            {
                log.Error("ActivateModule fails.", ex);
                // A fresh result carries only the error code 3999; its other fields keep their
                // defaults.
                lpresult = new LPResult();
                lpresult.Returncode = 3999;
            }
            log.Debug("ActivateModule returns with code " + (Convert.ToString(lpresult.Returncode)));
            return lpresult;
        }

        /// <summary>
        /// CheckModule and DeactivateModule call the same worker method, AdvActivateModule, with
        /// the same arguments; only the log text differs here, so any difference in outcome comes
        /// from the request contents.
        /// </summary>
        [WebMethod]
        public LPAdvResult CheckModule(LPAdvRequest request)
        {
            LPAdvResult lpresult = null;
            try
            {
                log.Debug("CheckModule called from " + Context.Request.UserHostAddress.ToString() + "...");
                lpresult = ((WSWorker)Application["wsworker"]).AdvActivateModule(request, Context.Request.UserHostAddress.ToString());

            }
            catch (Exception e)
            {
                log.Error("CheckModule fails.", e);
                lpresult = new LPAdvResult();
                lpresult.Returncode = 3999;
            }
            log.Debug("CheckModule returns with code " + (Convert.ToString(lpresult.Returncode)));
            return lpresult;
        }
        [WebMethod]
        public LPAdvResult DeactivateModule(LPAdvRequest request)
        {
            LPAdvResult lpresult = null;
            try
            {
                log.Debug("DeactivateModule called from " + Context.Request.UserHostAddress.ToString() + "...");
                lpresult = ((WSWorker)Application["wsworker"]).AdvActivateModule(request, Context.Request.UserHostAddress.ToString());
            }
            catch (Exception e)
            {
                log.Error("DeactivateModule fails.", e);
                lpresult = new LPAdvResult();
                lpresult.Returncode = 3999;
            }
            log.Debug("DeactivateModule returns with code " + (Convert.ToString(lpresult.Returncode)));
            return lpresult;
        }

        /// <summary>
        /// Returns the worker's integer code unchanged; 3999 marks an exception raised here or in
        /// the worker.
        /// </summary>
        [WebMethod]
        public int UploadLic(LPAdvRequest request)
        {
            int result = 3999;
            try
            {
                log.Debug("UploadLic called from " + Context.Request.UserHostAddress.ToString() + "...");
                result = ((WSWorker)Application["wsworker"]).UploadLic(request, Context.Request.UserHostAddress.ToString());
            }
            catch (Exception e)
            {
                log.Error("UploadLic fails.", e);
                result = 3999;
            }
            log.Debug("UploadLic returns with code " + (Convert.ToString(result)));
            return result;
        }

        [WebMethod]
        public LPAdvResult DownloadLic(LPAdvRequest request)
        {
            // Created before the call so the catch can set 3999 on it; when the worker call
            // throws, the caller receives this empty result with only that code set.
            LPAdvResult result = new LPAdvResult();

            try
            {
                log.Debug("DownloadLic called from " + Context.Request.UserHostAddress.ToString() + "...");

                result = ((WSWorker)Application["wsworker"]).DownloadLic(request, Context.Request.UserHostAddress.ToString());

            }
            catch (Exception e)
            {
                log.Error("DownloadLic fails.", e);
                result.Returncode = 3999;
            }
            log.Debug("DownloadLic returns with code " + (Convert.ToString(result.Returncode)));
            return result;
        }


        /// <summary>
        /// method that serves the acknowledge function
        /// </summary>
        /// <param name="ticket">the request string</param>
        /// <param name="ackID">the acknowledge id</param>
        /// <param name="ok">the acknowledge state</param>
        /// <returns>a return code</returns>
        [WebMethod]
        public int Acknowledge(String ticket, Int32 ackID, Boolean ok)
        {
            // There is no try block, so an exception from the worker propagates, and otherwise
            // this 3999 is always replaced by the worker's value.
            int val = 3999;
            log.Debug("Acknowledge(" + ticket + ", " + ackID + ", " + Convert.ToString(ok) + ") called from " + Context.Request.UserHostAddress.ToString() + "...");
            // The worker takes the caller address first, then ticket, id and flag, which differs
            // from this method's parameter order.
            val = ((WSWorker)Application["wsworker"]).Acknowledge(Context.Request.UserHostAddress.ToString(), ticket, ackID, ok);
            log.Debug("Acknowledge returns with code " + (Convert.ToString(val)));
            return val;
        }

        /// <summary>
        /// method that serves the refresh function
        /// </summary>
        /// <param name="ticket">the request string</param>
        /// <returns>a return code</returns>
        [WebMethod]
        public int Refresh(String ticket)
        {
            int val = 3999;
            log.Debug("Refresh called from " + Context.Request.UserHostAddress.ToString() + "...");
            // The ticket is only part of the signature; the worker's Refresh takes no arguments.
            val = ((WSWorker)Application["wsworker"]).Refresh();
            log.Debug("Refresh returns with code " + (Convert.ToString(val)));
            return val;
        }



        /// <summary>
        /// method to check the server configuration
        /// </summary>
        /// <returns>the test result text</returns>
        [WebMethod]
        public String TestConfiguration(String project, String moduleID)
        {
            String testresult = "No result";
            log.Debug("TestConfiguration(" + project + ", " + moduleID + ") called from " + Context.Request.UserHostAddress.ToString() + "...");
            // The only method that checks for a missing worker, reporting it as text instead of
            // failing.
            if ((WSWorker)Application["wsworker"] != null)
                testresult = ((WSWorker)Application["wsworker"]).TestConfiguration(project, moduleID);
            else
                testresult = "no worker object";
            log.Debug("TestConfiguration returns with '" + testresult + "'");
            return testresult;
        }

        /// <summary>
        /// method to check the server configuration
        /// </summary>
        /// <returns>the version information</returns>
        [WebMethod]
        public String Version(Boolean fullInfo)
        {
            String version = "unknown";
            log.Debug("Version called from " + Context.Request.UserHostAddress.ToString() + "...");
            // fullInfo is passed through; what it adds to the text is decided by the worker.
            version = ((WSWorker)Application["wsworker"]).Version(fullInfo);
            log.Debug("Version returns with " + version);
            return version;

        }

        /// <summary>
        /// method to send the customer information to the server
        /// </summary>
        /// <param name="cust">all customer informations</param>
        /// <returns>return code</returns>
        [WebMethod]
        public int SendCustomerinfo(LPCustomerinfo cust)
        {
            int result = 3999;
            try
            {
                log.Debug("SendCustomerinfo called from " + Context.Request.UserHostAddress.ToString() + "...");
                // Unlike most methods, the caller address is only logged here and not passed to
                // the worker.
                result = ((WSWorker)Application["wsworker"]).SendCustomerinfo(cust);
            }
            catch (Exception e)
            {
                log.Error("SendCustomerinfo fails.", e);
                result = 3999;
            }
            log.Debug("SendCustomerinfo returns with code " + (Convert.ToString(result)));
            return result;
        }

        /// <summary>
        /// method for doing an ALG Call
        /// </summary>
        /// <param name="projectname">the projectname</param>
        /// <param name="order">the clients order string</param>
        /// <param name="config">the transportdata to be activated</param>
        /// <returns>LP ALG call result</returns>
        [WebMethod]
        public ALGCallResult ALGCall(String projectname, String order, String config)
        {
            ALGCallResult result = null;
        

            try
            {
                log.Debug("ALGCall called from " + Context.Request.UserHostAddress.ToString() + "...");
                
                // The caller address goes first, followed by project name, order and configuration
                // in this method's own order.
                result = ((WSWorker)Application["wsworker"]).ALGCall(Context.Request.UserHostAddress.ToString(), projectname, order, config);
            }
            catch (Exception e)
            {
                log.Error("ALGCall fails.", e);
                // On failure a new ALGCallResult with code 3999 is returned in place of any worker
                // result.
                result = new ALGCallResult();
                result.Returncode = 3999;
            }
            log.Debug("ALGCall returns with code " + (Convert.ToString(result)));
            return result;
        }

    }//end class LPWs
}//end namespace LpWeb
