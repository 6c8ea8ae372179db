using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Reflection;
using log4net;
using System.Xml;

/// <summary>
/// Answers a licence key request in one GET: read the parameters, validate them, optionally apply
/// the request limit, ask the service for keys, write them, then acknowledge. The response body is
/// plain text, not a rendered page.
/// </summary>
public class KeyGenerator : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    #region privatevariables
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    protected System.Web.UI.HtmlControls.HtmlForm Form1;
    
    private string sCustomername = "";
    private string sEmail = "";
    private string sOEMName = "";
    private string sProjectname = "";
    private string sInstCode = "";
    private string sInstCodeType = "";    
    private string sModuleID = "";
    private string sRequesttype = "";
    private string sEntryKey = "";
    private string sAllKeys = "";
    private string sPassword = "";
    private const Int32 DAYS = 1;
    private const Int32 HOURS = 2;
    private const Int32 MINUTES = 3;

    //interval type can be:
    //1 - per day
    //2 - per hour
    //3 - per minute
    private int intervaltype = 99;
    /// <summary>
    /// With limitation on and no "maxrequests" setting, this stays 0 and every request is refused.
    /// </summary>
    private int maxrequests = 0;
    private int interval = 0;
    
    private LPWASInterface.SecuritySettings ssObj = new LPWASInterface.SecuritySettings();

    #endregion

    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile) this.Context.Profile;
        }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax) this.Context.ApplicationInstance;
        }
    }

    /// <summary>
    /// Implements the functionality to generate keys for a KeyGenerator request
    /// </summary>
    private void Send()
    {
        // An empty message means every step so far has passed. Any other text is written to the
        // caller in place of keys.
        String message = "";        //message to user

        //first check parameters
        message = CheckRequired();

        //check for resticted ipadresses
        if (message == ""
           && PelteLin.NET.SWUtil.isStrYes(ConfigurationManager.AppSettings["KeyRequestLimitation"]))
        {
            //check if allowed number of requests is exceeded
            message = CheckRequest();
        }

        if (message == "")
        {
            //call webservice method
            LpWeb.LPAdvRequest request = new LpWeb.LPAdvRequest();

            //first check the customer name and remove linebreaks and others
            request.Customername = LPWASInterface.LPWebFrontend.ValidateString(sCustomername);
            request.EMailAdr = LPWASInterface.LPWebFrontend.ValidateString(sEmail);
            request.EntryKey = LPWASInterface.LPWebFrontend.ValidateString(sEntryKey);

            // Several codes joined by ';' are passed on as they are. A single code is combined
            // with its type first.
            if (this.sInstCode.IndexOf(";") != -1)
            {
                request.InstCodes = LPWASInterface.LPWebFrontend.ValidateString(this.sInstCode);
            }
            else
            {
                request.InstCodes = LPWASInterface.LPWebFrontend.ValidateString(LPWASInterface.LPWebFrontend.InstCodeString(sInstCode, sInstCodeType));
            }
            // This ticket is sent again with the acknowledgement below, so both calls carry the
            // same value.
            request.Ticket = PelteLin.NET.SWUtil.getTicket(LPWASInterface.ManualActivation.sKey1 + LpWeb.LPWebConstants.sTicketKey2 + LPWASInterface.ManualActivation.sKey3);

            request.LPVersion = "keygen:" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            request.OEMName = LPWASInterface.LPWebFrontend.ValidateString(sOEMName);
            request.Projectname = LPWASInterface.LPWebFrontend.ValidateString(sProjectname);

            // This must stay in step with CheckModuleID. Either "ma" (any case) or "2" selects
            // module activation; any other value is sent as type 1 with no module name.
            if (sRequesttype.Trim().ToLower() == "ma" || sRequesttype.Trim() == "2")
            {
                request.Modulename = LPWASInterface.LPWebFrontend.ValidateString(sModuleID);
                request.Requesttype = 2;
            }
            else
            {
                request.Modulename = "";
                request.Requesttype = 1;
            }

            // A single worker held in application state serves all requests.
            LpWeb.WSWorker ws = (LpWeb.WSWorker) Application["wsworker"];
            
            LpWeb.LPAdvResult result;

            log.Debug("activate module...");
            result = ws.AdvActivateModule(request, Context.Request.UserHostAddress.ToString());
            int returncode = result.Returncode;

            log.Debug("...returns " + returncode);
            // Each branch clears the response first, so the caller gets exactly one result text.
            if (returncode != 0)
            {
                //clear output
                Response.Clear();

                Response.Write(MKLanguageCollection.LanguageCollection.getTextForID("english", 262) + " " + LPWASInterface.LPWebFrontend.GetRequestResultString(returncode.ToString(), request.Requesttype));
            }
            else if (result.Keys == "")
            {
                //clear output
                Response.Clear();

                Response.Write("no keys has been generated");
            }
            else
            {
                //clear output
                Response.Clear();

                //get keys
                String NewKeys = PrepareKeys(result.Keys);
                Response.Write(NewKeys);
            }

            // The acknowledgement is sent whenever activation returned 0, even when no keys came
            // back.
            if (returncode == 0)
            {
                log.Debug("acknowledge...");
                returncode = ws.Acknowledge(Context.Request.UserHostAddress.ToString(), request.Ticket, result.Ack, true);

                log.Debug("...returns " + returncode);
                // If the acknowledgement fails, the keys already written are cleared and only the
                // error text goes out.
                if (returncode != 0)
                {
                    //clear output
                    Response.Clear();

                    message = MKLanguageCollection.LanguageCollection.getTextForID("english", 262) + " " + LPWASInterface.LPWebFrontend.GetRequestResultString(result.Returncode.ToString(), request.Requesttype);
                    Response.Write(message);

                    log.Debug("KeyGen: Send failed with: '" + message + "'");
                }
            }
        }
        else
        {
            //clear output
            Response.Clear();
            Response.Write(message);
        }

        // Runs on every path, after the response text has been written.
        Clear();
    }

    #region members

    /// <summary>
    /// Resets all session variables to "" to avoid double activations
    /// </summary>
    private void Clear()
    {
        sCustomername = "";
        sEmail = "";
        sOEMName = "";
        sProjectname = "";
        sInstCode = "";
        sInstCodeType = "";   
        sModuleID = "";
        sRequesttype = "";
        sEntryKey = "";
        sAllKeys = "";
    }

    /// <summary>
    /// Returns the first key or all keys, depending on the value of the parameter sAllkeys
    /// </summary>
    /// <param name="keys">concatenated string of keys (all keys) separated by ';'</param>
    private string PrepareKeys(string keys)
    {
        log.Debug("ManReqs.PrepareKeys called");
        string res = "";

        //split keys string into array of strings 
        //first string: keyline, second string: comment - reapeat until all keys in the array
        String[] allKeys = keys.Split(';');

        if (PelteLin.NET.SWUtil.isStrYes(sAllKeys))
        {
            for (int i = 0; i < allKeys.Length; i += 2)
            {
                // Empty entries, such as the one after a trailing ';', are skipped so no blank
                // line is written.
                if (allKeys.GetValue(i).ToString() != "")
                {
                    if (res != "")
                    {
                        res += "<br/>";
                    }
                    res += allKeys.GetValue(i).ToString();
                }
            }    
        }
        else   //return only first key
        {
            if (allKeys.Length > 0)
            {
                if (allKeys.GetValue(0).ToString() != "")
                {
                    res += allKeys.GetValue(0).ToString();
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Reads the configuration for KeyGenerator
    /// </summary>
    /// <returns>empty string if file could be opened and correct content, errormessage otherwise</returns>
    private string ReadSetting()
    {
        // Each <setting> element needs an <id> and a <value> child. Ids are matched ignoring case,
        // and unknown ids are ignored.
        string sFilePath = Server.MapPath("pagecontent/KeyGenerator.xml");
        System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
        System.Xml.XmlNodeList xSettings;        //node tag <setting>
        int settingsCount;
        string res;

        if (System.IO.File.Exists(sFilePath))
        {
            xDoc.Load(sFilePath);
        
            //existing settings, 
            xSettings = xDoc.GetElementsByTagName("setting");
            settingsCount = xSettings.Count;
        
            // A file with no <setting> elements counts as valid, and the defaults above stay in
            // force.
            if (settingsCount > 0)
            {
                try
                {
                    for (int i = 0; i < settingsCount; i++)
                    {
                        // A missing <id> or <value> node, or a value that is not a decimal number,
                        // throws and is reported as invalid content.
                        switch (xSettings.Item(i).SelectSingleNode("id").InnerText.ToLower())
                        {
                            case("interval"):

                                interval = Convert.ToInt32(xSettings.Item(i).SelectSingleNode("value").InnerText, 10);
                                break;

                            case ("type"):

                                CheckIntervalType(xSettings.Item(i).SelectSingleNode("value").InnerText);
                                break;

                            case "maxrequests":

                                maxrequests = Convert.ToInt32(xSettings.Item(i).SelectSingleNode("value").InnerText, 10);
                                break;

                            default:
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error("Error while reading KeyGenerator configuration: ", e);
                    res = "Configuration file of KeyGenerator has invalid content!";
                    return res;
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

    /// <summary>
    /// Checks if the maximum number of requests is exeeded
    /// </summary>
    /// <returns>empty string if everthing ok, errormessage if not</returns>
    private string CheckRequest()
    {
        log.Debug("KeyGen.CheckRequest called....");
        
        //First check if call from allowed IP-Adress
        if (!string.IsNullOrEmpty(this.ssObj.WebsiteActivation.RestrictedIPAddresses) && this.ssObj.WebsiteActivation.RestrictedIPAddresses.IndexOf(Request.UserHostAddress) == -1)
        {
            return "ERROR";
        }        

        //read settings
        if (ReadSetting() != "")
        {
            return "ERROR";
        }

        // The counter and the window start are application-wide, so all callers share one limit.
        // They are not tracked per address.
        if (Application["KeyGenRequests"] == null)
        {
            Application.Add("KeyGenRequests", 0);
        }

        if (Application["KeyGenRequestTime"] == null)
        {
            Application.Add("KeyGenRequestTime", DateTime.Now);
        }

        // Fixed window: when start + interval has passed, the count goes back to 0 and the window
        // restarts now. For example, type HOURS, interval 2 and start 10:00: the first request at
        // or after 12:00 resets it.
        switch (intervaltype)
        {
            case DAYS:
                DateTime t = Convert.ToDateTime(Application.Get("KeyGenRequestTime"));
                if (t.AddDays(interval) <= DateTime.Now)
                {
                    Application.Set("KeyGenRequests", 0);
                    Application.Set("KeyGenRequestTime", DateTime.Now);
                    
                }
                break;

            case HOURS:
                DateTime t2 = Convert.ToDateTime(Application.Get("KeyGenRequestTime"));
                if (t2.AddHours(interval) <= DateTime.Now)
                {
                    //time passed
                    Application.Set("KeyGenRequests", 0);
                    Application.Set("KeyGenRequestTime", DateTime.Now);
                }
                break;

            case MINUTES:
                DateTime t3 = Convert.ToDateTime(Application.Get("KeyGenRequestTime"));
                if (t3.AddMinutes(interval) <= DateTime.Now)
                {
                    //time passed
                    Application.Set("KeyGenRequests", 0);
                    Application.Set("KeyGenRequestTime", DateTime.Now);
                }
                break;
        }

        //do imcrement?
        if (Convert.ToInt32(Application.Get("KeyGenRequests")) < maxrequests)
        {            
            Application.Set("KeyGenRequests", Convert.ToInt32(Application["KeyGenRequests"]) + 1);
            return "";
        }
        else
        {
            String message = "";

            log.Debug("KeyGen.CheckRequest: number of requests exhausted");
            //stop activation
            String type = "";
            DateTime t4 = new DateTime();
            // t4 is the time when counting starts again. Only its date goes into the message.
            switch (intervaltype)
            {
                case DAYS:
                    DateTime t5 = Convert.ToDateTime(Application.Get("KeyGenRequestTime"));
                    t4 = t5.AddDays(interval);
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
                    DateTime t6 = Convert.ToDateTime(Application.Get("KeyGenRequestTime"));
                    t4 = t6.AddHours(interval);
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
                    t4 = Convert.ToDateTime(Application.Get("KeyGenRequestTime")).AddMinutes(interval);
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

            LPWASInterface.LPWebFrontend FE = new LPWASInterface.LPWebFrontend();
            message = LPWASInterface.LPWASLanguageCollection.getErrorText("english", "requests.exhausted", type, FE.GetFormatedDateString(t4, "DD/MM/YYYY"));
            return message;
        }        
    }

    /// <summary>
    /// Calculates the type of the interval
    /// </summary>
    /// <param name="type">interval of requests allowed (day, hour, minute)</param>
    private void CheckIntervalType(string type)
    {
        //check "day"
        if (IntervalIsDay(type))
        {
            intervaltype = 1;
        }
        else
        {
            if (IntervalIsHour(type))
            {
                intervaltype = 2;
            }
            else
            {
                if (IntervalIsMinute(type))
                {
                    intervaltype = 3;
                }
            }
        }
    }

    /// <summary>
    /// Checks if interval is day
    /// </summary>
    /// <param name="type">intervaltype (day, per day, tag, pro tag, ...)</param>
    /// <returns>day(true) or no day(false)</returns>
    private bool IntervalIsDay(string type)
    {
        bool res = false;
        // German terms are accepted as well. "d" and "t" must match the whole text, while "day"
        // and "tag" may appear anywhere in it.
        if (type.ToLower() == "d" || type.ToLower().IndexOf("day") != -1 || type.ToLower() == "t" || type.ToLower().IndexOf("tag") != -1)
        {
            res = true;
        }

        return res;
    }

    /// <summary>
    /// Checks if interval is hour
    /// </summary>
    /// <param name="type">intervaltype (hour, per hour, stunde, ...)</param>
    /// <returns>hour(true) or no hour(false)</returns>
    private bool IntervalIsHour(string type)
    {
        bool res = false;
        if (type.ToLower() == "h" || type.ToLower().IndexOf("hour") != -1 || type.ToLower() == "std" || type.ToLower().IndexOf("stunde") != -1)
        {
            res = true;
        }

        return res;
    }

    /// <summary>
    /// Checks if interval is minutes
    /// </summary>
    /// <param name="type">intervaltype (minute, per minute, min, ...)</param>
    /// <returns>minute(true) or no minute(false)</returns>
    private bool IntervalIsMinute(string type)
    {
        bool res = false;
        // Any text containing "min" counts, so this match is broader than the day and hour checks.
        if (type.ToLower() == "m" || type.ToLower().IndexOf("minute") != -1 || type.ToLower().IndexOf("min") != -1)
        {
            res = true;
        }

        return res;
    }
    
    /// <summary>
    /// Checks required attributes Projectname, Customername, RequestType, EntryKey, ModuleID, InstCode, Password are not empty
    /// </summary>
    /// <returns>empty string if value correct, errormessage else</returns>
    private string CheckRequired()
    {
        log.Debug("KeyGen.CheckRequired called");
        // The checks run in this order and stop at the first failure, so only one message is
        // returned. CheckModuleID depends on the request type checked before it.
        string returnstring = CheckProjectname();
        if (returnstring == "")
        {
            returnstring = CheckCustomername();
        }
        if (returnstring == "")
        {
            returnstring = CheckRequestType();
        }
        if (returnstring == "")
        {
            returnstring = CheckEntryKey();
        }
        if (returnstring == "")
        {
            returnstring = CheckModuleID();
        }
        if (returnstring == "")
        {
            returnstring = CheckInstCodeType();
        }
        if (returnstring == "")
        {
            returnstring = CheckInstCode();
        }
        if (returnstring == "")
        {
            returnstring = CheckPassword();
        }

        return returnstring;
    }

    /// <summary>
    /// Checks if Projectname not empty
    /// </summary>
    /// <returns>empty string if value correct, errormessage otherwise</returns>
    private string CheckProjectname()
    {
        log.Debug("KeyGen.CheckProjectname called");
        if (this.sProjectname == "")
        {
            return LPWASInterface.LPWASLanguageCollection.getErrorText("English", "specify.field", "Projectname");
        }
        return "";
    }

    /// <summary>
    /// Checks if Customername not empty
    /// </summary>
    /// <returns>empty string if value correct, errormessage otherwise</returns>
    private string CheckCustomername()
    {
        log.Debug("KeyGen.CheckCustomername called");
        if (this.sCustomername == "")
        {
            return LPWASInterface.LPWASLanguageCollection.getErrorText("English", "specify.field", "Customername");
        }
        return "";
    }

    /// <summary>
    /// Checks if Requesttype not empty
    /// </summary>
    /// <returns>empty string if value correct, errormessage otherwise</returns>
    private string CheckRequestType()
    {
        log.Debug("KeyGen.CheckRequestType called");
        if (this.sRequesttype == "")
        {
            return LPWASInterface.LPWASLanguageCollection.getErrorText("English", "specify.field", "RequestType");
        }
        return "";
    }

    /// <summary>
    /// Checks if EntryKey not empty
    /// </summary>
    /// <returns>empty string if value correct, errormessage otherwise</returns>
    private string CheckEntryKey()
    {
        log.Debug("KeyGen.CheckEntryKey called");
        if (this.sEntryKey == "")
        {
            return LPWASInterface.LPWASLanguageCollection.getErrorText("English", "specify.field", "EntryKey");
        }
        return "";
    }

    /// <summary>
    ///  Checks if ModuleID not empty in case of RequestType is ModuleActivation
    /// </summary>
    /// <returns>empty string if value correct, errormessage otherwise</returns>
    private string CheckModuleID()
    {
        log.Debug("KeyGen.CheckModuleID called");
        if ((this.sRequesttype.Trim().ToLower() == "ma" || this.sRequesttype.Trim() == "2") && this.sModuleID == "")
        {
            return LPWASInterface.LPWASLanguageCollection.getErrorText("English", "specify.field", "Module ID");
        }
        return "";
    }

    /// <summary>
    /// Checks if InstCodeType not empty in case of a single inst code is sent
    /// </summary>
    /// <returns>empty string if single inst code sent or value correct, errormessage otherwise</returns>
    private string CheckInstCodeType()
    {
        log.Debug("KeyGen.CheckInstCodeType called");
        // The type is only needed for a single code. A text containing ';' is treated as a list.
        if (this.sInstCode.IndexOf(";") == -1 && this.sInstCodeType == "")
        {
            return LPWASInterface.LPWASLanguageCollection.getErrorText("English", "specify.field", "InstCodeType");
        }
        return "";
    }

    /// <summary>
    /// Checks if insc code is valid, that means it consists of 8 hexadecimal digits
    /// </summary>
    /// <returns>empty string if type correct, errormessage otherwise</returns>
    private string CheckInstCode()
    {
        log.Debug("KeyGen.CheckInstCode called");
        try
        {
            //check if sInstCode is valid range for integer and convertible to hex
            if (sInstCode.Length == 8)
            {
                Convert.ToInt32(sInstCode, 16);
            }
            else
            {
                return LPWASInterface.LPWASLanguageCollection.getErrorText("English", "invalid.range", "Inst Code", "00000000", "FFFFFFFF");
            }
        }
        catch (Exception e)
        {
            log.Error("Error converting " + sInstCode + " to hex: ", e);
            return LPWASInterface.LPWASLanguageCollection.getErrorText("English", "wrong.type", "Inst Code", MKLanguageCollection.LanguageCollection.getTextForID("English", 258));
        }
        return "";
    }

    /// <summary>
    /// Checks if Password is correct
    /// </summary>
    /// <returns>empty string if password correct, errormessage otherwise</returns>
    private string CheckPassword()
    {
        log.Debug("KeyGen.CheckPassword called");
        // If no password is configured, the password check is skipped.
        if (!string.IsNullOrEmpty(this.ssObj.WebsiteActivation.Password)  && !FixedTimeEquals(this.sPassword, this.ssObj.WebsiteActivation.Password))
        {
            return MKLanguageCollection.LanguageCollection.getTextForID("english", 429);
        }

        return "";
    }

    /// <summary>
    /// Compares two strings in time that does not depend on where they differ
    /// </summary>
    /// <param name="given">string to check</param>
    /// <param name="expected">string to compare with</param>
    /// <returns>true if both strings are equal, false otherwise</returns>
    private static bool FixedTimeEquals(string given, string expected)
    {
        // Two nulls are equal. A null and a non-null string are not.
        if (given == null || expected == null)
        {
            return given == expected;
        }

        // A length difference is folded into diff, so strings of different lengths never compare
        // equal. For example, "ab" against "abc" gives 2 ^ 3 = 1.
        int diff = given.Length ^ expected.Length;
        // The loop always runs over the expected length, and missing characters of the given
        // string are compared as '\0'. This keeps the run time independent of where the first
        // difference is.
        for (int i = 0; i < expected.Length; i++)
        {
            char c = i < given.Length ? given[i] : '\0';
            diff |= c ^ expected[i];
        }
        return diff == 0;
    }
    #endregion

    #region events

    /// <summary>
    /// Initializes the page
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Parameters are only processed on the first request, never on a postback.
        if (!IsPostBack)
        {
            // The security settings must be read before the password and address checks use them.
            // If reading fails, a fixed error text is written and nothing is sent.
            if (ssObj.ReadConfiguration())
            {
                for (int i = 0; i < Request.Params.Count; i++)
                {
                    // Parameter names are matched ignoring case, and unknown names are ignored.
                    // Request.Params covers the query string, form fields, cookies and server
                    // variables.
                    switch (Request.Params.GetKey(i).ToLower())
                    {
                        case "projectname":
                            sProjectname = Request.Params[i];
                            break;
                        case "entrykey":
                            sEntryKey = Request.Params[i];
                            break;
                        case "email":
                            sEmail = Request.Params[i];
                            break;
                        case "oemname":
                            sOEMName = Request.Params[i];
                            break;
                        case "instcode":
                            sInstCode = Request.Params[i];
                            break;
                        case "instcodetype":
                            sInstCodeType = Request.Params[i];
                            break;                        
                        case "moduleid":
                            sModuleID = Request.Params[i];
                            break;
                        case "requesttype":
                            sRequesttype = Request.Params[i];
                            break;
                        case "customername":
                            sCustomername = Request.Params[i];
                            break;
                        case "allkeys":
                            sAllKeys = Request.Params[i];
                            break;
                        case "password":
                            sPassword = Request.Params[i];
                            break;
                        default:
                            break;
                    }
                }
                Send();
            }
            else
            {
                Response.Clear();
                Response.Write(MKLanguageCollection.LanguageCollection.getTextForID("english", 426));
            }
        }
    }

    #endregion
}
