using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Xml;
using log4net;
using System.IO;

///<summary>
///Send CustomerInfo to the LicProtector Server
///</summary>
public partial class SendCustomerInfo : System.Web.UI.Page
{
    /// <summary>
    /// Logger named after the page class, so the debug and error entries below are filed under this
    /// page.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Customer record for the current request: Page_Load fills it from the request parameters, the
    /// Check methods read it, Send transmits it, and Clear replaces it once the response is
    /// written.
    /// </summary>
    private LpWeb.LPCustomerinfo ciObj = new LpWeb.LPCustomerinfo();
    /// <summary>
    /// Supplies the project list that CheckProjectName consults and the DataManipulation object
    /// Send uses to turn the server's numeric result into display text.
    /// </summary>
    private LPWASInterface.LPWebFrontend lpwebfrontend = new LPWASInterface.LPWebFrontend();
    /// <summary>
    /// Codes that CheckIntervalType stores in intervaltype; CheckRequest switches on them to choose
    /// AddDays, AddHours or AddMinutes.
    /// </summary>
    private const int DAYS = 1;
    private const int HOURS = 2;
    private const int MINUTES = 3;
    /// <summary>
    /// Filled by ReadSetting. If the configuration has no maxrequests entry it stays 0, so the test
    /// "counter &lt; maxrequests" in CheckRequest fails on every request.
    /// </summary>
    private int maxrequests;
    /// <summary>
    /// Length of the request window, counted in the unit held by intervaltype. It is also filled by
    /// ReadSetting and stays 0 if the setting is missing.
    /// </summary>
    private int interval;
    /// <summary>
    /// 99 matches none of DAYS, HOURS or MINUTES. While it holds, CheckRequest never resets the
    /// window, and a refusal message gets an empty unit text and a default DateTime as end date.
    /// </summary>
    private int intervaltype = 99;

    ///<summary>
    ///Check if required fields are filled in and if maybe requests are exhausted then send CustomerInfo to the server
    ///</summary>
    private void Send()
    {

        // Field validation runs before the rate check. CheckRequest increments the shared counter
        // when it lets a request through, so incomplete submissions never use up quota.
        string strError = CheckRequired();
        // The limit applies only when the SendCustomerInfoLimitation app setting counts as yes for
        // isStrYes; otherwise every complete request is sent.
        if (strError == "" && PelteLin.NET.SWUtil.isStrYes(System.Configuration.ConfigurationManager.AppSettings["SendCustomerInfoLimitation"]))
        {
            strError = CheckRequest(); //If CheckRequired doesn't find any error then do a CheckRequest
        }
        if (strError == "")
        {
            try
            {
                LpWeb.WSWorker myWorker = new LpWeb.WSWorker();
                // The ticket is assigned just before the send, so it is never set on a record that
                // failed validation.
                ciObj.Ticket = PelteLin.NET.SWUtil.getTicket(LPWASInterface.ManualActivation.sKey1 + LpWeb.LPWebConstants.sTicketKey2 + LPWASInterface.ManualActivation.sKey3);

                int intResult = myWorker.SendCustomerinfo(ciObj);

                // Clearing the buffered output makes the response contain only the single status
                // line written next.
                Response.Clear();
                LPWASInterface.LPWASDataManipulation dm = lpwebfrontend.DataManipulation;
                // DB2DisplayValue maps the integer result code from SendCustomerinfo to its
                // display text, so the caller gets a readable outcome rather than a bare number.
                Response.Write("SendCustomerInfo ends with: " + dm.RequestResult.DB2DisplayValue(intResult.ToString(), ""));
            }
            catch (Exception ex)
            {
                // An exception from the worker or from the result mapping is reported to the
                // caller as its message text instead of escaping the page.
                Response.Clear();
                Response.Write("SendCustomerInfo ends with: " + ex.Message);
            }
        }
        else
        {
            Response.Clear();
            Response.Write(strError);

        }
        // Runs on every path, success, failure or validation error, so the page never keeps a
        // filled customer record after answering.
        Clear();
    }

