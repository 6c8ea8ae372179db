/*
 * Parses one project's licensing settings from an XML element and merges in module data from a
 * generator configuration and the product files it lists. readFromNodeList is the entry point. It
 * reads each setting with a fallback default, validates with checkData, then, when a generator
 * path and config are set, has the module collection read the config and folds in product-file
 * modules through ReadProjectFileInfo. After that it extends the semicolon-joined IsSerial list.
 * The methods return 0 on success or a nonzero error code (3002 or 3003). The other public methods
 * only read the parsed state: a debug dump, a configuration report, per-module check days and a
 * caller IP check.
 */
using System;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Reflection;
using System.Collections;

using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// One project entry. The getters and setters store values without checking them;
	/// readFromNodeList is where defaults and ranges are applied.
	/// </summary>
	public class WebProject
	{

		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private string   sProjectID                  = "";
		private string   sProjectDescription         = "";
		private bool     bCheckActivationKeys        = true;
		private int      iNoOfAllowedKeyOccur        = 1;
		private int      iMinIdenticalInstcodes      = 2;
		/// <summary>
		/// Boxed ints parsed from CheckInstCodeType1, CheckInstCodeType2 and so on; an entry that
		/// does not parse is stored as -1 so positions stay aligned.
		/// </summary>
		private ArrayList alCheckInstCodeTypes       = new ArrayList();
		private bool     bIgnoreLocalInstCodes       = true;
		private bool     bCheckEntries               = false;
		private int      iNoOfAllowedEntryOccur      = 1;
		/// <summary>
		/// Boxed ints parsed from InstCodeType1, InstCodeType2 and so on, with -1 for an entry that
		/// does not parse; testConfiguration counts only entries that are 0 or more.
		/// </summary>
		private ArrayList alInstCodeTypes            = new ArrayList();
		private int      iCheckLicenceDays           = 10;
		private int      iTicketValidMinutes         = 1440;
		private string   sGeneratorPath              = "";
		private string   sGeneratorApp               = "AutoLicGenerator.exe";
		private string   sGeneratorConfig            = "config-autogenerator.xml";
		/// <summary>
		/// Semicolon-joined list of serial module names or numbers, built from the IsSerial
		/// elements and then extended from modules flagged as serial.
		/// </summary>
		private string   sIsSerial                   = "";
		private bool     bStoreKey                   = false;
		private int      iNumberOfKeysToDisplay      = 1;
		/// <summary>
		/// Expected range 0 to 3, enforced by checkData; readFromNodeList maps none, required,
		/// activated and erroneous to 0, 1, 2 and 3.
		/// </summary>
		private int      iNewWebActivationForModule  = 2;
		private bool     bEntryRequired              = false;
		private bool     bActivationKeyRequired      = false;
		private bool     bAllowReactivation          = false;
		/// <summary>
		/// Filled by ReadModules from the generator config, then extended by ReadProjectFileInfo
		/// with modules found only in product files.
		/// </summary>
		private clModules modules                    = new clModules();
		/// <summary>
		/// Raw text of the InstCodeType elements whose text parses as a number, kept as strings
		/// rather than ints.
		/// </summary>
		private ArrayList alInstCodes                = new ArrayList();
		private ArrayList alCheckInstCodes           = new ArrayList();
		private string   sManufacturers              = "";
		/// <summary>
		/// The field starts false, but readFromNodeList sets true when the element is absent, so a
		/// loaded project and a freshly constructed one differ here.
		/// </summary>
		private bool     bMultipleLVS                = false;
		private bool     bAcceptCallWithoutValidTicket = false;
		private string   sLvsDefaultName             = "default";
		private bool     bLvsOverwriteServerChanges  = false;
		/// <summary>
		/// Space-, comma- or semicolon-separated IP patterns in which '*' matches any run of
		/// characters; checkALGCallIP reads it.
		/// </summary>
		private string   sALGCallAllowedFrom         = "";
                /// <summary>
                /// 0 means always, 1 means keep first, 2 means only last, as readFromNodeList maps
                /// the words always, first and last.
                /// </summary>
                private int    iCustomerInfoMapping        = 2;

		public WebProject()
		{
		}

		public string Manufacturers
		{
			get
			{
				return sManufacturers;
			}
			set
			{
				sManufacturers = value;
			}
		}

		/// <summary>
		/// The setter replaces the list reference, so the caller's list becomes the one later reads
		/// append to.
		/// </summary>
		public ArrayList InstCodes
		{
			get
			{
				return alInstCodes;
			}
			set
			{
				alInstCodes = value;
			}
		}
		public ArrayList CheckInstCodes
		{
			get
			{
				return alCheckInstCodes;
			}
			set
			{
				alCheckInstCodes = value;
			}
		}

		public clModules Modules
		{
			get
			{
				return modules;
			}
			set
			{
				modules = value;
			}
		}

                public bool CheckActivationKeys
                {
                    get
                    {
                        return bCheckActivationKeys;
                    }
                    set
                    {
                        bCheckActivationKeys = value;
                    }
                }

                public bool CheckEntries
                {
                    get
                    {
                        return bCheckEntries;
                    }
                    set
                    {
                        bCheckEntries = value;
                    }
                }

                /// <summary>
                /// Entries must be boxed ints, because logMe and testConfiguration cast each one
                /// with (int).
                /// </summary>
                public ArrayList InstCodeTypes
                {
                    get
                    {
                        return alInstCodeTypes;
                    }
                    set
                    {
                        alInstCodeTypes = value;
                    }
                }

                public ArrayList CheckInstCodeTypes
                {
                    get
                    {
                        return alCheckInstCodeTypes;
                    }
                    set
                    {
                        alCheckInstCodeTypes = value;
                    }
                }

                public int NoOfAllowedEntryOccur
                {
                    get
                    {
                        return iNoOfAllowedEntryOccur;
                    }
                    set
                    {
                        iNoOfAllowedEntryOccur = value;
                    }
                }

                public int NoOfAllowedKeyOccur
                {
                    get
                    {
                        return iNoOfAllowedKeyOccur;
                    }
                    set
                    {
                        iNoOfAllowedKeyOccur = value;
                    }
                }

                public string ProjectID
                {
                    get
                    {
                        return sProjectID;
                    }
                    set
                    {
                        sProjectID = value;
                    }
                }

                public string ProjectDescription
                {
                    get
                    {
                        return sProjectDescription;
                    }
                    set
                    {
                        sProjectDescription = value;
                    }
                }

                public string GeneratorApp
                {
                    get
                    {
                        return sGeneratorApp;
                    }
                    set
                    {
                        sGeneratorApp = value;
                    }
                }

                public string GeneratorConfig
                {
                    get
                    {
                        return sGeneratorConfig;
                    }
                    set
                    {
                        sGeneratorConfig = value;
                    }
                }

                public string GeneratorPath
                {
                    get
                    {
                        return sGeneratorPath;
                    }
                    set
                    {
                        sGeneratorPath = value;
                    }
                }

                /// <summary>
                /// The value is compared entry by entry after splitting on ';', so names added here
                /// should not contain a semicolon.
                /// </summary>
                public string IsSerial
                {
                    get
                    {
                        return sIsSerial;
                    }
                    set
                    {
                        sIsSerial = value;
                    }
                }

                public bool StoreKey
                {
                    get
                    {
                        return bStoreKey;
                    }
                    set
                    {
                        bStoreKey = value;
                    }
                }

                public int NumberOfKeysToDisplay
                {
                    get
                    {
                        return iNumberOfKeysToDisplay;
                    }
                    set
                    {
                        iNumberOfKeysToDisplay = value;
                    }
                }

                /// <summary>
                /// Assigning a value outside 0 to 3 is not rejected here; only checkData, run from
                /// readFromNodeList, flags it.
                /// </summary>
                public int NewWebActivationForModule
                {
                    get
                    {
                        return iNewWebActivationForModule;
                    }
                    set
                    {
                        iNewWebActivationForModule = value;
                    }
                }

                public bool EntryRequired
                {
                    get
                    {
                        return bEntryRequired;
                    }
                    set
                    {
                        bEntryRequired = value;
                    }
                }

                public bool ActivationKeyRequired
                {
                    get
                    {
                        return bActivationKeyRequired;
                    }
                    set
                    {
                        bActivationKeyRequired = value;
                    }
                }

                public bool AllowReactivation
                {
                    get
                    {
                        return bAllowReactivation;
                    }
                    set
                    {
                        bAllowReactivation = value;
                    }
                }

                public int MinIdenticalInstcodes
                {
                    get
                    {
                        return iMinIdenticalInstcodes;
                    }
                    set
                    {
                        iMinIdenticalInstcodes = value;
                    }
                }

                public bool IgnoreLocalInstCodes
                {
                    get
                    {
                        return bIgnoreLocalInstCodes;
                    }
                    set
                    {
                        bIgnoreLocalInstCodes = value;
                    }
                }

                public int TicketValidMinutes
                {
                    get
                    {
                        return iTicketValidMinutes;
                    }
                    set
                    {
                        iTicketValidMinutes = value;
                    }
                }

                public int CheckLicenceDays
                {
                    get
                    {
                        return iCheckLicenceDays;
                    }
                    set
                    {
                        iCheckLicenceDays = value;
                    }
                }

                public bool MultipleLVS
                {
                    get
                    {
                        return bMultipleLVS;
                    }
                    set
                    {
                        bMultipleLVS = value;
                    }
                }

                public string LvsDefaultName
                {
                    get
                    {
                        return sLvsDefaultName;
                    }
                    set
                    {
                        sLvsDefaultName = value;
                    }
                }

                public bool LvsOverwriteServerChanges
                {
                    get
                    {
                        return bLvsOverwriteServerChanges;
                    }
                    set
                    {
                        bLvsOverwriteServerChanges = value;
                    }
                }

                public bool AcceptCallWithoutValidTicket
                {
                    get
                    {
                        return bAcceptCallWithoutValidTicket;
                    }
                    set
                    {
                        bAcceptCallWithoutValidTicket = value;
                    }
                }

                public string ALGCallAllowedFrom
                {
                    get
                    {
                        return sALGCallAllowedFrom;
                    }
                    set
                    {
                        sALGCallAllowedFrom = value;
                    }
                }

                public int CustomerInfoMapping
                {
                    get
                    {
                        return iCustomerInfoMapping;
                    }
                    set
                    {
                        iCustomerInfoMapping = value;
                    }
                }



		/// <summary>
		/// Reads every setting from the child elements of item, applying a default for each one
		/// that is missing or malformed. Then validates, loads modules when a generator path and
		/// config are set, and returns 0 or an error code.
		/// </summary>
		public int readFromNodeList(XmlNode item)
		{
			int   e = 0;
			try
			{
				XmlNode node;

				// A missing text element becomes an empty string; an empty ProjectID later makes
				// checkData return 3003.
				node = item.SelectSingleNode("ProjectID");
				this.ProjectID = (node != null) ? node.InnerText : "";
				node = item.SelectSingleNode("ProjectDescription");
				this.ProjectDescription = (node != null) ? node.InnerText : "";
				node = item.SelectSingleNode("CheckActivationKeys");
				// Negating isStrNo keeps the flag on unless the text reads as no, and an absent
				// element also leaves it on. This is unlike the isStrYes flags below, which are on
				// only when the text reads as yes.
				this.CheckActivationKeys = (node != null) ? !SWUtil.isStrNo(node.InnerText) : true;

				// The default is set before the lookup, so a value left over from an earlier call
				// does not survive when the element is missing.
				this.NoOfAllowedKeyOccur = 1;
				node = item.SelectSingleNode("NoOfAllowedKeyOccur");
				if (node != null)
				{
					try
					{
						// Convert.ToInt16 throws for "" or "abc" (format) and for "40000" (out of
						// short range); both land in the catch and fall back to 1.
						this.NoOfAllowedKeyOccur = Convert.ToInt16(node.InnerText);
					}
					catch
					{
						this.NoOfAllowedKeyOccur = 1;
						log.Warn("NoOfAllowedKeyOccur is no number. Ignoring...");
					}
				}

				node = item.SelectSingleNode("CheckEntries");
				// Same negated test as CheckActivationKeys, but an absent element gives false, so
				// the element must be present to turn entry checking on.
				this.CheckEntries = (node != null) ? !SWUtil.isStrNo(node.InnerText) : false;
				node = item.SelectSingleNode("EntryRequired");
				this.EntryRequired = (node != null) ? SWUtil.isStrYes(node.InnerText) : false;
				node = item.SelectSingleNode("ActivationKeyRequired");
				this.ActivationKeyRequired = (node != null) ? SWUtil.isStrYes(node.InnerText) : false;
				node = item.SelectSingleNode("AllowReactivation");
				this.AllowReactivation = (node != null) ? SWUtil.isStrYes(node.InnerText) : false;
				node = item.SelectSingleNode("IgnoreLocalInstCodes");
				this.IgnoreLocalInstCodes = (node != null) ? !SWUtil.isStrNo(node.InnerText) : true;

				this.MinIdenticalInstcodes = 2;
				// Both spellings are accepted, and the lowercase-c form is tried first.
				node = item.SelectSingleNode("MinIdenticalInstcodes");
				if (node == null)
				{
					node = item.SelectSingleNode("MinIdenticalInstCodes");
				}
				if (node != null)
				{
					try
					{
						this.MinIdenticalInstcodes = Convert.ToInt16(node.InnerText);
					}
					catch
					{
						this.MinIdenticalInstcodes = 2;
						log.Warn("MinIdenticalInstcodes is no number. Ignoring and using 2 ...");
					}
				}

				this.NoOfAllowedEntryOccur = 1;
				node = item.SelectSingleNode("NoOfAllowedEntryOccur");
				if (node != null)
				{
					try
					{
						this.NoOfAllowedEntryOccur = Convert.ToInt16(node.InnerText);
					}
					catch
					{
						this.NoOfAllowedEntryOccur = 1;
						log.Warn("NoOfAllowedEntryOccur is no number. Ignoring...");
					}
				}

				this.CheckLicenceDays = 10;
				node = item.SelectSingleNode("CheckLicenceDays");
				if (node != null)
				{
					try
					{
						this.CheckLicenceDays = Convert.ToInt16(node.InnerText);
					}
					catch
					{
						this.CheckLicenceDays = 10;
						log.Warn("CheckLicenceDays is no number. Ignoring and set to 10...");
					}
				}

				// Numbering starts at 1 and stops at the first missing number. InstCodeType1 and
				// InstCodeType3 without InstCodeType2 yields only one entry.
				int i = 1;
				this.alInstCodeTypes.Clear();
				node = item.SelectSingleNode(string.Concat("InstCodeType", i));
				while (node != null)
				{
					int instCodeType = -1;
					try
					{
						instCodeType = Convert.ToInt16(node.InnerText);
					}
					catch
					{
						log.Warn(string.Concat("InstCodeType", i, " is no number. Ignoring..."));
					}
					// The -1 placeholder keeps the position of an unparsable entry rather than
					// dropping it.
					this.alInstCodeTypes.Add((object)instCodeType);
					i++;
					node = item.SelectSingleNode(string.Concat("InstCodeType", i));
				}

				i = 1;
				this.alCheckInstCodeTypes.Clear();
				node = item.SelectSingleNode(string.Concat("CheckInstCodeType", i));
				while (node != null)
				{
					int instCodeType = -1;
					try
					{
						instCodeType = Convert.ToInt16(node.InnerText);
					}
					catch
					{
						log.Warn(string.Concat("CheckInstCodeType", i, " is no number. Ignoring..."));
					}
					this.alCheckInstCodeTypes.Add((object)instCodeType);
					i++;
					node = item.SelectSingleNode(string.Concat("CheckInstCodeType", i));
				}

				node = item.SelectSingleNode("GeneratorPath");
				this.GeneratorPath = (node != null) ? node.InnerText : "";
				node = item.SelectSingleNode("GeneratorApp");
				// These fallbacks repeat the field initialisers, so a missing element and a fresh
				// instance agree.
				this.GeneratorApp = (node != null) ? node.InnerText : "AutoLicGenerator.exe";
				node = item.SelectSingleNode("GeneratorConfig");
				this.GeneratorConfig = (node != null) ? node.InnerText : "config-autogenerator.xml";

				// Every IsSerial element is joined with ';'. Elements with text A and B give
				// "A;B", and no elements leave the value empty.
				XmlNodeList serialList = item.SelectNodes("IsSerial");
				this.IsSerial = "";
				for (int m = 0; m < serialList.Count; m++)
				{
					if (IsSerial != "")
					{
						IsSerial += ";";
					}
					IsSerial += serialList.Item(m).InnerText;
				}

				node = item.SelectSingleNode("StoreKey");
				this.StoreKey = (node != null) ? SWUtil.isStrYes(node.InnerText) : false;

				this.NumberOfKeysToDisplay = 1;
				node = item.SelectSingleNode("NumberOfKeysToDisplay");
				if (node != null)
				{
					try
					{
						// Convert.ToInt32 here, unlike the Int16 settings above, so values past
						// 32767 are accepted.
						this.NumberOfKeysToDisplay = Convert.ToInt32(node.InnerText);
					}
					catch
					{
						this.NumberOfKeysToDisplay = 1;
						log.Warn("NumberOfKeysToDisplay is no number. Using 1...");
					}
				}

				this.TicketValidMinutes = 1440;
				node = item.SelectSingleNode("TicketValidMinutes");
				if (node != null)
				{
					try
					{
						// 1440 minutes is one day; testConfiguration warns above this value and
						// below 3.
						this.TicketValidMinutes = Convert.ToInt32(node.InnerText);
					}
					catch
					{
						this.TicketValidMinutes = 1440;
						log.Warn("TicketValidMinutes is no number. Using 1 day...");
					}
				}

				this.NewWebActivationForModule = 2;
				node = item.SelectSingleNode("NewWebActivationForModule");
				if (node != null)
				{
					try
					{
						// A number is taken as is, even outside 0 to 3, and checkData reports it
						// later. A word is matched after lowercasing: "Required" gives 1, and an
						// unknown word keeps 2.
						this.NewWebActivationForModule = Convert.ToInt16(node.InnerText);
					}
					catch
					{
						this.NewWebActivationForModule = 2;
						string state = node.InnerText.ToLower();
						if (state.Equals("none"))
						{
							this.NewWebActivationForModule = 0;
						}
						if (state.Equals("required"))
						{
							this.NewWebActivationForModule = 1;
						}
						if (state.Equals("activated"))
						{
							this.NewWebActivationForModule = 2;
						}
						if (state.Equals("erroneous"))
						{
							this.NewWebActivationForModule = 3;
						}
					}
				}

				node = item.SelectSingleNode("MultipleLVS");
				this.MultipleLVS = (node != null) ? !SWUtil.isStrNo(node.InnerText) : true;
				node = item.SelectSingleNode("LvsDefaultName");
				if (node != null)
				{
					this.LvsDefaultName = node.InnerText;
					// An empty element is treated like a missing one, so the name is never stored
					// as an empty string.
					if (LvsDefaultName.Equals(""))
					{
						this.LvsDefaultName = "default";
					}
				}
				else
				{
					this.LvsDefaultName = "default";
				}
				node = item.SelectSingleNode("LvsOverwriteServerChanges");
				this.LvsOverwriteServerChanges = (node != null) ? SWUtil.isStrYes(node.InnerText) : false;
				node = item.SelectSingleNode("AcceptCallWithoutValidTicket");
				this.AcceptCallWithoutValidTicket = (node != null) ? SWUtil.isStrYes(node.InnerText) : false;
				node = item.SelectSingleNode("ALGCallAllowedFrom");
				this.ALGCallAllowedFrom = (node != null) ? node.InnerText : "";

				node = item.SelectSingleNode("CustomerInfoMapping");
				if (node != null)
				{
					// The text is trimmed and lowercased, so " First " maps to 1; any unrecognised
					// word falls back to 2 with a warning.
					string mapping = node.InnerText.Trim().ToLower();
					if (mapping.Equals("last"))
					{
						CustomerInfoMapping = 2;
						log.Debug("CustomerInfoMapping is set to ONLYLAST");
					}
					else if (mapping.Equals("always"))
					{
						CustomerInfoMapping = 0;
						log.Debug("CustomerInfoMapping is set to ALWAYS");
					}
					else if (mapping.Equals("first"))
					{
						CustomerInfoMapping = 1;
						log.Debug("CustomerInfoMapping is set to KEEPFIRST");
					}
					else
					{
						CustomerInfoMapping = 2;
						log.Warn("CustomerInfoMapping '" + node.InnerText + "' is unknown! Using LAST.");
					}
				}
				else
				{
					CustomerInfoMapping = 2;
					log.Debug("CustomerInfoMapping is not set. Keep only LAST");
				}

				// The check runs after all settings are parsed, so the NewWebActivationForModule
				// range test sees the value just read.
				if (e == 0)
				{
					e = checkData();
				}
				if (GeneratorPath != "" && GeneratorConfig != "")
				{
					string str;
					// A path without a trailing separator gets '/' added. "gen" with config
					// "c.xml" yields "gen/c.xml", while "gen\" is used unchanged.
					if (GeneratorPath.Substring(GeneratorPath.Length - 1, 1) == "/" || GeneratorPath.Substring(GeneratorPath.Length - 1, 1) == "\\")
					{
						str = GeneratorPath;
					}
					else
					{
						str = GeneratorPath + "/";
					}
					modules.Path = str + GeneratorConfig;
					// ReadModules must run before ReadProjectFileInfo so that product-file modules
					// can be matched against the modules it loaded; each if (e == 0) keeps the
					// earlier error code.
					int readResult = modules.ReadModules();
					if (e == 0) e = readResult;
					readResult = ReadProjectFileInfo(str, GeneratorConfig);
					if (e == 0) e = readResult;
					log.Debug("add IsSerial modules if neccessary");
					// This runs after both reads so that the IsSerial flags from the product files
					// are known. A serial module is added by number when it has one, otherwise by
					// name, and only if neither is already an entry of the joined IsSerial string.
					for (int j = 0; j < modules.Count; j++)
					{
						var clModule = modules[j];
						if (clModule.IsSerial && !isListedSerial(clModule.ModuleName) && !isListedSerial(clModule.ModuleNumber))
						{
							if (clModule.ModuleNumber != "")
							{
								if (IsSerial != "")
								{
									IsSerial += ";";
								}
								IsSerial += clModule.ModuleNumber;
							}
							else if (clModule.ModuleName != "")
							{
								if (IsSerial != "")
								{
									IsSerial += ";";
								}
								IsSerial += clModule.ModuleName;
							}
							else
							{
								log.Warn("module has no name or number");
							}
						}
					}
				}

				// A second pass over the same InstCodeType elements, storing only the numeric ones
				// as text. The post-increment in the lookup makes p one ahead of the element just
				// read.
				int p = 1;
				node = item.SelectSingleNode(string.Concat("InstCodeType", p++));
				while (node != null)
				{
					try
					{
						Convert.ToInt16(node.InnerText);
						this.alInstCodes.Add((object)node.InnerText);
					}
					catch
					{
						log.Warn(string.Concat("InstCodeType", p, " is no number. Ignoring..."));
					}
					node = item.SelectSingleNode(string.Concat("InstCodeType", p++));
				}
				p = 1;
				// Same pass for the CheckInstCodeType elements, filling alCheckInstCodes with the
				// text of numeric entries.
				node = item.SelectSingleNode(string.Concat("CheckInstCodeType", p++));
				while (node != null)
				{
					try
					{
						Convert.ToInt16(node.InnerText);
						this.alCheckInstCodes.Add((object)node.InnerText);
					}
					catch
					{
						log.Warn(string.Concat("CheckInstCodeType", p, " is no number. Ignoring..."));
					}
					node = item.SelectSingleNode(string.Concat("CheckInstCodeType", p++));
				}
			}
			catch (Exception ex)
			{
				log.Error("readFromNodeList in config failed", ex);
				// Any exception replaces the result with 3002; properties assigned before the
				// failure keep their new values.
				e = 3002;
			}
			return e;
		}

		/// <summary>
		/// configPath must already end in a separator, because it is concatenated directly with the
		/// file names. For each Product in the config it loads that product's file and merges its
		/// LicenceModules entries into modules. It returns 0 or the first module error, and 3002
		/// for a missing file or any exception.
		/// </summary>
		private int ReadProjectFileInfo(string configPath, string configFile)
		{
			int   e = 0;
			XmlDocument configDoc = new XmlDocument();
			XmlDocument projectDoc = new XmlDocument();
			XmlNodeList lst;
			XmlNodeList moduleLst;
			XmlNode root;
			XmlNode node;
			clModule module;
			string mid;
			string projectFilename = "";

			if (File.Exists(configPath + configFile))
			{
				try
				{
					configDoc.Load(configPath + configFile);
					lst = configDoc.GetElementsByTagName("Product");
					for (int i=0; i<lst.Count; ++i)
					{
						if (lst.Item(i).SelectSingleNode("ProjectFilename")!=null)
						{
							projectFilename = lst.Item(i).SelectSingleNode("ProjectFilename").InnerText;
						}
						if (File.Exists(configPath+projectFilename))
						{
						  projectDoc.Load(configPath+projectFilename);
						  root = projectDoc.SelectSingleNode("LicenceProtector");
						  node = root.SelectSingleNode("Default");
						  // Each product file with a Manufacturers value overwrites the previous
						  // one, so the last product that has one wins.
						  if (node!=null && node.SelectSingleNode("Manufacturers")!=null)
						  {
							  sManufacturers = node.SelectSingleNode("Manufacturers").InnerText;
						  }

						  node = root.SelectSingleNode("LicenceModules");
						  // A product file without LicenceModules makes node null, and the
						  // resulting exception ends the whole read with 3002.
						  moduleLst = node.SelectNodes("Module");
						  for (int j=0; j < moduleLst.Count; ++j)
						  {
							  node = moduleLst.Item(j).SelectSingleNode("ModuleID");
							  // ModuleID is preferred; ModuleNumber is the fallback key, and a
							  // module with neither is skipped.
							  if (node==null) node = moduleLst.Item(j).SelectSingleNode("ModuleNumber");
							  if (node!=null)
							  {
								  mid = node.InnerText;
								  // The indexer's result decides the branch: a non-null module is
								  // updated in place, and null leads to a new module.
								  module = modules[mid];
								  if (module != null)
								  {
									  node = moduleLst.Item(j).SelectSingleNode("ModuleType");
									  if (node!=null)
									  {
										module.ModuleType = node.InnerText;
									  }
									  node = moduleLst.Item(j).SelectSingleNode("IsSerial");
									  if (node!=null)
									  {
										  module.IsSerial = SWUtil.isStrYes(node.InnerText);
									  }
									  // true is passed for a module already known from the config,
									  // and that module is then marked as configured for the
									  // generator.
									  int moduleResult = module.readFromNodeList(moduleLst.Item(j), true);
									  if (e == 0) e = moduleResult;
									  module.IsConfiguredForALG = true;
								  }
								  else
								  {
									  // A module found only in a product file is read with false,
									  // marked as not configured for the generator, and added even
									  // if its read failed.
									  clModule newModule = new clModule();
									  int newResult = newModule.readFromNodeList(moduleLst.Item(j), false);
									  if (newResult!=0)
									  {
                                          log.Error("Reading from node list of module " + mid + " failed with error " + newResult);
										  if (e == 0) e = newResult;
									  }
									  node = moduleLst.Item(j).SelectSingleNode("ModuleType");
									  if (node!=null)
									  {
										  newModule.ModuleType  = node.InnerText;
									  }
									  node = moduleLst.Item(j).SelectSingleNode("IsSerial");
									  if (node!=null)
									  {
										  newModule.IsSerial = SWUtil.isStrYes(node.InnerText);
									  }
									  newModule.IsConfiguredForALG = false;
									  modules.Add(newModule);
								  }
							  }
						  }
					  }
					  else
					  {
						  // A missing product file sets 3002, overriding any earlier code, but the
						  // loop still goes on to the remaining products.
						  log.Error("Product file " + configPath+projectFilename + " does not exist.");
						  e = 3002;
					  }
					}
				}
				catch (Exception ex)
				{
                    log.Error("Error in clWebProject.ReadProjectFileInfo: ", ex);
					e = 3002;
				}
			}
			else
			{
                log.Error("Project file " + configPath + configFile + " does not exist.");
				e = 3002;
			}
			return e;
		}

		/// <summary>
		/// Returns 3003 for an empty ProjectID and skips the range test in that case. Otherwise it
		/// returns 3002 when NewWebActivationForModule is outside 0 to 3 (for example 5), and 0
		/// when both checks pass.
		/// </summary>
		private int checkData()
		{
			int e = 0;

      if (ProjectID=="")
      {
        e=3003;
      }

      if (e==0)
			{
				if (NewWebActivationForModule<0 || NewWebActivationForModule>3)
				{
					e = 3002;
                    log.Error("NewWebActivationForModule has wrong state " + NewWebActivationForModule + ".");
				}
			}

			return e;
		}

		/// <summary>
		/// Exact, case-sensitive match against the ';'-split entries. With IsSerial "12;Pro", "Pro"
		/// matches and "pro" does not. Empty input never matches, so a module missing its name or
		/// number is not treated as listed.
		/// </summary>
		private bool isListedSerial(string value)
		{
			if (String.IsNullOrEmpty(value)) return false;
			return Array.IndexOf(IsSerial.Split(';'), value) != -1;
		}

		/// <summary>
		/// Writes every parsed setting to the debug log; idx only labels the header line. The (int)
		/// casts throw if the type lists hold anything but boxed ints.
		/// </summary>
		public void logMe( int idx )
		{
            log.Debug("cpcpcpcpcp  content of Project " +Convert.ToString(idx)+":");
            log.Debug("  ProjectID                    = " +ProjectID );
            log.Debug("  CheckActivationKeys          = " +Convert.ToString(CheckActivationKeys));
            log.Debug("  NoOfAllowedKeyOccur          = " +Convert.ToString(iNoOfAllowedKeyOccur));
            log.Debug("  CheckEntries                 = " +Convert.ToString(CheckEntries));
            log.Debug("  NoOfAllowedEntryOccur        = " +Convert.ToString(iNoOfAllowedEntryOccur));
            log.Debug("  EntryRequired                = " +Convert.ToString(EntryRequired));
            log.Debug("  ActivationKeyRequired        = " +Convert.ToString(ActivationKeyRequired));
            log.Debug("  AllowReactivation            = " +Convert.ToString(AllowReactivation));
            log.Debug("  MinIdenticalInstcodes        = " +Convert.ToString(MinIdenticalInstcodes));
            log.Debug("  IgnoreLocalInstCodes         = " +Convert.ToString(IgnoreLocalInstCodes));
            for( int i=0; i<alCheckInstCodeTypes.Count; ++i )
            {
              log.Debug("  CheckInstCodeType" + Convert.ToString(i) + "    = " + Convert.ToString((int)alCheckInstCodeTypes[i]));
            }
            log.Debug("  NewWebActivationForModule    = " +Convert.ToString(iNewWebActivationForModule));
            for( int i=0; i<alInstCodeTypes.Count; ++i )
            {
              log.Debug( "  InstCodeType" +Convert.ToString(i)+ "     = " +Convert.ToString((int)alInstCodeTypes[i]) );
            }

            log.Debug("  -------------------------------------------");
            log.Debug("  GeneratorPath                = " +GeneratorPath);
            log.Debug("  GeneratorApp	              = " +GeneratorApp);
            log.Debug("  GeneratorConfig              = " +GeneratorConfig);
            log.Debug("  TicketValidMinutes           = " +Convert.ToString(TicketValidMinutes));
            log.Debug("  CheckLicenceDays             = " +Convert.ToString(CheckLicenceDays));
            log.Debug("  MultipleLVS                  = " +Convert.ToString(MultipleLVS));
            log.Debug("  LvsDefaultName               = " +LvsDefaultName);
            log.Debug("  LvsOverwriteServerChanges    = " +Convert.ToString(LvsOverwriteServerChanges));
            log.Debug("  AcceptCallWithoutValidTicket = " +Convert.ToString(AcceptCallWithoutValidTicket));
            log.Debug("  ALGCallAllowedFrom           = " +ALGCallAllowedFrom);
		}

		/// <summary>
		/// Builds a readable report and sets the two flags: warn for risky values, and ok false
		/// only when no valid InstCodeType exists. Both flags are reset first, so earlier values
		/// passed in are ignored. Messages are appended without line breaks between them.
		/// </summary>
		public string testConfiguration(ref bool ok, ref bool warn)
		{
			string s = "Testing project '" + ProjectID + "':\n";
			ok = true;
			warn = false;

            if (!CheckActivationKeys)
            {
              s += "  Warning: CheckActivationKeys is off.";
              warn = true;
            }
            if (!CheckEntries)
            {
              s += "  Warning: CheckEntries is off.";
              warn = true;
            }
            // 0 is only warned about here; nothing else in this class rejects it.
            if (NoOfAllowedKeyOccur==0)
            {
              s += "  Warning: NoOfAllowedKeyOccur is 0.";
              warn = true;
            }
            if (NoOfAllowedEntryOccur==0)
            {
              s += "  Warning: NoOfAllowedEntryOccur is 0.";
              warn = true;
            }

            if (NewWebActivationForModule!=2)
            {
              s += "  Warning: NewWebActivationForModule is not set to default 'activated/done'.";
              warn = true;
            }
            // Exactly 1440 minutes raises no warning; 1441 does.
            if (TicketValidMinutes>60*24)
            {
              s += "  Warning: TicketValidMinutes is set to a large value (" + Convert.ToString(TicketValidMinutes) + " minutes).";
              warn = true;
            }
            if (TicketValidMinutes<3)
            {
              s += "  Warning: TicketValidMinutes is set to a small value (" + Convert.ToString(TicketValidMinutes) + " minutes). This may be problematic in environments covering several timezones.";
              warn = true;
            }

            // Entries of -1 from unparsable InstCodeType text are not counted. A project whose
            // only InstCodeType1 reads "x" therefore gets ok = false.
            int num = 0;
            for( int i=0; i<alInstCodeTypes.Count; ++i )
            {
              if( (int)alInstCodeTypes[i] >= 0 )
                num++;
            }
            if( num == 0 )
            {
                s += ">>> No InstCodeTypes set. Set at least one type!";
                ok = false;
            }

            return s;
		}

		/// <summary>
		/// Returns the module's CheckModuleDays when it is -1 or more. An unknown module, or a
		/// module value below -1, falls back to the project's CheckLicenceDays. A module value of
		/// -1 is returned as is; with -2 and CheckLicenceDays 10 the result is 10.
		/// </summary>
		public int getCheckModuleDays( string module )
		{
			int rv = -2;
			clModule mod = modules.findModule( module );
			if( mod != null )
			{
				rv = mod.CheckModuleDays;	
			}
			if( rv < -1 )
			{
				rv = CheckLicenceDays;
			}
			return rv;
		}

        public bool checkALGCallIP(string ip)
        {
            bool rv = false;
            // Commas and semicolons become spaces so that all three separators split alike;
            // RemoveEmptyEntries drops the gaps that repeated separators leave.
            string ipLst = sALGCallAllowedFrom.Replace(",", " ");
            ipLst = ipLst.Replace(";", " ");
            ipLst = ipLst.Replace("  ", " ");
            string[] comma_sep = { " " };
            string[] ipLstSplit = ipLst.Split(comma_sep, StringSplitOptions.RemoveEmptyEntries);
            foreach (string ipPat in ipLstSplit)
            {
                string realPat = "^" + ipPat.Replace(".", "\\.") + "$";
                realPat = realPat.Replace("*", ".*");
                Regex ptrn = new Regex(realPat, RegexOptions.IgnoreCase);
                if (ptrn.IsMatch(ip))
                {
                    rv = true;
                    break;
                }

            }

            // An empty allow list yields no patterns, so every IP is refused.
            return rv;
        }

	}
}
