/*
 * Shared compile-time constants for the web licensing code: result file names, key types, error
 * codes returned by methods such as LPWASALGInterface.GenerateKey, request and activation type
 * numbers, history and acknowledgement codes, transport markers and list view identifiers. Because
 * they are const, other assemblies embed their values at build time and must be rebuilt to see a
 * change.
 */
namespace LpWeb
{
	/// <summary>
	/// Summary description for LPWebConstants.
	/// </summary>
	public struct LPWebConstants
	{
		// Files
		public const string ALGOUTPUTFILE = "algoutput.xml";
		/// <summary>
		/// LPWASALGInterface writes its order file as lpwasorder.xml and does not read this
		/// constant; ALGOUTPUTFILE matches the XML result name it uses.
		/// </summary>
		public const string ALGORDERFILE = "lpweborder.xml";

		// key types
		public const int KEYTYPE_STANDARD = 0;
		public const int KEYTYPE_COPYPROTECT = 1;				
		public const int KEYTYPE_COPYUNPROTECT = 2;				


		// Error codes
		//  0 - 999    - reserved for 122
		//  999 - 2999 - reserved for Lime
		// 3000 - 4000 - reserved for LP Web
		public const int lpwNoError = 0;
		/// <summary>
		/// GenerateKey returns lpwBadALGOutput, lpwALGfailed and lpwALGCallXMLOrderError from this
		/// block, with lpwNoError (0) meaning success. New codes belong in the 3000 to 4000 range
		/// noted above.
		/// </summary>
		public const int lpwLoadConfigFailed = 3002;
		public const int lpwUnsufficientProjectData = 3003;
		public const int lpwUnknownInstCodeType = 3004;
		public const int lpwNoProjects = 3005;
		public const int lpwBadInput = 3006;
		public const int lpwUnknownRequesttype = 3007;
		public const int lpwStoreError = 3008;
		public const int lpwDatabaseError = 3009;
		public const int lpwKeyAlreadyUsed = 3010;
		public const int lpwUnknownProject = 3011;
		public const int lpwBadALGOutput = 3012;
		public const int lpwALGfailed = 3013;
		public const int lpwSecurityError = 3014;
		public const int lpwKeyDoesNotExist = 3015;
		public const int lpwLoadOutputFailed = 3016;
		public const int lpwNoOutput  = 3017;
		public const int lpwKeyIsLocked = 3018;
		public const int lpwFilteredByBlacklist = 3020;
		public const int lpwDeactivationNotPossible = 3030;
        public const int lpwNoData = 3040;
        public const int lpwClientIPNotAllowed = 3050;
		public const int lpwALGCallXMLOrderError = 3051;
		public const int lpwALGCallXMLConfigError = 3052;
		public const int lpwALGCallKeyOutputError = 3053;
		public const int lpwALGCallLicOutputError = 3054;
		public const int lpwALGCallKeyOutputXMLError = 3055;
		// Fatal error: No more features can be used
		public const int lpwUnknownError = 3999;
		/// <summary>
		/// The two general codes sit at the top of the reserved range, so new specific codes stay
		/// below 3998.
		/// </summary>
		public const int lpwUnhandledError = 3998;

		// ---- Request for Output -----

		// check key
		public const int REQ_CHECKKEY = 1;			
		// Check license
		public const int REQ_ACTIVATEMODULE = 2;
		/// <summary>
		/// Request codes are not consecutive and are compared by value, so a new request needs an
		/// unused number.
		/// </summary>
		public const int REQ_CHECKLICENCE = 4;
		public const int REQ_DEACTIVATELICENCE = 5;
		public const int REQ_UPLOADLIC = 11;
		public const int REQ_DOWNLOADLIC = 12;
		public const int REQ_CHECKMODULE = 21;
		public const int REQ_DEACTIVATEMODULE = 22;

		// activation key types		
		public const int ACTIVATIONKEYTYPE_CHECKKEY = 1;			
		public const int ACTIVATIONKEYTYPE_ACTIVATEMODULE = 2;
		public const int ACTIVATIONKEYTYPE_CHECKLICENCE = 3;

		/// <summary>
		/// GenerateKey writes WebActivation as text "1" for serial numbers and "0" for
		/// no-copy-protection, which equal REQUIRED and NONE here.
		/// </summary>
		public const int WEBACTIVATION_DO_NOT_CHANGE = -1;
		public const int WEBACTIVATION_NONE = 0;
		public const int WEBACTIVATION_REQUIRED = 1;
		public const int WEBACTIVATION_ACTIVATED = 2;
		public const int WEBACTIVATION_ERRONEOUS = 3;



		// Session constants
		public const string sTicketKey2 = "Xeydz4rr";
		public const string sCallTicketKey1 = "qpGN72j8G";		// this is for successful dispatched username/password
		public const string sCallTicketKey3 = "hFiE6Kb";
		public const string KEYALGSCRAMBLE1 = "Fr0we3";

		// Linefeed Constants
		public const string crlf = "\n";

