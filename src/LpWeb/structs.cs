/*
 * Holds licensing module settings read from an XML configuration file. clModules loads the file at
 * Path, building one clModule per Module element under each Product's Modules element, then adds
 * one product-level entry for each ProductID that no module number already matches; each clModule
 * parses its own settings in readFromNodeList. Module types are kept as digit strings, with
 * ModuleType accepting names or letters and ModuleTypeChar mapping back to letters. Lookups by
 * module number return the first match or null. Errors are reported as integer codes, 0 meaning
 * success.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Collections;
using PelteLin.NET;

namespace LpWeb
{
    /// <summary>
    /// holds all module info from the configuration xml
    /// </summary>
    public class clModule
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Backing fields for the properties below; the constructor resets them to the values
        /// readFromNodeList mostly falls back to when a node is missing, e.g. CheckModuleDays -2
        /// and the flags false.
        /// </summary>
        private int iDays;
        private int iWebActivation;
        private bool bDemoversion;
        private bool bFixedValue;
        private bool bAbsoluteLics;
        private bool bAbsoluteDays;
        private bool bForceOnlineCheck;
        private bool bIsProductId;
        private string sModuleNumber;
        private string sValue;
        private string sValidUntilDay;
        private string sModuleName;
        /// <summary>
        /// Holds the module type as a digit string, normally 1 to 7; see ModuleType for how names
        /// and letters become digits.
        /// </summary>
        private string sModuleType;
        private bool bIsSerial;
        private bool bIsConfiguredForALG;
        private int iLicenceMoveType;
        private string sEndOfVerification = "";
        /// <summary>
        /// -2 is the value used whenever CheckModuleDays is not configured, both here and in
        /// readFromNodeList.
        /// </summary>
        private int iCheckModuleDays = -2;

        /// <summary>
        /// clears all variables for data storage
        /// </summary>
        public clModule()
        {
            this.iDays = 0;
            this.iWebActivation = 0;
            this.bDemoversion = false;
            this.bFixedValue = false;
            this.bAbsoluteLics = false;
            this.bAbsoluteDays = false;
            this.bForceOnlineCheck = false;
            this.bIsProductId = false;
            this.sModuleNumber = "";
            this.sValue = "";
            this.sValidUntilDay = "";
            this.sModuleName = "";
            this.sModuleType = "";
            this.sEndOfVerification = "";
            this.iLicenceMoveType = 0;
            this.iCheckModuleDays = -2;
            this.bIsSerial = false;
            this.bIsConfiguredForALG = false;
        }

        /// <summary>
        /// Read from the Days node; when only empty values are updated, readFromNodeList treats 0
        /// as unset and rereads it.
        /// </summary>
        public int Days
        {
            set
            {
                this.iDays = value;
            }
            get
            {
                return this.iDays;
            }
        }

        /// <summary>
        /// Read from the WebActivation node; in update-only mode a value of 0 also lets
        /// readFromNodeList refresh LicenceMoveType and CheckModuleDays.
        /// </summary>
        public int WebActivation
        {
            set
            {
                this.iWebActivation = value;
            }
            get
            {
                return this.iWebActivation;
            }
        }

        public bool Demoversion
        {
            set
            {
                this.bDemoversion = value;
            }
            get
            {
                return this.bDemoversion;
            }
        }

        public bool FixedValue
        {
            set
            {
                this.bFixedValue = value;
            }
            get
            {
                return this.bFixedValue;
            }
        }

        public bool AbsoluteLics
        {
            set
            {
                this.bAbsoluteLics = value;
            }
            get
            {
                return this.bAbsoluteLics;
            }
        }

        public bool AbsoluteDays
        {
            set
            {
                this.bAbsoluteDays = value;
            }
            get
            {
                return this.bAbsoluteDays;
            }
        }

        public bool ForceOnlineCheck
        {
            set
            {
                this.bForceOnlineCheck = value;
            }
            get
            {
                return this.bForceOnlineCheck;
            }
        }

        /// <summary>
        /// Set by clModules when the entry was created from, or matches, a product's ProductID.
        /// </summary>
        public Boolean IsProductId
        {
            set
            {
                this.bIsProductId = value;
            }
            get
            {
                return this.bIsProductId;
            }
        }

        /// <summary>
        /// The identifier all clModules lookups compare against, using exact, case-sensitive string
        /// equality.
        /// </summary>
        public string ModuleNumber
        {
            set
            {
                this.sModuleNumber = value;
            }
            get
            {
                return this.sModuleNumber;
            }
        }

        /// <summary>
        /// Module value text; in update-only mode readFromNodeList rereads it only while it is
        /// empty.
        /// </summary>
        public string Value
        {
            set
            {
                this.sValue = value;
            }
            get
            {
                return this.sValue;
            }
        }

        public string ValidUntilDay
        {
            set
            {
                this.sValidUntilDay = value;
            }
            get
            {
                return this.sValidUntilDay;
            }
        }

        public string ModuleName
        {
            set
            {
                this.sModuleName = value;
            }
            get
            {
                return this.sModuleName;
            }
        }

        public bool IsSerial
        {
            set
            {
                this.bIsSerial = value;
            }
            get
            {
                return this.bIsSerial;
            }
        }

        /// <summary>
        /// converts the String-enum to char-enum
        /// </summary>
        public string ModuleTypeChar
        {
            // Maps the stored digit to one letter, e.g. "3" to "c"; any other stored value,
            // including a number outside 1 to 7, yields an empty string.
            get
            {
                string retval = "";
                switch (this.sModuleType)
                {
                    case "1":
                        retval = "u";
                        break;
                    case "2":
                        retval = "s";
                        break;
                    case "3":
                        retval = "c";
                        break;
                    case "4":
                        retval = "y";
                        break;
                    case "5":
                        retval = "i";
                        break;
                    case "6":
                        retval = "r";
                        break;
                    case "7":
                        retval = "a";
                        break;
                }
                return retval;
            }
        }

        /// <summary>
        /// takes a string or char representation of the module type and stores it into the structure
        /// </summary>
        public string ModuleType
        {
            get
            {
                return this.sModuleType;
            }
            set
            {
                try
                {
                    // A value that parses as a base-10 integer is stored unchanged even outside 1
                    // to 7, e.g. "9", after which ModuleTypeChar returns an empty string.
                    Convert.ToInt32(value, 10);
                    sModuleType = value;
                }
                catch (Exception)
                {
                    // Otherwise the text is matched, ignoring case, against a full name or its
                    // letter, e.g. "Counter" and "C" both become "3"; unmatched text leaves the
                    // previous type in place.
                    if (value.ToLower() == "user" || value.ToLower() == "u")
                    {
                        this.sModuleType = "1";
                    }
                    else if (value.ToLower() == "computer" || value.ToLower() == "s")
                    {
                        this.sModuleType = "2";
                    }
                    else if (value.ToLower() == "counter" || value.ToLower() == "c")
                    {
                        this.sModuleType = "3";
                    }
                    else if (value.ToLower() == "yesno" || value.ToLower() == "y")
                    {
                        this.sModuleType = "4";
                    }
                    else if (value.ToLower() == "item" || value.ToLower() == "i")
                    {
                        this.sModuleType = "5";
                    }
                    else if (value.ToLower() == "concurrent" || value.ToLower() == "r")
                    {
                        this.sModuleType = "6";
                    }
                    else if (value.ToLower() == "usage" || value.ToLower() == "a")
                    {
                        this.sModuleType = "7";
                    }
                }
            }
        }

        /// <summary>
        /// clModules sets this to true on every entry it creates while reading the file.
        /// </summary>
        public bool IsConfiguredForALG
        {
            set
            {
                this.bIsConfiguredForALG = value;
            }
            get
            {
                return this.bIsConfiguredForALG;
            }
        }

        public string EndOfVerification
        {
            set
            {
                this.sEndOfVerification = value;
            }
            get
            {
                return this.sEndOfVerification;
            }
        }

        /// <summary>
        /// Read through SWUtil.strToIntDef with 0 passed, and 0 when the node is missing.
        /// </summary>
        public int LicenceMoveType
        {
            set
            {
                this.iLicenceMoveType = value;
            }
            get
            {
                return this.iLicenceMoveType;
            }
        }

        public int CheckModuleDays
        {
            set
            {
                this.iCheckModuleDays = value;
            }
            get
            {
                return this.iCheckModuleDays;
            }
        }

        /// <summary>
        /// reads the data from a xml node passed into the actual object
        /// </summary>
        /// <param name="item">the node holding the informations</param>
        /// <param name="justUpdateEmpty">Just update empty properties</param>
        /// <returns>0 if the data was read successfully, not 0 if an error occured</returns>
        public int readFromNodeList(XmlNode item, bool justUpdateEmpty)
        {
            int iRet = 0;
            try
            {
                // With justUpdateEmpty true, string fields are replaced only while empty, Days
                // only while 0, and the yes/no flags are left untouched; with it false most fields
                // are reread and a missing node resets them to their defaults.
                if (!justUpdateEmpty || String.IsNullOrEmpty(ModuleNumber))
                {
                    // ModuleID is accepted as a second name for the module number node, checked
                    // only when ModuleNumber is absent.
                    if (item.SelectSingleNode("ModuleNumber") != null)
                        ModuleNumber = item.SelectSingleNode("ModuleNumber").InnerText;
                    else if (item.SelectSingleNode("ModuleID") != null)
                        ModuleNumber = item.SelectSingleNode("ModuleID").InnerText;
                    else
                        ModuleNumber = "";
                }
                if (!justUpdateEmpty)
                {
                    if (item.SelectSingleNode("Demoversion") != null)
                        Demoversion = SWUtil.isStrYes(item.SelectSingleNode("Demoversion").InnerText);
                    else
                        Demoversion = false;
                }
                if (!justUpdateEmpty || String.IsNullOrEmpty(Value))
                {
                    if (item.SelectSingleNode("Value") != null)
                        Value = item.SelectSingleNode("Value").InnerText;
                    else
                        Value = "";
                }
                if (!justUpdateEmpty)
                {
                    if (item.SelectSingleNode("FixedValue") != null)
                        FixedValue = SWUtil.isStrYes(item.SelectSingleNode("FixedValue").InnerText);
                    else
                        FixedValue = false;
                }
                if (!justUpdateEmpty)
                {
                    if (item.SelectSingleNode("AbsoluteLics") != null)
                        AbsoluteLics = SWUtil.isStrYes(item.SelectSingleNode("AbsoluteLics").InnerText);
                    else
                        AbsoluteLics = false;
                }
                // An empty node gives 0, and non-numeric text gives 0 with a warning instead of
                // failing the whole read.
                if (!justUpdateEmpty || Days == 0)
                {
                    if (item.SelectSingleNode("Days") != null)
                    {
                        if (item.SelectSingleNode("Days").InnerText != "")
                        {
                            try
                            {
                                Days = Convert.ToInt32(item.SelectSingleNode("Days").InnerText, 10);
                            }
                            catch (Exception)
                            {
                                log.Warn("Days is no number. Using 0...");
                                Days = 0;
                            }
                        }
                        else
                            Days = 0;
                    }
                    else
                        Days = 0;
                }
                if (!justUpdateEmpty)
                {
                    if (item.SelectSingleNode("AbsoluteDays") != null)
                        AbsoluteDays = SWUtil.isStrYes(item.SelectSingleNode("AbsoluteDays").InnerText);
                    else
                        AbsoluteDays = false;
                }
                if (!justUpdateEmpty || String.IsNullOrEmpty(ValidUntilDay))
                {
                    if (item.SelectSingleNode("ValidUntilDay") != null)
                        ValidUntilDay = item.SelectSingleNode("ValidUntilDay").InnerText;
                    else
                        ValidUntilDay = "";
                }
                // Unlike the other fields, a missing WebActivation node leaves the current value,
                // and unparsable text sets 0 with only a debug message.
                if (!justUpdateEmpty || WebActivation == 0)
                {
                    if (item.SelectSingleNode("WebActivation") != null)
                    {
                        try
                        {
                            WebActivation = Convert.ToInt32(item.SelectSingleNode("WebActivation").InnerText, 10);
                        }
                        catch (Exception)
                        {
                            WebActivation = 0;
                            log.Debug("(unused) WebActivation info ignored...");
                        }
                    }
                }
                if (!justUpdateEmpty)
                {
                    if (item.SelectSingleNode("ForceOnlineCheck") != null)
                        ForceOnlineCheck = SWUtil.isStrYes(item.SelectSingleNode("ForceOnlineCheck").InnerText);
                    else
                        ForceOnlineCheck = false;
                }
                if (!justUpdateEmpty || String.IsNullOrEmpty(Value))
                {
                    if (item.SelectSingleNode("EndOfVerification") != null)
                        EndOfVerification = item.SelectSingleNode("ForceOnlineCheck").InnerText; //happens on purpose!
                    else
                        EndOfVerification = "";
                }
                // In update-only mode LicenceMoveType and CheckModuleDays are reread only while
                // WebActivation is 0.
                if (!justUpdateEmpty || WebActivation == 0)
                {
                    if (item.SelectSingleNode("LicenceMoveType") != null)
                        LicenceMoveType = SWUtil.strToIntDef(item.SelectSingleNode("LicenceMoveType").InnerText, 0);
                    else
                        LicenceMoveType = 0;
                }
                if (!justUpdateEmpty || WebActivation == 0)
                {
                    // A missing node gives -2, matching the constructor default, while a present
                    // node is converted by SWUtil.strToIntDef with 0 passed.
                    if (item.SelectSingleNode("CheckModuleDays") != null)
                        CheckModuleDays = SWUtil.strToIntDef(item.SelectSingleNode("CheckModuleDays").InnerText, 0);
                    else
                        CheckModuleDays = -2;
                }
            }
            catch (Exception e)
            {
                // Any exception during reading returns 3002; fields assigned before it keep their
                // new values.
                log.Error("clModule.readFromNodeList in config failed", e);
                iRet = 3002;
            }
            return iRet;
        }

    }//end class Module

    /// <summary>
    /// the class manages us all clModule objects
    /// </summary>
    public class clModules : ArrayList
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Full path of the configuration XML; it must be set before ReadModules, since an empty
        /// path makes File.Exists false and the read return 3002.
        /// </summary>
        private string sPath;

        /// <summary>
        /// clears the path of the configuration file
        /// </summary>
        public clModules()
        {
            sPath = "";
        }

        /// <summary>
        /// get module at position
        /// </summary>
        /// <param name="index">position</param>
        /// <returns>module clModule</returns>
        public new clModule this[int index]
        {
            // Hides ArrayList's object indexer; the getter uses as, so an element that is not a
            // clModule comes back as null instead of throwing.
            set
            {
                base[index] = value;
            }
            get
            {
                return base[index] as clModule;
            }
        }

        public string Path
        {
            set
            {
                this.sPath = value;
            }
            get
            {
                return this.sPath;
            }

        }

        /// <summary>
        /// The getter returns the first module whose number equals moduleId exactly, or null; the
        /// setter replaces every matching entry and adds nothing when none matches.
        /// </summary>
        public clModule this[string moduleId]
        {
            get
            {
                for (int i = 0; i < this.Count; i++)
                {
                    clModule module = this[i];
                    if (module.ModuleNumber == moduleId)
                        return module;
                }
                return null;
            }
            set
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].ModuleNumber == moduleId)
                        this[i] = value;
                }
            }
        }

        /// <summary>
        /// method reads out the modules saved in the web configuration file
        /// </summary>
        public int ReadModules()
        {
            // Returns 0, 3002 when the file is missing, or 3003 when a product lacks ProductID.
            // iRet is overwritten by each module read, so a 3002 from readFromNodeList survives
            // only if it came from the last module read and no later product sets 3003.
            int iRet = 0;
            XmlDocument xml = new XmlDocument();

            // When the file exists but is not valid XML, xml.Load throws out of this method.
            // Entries are appended to whatever the list already holds.
            if (System.IO.File.Exists(sPath))
            {
                xml.Load(sPath);

                clModule currmodule;
                // GetElementsByTagName matches Product elements at any depth in the document, in
                // document order.
                XmlNodeList productlist = xml.GetElementsByTagName("Product");
                // Not reset per product, so a product without ProductName gives its modules the
                // previous product's name.
                string projectname = "";

                //first gather all configured modules

                for (int productcounter = 0; productcounter < productlist.Count; productcounter++)
                {
                        if (productlist.Item(productcounter).SelectSingleNode("ProductName") != null)
                            projectname = productlist.Item(productcounter).SelectSingleNode("ProductName").InnerText;

                        // Only direct children named Modules, and within them direct children
                        // named Module, are read; other elements are ignored.
                        for (int modcounter = 0; modcounter < productlist.Item(productcounter).ChildNodes.Count; modcounter++)
                        {
                            if (productlist.Item(productcounter).ChildNodes.Item(modcounter).Name == "Modules")
                            {
                                for (int j = 0; j < productlist.Item(productcounter).ChildNodes.Item(modcounter).ChildNodes.Count; j++)
                                {
                                    if (productlist.Item(productcounter).ChildNodes.Item(modcounter).ChildNodes.Item(j).Name == "Module")
                                    {
                                        currmodule = new clModule();
                                        iRet = currmodule.readFromNodeList(productlist.Item(productcounter).ChildNodes.Item(modcounter).ChildNodes.Item(j), false);

                                        // After parsing, ModuleName is overwritten with the
                                        // product name and every module read from the file is
                                        // marked for ALG.
                                        currmodule.ModuleName = projectname;
                                        currmodule.IsConfiguredForALG = true;
                                        Add(currmodule);
                                    }
                                }
                            }
                        }
                }

                //add all products not covered by a configured module

                for (int productcounter = 0; productcounter < productlist.Count; productcounter++)
                {
                        // This second pass runs after all modules are collected, so a ProductID
                        // equal to any module number marks the first such module as a product id
                        // instead of adding a duplicate; e.g. ProductID 100 plus a module 100
                        // yields one entry with IsProductId true.
                        if (productlist.Item(productcounter).SelectSingleNode("ProductID") != null)
                        {
                            if (!ModulenumberAlreadyExists(productlist.Item(productcounter).SelectSingleNode("ProductID").InnerText))
                            {
                                currmodule = new clModule();

                                currmodule.ModuleNumber = productlist.Item(productcounter).SelectSingleNode("ProductID").InnerText;

                                if (productlist.Item(productcounter).SelectSingleNode("ProductName") != null)
                                    currmodule.ModuleName = productlist.Item(productcounter).SelectSingleNode("ProductName").InnerText;

                                currmodule.IsProductId = true;
                                currmodule.IsConfiguredForALG = true;

                                Add(currmodule);
                            }
                            else
                            {
                                this[productlist.Item(productcounter).SelectSingleNode("ProductID").InnerText].IsProductId = true;
                            }
                        }
                        else
                        {
                            // A product without ProductID sets 3003, but reading continues with
                            // the next product.
                            iRet = 3003;
                            log.Error("clModules.ReadModules failed: unsufficient project data!");
                        }
                }
            }
            else
            {
                iRet = 3002;
                log.Error("clModules.ReadModules failed: file '" + sPath + "' doesn't exist!");
            }

            return iRet;
        }

        /// <summary>
        /// Same exact match as the string indexer, used to keep product entries from duplicating
        /// module numbers.
        /// </summary>
        private Boolean ModulenumberAlreadyExists(String number)
        {
            for (int i = 0; i < this.Count; i++)
                if (this[i].ModuleNumber == number)
                {
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Returns the first module whose number equals module, or null when none does, like the
        /// string indexer's getter.
        /// </summary>
        public clModule findModule(String module)
        {
            clModule ret = null;

            foreach (clModule modu in this)
            {
                if (modu.ModuleNumber.Equals(module))
                {
                    ret = modu;
                    break;
                }
            }

            return ret;
        }


    }//end class Modules
}//end namespace LpWeb
