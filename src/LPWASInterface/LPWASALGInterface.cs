/*
 * Produces licence keys by running an external generator program. Each public generate method
 * forwards to one private routine with a fixed key-type code and fixed defaults. That routine
 * copies its arguments into instance fields and writes an XML order file into the output
 * directory; for serial numbers and additional keys it also writes a modified copy of the
 * generator's product configuration. It then starts the generator with the paths to these files
 * and reads back the key file it wrote. Serial-number and additional-key runs return text key
 * lines through a ref string, while service and no-copy-protection runs parse an XML result into
 * an ALGkeys object; GenerateEmailLink reads the fields left by the last run on the same instance.
 */
namespace LPWASInterface
{
	using log4net;
	using LpWeb;
	using MKLanguageCollection;
	using PelteLin.NET;
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using System.Xml;

	/// <summary>
	/// Zusammenfassung für LPWASALGInterface.
	/// </summary>
	public class LPWASALGInterface
	{
		/// <summary>
		/// Key type codes that GenerateKey, WriteOrderFile and WriteConfigFile compare against.
		/// They choose the order elements, the config overrides, the result file name and whether
		/// the result is read as text or XML.
		/// </summary>
		private const int KT_SerialNumber = 0;
		private const int KT_AdditionalKey = 1;
		private const int KT_Service = 2;
        private const int KT_WithoutCopyProtection = 3;
		/// <summary>
		/// Supplies the generator directory, the generator executable name, the generator
		/// configuration file name and the project ID used in the e-mail subject.
		/// </summary>
		private LpWeb.WebProject wpProject;
		/// <summary>
		/// Generated file names are concatenated directly onto this value, so it is stored in the
		/// form returned by SWUtil.fitPath.
		/// </summary>
		private string sOutputDirectory;
		private string sLanguage;
		/// <summary>
		/// Key text of the last text-format run, with each line ending in CRLF; GenerateEmailLink
		/// inserts it into the mail body.
		/// </summary>
		private string sKeys;
		/// <summary>
		/// Path of the result file the generator is told to write. It is deleted before each run,
		/// so finding it afterwards shows this run produced it.
		/// </summary>
		private string sKeyFile;
		private string sALG;
		private string sLog;
		/// <summary>
		/// The fields from here down hold the current call's arguments. GenerateKey assigns them
		/// first, because WriteOrderFile and WriteConfigFile read them from the instance rather
		/// than taking them as parameters.
		/// </summary>
		private string sModuleId;
		private string sInstCode;
		private string sOrderId;
		private string sValidUntilDay;
		private string sRegistrationName;
		private string sAdditionalDays;
		private string sDemoversion;
		private string sActivationState;
        private string sManufacturer;
		private int iAdditionalLicences;
		private int iInstCodeType;
		/// <summary>
		/// Key type of the most recent generate call; GenerateEmailLink uses it to choose between
		/// the serial-number texts and the additional-key texts.
		/// </summary>
		private int iLastType;
		private bool bForceOnlineCheck;
		private bool bUnlimitedInstallations;
		private bool bAbsoluteValue;

		/// <summary>
		/// Logger named after the declaring class and shared by all instances.
		/// </summary>
		static private ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="prj">web project</param>
		/// <param name="outputDirectory">directory for output</param>
		/// <param name="langauge">the current language</param>
		public LPWASALGInterface(LpWeb.WebProject prj,
			string outputDirectory,
			string langauge
			)
		{
			this.wpProject = prj;
			// The output directory is normalised once here, because every file path built later
			// appends a file name directly to it.
			this.sOutputDirectory = SWUtil.fitPath(outputDirectory);
			this.sLanguage = langauge;
		}

		/// <summary>
		/// generates a serial number
		/// </summary>
		/// <returns></returns>
		public int GenerateSerialNumber(string moduleId, string registrationName, string orderId, int additionalLicences, string additionalDays, ref string keys, ref string error)
		{
			log.Debug("called GenerateSerialNumber: " + moduleId + ", " + registrationName + ", " + additionalDays);

          // A fresh ALGkeys only satisfies the ref parameter; serial-number runs read the text
          // result and never assign it.
          ALGkeys allkeys = new ALGkeys();
		  // For this key type the writers use fixed values, so the install-code arguments,
		  // activation state "1" and both true flags have no effect. The empty demo version makes
		  // WriteConfigFile remove every Demoversion element from the config copy.
		  return GenerateKey(moduleId, registrationName, orderId, additionalLicences, additionalDays, "", false, 0, "", "", ref keys, ref allkeys, ref error, KT_SerialNumber, "1", true, true, "");
		}