    ///<summary>
    ///reset CustomerInfo-Object
    ///</summary>
    private void Clear()
    {
        ciObj = new LpWeb.LPCustomerinfo();
    }

    ///<summary>
    ///Read the configuration file for SendCustomerInfo to evaluate how many request should be allowed and in which interval
    ///</summary>
    ///<returns>
    ///an errormessage which is empty if no errors accured
    ///</returns>
    private string ReadSetting()
    {
        // The settings file is resolved relative to the application, under pagecontent.
        string filePath = Server.MapPath("pagecontent/SendCustomerInfo.xml");

        XmlDocument xd = new XmlDocument();
        // With no resolver, loading does not fetch external resources that the XML file might
        // reference.
        xd.XmlResolver = null;
        if (File.Exists(filePath))
        {
            xd.Load(filePath);

            // Each setting element is expected to hold an id child and a value child, for example
            // id "interval" with value "2". If the file has no setting elements, the method
            // returns "" and the limits keep their defaults.
            XmlNodeList xnl = xd.GetElementsByTagName("setting");
            if (xnl.Count > 0)
            {
                try
                {
                    for (int i = 0; i < xnl.Count; i++)
                    {
                        // Ids are compared in lower case, and unknown ids are ignored. A setting
                        // that lacks an id or value child throws inside the try and produces the
                        // invalid-content message.
                        switch (xnl.Item(i).SelectSingleNode("id").InnerText.ToLower())
                        {
                            case "interval":
                                // Base-10 conversion. Non-numeric text throws FormatException,
                                // which the catch below turns into the error message.
                                interval = Convert.ToInt32(xnl.Item(i).SelectSingleNode("value").InnerText, 10);
                                break;
                            case "type":
                                // The unit text is interpreted by CheckIntervalType. Text it does
                                // not recognise leaves intervaltype unchanged and raises no error.
                                CheckIntervalType(xnl.Item(i).SelectSingleNode("value").InnerText);
                                break;
                            case "maxrequests":
                                maxrequests = Convert.ToInt32(xnl.Item(i).SelectSingleNode("value").InnerText, 10);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Error while reading KeyGenerator configuration: ", ex);
                    return "Configuration file of KeyGenerator has invalid content!";
                }
            }
        }
        else
        {
            log.Error("Error while reading KeyGenerator configuration: file doesn't exist");
            return "Missing configuration file for KeyGenerator!";
        }
        return "";
    }

    ///<summary>
    ///Check the actual execution-counter and set it to zero if the intervaltime gets exhausted, if the number of maximumrequest is reached and the intervaltime isn't exhausted an errormessage is returned
    ///</summary>
    ///<returns>
    ///empty if no error occurred and otherwise return the errormessage as string
    ///</returns>

    private string CheckRequest()
    {
        log.Debug("SendCustInfo.CheckRequest called....");
        // The detailed message from ReadSetting is logged there and dropped here; the caller only
        // gets "ERROR", and the counter is not touched.
        if (ReadSetting() != "")
        {
            return "ERROR";
        }
        // Counter and window start live in Application state, so one quota is shared by every
        // client of the application. They are created on the first call after the application
        // starts.
        if (Application["SendCustInfoRequests"] == null)
        {
            Application.Add("SendCustInfoRequests", 0);
        }
        if (Application["SendCustInfoRequestTime"] == null)
        {
            Application.Add("SendCustInfoRequestTime", DateTime.Now);
        }

        string strError;
        // The window rolls over once start plus interval has been reached. Example: hours,
        // interval 2, start 10:00. A call at 12:00 or later sets the counter to 0 and the start to
        // that call's time.
        switch (intervaltype)
        {
            case DAYS:
                DateTime daytime = Convert.ToDateTime(Application.Get("SendCustInfoRequestTime"));
                if (daytime.AddDays(interval) <= DateTime.Now)
                {
                    Application.Set("SendCustInfoRequests", 0);
                    Application.Set("SendCustInfoRequestTime", DateTime.Now);
                }
                break;
            case HOURS:
                DateTime hourtime = Convert.ToDateTime(Application.Get("SendCustInfoRequestTime"));
                if (hourtime.AddHours(interval) <= DateTime.Now)
                {
                    Application.Set("SendCustInfoRequests", 0);
                    Application.Set("SendCustInfoRequestTime", DateTime.Now);
                }
                break;
            case MINUTES:
                DateTime mintime = Convert.ToDateTime(Application.Get("SendCustInfoRequestTime"));
                if (mintime.AddMinutes(interval) <= DateTime.Now)
                {
                    Application.Set("SendCustInfoRequests", 0);
                    Application.Set("SendCustInfoRequestTime", DateTime.Now);
                }
                break;
        }
        // With maxrequests 5, calls one to five see counts 0 to 4, pass, and leave the counter at
        // 5. The sixth call in the same window is refused until the rollover above resets the
        // counter.
        if (Convert.ToInt32(Application.Get("SendCustInfoRequests")) < maxrequests)
        {
            Application.Set("SendCustInfoRequests", Convert.ToInt32(Application["SendCustInfoRequests"]) + 1);
            return "";
        }
        else
        {
            log.Debug("SendCustInfo.CheckRequest: number of requests exhausted");
            string type = "";
            DateTime enddate = new DateTime();
            // Builds the wording for the refusal message: the bare unit when interval is 1 (for
            // example "hour"), otherwise the count and the plural unit (for example "3 hours"),
            // plus the moment the current window ends.
            switch (intervaltype)
            {
                case DAYS:
                    DateTime daytime = Convert.ToDateTime(Application.Get("SendCustInfoRequestTime"));
                    // The end date is the start of the window plus the interval, the same moment
                    // at which the reset branch above would clear the counter.
                    enddate = daytime.AddDays(interval);
                    if (interval == 1)
                    {
                        type = "day";
                    }
                    else
                    {
                        type = interval + " days";
                    }
                    break;
                case HOURS:
                    DateTime hourtime = Convert.ToDateTime(Application.Get("SendCustInfoRequestTime"));
                    enddate = hourtime.AddHours(interval);
                    if (interval == 1)
                    {
                        type = "hour";
                    }
                    else
                    {
                        type = interval + " hours";
                    }
                    break;
                case MINUTES:
                    enddate = Convert.ToDateTime(Application.Get("SendCustInfoRequestTime")).AddMinutes(interval);
                    if (interval == 1)
                    {
                        type = "minute";
                    }
                    else
                    {
                        type = interval + " minutes";
                    }
                    break;
            }
            LPWASInterface.LPWebFrontend m = new LPWASInterface.LPWebFrontend();
            // The end date is formatted as day/month/year and passed with the unit text into the
            // language text "requests.exhausted".
            strError = LPWASInterface.LPWASLanguageCollection.getErrorText("english", "requests.exhausted", type, m.GetFormatedDateString(enddate, "DD/MM/YYYY"));
        }
        return strError;
    }

    ///<summary>
    ///Check which type the intervaltime is
    ///</summary>
    private void CheckIntervalType(string type)
    {
        // The tests run in the order day, hour, minute, and the first match wins. Repeated "type"
        // settings overwrite each other, so the last recognised one decides.
        if (IntervalIsDay(type))
        {
            intervaltype = DAYS;
            return;
        }
        if (IntervalIsHour(type))
        {
            intervaltype = HOURS;
            return;
        }
        if (IntervalIsMinute(type))
        {
            intervaltype = MINUTES;
            return;
        }
    }

    private bool IntervalIsDay(string type)
    {
        bool typeIsDay = false;
        // Matches when the lower-cased text is exactly "d" or "t", or contains "day" or "tag"
        // anywhere. For example, "Days" and "2day" both match.
        if (type.ToLower() == "d" || type.ToLower().IndexOf("day") != -1 || type.ToLower() == "t" || type.ToLower().IndexOf("tag") != -1)
        {
            typeIsDay = true;
        }
        return typeIsDay;
    }

    private bool IntervalIsHour(string type)
    {
        bool typeIsHour = false;
        // Matches when the text is exactly "h" or "std", or contains "hour" or "stunde".
        if (type.ToLower() == "h" || type.ToLower().IndexOf("hour") != -1 || type.ToLower() == "std" || type.ToLower().IndexOf("stunde") != -1)
        {
            typeIsHour = true;
        }
        return typeIsHour;
    }

    private bool IntervalIsMinute(string type)
    {
        bool typeIsMinute = false;
        // Matches when the text is exactly "m" or contains "min". Because this is the last test, a
        // text containing both "day" and "min" is treated as days.
        if (type.ToLower() == "m" || type.ToLower().IndexOf("minute") != -1 || type.ToLower().IndexOf("min") != -1)
        {
            typeIsMinute = true;
        }
        return typeIsMinute;
    }

    ///<summary>
    ///Check if required fields are set
    ///</summary>
    ///<returns>
    ///an errormessage which is empty if all required fields are set
    ///</returns>
    private string CheckRequired()
    {
        log.Debug("SendCustInfo.CheckRequired called");
        // Each check runs only while no earlier one has failed, so the caller sees just the first
        // missing field, in the order company, first name, last name, project.
        string errormsg = CheckCompanyName();
        if (errormsg == "")
        {
            errormsg = CheckFirstName();
        }
        if (errormsg == "")
        {
            errormsg = CheckLastName();
        }
        if (errormsg == "")
        {
            errormsg = CheckProjectName();
        }
        return errormsg;
    }

    ///<summary>
    ///check if the Companyname is filled in
    ///</summary>
    ///<returns>
    ///an errormessage which is empty if the Companyname is filled in
    ///</returns>
    private string CheckCompanyName()
    {
        log.Debug("SendCustInfo.CheckCompanyName called");
        // Only an empty string counts as missing here.
        if (ciObj.CompanyName == "")
            return LPWASInterface.LPWASLanguageCollection.getErrorText("English", "specify.field", "Companyname");
        return "";
    }

    ///<summary>
    ///Check if the firstname is filled in
    ///</summary>
    ///<returns>
    ///an errormessage which is empty if the firstname is filled in
    ///</returns>
    private string CheckFirstName()
    {
        log.Debug("SendCustInfo.CheckFirstName called");
        if (ciObj.FirstName == "")
            return LPWASInterface.LPWASLanguageCollection.getErrorText("English", "specify.field", "Firstname");
        return "";
    }

    ///<summary>
    ///Check if the lastname is filled in
    ///</summary>
    ///<returns>
    ///an errormessage which is empty if the lastname is filled in
    ///</returns>
    private string CheckLastName()
    {
        log.Debug("SendCustInfo.CheckLastName called");
        if (ciObj.LastName == "")
            return LPWASInterface.LPWASLanguageCollection.getErrorText("English", "specify.field", "Lastname");
        return "";
    }

    ///<summary>
    ///Check if the projectname is filled in and exists
    ///</summary>
    ///<returns>
    ///an errormessage which is empty if the projectname is filled in and exists
    ///</returns>
    private string CheckProjectName()
    {
        log.Debug("SendCustInfo.CheckProjectName called");
        if (ciObj.Projectname == "")
            return LPWASInterface.LPWASLanguageCollection.getErrorText("English", "specify.field", "Projectname");

        // The project list is read from the LicProtectorWS configuration the first time a check
        // finds it empty. After that, later lookups on this frontend object reuse it.
        if (lpwebfrontend.projects.Count == 0)
        {
            int rval = lpwebfrontend.projects.readFromXML(PelteLin.NET.SWUtil.getAppConfig("LicProtectorWSConfig", "licprotectorws.config", true));
            // A positive return code from readFromXML means reading failed. The result is the text
            // with id 303 followed by the request-result string for that code, and the existence
            // check is skipped.
            if (rval > 0)
            {
                return MKLanguageCollection.LanguageCollection.getTextForID("english", 303) + " " + LPWASInterface.LPWebFrontend.GetRequestResultString(rval.ToString(), 0);
            }
        }
        // The project name must match an entry of the loaded list, so a name that is filled in but
        // unknown is still rejected.
        if (!lpwebfrontend.projects.existsProject(ciObj.Projectname))
        {
            return "The project you specified doesn't exist!";
        }
        return "";
    }

    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Request.Params spans query string, form fields, cookies and server variables. Names are
        // matched case-insensitively by lowercasing, and names not listed below are ignored.
        for (int i = 0; i < Request.Params.Count; i++)
        {
            switch (Request.Params.GetKey(i).ToLower())
            {
                case "companyname":
                    ciObj.CompanyName = Request.Params[i];
                    break;
                case "firstname":
                    ciObj.FirstName = Request.Params[i];
                    break;
                case "lastname":
                    ciObj.LastName = Request.Params[i];
                    break;
                case "salutation":
                    ciObj.Salutation = Request.Params[i];
                    break;
                case "academictitle":
                    ciObj.AcademicTitle = Request.Params[i];
                    break;
                case "jobtitle":
                    ciObj.JobTitle = Request.Params[i];
                    break;
                case "streetaddress1":
                    ciObj.StreetAddress1 = Request.Params[i];
                    break;
                case "streetaddress2":
                    ciObj.StreetAddress2 = Request.Params[i];
                    break;
                case "zip":
                    ciObj.ZIP = Request.Params[i];
                    break;
                case "city":
                    ciObj.City = Request.Params[i];
                    break;
                case "state":
                    ciObj.State = Request.Params[i];
                    break;
                case "country":
                    ciObj.Country = Request.Params[i];
                    break;
                case "phone1":
                    ciObj.Phone1 = Request.Params[i];
                    break;
                case "phone2":
                    ciObj.Phone2 = Request.Params[i];
                    break;
                case "email":
                    ciObj.EMail = Request.Params[i];
                    break;
                case "language":
                    ciObj.Language = Request.Params[i];
                    break;
                case "webaddress":
                    ciObj.WebAddress = Request.Params[i];
                    break;
                case "newsletter1":
                    // The four newsletter flags are booleans: each value becomes true only if
                    // isStrYes accepts it, and all other fields are copied as text.
                    ciObj.Newsletter1 = PelteLin.NET.SWUtil.isStrYes(Request.Params[i]); ;
                    break;
                case "newsletter2":
                    ciObj.Newsletter2 = PelteLin.NET.SWUtil.isStrYes(Request.Params[i]); ;
                    break;
                case "newsletter3":
                    ciObj.Newsletter3 = PelteLin.NET.SWUtil.isStrYes(Request.Params[i]); ;
                    break;
                case "newsletter4":
                    ciObj.Newsletter4 = PelteLin.NET.SWUtil.isStrYes(Request.Params[i]); ;
                    break;
                case "customer1":
                    ciObj.Customer1 = Request.Params[i];
                    break;
                case "customer2":
                    ciObj.Customer2 = Request.Params[i];
                    break;
                case "entrykey":
                    ciObj.EntryKey = Request.Params[i];
                    break;
                case "projectname":
                    ciObj.Projectname = Request.Params[i];
                    break;

            }
        }
        // Send runs on every page load, whatever the request method, once all recognised
        // parameters have been copied into ciObj.
        Send();

    }
}
