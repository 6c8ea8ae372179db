/*
 * Builds lookup tables that turn raw codes from the license and activation data into localized
 * labels, icons or format tokens: key types, lock flags, request types and results, caller types,
 * activation states, module types, yes/no flags and language codes. Each table is a
 * ManipulationField made of ManipulationItem entries whose first argument is the raw value to
 * match. The constructor fills every fixed table once, taking texts by numeric id from
 * LanguageCollection in the front end's Language, and the getters return those same instances.
 * Date and DateTime build a new table on every read, so the format follows whoever is logged in at
 * that moment. Some items carry a nested field, so the label for one code also depends on a second
 * named value.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

using MKDataManipulation;
using MKLanguageCollection;
using MKWebFunctions;
using System.Resources;
using LogManagement;
using LogManagement.ThreadContext;

namespace LPWASInterface
{
    /// <summary>
    /// One instance holds all the tables for one LPWebFrontend, and the texts are fixed in that
    /// front end's Language at construction; a language change later needs a new instance.
    /// </summary>
    public class LPWASDataManipulation
    {
        /// <summary>
        /// Key type codes 1, 2 and 3, each with its own localized text.
        /// </summary>
        private ManipulationField mfKeyType;
        public ManipulationField KeyType
        {
            get { return mfKeyType; }
        }
        /// <summary>
        /// Only the blank value and &amp;nbsp; are listed, both mapping to the text False; other
        /// lock values are not in this table.
        /// </summary>
        private ManipulationField mfIsLocked;
        public ManipulationField IsLocked
        {
            get { return mfIsLocked; }
        }
        /// <summary>
        /// Holds a single entry, so only -1 gets a localized text; every other tries count is not
        /// listed.
        /// </summary>
        private ManipulationField mfMaxTries;
        public ManipulationField MaxTries
        {
            get { return mfMaxTries; }
        }
        /// <summary>
        /// Request type codes 1 to 6 plus 21 and 22; codes 7 to 20 have no entry.
        /// </summary>
        private ManipulationField mfRequestType;
        public ManipulationField RequestType
        {
            get 
            {
                return mfRequestType;
            }
        }
        /// <summary>
        /// Result codes of the last normal log entry, including code 0, whose label also depends on
        /// the nested tblHistory_Result field.
        /// </summary>
        private ManipulationField mfRequestResult;
        public ManipulationField RequestResult
        {
            get { return mfRequestResult; }
        }
        /// <summary>
        /// History result table for request types 1 to 4 and 101 to 104, each entry pointing to a
        /// nested field keyed on tblWASRequest_Result.
        /// </summary>
        private ManipulationField mfHistoryResult;
        public ManipulationField HistoryResult
        {
            get { return mfHistoryResult; }
        }
        /// <summary>
        /// Holds only the table built by the latest read of Date; nothing reads it before the
        /// getter runs.
        /// </summary>
        private ManipulationField mfDate;
        public ManipulationField Date
        {
            get
            {
                // A new field on every read, so a caller that kept an earlier instance still holds
                // the format that was current back then.
                mfDate = new ManipulationField("", "");

                // The login is checked when the getter runs, not in the constructor, so a user who
                // logs in after this object was built still gets their own format.
                if (lpwebfrontend.userloggedin != null)
                {
                    // The single item is keyed by the {VALUE} placeholder with the {DATE} token,
                    // and the logged-in user's DateFormat field supplies the pattern.
                    mfDate.Add(new ManipulationItem("{VALUE}", "", "{DATE}", lpwebfrontend.userloggedin.getFieldByName("DateFormat").AsString));
                }
                else
                {
                    // With nobody logged in the pattern is the fixed YYYY-MM-DD.
                    mfDate.Add(new ManipulationItem("{VALUE}", "", "{DATE}", "YYYY-MM-DD"));
                }
                return mfDate;
            }
        }
        /// <summary>
        /// Holds only the table built by the latest read of DateTime, overwritten each time.
        /// </summary>
        private ManipulationField mfDateTime;
        public ManipulationField DateTime
        {
            get 
            {
                // Rebuilt on every read for the same reason as Date, so the user's current
                // DateFormat is used.
                mfDateTime = new ManipulationField("", "");

                if (lpwebfrontend.userloggedin != null)
                {
                    // Same shape as the Date item but with the {DATETIME} token; the pattern still
                    // comes from the DateFormat field.
                    mfDateTime.Add(new ManipulationItem("{VALUE}", "", "{DATETIME}", lpwebfrontend.userloggedin.getFieldByName("DateFormat").AsString));
                }
                else
                {
                    // The fallback is the same YYYY-MM-DD pattern that Date uses.
                    mfDateTime.Add(new ManipulationItem("{VALUE}", "", "{DATETIME}", "YYYY-MM-DD"));
                }
                return mfDateTime;
            }
        }
        /// <summary>
        /// Codes 1 to 5 each map to an icon file name plus a localized text.
        /// </summary>
        private ManipulationField mfImage;
        public ManipulationField Image
        {
            get { return mfImage; }
        }

        /// <summary>
        /// One entry, code 1, giving the key_delete.png icon with text 236 in lower case.
        /// </summary>
        private ManipulationField mfDeleteKeyImage;
        public ManipulationField DeleteKeyImage
        {
            get
            {
                return mfDeleteKeyImage;
            }
        }

        /// <summary>
        /// Five raw spellings of a boolean map to a check or delete icon with a localized text.
        /// </summary>
        private ManipulationField mfYesNo;
        public ManipulationField YesNo
        {
            get
            {
                return mfYesNo;
            }
        }

        /// <summary>
        /// One item keyed by the {VALUE} placeholder with the {HEX2INTEGER} token and no localized
        /// text.
        /// </summary>
        private ManipulationField mfHex2Integer;
        public ManipulationField Hex2Integer
        {
            get 
            {
                return mfHex2Integer;
            }
        }
        /// <summary>
        /// Activation state codes, keyed by the int values of the Helper.ActivationState enum.
        /// </summary>
        private ManipulationField mfActivationState;
        public ManipulationField ActivationState
        {
            get
            {
                return mfActivationState;
            }
        }
        /// <summary>
        /// Module types are listed twice, once under a digit and once under a letter, with the same
        /// text for both.
        /// </summary>
        private ManipulationField mfModuleType;
        public ManipulationField ModuleType
        {
            get
            {
                return mfModuleType;
            }
        }

        /// <summary>
        /// One entry, code 1, giving component_blue_delete.png with text 236 in lower case.
        /// </summary>
        private ManipulationField mfDeleteItemImage;
        public ManipulationField DeleteItemImage
        {
            get
            {
                return mfDeleteItemImage;
            }
        }

        /// <summary>
        /// Two security levels with fixed English labels.
        /// </summary>
        private ManipulationField mfSecurityLevel;
        public ManipulationField SecurityLevel
        {
            get
            {
                return mfSecurityLevel;
            }
        }
        /// <summary>
        /// Language codes in steps of 10000, each with its own localized language name.
        /// </summary>
        private ManipulationField mfLPLanguages;
        public ManipulationField LPLanguages
        {
            get
            {
                return mfLPLanguages;
            }
        }

        /// <summary>
        /// Caller codes, which are words rather than numbers, mapped to localized caller names.
        /// </summary>
        private ManipulationField mfCallerType;
        public ManipulationField CallerType
        {
            get
            {
                return mfCallerType;
            }
        }

        /// <summary>
        /// Kept for the Date and DateTime getters, which read userloggedin on each call; the
        /// constructor itself reads only Language.
        /// </summary>
        private LPWebFrontend lpwebfrontend;

        /// <summary>
        /// All tables take their texts in lpwebfrontend.Language, also when nobody is logged in.
        /// </summary>
        public LPWASDataManipulation(LPWebFrontend lpwebfrontend)
        {
            // These three texts are fetched once and reused by the history and result tables
            // below, so changing one id here changes every entry that shares it.
            string strSuccess = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2006);
            string strFailed = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2005);
            string strHAsFailed = MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2004);

            // The lookups above use the parameter directly, so saving it here after them does not
            // change their result.
            this.lpwebfrontend = lpwebfrontend;

            // keytype
            mfKeyType = new ManipulationField("", "");
            // Text 2040 for key type 2 is also used for request type 21 further down.
            mfKeyType.Add(new ManipulationItem("1", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2039)));
            mfKeyType.Add(new ManipulationItem("2", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2040)));
            mfKeyType.Add(new ManipulationItem("3", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2041)));

            // IsLocked
            mfIsLocked = new ManipulationField("", "");
            // With this entry a blank lock value reads as False rather than going unmatched.
            mfIsLocked.Add(new ManipulationItem("", "", "False")); // e.g. when VerifyKeyCheckCode i called with NULL as keyNumber the DB returns ""
            // &nbsp; is the HTML non-breaking space, so a value already rendered as an empty cell
            // also reads False.
            mfIsLocked.Add(new ManipulationItem("&nbsp;", "", "False"));

            // MaxTries
            mfMaxTries = new ManipulationField("", "");
            // Only -1 is special here; any positive count has no entry in this table.
            mfMaxTries.Add(new ManipulationItem("-1", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2042)));

            // RequestType
            mfRequestType = new ManipulationField("", "");
            // The first argument is the request type code as a string, so matching is on the exact
            // text, for example "1" and not "01".
            mfRequestType.Add(new ManipulationItem("1", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2007)));  //Execute Activation Command
            mfRequestType.Add(new ManipulationItem("2", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2008)));  //Retrieve License
            mfRequestType.Add(new ManipulationItem("3", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2009)));  //ComputerInfo Record Count Check
            mfRequestType.Add(new ManipulationItem("4", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2010)));  //Import License
            mfRequestType.Add(new ManipulationItem("5", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2011)));  //Retrieve locked state
            mfRequestType.Add(new ManipulationItem("6", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2012)));  //Release lock
            // Code 21 reuses text 2040, the same text as key type 2.
            mfRequestType.Add(new ManipulationItem("21", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2040)));  //Verify Key Check Code
            mfRequestType.Add(new ManipulationItem("22", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2043)));  //Retrieve Decryption Key

            // case 'History': Main Result
            ManipulationField mfMainResultField_tblHistory = new ManipulationField("tblHistory_Result", "tblHistory_Result");
            mfMainResultField_tblHistory.Add(new ManipulationItem("101", "", strFailed));  //Activation
            mfMainResultField_tblHistory.Add(new ManipulationItem("102", "", strFailed));  //Activation
            mfMainResultField_tblHistory.Add(new ManipulationItem("103", "", strFailed));  //Activation
            mfMainResultField_tblHistory.Add(new ManipulationItem("104", "", strFailed));  //Activation

            // case 'History': Used Request Type of the last normal logentry
            ManipulationField mfLastRequestTypeField = new ManipulationField("Requesttype", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 100));
            mfLastRequestTypeField.Add(new ManipulationItem("1", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2013))); // Activation Successful
            mfLastRequestTypeField.Add(new ManipulationItem("2", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2014)));
            mfLastRequestTypeField.Add(new ManipulationItem("3", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2015))); // Check Count Successful
            mfLastRequestTypeField.Add(new ManipulationItem("4", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2016))); // License Import Successful
            mfLastRequestTypeField.Add(new ManipulationItem("5", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2016)));
            mfLastRequestTypeField.Add(new ManipulationItem("6", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2017)));

            // case 'History': Used Request Result of the last normal logentry
            mfRequestResult = new ManipulationField("", "");
            // Result 0 takes the nested tblHistory_Result field and strSuccess as its last
            // argument; the nested field lists 101 to 104 with strFailed, so a row whose
            // tblHistory_Result is 102 can read failed although its result code is 0.
            mfRequestResult.Add(new ManipulationItem("0", "", mfMainResultField_tblHistory, strSuccess));  //Activation
            // Codes 3002 to 3018 take text ids in step, id = code - 984, so 3002 gives 2018 and
            // 3017 gives 2033; from 3020 on the ids no longer follow that rule.
            mfRequestResult.Add(new ManipulationItem("3002", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2018)));
            mfRequestResult.Add(new ManipulationItem("3003", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2019)));
            mfRequestResult.Add(new ManipulationItem("3004", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2020)));
            mfRequestResult.Add(new ManipulationItem("3005", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2021)));  //Activation Count limit reached
            mfRequestResult.Add(new ManipulationItem("3006", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2022)));
            mfRequestResult.Add(new ManipulationItem("3007", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2023)));  //Product-Key not found, EAN code possibly not registered
            mfRequestResult.Add(new ManipulationItem("3008", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2024)));  //Product-Key status itemsignored
            mfRequestResult.Add(new ManipulationItem("3009", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2025)));  //Target Computer Unique ID missing
            mfRequestResult.Add(new ManipulationItem("3010", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2026)));  //Product Key not active - license rejected
            mfRequestResult.Add(new ManipulationItem("3011", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2027)));  //Product Key expired - license rejected
            mfRequestResult.Add(new ManipulationItem("3012", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2028)));  //Product version not approved - license rejected  
            mfRequestResult.Add(new ManipulationItem("3013", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2029)));  //Product License has expired
            mfRequestResult.Add(new ManipulationItem("3014", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2030)));  //Product Key does not match current circumstances
            mfRequestResult.Add(new ManipulationItem("3015", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2031)));  //Product Key not found, possible implementation error
            mfRequestResult.Add(new ManipulationItem("3016", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2032)));  //User Account Setup is locked by the system administrator - license rejected
            mfRequestResult.Add(new ManipulationItem("3017", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2033)));  //User Account is locked by the system administrator - license rejected
            // Result 3018 takes the nested Requesttype field, so its label also depends on the
            // request type of the row, while text 2034 is its last argument.
            mfRequestResult.Add(new ManipulationItem("3018", "", mfLastRequestTypeField, MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2034)));
            // 3020 breaks the step rule above: it uses 2035, not 2036.
            mfRequestResult.Add(new ManipulationItem("3020", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2035))); // Result if no log entries are found
            mfRequestResult.Add(new ManipulationItem("3030", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2036))); // Result if no filter criterion is existing.
            mfRequestResult.Add(new ManipulationItem("3998", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2037)));  // Occurs if an invalid EAN was transmitted
            // 3998 and 3999 use 2037 and 2038, the last two result texts in this range.
            mfRequestResult.Add(new ManipulationItem("3999", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2038)));  //Occurs when an new value is not in this table

            // CallerType
            mfCallerType = new ManipulationField("", "");
            // LP and MP share text 2700, so the two codes show the same caller name.
            mfCallerType.Add(new ManipulationItem("LP", "", LanguageCollection.getTextForID(lpwebfrontend.Language, 2700))); // "Live Protect"
            mfCallerType.Add(new ManipulationItem("MP", "", LanguageCollection.getTextForID(lpwebfrontend.Language, 2700))); // "Live Protect"
            // MPA, Email and keygen each have their own text, 2701 to 2703; keys are matched as
            // written, so the case of Email and keygen matters.
            mfCallerType.Add(new ManipulationItem("MPA", "", LanguageCollection.getTextForID(lpwebfrontend.Language, 2701))); // "WAS"
            mfCallerType.Add(new ManipulationItem("Email", "", LanguageCollection.getTextForID(lpwebfrontend.Language, 2702))); // "Email"
            mfCallerType.Add(new ManipulationItem("keygen", "", LanguageCollection.getTextForID(lpwebfrontend.Language, 2703))); // "Key Generation"

            // Last Access Requests
            ManipulationField mfBase2 = new ManipulationField("tblWASRequest_Result", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 69));
            mfBase2.Add(new ManipulationItem("0", "", strSuccess));
            //
            ManipulationField mfHistoryResultField = new ManipulationField("tblWASRequest_Result", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 69));
            // Of the three shared texts, strHAsFailed is the one used most: it appears here and in
            // all eight history entries below.
            mfHistoryResultField.Add(new ManipulationItem("0", strSuccess, strHAsFailed));

            // History Access Requests
            mfHistoryResult = new ManipulationField("", "");
            // Request types 1 to 4 all use the tblWASRequest_Result field above with strHAsFailed;
            // types 5 and 6 have no history entry.
            mfHistoryResult.Add(new ManipulationItem("1", "", mfBase2, strHAsFailed));  //Execute Activation Command - AddNewComputer
            mfHistoryResult.Add(new ManipulationItem("2", "", mfBase2, strHAsFailed));
            mfHistoryResult.Add(new ManipulationItem("3", "", mfBase2, strHAsFailed));
            mfHistoryResult.Add(new ManipulationItem("4", "", mfBase2, strHAsFailed));  //Import License

            // Codes 101 to 104 match the codes in the tblHistory_Result table but here use the
            // other tblWASRequest_Result field, the one with strSuccess in its second slot.
            mfHistoryResult.Add(new ManipulationItem("101", "", mfHistoryResultField, strHAsFailed));
            mfHistoryResult.Add(new ManipulationItem("102", "", mfHistoryResultField, strHAsFailed));
            mfHistoryResult.Add(new ManipulationItem("103", "", mfHistoryResultField, strHAsFailed));
            mfHistoryResult.Add(new ManipulationItem("104", "", mfHistoryResultField, strHAsFailed));

            // general image file names
            mfImage = new ManipulationField("", "");
            // Image items take four arguments: the code, an empty second slot, the icon file name,
            // then the localized text.
            mfImage.Add(new ManipulationItem("1", "", "lock_error.png", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2000)));  // Access Request failed
            mfImage.Add(new ManipulationItem("2", "", "key_warning.png", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2001)));  // Product Key not unlocked,..
            mfImage.Add(new ManipulationItem("3", "", "server_from_client.png", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2002)));  // Target Computers
            mfImage.Add(new ManipulationItem("4", "", "note_pinned.png", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2003)));  // History
            // Code 5 uses text 2044, which lies outside the 2000 to 2003 run used by codes 1 to 4.
            mfImage.Add(new ManipulationItem("5", "", "garbage.png", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2044)));  // Uninstall

            //Delete Key Image
            mfDeleteKeyImage = new ManipulationField("", "");
            // ToLower runs once at construction on whatever text 236 is in the current language.
            mfDeleteKeyImage.Add(new ManipulationItem("1", "", "key_delete.png", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 236).ToLower()));

            //YesNo
            mfYesNo = new ManipulationField("", "");
            // True and 1 give check.png with text 231; False, 0 and the empty string give
            // delete.png with text 232.
            mfYesNo.Add(new ManipulationItem("True", "", "check.png", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 231)));
            mfYesNo.Add(new ManipulationItem("1", "", "check.png", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 231)));
            mfYesNo.Add(new ManipulationItem("False", "", "delete.png", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 232)));
            mfYesNo.Add(new ManipulationItem("0", "", "delete.png", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 232)));
            // The empty string counts as no, but the &nbsp; that IsLocked also lists is not among
            // these five keys.
            mfYesNo.Add(new ManipulationItem("", "", "delete.png", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 232)));

            // Integer
            mfHex2Integer = new ManipulationField("", "");
            // The key is the {VALUE} placeholder, not a fixed code, and the token stands in place
            // of a text.
            mfHex2Integer.Add(new ManipulationItem("{VALUE}", "", "{HEX2INTEGER}"));

            // ActivationState
            mfActivationState = new ManipulationField("", "");
            // Keys come from the enum cast to int, so this table follows the enum if its numbers
            // change; ALI_NOREG and ALI_LOCKSTATE_MISSING both use text 2520.
            mfActivationState.Add(new ManipulationItem(((int)(Helper.ActivationState.ALI_NOREG)).ToString(), "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2520)));  // No registration code / key file found
            mfActivationState.Add(new ManipulationItem(((int)(Helper.ActivationState.ALI_UNLOCKED)).ToString(), "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2521)));  // Product is unlocked
            mfActivationState.Add(new ManipulationItem(((int)(Helper.ActivationState.ALI_DEMO)).ToString(), "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2522)));  // Product is in demo mode
            mfActivationState.Add(new ManipulationItem(((int)(Helper.ActivationState.ALI_INVALID)).ToString(), "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2523)));  // Registration code / key file is invalid
            mfActivationState.Add(new ManipulationItem(((int)(Helper.ActivationState.ALI_LOCKSTATE_MISSING)).ToString(), "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2520)));  // No registration code / key file found

            //ModuleType
            mfModuleType = new ManipulationField("", "");
            // Each text id is listed under a digit and a letter, for example 1 and U both give
            // 2530 and 8 and D both give 2537; the ids run 2530 to 2537 for digits 1 to 8.
            mfModuleType.Add(new ManipulationItem("1", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2530)));
            mfModuleType.Add(new ManipulationItem("U", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2530)));
            mfModuleType.Add(new ManipulationItem("2", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2531)));
            mfModuleType.Add(new ManipulationItem("S", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2531)));
            mfModuleType.Add(new ManipulationItem("3", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2532)));
            mfModuleType.Add(new ManipulationItem("C", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2532)));
            mfModuleType.Add(new ManipulationItem("4", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2533)));
            mfModuleType.Add(new ManipulationItem("Y", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2533)));
            mfModuleType.Add(new ManipulationItem("5", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2534)));
            mfModuleType.Add(new ManipulationItem("I", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2534)));
            mfModuleType.Add(new ManipulationItem("6", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2535)));
            mfModuleType.Add(new ManipulationItem("R", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2535)));
            mfModuleType.Add(new ManipulationItem("7", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2536)));
            mfModuleType.Add(new ManipulationItem("A", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2536)));
            mfModuleType.Add(new ManipulationItem("8", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2537)));
            mfModuleType.Add(new ManipulationItem("D", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2537)));

            // DeleteItem
            mfDeleteItemImage = new ManipulationField("", "");
            // Same lower-cased text 236 as the delete key icon, but with a different image file.
            mfDeleteItemImage.Add(new ManipulationItem("1", "", "component_blue_delete.png", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 236).ToLower()));

            // security level
            mfSecurityLevel = new ManipulationField("", "");
            // These two labels are literal strings with no LanguageCollection lookup, so they are
            // the same in every language.
            mfSecurityLevel.Add(new ManipulationItem("0", "", "BASIC"));
            mfSecurityLevel.Add(new ManipulationItem("1", "", "ADVANCED"));

            //LP-Sprachen
            mfLPLanguages = new ManipulationField("", "");
            // Code n times 10000 maps to text id 2599 + n, for example 30000 gives 2602 and 150000
            // gives 2614; values between the steps have no entry.
            mfLPLanguages.Add(new ManipulationItem("10000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2600)));
            mfLPLanguages.Add(new ManipulationItem("20000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2601)));
            mfLPLanguages.Add(new ManipulationItem("30000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2602)));
            mfLPLanguages.Add(new ManipulationItem("40000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2603)));
            mfLPLanguages.Add(new ManipulationItem("50000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2604)));
            mfLPLanguages.Add(new ManipulationItem("60000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2605)));
            mfLPLanguages.Add(new ManipulationItem("70000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2606)));
            mfLPLanguages.Add(new ManipulationItem("80000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2607)));
            mfLPLanguages.Add(new ManipulationItem("90000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2608)));
            mfLPLanguages.Add(new ManipulationItem("100000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2609)));
            mfLPLanguages.Add(new ManipulationItem("110000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2610)));
            mfLPLanguages.Add(new ManipulationItem("120000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2611)));
            mfLPLanguages.Add(new ManipulationItem("130000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2612)));
            mfLPLanguages.Add(new ManipulationItem("140000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2613)));
            mfLPLanguages.Add(new ManipulationItem("150000", "", MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontend.Language, 2614)));
        }
    }
}