		/// <summary>
		/// generates an additional key
		/// </summary>
		/// <returns></returns>
		public int GenerateAdditionalKey(string moduleId, string registrationName, string orderId, int additionalLicences, string additionalDays, string validUntilDay, bool forceOnlineCheck, int instCodeType, string instCode, string demoversion, ref string keys, ref string error, string activationState, bool unlimitedInstallations, bool absoluteValue)
		{
			log.Debug("called GenerateAdditionalKey: " + moduleId + ", " + registrationName + ", " + additionalDays + ", " + validUntilDay + ", " + forceOnlineCheck + ", " + instCodeType + ", " + instCode);

            ALGkeys allkeys = new ALGkeys();
            // All caller values pass through. activationState becomes the order's WebActivation
            // text, absoluteValue selects AbsoluteLics, and unlimitedInstallations selects
            // LocalReuse in the config copy.
            return GenerateKey(moduleId, registrationName, orderId, additionalLicences, additionalDays, validUntilDay, forceOnlineCheck, instCodeType, instCode, demoversion, ref keys, ref allkeys, ref error, KT_AdditionalKey, activationState, unlimitedInstallations, absoluteValue, "");
		}

        /// <summary>
        /// generates a key for a service
        /// </summary>
        /// <returns></returns>
        public int GenerateKey4Service(string moduleId, string registrationName, int instCodeType, string instCode, ref LpWeb.ALGkeys algkeys, ref string error)
        {
            log.Debug("called GenerateAdditionalKey: " + moduleId + ", " + registrationName + ", " + instCodeType + ", " + instCode);
            // Service results come back through algkeys, so this string exists only to fill the
            // ref parameter.
            string keys="";

			// The registration name also fills the order ID argument, but WriteOrderFile writes no
			// OrderInformation children for this type. The generator's own configuration is used
			// unchanged.
			return GenerateKey(moduleId, registrationName, registrationName, 0, "", "", false, instCodeType, instCode, "", ref keys, ref algkeys, ref error, KT_Service, "3", false, false, "");
        }

        /// <summary>
        /// generates an activation key without copy protection
        /// </summary>
        /// <returns></returns>
        public int GenerateActivationKeyWithoutCopyProtection(string moduleId, string registrationName, ref LpWeb.ALGkeys algkeys, ref string error, string manufacturer)
        {
            log.Debug("called GenerateActivationKeyWithoutCopyProtection: " + moduleId + ", " + registrationName + ", " + manufacturer);
            string keys = "";

            // No config copy is written for this type, so the demo version "no" reaches no file.
            // Apart from module and registration name, the manufacturer is the only argument that
            // ends up in the order.
            return GenerateKey(moduleId, registrationName, registrationName, 0, "", "", false, 0, "", "no", ref keys, ref algkeys, ref error, KT_WithoutCopyProtection, "3", false, false, manufacturer);
        }

