/*
 * Server-side code behind the page header user control. On each page load it reads the session's
 * LPWebFrontend entry, then sets the product titles and logo from the "MME" app setting. It then
 * gets company information from the session or, if that is missing, from the AS3 database, and
 * caches it in the session for later requests. A company logo is shown only when a logo file name
 * is found. The logout handler ends the session and sends the user to the login page.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using log4net;
using System.Reflection;
using PelteLin.NET;

namespace LPWASInterface
{
    public class LPWASHeader : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.Image imgCompanyLogo;
        protected System.Web.UI.WebControls.Label lblMainHead;
        protected System.Web.UI.WebControls.Label lblSubHead;
        protected System.Web.UI.WebControls.Image imgMMELogo;
        protected System.Web.UI.WebControls.Image imgLPLogo;

        /// <summary>
        /// Filled from the session entry "LPWebFrontend" on each Page_Load; the direct cast throws
        /// there if that entry holds another type.
        /// </summary>
        private LPWebFrontend lpwebfrontend;
        /// <summary>
        /// Taken from, or stored in, the session under "dbp", so each request in a session reuses
        /// the same instance.
        /// </summary>
        private SJDBProperty dbp = null;
        private CompanyInformation compInfo = null;

        private static readonly
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected new System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
        }
        protected new ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)Context.ApplicationInstance; }
        }

        private void Generate()
        {
            string strLogo = "";
            CompanyInformations colCompInfo = new CompanyInformations();
            // A yes value for the "MME" app setting shows the Multimedia Protector titles and
            // logo; any other value shows the Licence Protector ones.
            if (SWUtil.isStrYes(ConfigurationManager.AppSettings["MME"]))
            {
                lblMainHead.Text = "Multimedia Protector";
                lblSubHead.Text = "Activation Server";

                imgMMELogo.Visible = true;
                imgLPLogo.Visible = false;
            }
            else
            {
                lblMainHead.Text = "Licence Protector";
                lblSubHead.Text = "Web Activation Service - Administration Interface";

                imgMMELogo.Visible = false;
                imgLPLogo.Visible = true;
            }

            // The database is read only when the session holds no company information.
            compInfo = Session["CompanyInformation"] as CompanyInformation;
            if (compInfo==null)
            {
                dbp = Session["dbp"] as SJDBProperty;
                if (dbp == null)
                {
                    dbp = new SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
                    Session["dbp"] = dbp;
                }
                try
                {
                    // An exception from opening or reading is swallowed, so compInfo stays null,
                    // nothing is cached and the next request tries again. The finally block closes
                    // the connection only if it is open.
                    dbp.open("",""); 
                    if (colCompInfo.readCollFromDB(dbp, "select * from tblCompanyInformation"))
                    {
                        // A logo name is taken only when exactly one row comes back. With zero or
                        // several rows, an object is built from the whole collection and strLogo
                        // stays empty for this request.
                        if (colCompInfo.Count == 1)
                        {
                            compInfo = colCompInfo[0] as CompanyInformation;
                            strLogo = compInfo.getFieldByName("Logo").AsString;
                        }
                        else
                        {
                            compInfo = new CompanyInformation();
                            compInfo.initObject(colCompInfo);
                        }
                        Session["CompanyInformation"] = compInfo;
                    }
                }
                catch (Exception) { }
                finally { if (dbp.Open) { dbp.close();  } }

            }
            else
            {
                strLogo = compInfo.getFieldByName("Logo").AsString;
            }


            // Example: a Logo value of "acme.png" gives the ImageUrl
            // "../pagecontent/img/acme.png". An empty value leaves the image unchanged.
            if (!string.IsNullOrEmpty(strLogo))
            {
                imgCompanyLogo.ImageUrl = @"../pagecontent/img/" + strLogo;
                imgCompanyLogo.Visible = true;
            }
                
        }
        protected void Logout_Click(object sender, EventArgs e)
        {

            log.Debug("Logout called");

            // Abandoning the session drops the cached company information and dbp, so the next
            // login reads them again; the query string marks the login page as reached from
            // logout.
            Session.Abandon();
            Response.Redirect("Login.aspx?fromLogout=true");
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            lpwebfrontend = (LPWebFrontend)Session["LPWebFrontend"];

            Generate();

        }
    }
}