		// History constants
		public const int HIST_ACTIVATION_SUCC = 1;
		/// <summary>
		/// Each failed history code is its success code plus 100; for example, activation 1 becomes
		/// 101 and deactivation 4 becomes 104.
		/// </summary>
		public const int HIST_ACTIVATION_FAILED = 101;
		public const int HIST_CHECKLICENCE_SUCC = 2;
		public const int HIST_CHECKLICENCE_FAILED = 102;
		public const int HIST_CHECKLICENCE_FREEZE = 3;
		public const int HIST_CHECKLICENCE_FREEZE_FAILED = 103;
		public const int HIST_DEACTIVATE_SUCC = 4;
		public const int HIST_DEACTIVATE_FAILED = 104;
		
		/// <summary>
		/// Activity state of a history entry: never active, active, or no longer active.
		/// </summary>
		public const int HIST_ACTIVE_NEVER = 0;
		public const int HIST_ACTIVE_YES = 1;
		public const int HIST_ACTIVE_NO = 2;

        public const int ACK_NONE = 0;
        public const int ACK_STANDARD_NEW = 1;
        public const int ACK_STANDARD = 2;
        public const int ACK_CHECKLIC_NEW = 3;
        public const int ACK_CHECKLIC = 4;
        public const int ACK_DEACTIVATELIC = 5;
        public const int ACK_CHECKLIC_FREEZE = 6;
        public const int ACK_STANDARD_REACTIVATION = 7;

		// import/export delimiter 
		public const string DELIM_WS = "-+##.#";
		/// <summary>
		/// Markers that delimit sections in the import/export transport string, with
		/// TRANSPORTFLAG_END closing it; the short tags mark single entries within a section.
		/// </summary>
		public const string TRANSPORTFLAG_LICENCE = "$$$PL#$$$";
		public const string TRANSPORTFLAG_MODULES = "$$$PM#$$$";
		public const string TRANSPORTFLAG_MODULE = "MID";
		public const string TRANSPORTFLAG_LICENCEKEYS = "$$$LK#$$$$";
		public const string TRANSPORTFLAG_CONFIGS = "$$$PC#$$$";
		public const string TRANSPORTFLAG_CONFIG = "CID";
		public const string TRANSPORTFLAG_KEY = "KEY";
		public const string TRANSPORTFLAG_END = "$$$X#$$$";

		// Listview constants
		// group constants: Imaginary Dialog Units
		public const int LVS_GROUP_LICENCE		= 0;
		public const int LVS_GROUP_MODULE		= 1;
		public const int LVS_GROUP_CONFIG		= 2;
		// LV_ITEMDATA.iIdentifier constants
		public const int LVS_PART_LICENCE		= 0;
		/// <summary>
		/// Part identifiers are not declared in numeric order: CONFIG is 2, between MODULE and
		/// LICENCEKEY.
		/// </summary>
		public const int LVS_PART_MODULE		= 1;
		public const int LVS_PART_LICENCEKEY	= 3;
		public const int LVS_PART_MODULEKEY		= 4;
		public const int LVS_PART_MODULEUSER    = 5;
		public const int LVS_PART_CONFIG		= 2;

		// Token indexes
		public const int TOKEN_KEY			= 1;
		/// <summary>
		/// Several token indexes share the value 1 because each indexes a different token list.
		/// </summary>
		public const int TOKEN_USERNAME		= 1;
		public const int TOKEN_USERTYPE		= 2;
		public const int TOKEN_USERISDEACTIVATED = 3;
		public const int TOKEN_USERLASTVALIDATE = 4;
		public const int TOKEN_CONFIG		= 1;

		// Listview source
		public const int LVSSOURCE_UPLOAD	= 1;
		public const int LVSSOURCE_MOVE		= 2;

		public const int DOWNLOAD_NODATA = 0;
		public const int DOWNLOAD_ALLDATA = 1;
		public const int DOWNLOAD_CHANGEDDATA = 2;

        public const int ALLOW_CREATE_ACTIVATION = 47;

        // ENCODEKEYS
        public const string ENCODEKEY_TRANSPORTSTRING_UP = "s2aohiwu40dFohG79)gfG(9f82ok2inbfm84g328gfklsp.ds420-GHRihsf040fn0s9f";
		public const string ENCODEKEY_TRANSPORTSTRING_DOWN = "2ahiwu40dFHohG79ogjsdfHRihsf4fn0s9OnfoHGKfG9f82okifm84g328klspds420Gf";
		public const string DOWNLOAD_CODE = "sei934Gt5Knnsdbg4ihiH9ogfsuo38GHufsuogfi48hf";
		public const string DOWNLOAD_CODE_INTERNAL = "irbojpkwpjehGjf82h2f3f";

		// trigger action
		public const int ACTIONMODE_CREATE_KEYS	= 0;
		/// <summary>
		/// Selects whether a triggered action creates keys (0) or not (1).
		/// </summary>
		public const int ACTIONMODE_DONT_CREATE_KEYS = 1;

		//Name of the LVS used for imlicit updates
		public const string SYSTEM_LVSDEFAULTNAME = "default";

        // LVS CIM mappings constants
        public const int CIMAPPING_ALWAYS = 0;
        /// <summary>
        /// Chooses how CIM mappings are kept: all of them, only the first, or only the last.
        /// </summary>
        public const int CIMAPPING_KEEPFIRST = 1;
        public const int CIMAPPING_ONLYLAST = 2;


	}
}