        #region private methods
		/// <summary>
		/// Returns 0 on success or an LPWebConstants error code. error is set only when the order
		/// file cannot be written, the generator exits non-zero or an exception occurs; a missing
		/// or unreadable result file returns lpwBadALGOutput with error unchanged.
		/// </summary>
		private int GenerateKey(string moduleId, string registrationName, string orderId, int additionalLicences, string additionalDays, string validUntilDay, bool forceOnlineCheck, int instCodeType, string instCode, string demoversion, ref string keys, ref LpWeb.ALGkeys algkeys, ref string error, int type, string activationState, bool unlimitedInstallations, bool absoluteValue, string manufacturer)
		{
            int returnvalue = 0;

			try
			{
				// Stored on the instance so that the file writers called below can read them.
				this.sModuleId = moduleId;
				this.sRegistrationName = registrationName;
				this.sOrderId = orderId;
				this.sAdditionalDays = additionalDays;
				this.sValidUntilDay = validUntilDay;
				this.bForceOnlineCheck = forceOnlineCheck;
				this.iInstCodeType = instCodeType;
				this.sInstCode = instCode;
				this.iLastType = type;
				this.iAdditionalLicences = additionalLicences;
				this.sDemoversion = demoversion;
				this.sActivationState = activationState;
				this.bUnlimitedInstallations = unlimitedInstallations;
				this.bAbsoluteValue = absoluteValue;
                this.sManufacturer = manufacturer;

				// File names are fixed, so each run replaces the order, config, result and log
				// files left by an earlier run in the same directory.
				string sOrderPath = this.sOutputDirectory + "lpwasorder.xml";

				// write order file
				if(this.WriteOrderFile(sOrderPath, type))
                {
                    // XML-result types read algoutput.xml with ALGkeys.readFromXML; the other
                    // types read lpwassn.txt line by line.
                    if ((type == KT_Service) || (type == KT_WithoutCopyProtection))
                    {
                        this.sKeyFile = this.sOutputDirectory + "algoutput.xml";
                    }
                    else
                    {
					    this.sKeyFile = this.sOutputDirectory + "lpwassn.txt";
                    }
					this.sALG = SWUtil.fitPath(wpProject.GeneratorPath)+wpProject.GeneratorApp;

					// write config file
					string sNewConfig;
					// The config copy is written next to the order file. If writing it fails, the
					// path becomes empty and the run continues, so the generator receives an empty
					// -c argument.
					if(type == KT_SerialNumber || type == KT_AdditionalKey)
					{
						sNewConfig = sOrderPath.Replace("lpwasorder.xml", "config-autogen.xml");
  
						if(!this.WriteConfigFile(this.wpProject, moduleId, sNewConfig, type))
						{
							sNewConfig = "";
							log.Error("Unable to write config file!");
						}
					}
					else
					{
						// Service and no-copy-protection runs point the generator at its original
						// configuration file.
						sNewConfig = SWUtil.fitPath(wpProject.GeneratorPath)+wpProject.GeneratorConfig;
					}
  
					// removing all old keyfiles
					if(File.Exists(this.sKeyFile))
					{
						// Deleting the previous result ensures the File.Exists check after the run
						// only sees a file written by this run.
						File.Delete(this.sKeyFile);
					}

					// The generator is told to write its log beside the other run files.
					this.sLog = this.sOutputDirectory + "lpwassn.log";

					// Paths are joined with single spaces and each is quoted, so a directory
					// containing a space stays a single generator argument.
					string sParameter = "-o \"" + sOrderPath + "\" -c \"" + sNewConfig + "\" -xk \"" + this.sKeyFile + "\" -l \"" + this.sLog + "\"";
                    if ((type == KT_Service) || (type == KT_WithoutCopyProtection))
                    {
                        // Asks the generator for XML output, which the ALGkeys branch below
                        // parses.
                        sParameter += " -xml yes";
                    }
					// The -tck argument is the current time passed through
					// SWUtil.scrambleTimestamp with a fixed key string and the number 5.
					sParameter += " -tck " + SWUtil.scrambleTimestamp(System.DateTime.Now, "dgaFr0we3ltd7R", 5);

					ProcessStartInfo startInfo = new ProcessStartInfo(this.sALG, sParameter);
					startInfo.WindowStyle = ProcessWindowStyle.Hidden;
					// UseShellExecute must be false for RedirectStandardOutput to be allowed.
					startInfo.UseShellExecute = false;
					startInfo.RedirectStandardOutput = true;
					startInfo.WorkingDirectory = SWUtil.fitPath(wpProject.GeneratorPath);

					// start alg keynumber process
					Process proc = new Process();
					proc.StartInfo = startInfo;
					proc.Start();

					// Standard output is read to the end before WaitForExit. Waiting first could
					// block if the generator fills the pipe buffer and stalls.
					string output = proc.StandardOutput.ReadToEnd();

					proc.WaitForExit();

					// Exit code 0 counts as success only if the result file also exists; otherwise
					// lpwBadALGOutput is returned.
					if (proc.ExitCode == 0)
					{
						if(File.Exists(this.sKeyFile))
						{
							log.Debug("Reading ALG result...");

							// read result...
							log.Debug("try to read keyfile '" + this.sKeyFile + "'");

                            if ((type == KT_Service) || (type == KT_WithoutCopyProtection))
							{
								algkeys = new ALGkeys();
								// readFromXML's return of 0 is treated as success; any other value
								// maps to lpwBadALGOutput.
								int ret = algkeys.readFromXML(this.sKeyFile);

								if (ret == 0)
									log.Debug("ALG result successfully read.");
								else
								{
									log.Error("Can not read ALG results from file '" + this.sKeyFile + "'.");
									returnvalue = LpWeb.LPWebConstants.lpwBadALGOutput;
								}
							}
							else
							{
								// Each non-empty line is appended and every line, empty or not, is
								// followed by <br/>. For example, lines A, empty, B give keys
								// "A<br/><br/>B<br/>" and sKeys "A\r\n\r\nB\r\n".
								StreamReader sr = new StreamReader(this.sKeyFile, System.Text.Encoding.UTF7);
								keys = "";
							
								string sKey;
								while((sKey = sr.ReadLine()) != null)
								{
									if(sKey != "")
									{
										keys += sKey.ToString();
									}
									keys+= "<br/>";
								}
								sr.Close();
								this.sKeys = keys.Replace("<br/>", "\r\n");
							}
						}
						else
						{
							log.Warn("No outputfile '" + this.sKeyFile + "' found!");
							returnvalue = LpWeb.LPWebConstants.lpwBadALGOutput;
						}
						
					}
					else
					{
						// The error text is a localised prefix, text 329 for serial numbers and
						// 330 for every other type, followed by an English description of the exit
						// code.
						returnvalue = LpWeb.LPWebConstants.lpwALGfailed;
						if(type == KT_SerialNumber)
						{
							error = LanguageCollection.getTextForID(this.sLanguage, 329) + " ";
						}
						else
						{
							error = LanguageCollection.getTextForID(this.sLanguage, 330) + " ";
						}
						// Exit codes 1 to 13 have their own descriptions; any other non-zero code
						// gives "unknown error".
						switch(proc.ExitCode)
						{
							case 1:
								error += "no product in product configuration";
								break;
							case 2:
								error += "product configuration could not be read. Check for a XML error";
								break;
							case 3:
								error += "no Modules for an project found";
								break;
							case 4:
								error += "loading of module failed";
								break;
							case 5:
								error += "inconsistent  product data";
								break;
							case 6:
								error += "inconsistent module data";
								break;
							case 7:
								error += "order file could not be read. Check for a XML error";
								break;
							case 8:
								error += "inconsistent order file";
								break;
							case 9:
								error += "order process failed";
								break;
							case 10:
								error += "writing of files failed";
								break;
							case 11:
								error += "licence expired. Perhaps no of projects exhausted or necessary rights to write to this folder are missing.";
								break;
							case 12:
								error += "wrong count of arguments";
								break;
							case 13:
								error += "Licence too old";
								break;
							default:
								error +=  "unknown error";
								break;
						}
					}
					if (!proc.HasExited)
					{
						if (!proc.CloseMainWindow())
						{
							proc.Kill();
						}
					}
				}
				else
				{
					// The order file could not be written, so the generator is never started.
					error = LanguageCollection.getTextForID(this.sLanguage, 300);
					returnvalue = LpWeb.LPWebConstants.lpwALGCallXMLOrderError;
				}
			}
			catch(Exception e)
			{
				// Any exception, such as a missing generator executable at Process.Start, is
				// reported as lpwALGfailed with its message in error.
				error = "Error while generating a key: " + e.Message;
				log.Error("Error while generating a key: ", e);
				returnvalue = LpWeb.LPWebConstants.lpwALGfailed;
			}
			
			return returnvalue;
		}

        #region config file handling

		/// <summary>
		/// Loads the generator configuration, forces fixed settings on every Product and each of
		/// its Module elements, and saves the result to sNewConfig. Any exception, such as an
		/// unreadable source file, is logged and turns into false.
		/// </summary>
		private bool WriteConfigFile(LpWeb.WebProject prj, string moduleId, string sNewConfig, int type)
		{
			string sInputConfiguration = SWUtil.fitPath(prj.GeneratorPath) + prj.GeneratorConfig;
			bool bReturnvalue = true;

			// create document object
			XmlDocument xmlConfig = new XmlDocument();

			try
			{
				xmlConfig.Load(sInputConfiguration);

				// GetElementsByTagName finds Product elements at any depth in the document.
				XmlNodeList itemconfig = xmlConfig.GetElementsByTagName("Product");		
				if (itemconfig != null)
				{
					for (int i=0;i<itemconfig.Count;i++)
					{
						System.Xml.XmlNode xn;
						String sProdID = "";

						// Assign ProductID of project to match input config to the right product
						xn = itemconfig.Item(i).SelectSingleNode("ProductID");
						if(xn != null)
						{
							sProdID = xn.InnerText;
						}


						// Each setting follows the same pattern: overwrite an existing child's
						// text, or append a clone of a new element at the end of the Product.
						xn = itemconfig.Item(i).SelectSingleNode("LicenceFile");
						if(xn != null)
						{
							xn.InnerText = "no";
						}
						else
						{
							xn = xmlConfig.CreateNode(XmlNodeType.Element, "LicenceFile", "");
							xn.InnerText = "no";
							itemconfig.Item(i).AppendChild(xn.Clone());
						}


						xn = itemconfig.Item(i).SelectSingleNode("LicenceFileID");
						if(xn != null)
						{
							xn.InnerText = "no";
						}
						else
						{
							xn = xmlConfig.CreateNode(XmlNodeType.Element, "LicenceFileID", "");
							xn.InnerText = "no";
							itemconfig.Item(i).AppendChild(xn.Clone());
						}


						xn = itemconfig.Item(i).SelectSingleNode("ActivationKey");
						if(xn != null)
						{
							xn.InnerText = "yes";
						}
						else
						{
							xn = xmlConfig.CreateNode(XmlNodeType.Element, "ActivationKey", "");
							xn.InnerText = "yes";
							itemconfig.Item(i).AppendChild(xn.Clone());
						}


						xn = itemconfig.Item(i).SelectSingleNode("CopyProtection");
						if(xn != null)
						{
							xn.InnerText = "0";
						}
						else
						{
							xn = xmlConfig.CreateNode(XmlNodeType.Element, "CopyProtection", "");
							xn.InnerText = "0";
							itemconfig.Item(i).AppendChild(xn.Clone());
						}


						xn = itemconfig.Item(i).SelectSingleNode("CreateCopyProtectionKey");
						if(xn != null)
						{
							xn.InnerText = "no";
						}
						else
						{
							xn = xmlConfig.CreateNode(XmlNodeType.Element, "CreateCopyProtectionKey", "");
							xn.InnerText = "no";
							itemconfig.Item(i).AppendChild(xn.Clone());
						}


						// A Product without Modules gets a single Module whose ModuleNumber is
						// moduleId. The clone, not xn, is appended, so the node is reselected to
						// work on the copy that is inside the document.
						xn = itemconfig.Item(i).SelectSingleNode("Modules");
                        if (xn==null)
                        {
                            xn = xmlConfig.CreateElement("Modules");
                            XmlNode xn1 = xmlConfig.CreateElement("Module");
                            xn.AppendChild(xn1.Clone());

                            xn1 = xmlConfig.CreateElement("ModuleNumber");
                            xn1.InnerText = moduleId;
                            xn.ChildNodes.Item(0).AppendChild(xn1.Clone());

                            itemconfig.Item(i).AppendChild(xn.Clone());
					        xn = itemconfig.Item(i).SelectSingleNode("Modules");
                       	}

						XmlNodeList itemModule;
						itemModule = xn.SelectNodes("Module");
						for (int j=0;j<itemModule.Count;j++)
						{
							// An empty sDemoversion removes the element, and a non-empty one sets
							// or creates it; serial-number runs pass "" and so strip it.
							xn = itemModule.Item(j).SelectSingleNode("Demoversion");
							if(xn != null)
							{
								if(sDemoversion == "")
								{
									itemModule.Item(j).RemoveChild(xn);
								}
								else
								{
									xn.InnerText = sDemoversion;
								}
							}
							else
							{
								if(sDemoversion != "")
								{
									xn = xmlConfig.CreateNode(XmlNodeType.Element, "Demoversion", "");
									xn.InnerText = sDemoversion;
									itemModule.Item(j).AppendChild(xn.Clone());
								}
							}

							// WebActivation becomes 1 for serial numbers and 0 for
							// no-copy-protection, and is removed for any other type, which here
							// means additional keys.
							xn = itemModule.Item(j).SelectSingleNode("WebActivation");
							if (xn != null)
							{
								if (type == KT_SerialNumber)
								{
									xn.InnerText = "1";
								}
								else if (type == KT_WithoutCopyProtection)
								{
									xn.InnerText = "0";
								}
								else
								{
									itemModule.Item(j).RemoveChild(xn);
								}
							}
							else
							{
								if (type == KT_SerialNumber)
								{
									xn = xmlConfig.CreateNode(XmlNodeType.Element, "WebActivation", "");
									xn.InnerText = "1";
									itemModule.Item(j).AppendChild(xn.Clone());
								}
								else if (type == KT_WithoutCopyProtection)
								{
									xn = xmlConfig.CreateNode(XmlNodeType.Element, "WebActivation", "");
									xn.InnerText = "0";
									itemModule.Item(j).AppendChild(xn.Clone());
								}
							}

							// LocalReuse is yes for serial numbers, and for additional keys it
							// follows bUnlimitedInstallations. For other types an existing value
							// is kept, or an empty element is added.
							xn = itemModule.Item(j).SelectSingleNode("LocalReuse");
							if(xn != null)
							{
								if(type == KT_SerialNumber)
								{
									xn.InnerText = "yes";
								}
								else if(type == KT_AdditionalKey)
								{
									if(bUnlimitedInstallations)
										xn.InnerText = "yes";
									else
										xn.InnerText = "no";
								}
							}
							else
							{
								xn = xmlConfig.CreateNode(XmlNodeType.Element, "LocalReuse", "");
								if(type == KT_SerialNumber)
								{
									xn.InnerText = "yes";
								}
								else if(type == KT_AdditionalKey)
								{
									if(bUnlimitedInstallations)
										xn.InnerText = "yes";
									else
										xn.InnerText = "no";
								}
								itemModule.Item(j).AppendChild(xn.Clone());
							}

							// Additional keys keep the configured ForceOnlineCheck; every other
							// type gets "no".
							if(type != KT_AdditionalKey)
							{
								xn = itemModule.Item(j).SelectSingleNode("ForceOnlineCheck");
								if(xn != null)
								{
									xn.InnerText = "no";
								}
								else
								{
									xn = xmlConfig.CreateNode(XmlNodeType.Element, "ForceOnlineCheck", "");
									xn.InnerText = "no";
									itemModule.Item(j).AppendChild(xn.Clone());
								}
							}


							xn = itemModule.Item(j).SelectSingleNode("CreateMultipleKeys");
							if(xn != null)
							{
								xn.InnerText = "no";
							}
							else
							{
								xn = xmlConfig.CreateNode(XmlNodeType.Element, "CreateMultipleKeys", "");
								xn.InnerText = "no";
								itemModule.Item(j).AppendChild(xn.Clone());
							}


							xn = itemModule.Item(j).SelectSingleNode("FixedValue");
							if(xn != null)
							{
								xn.InnerText = "yes";
							}
							else
							{
								xn = xmlConfig.CreateNode(XmlNodeType.Element, "FixedValue", "");
								xn.InnerText = "yes";
								itemModule.Item(j).AppendChild(xn.Clone());
							}

							// For both key types that reach this method, Value is the licence
							// count as text, for example 5 gives "5".
							xn = itemModule.Item(j).SelectSingleNode("Value");
							if(xn != null)
							{
								if(type == KT_SerialNumber)
								{
									xn.InnerText = Convert.ToString(iAdditionalLicences);
								}
								else if(type == KT_AdditionalKey)
								{
									xn.InnerText = Convert.ToString(iAdditionalLicences);
								}
							}
							else
							{
								xn = xmlConfig.CreateNode(XmlNodeType.Element, "Value", "");
								if(type == KT_SerialNumber)
								{
									xn.InnerText = Convert.ToString(iAdditionalLicences);
								}
								else if(type == KT_AdditionalKey)
								{
									xn.InnerText = Convert.ToString(iAdditionalLicences);
								}
								itemModule.Item(j).AppendChild(xn.Clone());
							}
						}
					}
				}
				else
				{
					throw(new Exception("no products found in config file!"));
				}

				// replace an existing tmp file
				if(File.Exists(sNewConfig))
				{
					// The existing copy is removed before saving the regenerated one.
					File.Delete(sNewConfig);
				}
				xmlConfig.Save(sNewConfig);
			}
			catch(Exception e)
			{
				log.Error("Error in LPWASALGInterface.WriteConfigFile: ", e);

				bReturnvalue = false;
			}

			return bReturnvalue;
		}
        #endregion

        #region write xml

		/// <summary>
		/// Builds an LP-Order document with OrderInformation, Product and Registration sections,
		/// filled from the instance fields, and saves it to orderPath. Returns false after logging
		/// any exception.
		/// </summary>
		bool WriteOrderFile(string orderPath, int type)
		{
			// fill main document
			bool bReturnvalue = true;

		    try
		    {
				XmlDocument xmlOrder = new XmlDocument();

				XmlDeclaration dec = xmlOrder.CreateXmlDeclaration("1.0", "utf-8", null);

				XmlElement root = xmlOrder.CreateElement("LP-Order");
				// DocumentElement is still null here, so InsertBefore places the declaration
				// first, ahead of the root appended next.
				xmlOrder.InsertBefore(dec, xmlOrder.DocumentElement);
				xmlOrder.AppendChild(root);

			    XmlElement orderInformationElement = xmlOrder.CreateElement("OrderInformation");
				// Service and no-copy-protection orders keep an empty OrderInformation element.
				if (type != KT_Service && type != KT_WithoutCopyProtection)
				{
				    // subelements of OrderInformation
				    this.NewXMLElement(xmlOrder, orderInformationElement, "OrderID", this.sOrderId);
				    // PurchaseDate uses DateTime.ToString, so its format follows the current
				    // culture.
				    this.NewXMLElement(xmlOrder, orderInformationElement, "PurchaseDate", System.DateTime.Now.ToString());
				    this.NewXMLElement(xmlOrder, orderInformationElement, "KeyTextLanguage", LanguageCollection.getTextForID(this.sLanguage, 331));
				    this.NewXMLElement(xmlOrder, orderInformationElement, "NoOfKeys", "1");
					this.NewXMLElement(xmlOrder, orderInformationElement, "KeyOutputStyle", "1");
				}
			    root.AppendChild(orderInformationElement);

			    // Product
			    XmlElement productElement = xmlOrder.CreateElement("Product");
			    this.NewXMLElement(xmlOrder, productElement, "Quantity", "1");
				// ProductID is derived from the module ID by LPWebFrontend.AcquireModuleID.
				this.NewXMLElement(xmlOrder, productElement, "ProductID", LPWebFrontend.AcquireModuleID(this.sModuleId));
                if(type == KT_AdditionalKey || type == KT_SerialNumber)
                {
                    // Missing days are written as "0".
                    if(this.sAdditionalDays != "")
					{
						this.NewXMLElement(xmlOrder, productElement, "Days", this.sAdditionalDays);
					}
					else
					{
		                this.NewXMLElement(xmlOrder, productElement, "Days", "0");
					}
                    // Additional keys use relative days and write ForceOnlineCheck as
                    // bool.ToString, giving "True" or "False". Serial numbers use absolute days
                    // and licences, WebActivation 1, an empty ForceOnlineCheck and MakeSerial
                    // true.
                    if(type == KT_AdditionalKey)
                    {
		                this.NewXMLElement(xmlOrder, productElement, "AbsoluteDays", "no");
						if(bAbsoluteValue)
							this.NewXMLElement(xmlOrder, productElement, "AbsoluteLics", "yes");
						else
							this.NewXMLElement(xmlOrder, productElement, "AbsoluteLics", "no");
					    if(this.sValidUntilDay != "")
					    {
						    this.NewXMLElement(xmlOrder, productElement, "ValidUntilDay", this.sValidUntilDay);
					    }
                        this.NewXMLElement(xmlOrder, productElement, "WebActivation", this.sActivationState);
                        this.NewXMLElement(xmlOrder, productElement, "ForceOnlineCheck", this.bForceOnlineCheck.ToString());
                        this.NewXMLElement(xmlOrder, productElement, "MakeSerial", "false");
                    }
                    else
                    {
		                this.NewXMLElement(xmlOrder, productElement, "AbsoluteDays", "yes");
		                this.NewXMLElement(xmlOrder, productElement, "AbsoluteLics", "yes");
                        this.NewXMLElement(xmlOrder, productElement, "WebActivation", "1");
                        this.NewXMLElement(xmlOrder, productElement, "ForceOnlineCheck", "");
                        this.NewXMLElement(xmlOrder, productElement, "MakeSerial", "true");
                    }
                }
                else if (type == KT_WithoutCopyProtection)
                {
				    // No-copy-protection orders carry no Days; service orders get only Quantity
				    // and ProductID under Product.
				    this.NewXMLElement(xmlOrder, productElement, "AbsoluteLics", "no");
                    this.NewXMLElement(xmlOrder, productElement, "WebActivation", "0");
                    this.NewXMLElement(xmlOrder, productElement, "ForceOnlineCheck", "");
                }
			    root.AppendChild(productElement);

			    // Registration
			    XmlElement registrationElement = xmlOrder.CreateElement("Registration");
                this.NewXMLElement(xmlOrder, registrationElement, "RegistrationName", this.sRegistrationName);
			    // Only GenerateActivationKeyWithoutCopyProtection passes a non-empty manufacturer.
			    if (!String.IsNullOrEmpty(this.sManufacturer))
			    {
                    this.NewXMLElement(xmlOrder, registrationElement, "Manufacturer", this.sManufacturer);
			    }
                // Serial numbers use copy protection -1 and no-copy-protection uses 0, both with
                // an install code built from empty input. Additional and service keys use the
                // caller's type and install code.
                if (type == KT_SerialNumber)
				{
					this.NewXMLElement(xmlOrder, registrationElement, "CopyProtection", "-1");
					this.NewXMLElement(xmlOrder, registrationElement, "InstallationCode", LPWebFrontend.InstCodeString("", "0"));
				}
                else if (type == KT_WithoutCopyProtection)
				{
					this.NewXMLElement(xmlOrder, registrationElement, "CopyProtection", "0");
					this.NewXMLElement(xmlOrder, registrationElement, "InstallationCode", LPWebFrontend.InstCodeString("", "0"));
				}
				else
				{
					this.NewXMLElement(xmlOrder, registrationElement, "CopyProtection", this.iInstCodeType.ToString());
					this.NewXMLElement(xmlOrder, registrationElement, "InstallationCode", this.sInstCode);
				}
			    root.AppendChild(registrationElement);

				// create order file
		        if(File.Exists(orderPath))
		        {
			        File.Delete(orderPath);
		        }

		        xmlOrder.Save(orderPath);
		    }
		    catch (Exception e)
		    {
				log.Error("Error while writing order file: ", e);

				// GenerateKey turns this false into lpwALGCallXMLOrderError.
				bReturnvalue = false;
			}

			return bReturnvalue;
		}

		/// <summary>
		/// Appends a child element with a text value. Exceptions are logged and swallowed, so the
		/// caller keeps building the document.
		/// </summary>
		private void NewXMLElement(XmlDocument xmlDoc, XmlElement parent, string name, string value)
		{
			XmlElement childElement=xmlDoc.CreateElement(name);

			try
			{
				XmlText createdText = xmlDoc.CreateTextNode(value);
				parent.AppendChild(childElement);
				childElement.AppendChild(createdText);
			}
			catch(Exception e)
			{
				log.Error("Error while creating XMLElement: ", e);
			}
		}
        #endregion

		/// <summary>
		/// True only when both the generator executable and its configuration file exist; the
		/// configuration is checked only if the executable is present.
		/// </summary>
		private bool PrepareALGInfo()
		{
			bool bReturnvalue = true;

			// does generator exist?
			if(!File.Exists(SWUtil.fitPath(this.wpProject.GeneratorPath) + wpProject.GeneratorApp))
			{
				bReturnvalue = false;
			}

			// ist config exists?
			if(bReturnvalue && !File.Exists(SWUtil.fitPath(this.wpProject.GeneratorPath) + wpProject.GeneratorConfig))
			{
				bReturnvalue = false;
			}

			return bReturnvalue;
		}
		#endregion

        #region public utilities

		/// <summary>
		/// Generates the EMail Link
		/// </summary>
		/// <returns></returns>
		public string GenerateEmailLink()
		{
			string emailadress = "customer@mail.example";
			string sSubject;
			string sBody;

			// Any type other than a serial number, including service keys, uses the additional-key
			// subject and body texts.
			if(this.iLastType == KT_SerialNumber)
			{
				log.Debug("GenerateEmailLink after generating a serial number");
				sSubject = this.wpProject.ProjectID + ": " + LanguageCollection.getTextForID(this.sLanguage, 327);
				sBody = LanguageCollection.getTextForID(this.sLanguage, 1002);
			}
			else
			{
				log.Debug("GenerateEmailLink after generating an additional key");
				sSubject = this.wpProject.ProjectID + ": " + LanguageCollection.getTextForID(this.sLanguage, 328);
				sBody = LanguageCollection.getTextForID(this.sLanguage, 1003);
			}

			// The [GeneratedKey] placeholder receives sKeys, which only text-format runs update.
			sBody = sBody.Replace("[GeneratedKey]", this.sKeys);
			sBody = LPWebFrontend.String2EmailBody(sBody);

			// Only the body passes through LPWebFrontend.String2EmailBody; the subject is
			// concatenated as it is.
			return "mailto:" + emailadress + "?subject=" + sSubject + "&body=" + sBody;
		}

        #endregion
	}
}
