/*
 * DataWorker gathers the records for one incoming web request and writes them to the database.
 * protocolRequest or protocolAdvRequest sets req first. createObjects then builds one History and
 * one ToAcknowledge linked to that request's id. A process method (createWASActivation,
 * processFoundActivation, processCheckLicence, processDeactivate) reads tblWASActivation, picks or
 * creates the current activation and sets the history fields and AckType. storeAll then writes
 * everything in one transaction and always tries to store the request row last. lpConnConst holds
 * integer status codes; this code compares only lpcNoError.
 */
using System;
using log4net;
using PelteLin.NET;
using System.Reflection;
using System.Web;
using BrimeVik;

namespace LpWeb
{
    /// <summary>
    /// An instance carries state across calls in its fields. Every method after createObjects
    /// dereferences hist, ack, acts or answs, so createObjects must have returned true before any
    /// of them runs.
    /// </summary>
    public class DataWorker
    {
        #region Membervariablen
        /// <summary>
        /// Database handle used for every read, for every store and for the transaction control in
        /// storeAll.
        /// </summary>
        private SJDBProperty dbp;
        /// <summary>
        /// Created in the constructor and handed to the request object in protocolRequest. storeAll
        /// stores this collection at the end of every path that does not throw, even when the
        /// earlier stores failed.
        /// </summary>
        private WASRequests reqs;
        /// <summary>
        /// Stays null until a protocol call returns a request. createObjects, getWASRequestID and
        /// storeAll all depend on it.
        /// </summary>
        public WASRequest req;
        /// <summary>
        /// Filled either by a database read (getNumberOfActivations, processCheckLicence,
        /// processDeactivate) or by Add of a new activation. storeAll stores the whole collection.
        /// </summary>
        private WASActivations acts;
        /// <summary>
        /// The current activation: either the first row read into acts or a newly added one.
        /// storeAll reads its idWASActivation after storing acts, so it must be set unless
        /// onlyStoreRequest is true.
        /// </summary>
        public WASActivation act;
        /// <summary>
        /// Holds only the single hist added in createObjects, so storing it writes one history row.
        /// </summary>
        private Histories hists;
        private History hist;
        /// <summary>
        /// Holds only the single ack added in createObjects. storeAll stores it only when AckType
        /// is not 0.
        /// </summary>
        private ToAcknowledges acks;
        public ToAcknowledge ack;
        /// <summary>
        /// Receives entries from addUnacknowledgedAnswerKey. storeAll stores them only when errCode
        /// is 0.
        /// </summary>
        private Answers answs;

        /// <summary>
        /// Created in createObjects. storeAll calls storeUploadedLic on it only when useLicUploader
        /// is true and all earlier stores succeeded.
        /// </summary>
        public LicUploader licuploader;
        public bool useLicUploader;
        /// <summary>
        /// When true, storeAll skips activations, histories, answers, acknowledgements and uploads,
        /// and writes only the request. processDeactivate sets this flag according to its lookup
        /// result.
        /// </summary>
        public bool onlyStoreRequest;

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Konstruktor

        /// <summary>
        /// Only keeps the handle and creates the request collection; every other collection stays
        /// null until createObjects runs.
        /// </summary>
        public DataWorker(SJDBProperty dbp)
        {
            this.dbp = dbp;
            reqs = new WASRequests();
        }

        #endregion

        #region public Methoden
        /// <summary>
        /// The LPRequest builds the request record from the handle, the client ip and reqs. req is
        /// overwritten on every call, with null as well, and the return value only reports whether
        /// a record came back.
        /// </summary>
        public bool protocolRequest(string ip, LPRequest webreq)
        {
            req = webreq.protocolRequest(this.dbp, ip, reqs);
            return (req != null);
        }

        /// <summary>
        /// Same as protocolRequest for the advanced request type; both write into the same req
        /// field.
        /// </summary>
        public bool protocolAdvRequest(string ip, LPAdvRequest webreq)
        {
            req = webreq.protocolRequest(this.dbp, ip, reqs);
            return (req != null);
        }
        /// <summary>
        /// Creates hist and ack, each bound to its own collection by initObject and Add, and copies
        /// the request's idWASRequest into both. AckType starts at 0, so no acknowledgement is
        /// stored unless a process method changes it. With req null, it logs, returns false and
        /// creates nothing, which leaves later methods facing null fields.
        /// </summary>
        public bool createObjects()
        {
            if (req != null)
            {
                hists = new Histories();
                hist = new History();
                hist.initObject(hists);
                hists.Add(hist);
                hist.getFieldByName("idxWASRequest").AsInteger = req.getFieldByName("idWASRequest").AsInteger;

                acks = new ToAcknowledges();
                ack = new ToAcknowledge();
                ack.initObject(acks);
                acks.Add(ack);
                ack.getFieldByName("AckType").AsInteger = 0;
                ack.getFieldByName("idxWASRequest").AsInteger = req.getFieldByName("idWASRequest").AsInteger;

                answs = new Answers();

                acts = new WASActivations();

                licuploader = new LicUploader();

                return true;
            }
            else
            {
                log.Error("No request-object availlable in DataWorker!");
                return false;
            }
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. For example
        /// O'Neil becomes O''Neil; null is passed through unchanged.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
        /// <summary>
        /// Builds the activation lookup by string concatenation. An empty module matches ModuleID
        /// null, '' or 'Licence', and an empty entrykey matches Entrykey null or ''. For example
        /// ("P", "", "K1", 2) gives Projectname = 'P', the three-way ModuleID test, Entrykey = 'K1'
        /// and Keytype = 2. Passing null for module or entrykey throws, because Equals is called on
        /// them.
        /// </summary>
        public static string getSQLforActivation(string project, string module, string entrykey, int keytype)
        {
            string s;
            s = "select * from tblWASActivation " +
            " where Projectname = '" + escapeSql(project) + "' ";
            if (module.Equals(""))
            {
                s += " and ((ModuleID is null) or (ModuleID = '') or (ModuleID = 'Licence')) ";
            }
            else
            {
                s += " and ModuleID = '" + escapeSql(module) + "' ";
            }
            if (entrykey.Equals(""))
            {
                s += " and ((Entrykey is null) or (Entrykey = '')) ";
            }
            else
            {
                s += " and Entrykey = '" + escapeSql(entrykey) + "' ";
            }
            // keytype is an int and is appended unquoted.
            s += " and Keytype = " + keytype;
            return s;
        }
        /// <summary>
        /// Loads the matching rows into acts and returns how many there are, or -2 when the read
        /// fails; the initial -1 is always overwritten. processFoundActivation later takes acts[0]
        /// from this read.
        /// </summary>
        public int getNumberOfActivations(string project, string module, string entrykey, int keytype)
        {
            int nRetVal = -1;
            string sql = getSQLforActivation(project, module, entrykey, keytype);
            if (acts.readCollFromDB(dbp, sql))
            {
                nRetVal = acts.Count;
            }
            else
            {
                //Error reading from DB
                log.Error("Error at reading from tblWASActivation");
                nRetVal = -2;
            }
            return nRetVal;
        }

        /// <summary>
        /// Writes everything in one transaction in dependency order: activations, then histories
        /// (which need the activation id), then answers, then acknowledgements (which need both
        /// ids), then uploaded licence data. Any failure sets 3008, rolls back and opens a new
        /// transaction, so the request row is still written with result 3008. Otherwise the
        /// request's result is errCode. ackId stays -1 unless an acknowledgement row was stored.
        /// The method returns 0 or 3008.
        /// </summary>
        public int storeAll(int errCode, ref int ackId)
        {
            int nRetVal = 0;
            ackId = -1;
            log.Debug("Now storing data...");
            try
            {
                log.Debug("START TRANSACTION");
                dbp.startTransaction();

                if (!onlyStoreRequest)
                {
                    log.Debug("Store all data.");
                    // nRetVal is still 0 here; each step is guarded the same way, so the first
                    // failure skips all later steps.
                    if (nRetVal == 0)
                    {
                        log.Debug(acts.Count + " records of WASActivations...");
                        if (!acts.storeCollInDB(dbp))
                        {
                            log.Error("Storing of WASActivation failed.");
                            nRetVal = 3008;
                        }
                        else
                        {
                            // The Activation-Id is now known
                            ack.getFieldByName("idxWASActivation").AsInteger = this.act.getFieldByName("idWASActivation").AsInteger;
                            // hist keeps an activation id it already holds as a positive value,
                            // such as the one set by processFoundActivation or
                            // processCheckLicence. createWASActivation and enterHistoryAndIncTries
                            // set -1, so a new activation's id is filled in here after its insert.
                            if (hist.getFieldByName("idxWASActivation").AsInteger <= 0)
                            {
                                hist.getFieldByName("idxWASActivation").AsInteger = this.act.getFieldByName("idWASActivation").AsInteger;
                            }
                        }
                    }
                    if (nRetVal == 0)
                    {
                        log.Debug(hists.Count + " records of Histories...");
                        // Histories are stored after activations so that idxWASActivation already
                        // holds the stored activation's id.
                        if (!hists.storeCollInDB(dbp))
                        {
                            log.Error("Storing of Histories failed.");
                            nRetVal = 3008;
                        }
                        else
                        {
                            // The History-Id is now known.
                            ack.getFieldByName("idxHistory").AsInteger = this.hist.getFieldByName("idHistory").AsInteger;
                        }
                    }
                    // With a nonzero errCode the activation and history are still written, but
                    // answers, acknowledgements and uploads are skipped.
                    if (errCode == 0)
                    {
                        if (nRetVal == 0)
                        {
                            log.Debug(answs.Count + " records of Answers...");
                            if (!answs.storeCollInDB(dbp))
                            {
                                log.Error("Storing of Answers failed.");
                                nRetVal = 3008;
                            }
                        }
                        if (nRetVal == 0)
                        {
                            // AckType 0 is either the value left by createObjects or the reset
                            // done by processCheckLicence on failure; in that case no
                            // acknowledgement row is written and ackId stays -1.
                            if (ack.getFieldByName("AckType").AsInteger != 0)
                            {
                                log.Debug(acks.Count + " records of ToAcknowledges...");
                                if (!acks.storeCollInDB(dbp))
                                {
                                    log.Error("Storing of ToAcknowledges failed.");
                                    nRetVal = 3008;
                                }
                                else
                                {
                                    // The Response-Id is now known and can be returned.
                                    ackId = this.ack.getFieldByName("idToAcknowledge").AsInteger;
                                }

                            }
                            else
                            {
                                log.Debug("No Acknowledge has to be made");
                            }
                        }
                        if (nRetVal == 0)
                        {
                            if (this.useLicUploader)
                            {
                                // Needs act to be set, since its id links the uploaded data; a
                                // nonzero return turns into the same 3008 rollback as a failed
                                // store.
                                int ret = licuploader.storeUploadedLic(dbp, false, this.act.getFieldByName("idWASActivation").AsInteger, null, false);
                                if (ret != 0)
                                {
                                    log.Warn("Storing uploaded lic data failed with error "+ret);
                                    nRetVal = 3008;
                                }
                            }
                        }
                    }

                }
                else
                {
                    log.Debug("Storing only the WASRequest...");
                }
                // The rollback discards everything stored so far in this call. The new transaction
                // lets the request row alone be committed and carry 3008.
                if (nRetVal == 3008)
                {
                    log.Debug("ROLLBACK");
                    dbp.rollback();
                    req.getFieldByName("result").AsInteger = 3008;
                    log.Debug("START TRANSACTION");
                    dbp.startTransaction();
                }
                else
                {
                    req.getFieldByName("result").AsInteger = errCode;
                }
                // The request is stored last on every path that does not throw, so its result
                // field holds the final outcome. If this store fails, the transaction is rolled
                // back and nothing from this call stays.
                if (!reqs.storeCollInDB(dbp))
                {
                    log.Error("WASRequest could not be stored.");
                    nRetVal = 3008;
                    log.Debug("ROLLBACK");
                    dbp.rollback();
                }
                else
                {
                    log.Debug("COMMIT");
                    dbp.commit();
                }
            }
            catch (Exception e)
            {
                log.Error("store to Database failed.", e);
                nRetVal = 3008;
                // An exception ends the method before the request is stored. A rollback runs only
                // when a transaction is still open.
                if (dbp.inTransactionMode)
                {
                    log.Debug("ROLLBACK");
                    dbp.rollback();
                }
            }
            return nRetVal;
        }

        /// <summary>
        /// Needs req to be set; createObjects reads the same field.
        /// </summary>
        public int getWASRequestID()
        {
            return req.getFieldByName("idWASRequest").AsInteger;
        }

        /// <summary>
        /// Adds a fresh activation to acts with Tries 1, IsLocked false, and MaxTries and
        /// CheckLicenceDays marked null. It sets the history's idxWASActivation to -1 so storeAll
        /// fills in the new id, sets Try to 1 and AckType to 1. It needs createObjects to have run
        /// and acts to exist, and it always returns true.
        /// </summary>
        public Boolean createWASActivation(string project, string module, string entrykey, int keytype)
        {
            act = new WASActivation();
            act.initObject(acts);
            acts.Add(act);
            act.getFieldByName("Projectname").AsString = project;
            act.getFieldByName("ModuleID").AsString = module;
            act.getFieldByName("Keytype").AsInteger = keytype;
            act.getFieldByName("Entrykey").AsString = entrykey;
            act.getFieldByName("IsLocked").AsBoolean = false;
            act.getFieldByName("Tries").AsInteger = 1;
            act.getFieldByName("MaxTries").AsInteger = 0;
            act.getFieldByName("MaxTries").Null = true;
            act.getFieldByName("CheckLicenceDays").AsInteger = 0;
            act.getFieldByName("CheckLicenceDays").Null = true;
            hist.getFieldByName("idxWASActivation").AsInteger = -1;
            hist.getFieldByName("Try").AsInteger = 1;
            ack.getFieldByName("AckType").AsInteger = 1;

            return true;
        }

        /// <summary>
        /// Takes the first row of acts, so a prior read must have found at least one row, or the
        /// indexer fails. It links the history to that row's id, sets AckType to 2 and always
        /// returns 0.
        /// </summary>
        public int processFoundActivation()
        {
            act = acts[0] as WASActivation;
            hist.getFieldByName("idxWASActivation").AsInteger = this.act.getFieldByName("idWASActivation").AsInteger;
            ack.getFieldByName("AckType").AsInteger = 2;
            return 0;
        }

        public int getWASActivationID()
        {
            return this.act.getFieldByName("idWASActivation").AsInteger;
        }

        /// <summary>
        /// Used by processCheckLicence and getNextValidation whenever a positive day count gives a
        /// next-check time.
        /// </summary>
        public void setHistNextCheckLicence(DateTime next)
        {
            this.hist.getFieldByName("NextCheckLicence").AsDate = next;
        }

        /// <summary>
        /// Counts one more try on the activation and records it in the history. For example Tries 3
        /// becomes 4 and the history's Try becomes 4. The history's activation link is reset to -1,
        /// so storeAll copies the activation id into it after storing. It always returns true.
        /// </summary>
        public bool enterHistoryAndIncTries(int res)
        {
            this.act.getFieldByName("Tries").AsInteger = this.act.getFieldByName("Tries").AsInteger + 1;
            this.hist.getFieldByName("idxWASActivation").AsInteger = -1;
            this.hist.getFieldByName("Try").AsInteger = this.act.getFieldByName("Tries").AsInteger;
            this.hist.getFieldByName("Result").AsInteger = res;
            this.hist.getFieldByName("Active").AsInteger = 1;

            return true;
        }

        /// <summary>
        /// Records the current Tries without incrementing it. AckType 1 or 2 becomes 7; any other
        /// value is logged and left unchanged. It always returns true.
        /// </summary>
        public bool enterHistoryWithoutTry(int res)
        {
            hist.getFieldByName("Try").AsInteger = act.getFieldByName("Tries").AsInteger;
            hist.getFieldByName("Result").AsInteger = res;
            hist.getFieldByName("Active").AsInteger = 1;
            if (this.ack.getFieldByName("AckType").AsInteger == 2)
            {
                this.ack.getFieldByName("AckType").AsInteger = 7;
            }
            else if (this.ack.getFieldByName("AckType").AsInteger == 1)
            {
                this.ack.getFieldByName("AckType").AsInteger = 7;
            }
            else
            {
                log.Error("Unexpected AckType in enterHistoryWithoutTry");
            }
            return true;
        }

        public void setHistResult(int resultval)
        {
            this.hist.getFieldByName("Result").AsInteger = resultval;
        }
        public void setHistActive(int active)
        {
            this.hist.getFieldByName("Active").AsInteger = active;
        }
        public void setAckType(int acktype)
        {
            this.ack.getFieldByName("AckType").AsInteger = acktype;
        }
        /// <summary>
        /// Handles a licence check for a Keytype 3 entry. It reuses the first matching activation
        /// (AckType 4) or adds a new one with Tries 0 (AckType 3). A locked activation returns 3018
        /// with AckType 6. Otherwise earlier active-history requests are read and filtered against
        /// this request, and a match reactivates without counting. Without a match, checkKeyOk
        /// decides. On success, keys gets the next-check value and, for a non-empty product, the
        /// generator's keys. Every nonzero result except 3018 resets AckType to 0.
        /// </summary>
        public int processCheckLicence(string project, string entrykey, string product, string regname, int usedCopyProtection,
                                        string instcode, WebProject proj, ref string keys, ref string errormessage)
        {
            int nRetVal = 0;
            try
            {
                // Prepare the Result-Code for History and Response, actual If > 0 , Response must be inserted
                this.hist.getFieldByName("Result").AsInteger = 102;
                this.hist.getFieldByName("Active").AsInteger = 0;

                // The lookup always uses Keytype 3 and the licence module rules from
                // getSQLforLicenceEntry.
                if (acts.readCollFromDB(dbp, getSQLforLicenceEntry(project, entrykey)))
                {
                    if (acts.Count > 0)
                    {
                        // When several rows match, only the first is used.
                        this.act = this.acts[0] as WASActivation;
                        ack.getFieldByName("AckType").AsInteger = 4;
                        hist.getFieldByName("idxWASActivation").AsInteger = this.act.getFieldByName("idWASActivation").AsInteger;
                    }
                    else
                    {
                        log.Debug("New Licence-WASActivation to insert...");
                        ack.getFieldByName("AckType").AsInteger = 3;
                        this.act = new WASActivation();
                        act.initObject(acts);
                        this.acts.Add(this.act);
                        this.act.getFieldByName("Projectname").AsString = project;
                        this.act.getFieldByName("ModuleID").AsString = "Licence"; //Modulename="Licence" auch für Richtextstring Keytype=1
                        this.act.getFieldByName("Keytype").AsInteger = 3; //Keytype 3 = 'Lizenz'
                        this.act.getFieldByName("Entrykey").AsString = entrykey;
                        this.act.getFieldByName("IsLocked").AsBoolean = false;
                        this.act.getFieldByName("Tries").AsInteger = 0;
                        this.act.getFieldByName("MaxTries").AsInteger = 0;
                        this.act.getFieldByName("MaxTries").Null = true;
                        this.act.getFieldByName("CheckLicenceDays").AsInteger = 0;
                        this.act.getFieldByName("CheckLicenceDays").Null = true;

                    }
                }
                else
                {
                    //Error reading from DB
                    log.Error("Error at reading from tblWASActivation");
                    nRetVal = 3009;
                    // nRetVal is set before the throw so that the catch keeps 3009 instead of
                    // replacing it with 3998.
                    throw new Exception("Error at reading from tblWASActivation");
                }
                // act is set on both branches above, so reading IsLocked is valid here.
                if (this.act.getFieldByName("IsLocked").AsBoolean)
                {
                    log.Debug("WASActivation is locked. Freeze licence...");
                    nRetVal = 3018;
                    hist.getFieldByName("Result").AsInteger = 3;
                    hist.getFieldByName("Active").AsInteger = 2;
                    this.ack.getFieldByName("AckType").AsInteger = 6;
                }
                else
                {
                    WASRequests coll = new WASRequests();
                    // Joins this activation's history rows that have Active = 1 to their requests,
                    // ordered by request id.
                    if (coll.readCollFromDB(dbp, "select a.*  from tblWASRequest a, tblHistory h " +
                                                     " where h.idxWASActivation = " + act.getFieldByName("idWASActivation").AsInteger +
                                                     " and h.idxWASRequest = a.idWASRequest " +
                                                     " and h.Active = " + 1 +
                                                     " order by a.idWASRequest"))
                    {
                        if (coll.readAllData(dbp))
                        {
                            //localhost not accepted
                            coll.filterForThisWASRequest(this.req, proj.CheckInstCodeTypes, proj.MinIdenticalInstcodes, true, proj.IgnoreLocalInstCodes);
                            // Whatever filterForThisWASRequest leaves in coll decides the path:
                            // any remaining entry takes the reactivation branch, which copies
                            // Tries into the history without incrementing it.
                            int nEntryCount = coll.Count;
                            if (nEntryCount > 0)
                            {
                                //Der Schlüssel ist bisher immer mit genau der gleichen Konstellation verwendet worden
                                //Hier finden keine WEITEREN Aktivierungen/Generierungen statt.
                                //==> Es gilt nichts mehr zu zählen, da es sowieso schon geschehen ist
                                nRetVal = 0;

                                hist.getFieldByName("Try").AsInteger = act.getFieldByName("Tries").AsInteger;
                                hist.getFieldByName("Result").AsInteger = 2; //reactivate
                                hist.getFieldByName("Active").AsInteger = 1;
                            }
                            else
                            {
                                int maxtries = 0;
                                // A MaxTries of 0 on the activation falls back to the project
                                // setting. For example MaxTries 0 with NoOfAllowedEntryOccur 5
                                // gives maxtries 5.
                                if (act.getFieldByName("MaxTries").AsInteger != 0)
                                {
                                    maxtries = act.getFieldByName("MaxTries").AsInteger;
                                }
                                else
                                {
                                    maxtries = proj.NoOfAllowedEntryOccur;
                                }


                                // checkKeyOk's result is mapped here: -1 and -3 give 3010, -2
                                // gives 3018, 1 records a reactivation without incrementing, 0
                                // increments Tries and records it, and any other value gives 3998.
                                int erg = act.checkKeyOk(maxtries);
                                switch (erg)
                                {
                                    case -1: // Maximale Zeit abgelaufen
                                        log.Info("No more tries for that key allowed");
                                        nRetVal = 3010;
                                        break;
                                    case -2:
                                        log.Info("This key is locked");
                                        nRetVal = 3018;
                                        break;
                                    case -3:
                                        log.Warn("Unknown error in CheckKeyOk");
                                        nRetVal = 3010;
                                        break;
                                    case 1:
                                        log.Debug("Infinite usage of key");
                                        hist.getFieldByName("Try").AsInteger = act.getFieldByName("Tries").AsInteger;
                                        hist.getFieldByName("Result").AsInteger = 2; //reactivate
                                        hist.getFieldByName("Active").AsInteger = 1;

                                        break;
                                    case 0: //Schlüssel noch (mindestens 1-mal) verwendbar
                                        log.Debug("Key can be used (another time)");
                                        //hier an dieser Stelle ist die eigentliche Generierung!
                                        act.getFieldByName("Tries").AsInteger = act.getFieldByName("Tries").AsInteger + 1;
                                        hist.getFieldByName("Try").AsInteger = act.getFieldByName("Tries").AsInteger;
                                        hist.getFieldByName("Result").AsInteger = 2; //reactivate
                                        hist.getFieldByName("Active").AsInteger = 1;
                                        break;
                                    default:
                                        log.Debug("Unknown returncode of checkKeyok: " + erg);
                                        nRetVal = 3998;
                                        break;
                                }
                            }
                            // lpcNoError is 0, so only the success paths above reach the date
                            // calculation and key generation.
                            if (nRetVal == lpConnConst.lpcNoError) //'0 : ok, eine Generierung für den Request darf gestartet werden
                            {
                                int ld = 0;
                                // A nonzero CheckLicenceDays on the activation overrides the
                                // project's value. For example ld = 30 stores now plus 30 days in
                                // the history and writes that time as an ISO string into keys.
                                // With ld of 0 or less, keys is just the number, such as "0", and
                                // no next-check date is set.
                                if (act.getFieldByName("CheckLicenceDays").AsInteger != 0)
                                {
                                    ld = act.getFieldByName("CheckLicenceDays").AsInteger;
                                }
                                else
                                {
                                    ld = proj.CheckLicenceDays;
                                }
                                if (ld > 0)
                                {
                                    TimeSpan toAdd = new TimeSpan(ld, 0, 0, 0);
                                    DateTime next = DateTime.Now.Add(toAdd);
                                    setHistNextCheckLicence(next);
                                    keys = SWUtil.getDateTimeToISOStr(next);
                                }
                                else
                                {
                                    keys = ld.ToString();
                                }

                                // An empty product skips the generator, so keys holds only the
                                // date or day-count part.
                                if (!product.Equals(""))
                                {
                                    log.Debug("Now do ALG for product " + product + "...");
                                    ALGWorker algworker = new ALGWorker();
                                    ALGkeys algKeys = new ALGkeys();
                                    string moreinfo = "";
                                    int result = algworker.execALG(proj.GeneratorPath, proj.GeneratorApp, proj.GeneratorConfig,
                                                                   product, regname, instcode, usedCopyProtection,
                                                                   ref algKeys, ref moreinfo);
                                    if (result == 0)
                                    {
                                        string sReturn = "";
                                        // The answer keys' return code replaces nRetVal, and their
                                        // string is appended after a semicolon. For example keys
                                        // "0" becomes "0;" followed by sReturn.
                                        nRetVal = algKeys.returnAndProtocollAnswerKeys(dbp, this, ref sReturn);
                                        keys += ";"+sReturn;
                                        log.Error("returnAndProtocollAnswerKeys returns " + Convert.ToString(nRetVal));
                                    }
                                    else
                                    {
                                        log.Error("execALG for product " + product + " failed");
                                        // The generator's nonzero code is returned as is, and its
                                        // extra text is passed back through errormessage.
                                        nRetVal = result;
                                        errormessage = moreinfo;
                                    }

                                }
                            }
                        }
                        else
                        {
                            log.Error("Error at reading InstCode date for Activations");
                            nRetVal = 3009;
                        }
                    }
                    else
                    {
                        //Error reading from DB
                        log.Error("Error at reading from tblWASRequest");
                        nRetVal = 3009; //record not found
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("processCheckLicence failed.", e);
                // A code set before the exception is kept; only an unset result becomes 3998.
                if (nRetVal == 0)
                {
                    nRetVal = 3998;
                }
            }
            // A locked activation (3018) keeps AckType 6 so its acknowledgement is still stored.
            // Every other failure stores none.
            if ((nRetVal != 0) && (nRetVal != 3018))
            {
                ack.getFieldByName("AckType").AsInteger = 0;
            }
            return nRetVal;
        }
        /// <summary>
        /// Deactivates one use of an activation matched by project, module, entrykey and keytype. A
        /// found row sets AckType 5, links ack and history, and clears onlyStoreRequest. Not found
        /// (3015) and read errors (3009) set onlyStoreRequest so storeAll writes only the request.
        /// Active history requests that match this request let Tries drop by one, call
        /// deactivateHistories and store acts at once, and set the history Result to 4. No match
        /// returns 3030.
        /// </summary>
        public int processDeactivate(string project, string module, string entrykey, int keytype, WebProject proj)
        {
            int nRetVal = 0;
            // Prepare the Result-Code for History and Response, actual If > 0 , Response must be inserted
            this.setHistResult(104);
            this.setHistActive(0);
            //Muss überhaupt ein Response erzeugt werden, sagt instcodecheck (entweder 1 oder 2 oder 3)----------
            if (acts.readCollFromDB(dbp, getSQLforActivation(project, module, entrykey, keytype)))
            {
                if (acts.Count > 0)
                {
                    this.act = this.acts[0] as WASActivation;

                    this.ack.getFieldByName("AckType").AsInteger = 5;

                    ack.getFieldByName("idxWASActivation").AsInteger = this.act.getFieldByName("idWASActivation").AsInteger;
                    this.hist.getFieldByName("idxWASActivation").AsInteger = this.act.getFieldByName("idWASActivation").AsInteger;
                    this.onlyStoreRequest = false;
                }
                else
                {
                    log.Debug("Licence entrykey to deactivate not found.");
                    nRetVal = 3015;
                    this.onlyStoreRequest = true;
                }
            }
            else
            {
                //Error reading from DB
                log.Error("Error at reading from tblWASActivation");
                nRetVal = 3009;
                this.onlyStoreRequest = true;
            }
            //--------------------------
            if (nRetVal == 0)
            {
                WASRequests coll = new WASRequests();
                // Unlike the query in processCheckLicence, this one also returns h.idHistory with
                // each request row.
                if (coll.readCollFromDB(dbp, "select a.*, h.idHistory" +
                                                    "  from tblWASRequest a, tblHistory h " +
                                                    " where h.idxWASActivation = " + this.act.getFieldByName("idWASActivation").AsInteger +
                                                    " and h.idxWASRequest = a.idWASRequest " +
                                                    " and h.active = " + 1 +
                                                    " order by a.idWASRequest"))
                {
                    if (coll.readAllData(dbp))
                    {
                        //localhost not accepted
                        coll.filterForThisWASRequest(this.req, proj.CheckInstCodeTypes, proj.MinIdenticalInstcodes, true, proj.IgnoreLocalInstCodes);

                        if (coll.Count > 0)
                        {
                            // (local)host is known, request is accepted
                            // Now check the count and deactivate
                            if (act.getFieldByName("Tries").AsInteger > 0)
                            {
                                this.act.getFieldByName("Tries").AsInteger = act.getFieldByName("Tries").AsInteger - 1;
                            }
                            // ack is passed in, and a nonzero return skips the activation store
                            // and the Result 4 update.
                            nRetVal = coll.deactivateHistories(dbp, ack);
                            if (nRetVal == 0)
                            {
                                // The activation update is written here directly; storeAll stores
                                // acts again later unless onlyStoreRequest is set.
                                if (!acts.storeCollInDB(dbp))
                                {
                                    //UPDATE Failed
                                    nRetVal = 3009;
                                }
                                else
                                {
                                    hist.getFieldByName("Result").AsInteger = 4;
                                }

                            }

                        }
                        else
                        {
                            // Keep the Insert-Activity for an protocoll-only and response as usual
                            log.Warn("A Deactivation from that machine is not possible anymore");
                            nRetVal = 3030;
                        }
                    }
                    else
                    {
                        log.Error("Error at reading InstCode date for Activations");
                        nRetVal = 3009;
                    }
                }
                else
                {
                    log.Error("Error at reading from tblInstcode/tblHistory");
                    nRetVal = 3009; //record not found
                }
            }
            return nRetVal;
        }
        /// <summary>
        /// Builds the lookup for Keytype 3 entries whatever module the caller uses. It matches
        /// ModuleID 'Licence', '' or null. An empty entrykey matches Entrykey null or ''.
        /// </summary>
        private string getSQLforLicenceEntry(string project, string entrykey)
        {
            string s = "select * from tblWASActivation " +
            " where Projectname = '" + escapeSql(project) + "' " +
            " and ((ModuleID = 'Licence') " +
            " or (ModuleID = '') or (ModuleID is null)) ";
            if (entrykey.Equals(""))
            {
                s += " and ((Entrykey is null) or (Entrykey = '')) ";
            }
            else
            {
                s += " and Entrykey = '" + escapeSql(entrykey) + "' ";
            }
            s += " and Keytype = " + 3; //Keytype 3 = 'Lizenz'
            return s;
        }
        /// <summary>
        /// Builds the lookup for Keytype 2 entries and filters on the Module column by exact value.
        /// An empty entrykey matches Entrykey null or ''.
        /// </summary>
        private string getSQLforModuleEntry(string project, string module, string entrykey)
        {
            string s;
            s = "select * from tblWASActivation " +
            " where Projectname = '" + escapeSql(project) + "' " +
            " and Module = '" + escapeSql(module) + "' ";
            if (entrykey.Equals(""))
            {
                s += " and ((Entrykey is null) or (Entrykey = '')) ";
            }
            else
            {
                s += " and Entrykey = '" + escapeSql(entrykey) + "' ";
            }
            s += " and Keytype = " + 2; //Keytype 2 = 'Module'
            return s;
        }
        /// <summary>
        /// Gives back one try if Tries is positive. When act.State is 1, it sets both act and hist
        /// State to 4. The history then records the current Tries, with Result from cmd (1 and 2
        /// give 101, 4 gives 102, 5 gives 104; other values are logged and leave Result unchanged),
        /// and Active 2. It always returns true.
        /// </summary>
        public bool invalidateTry(int cmd)
        {
            if (this.act.getFieldByName("Tries").AsInteger > 0)
            {
                this.act.getFieldByName("Tries").AsInteger = this.act.getFieldByName("Tries").AsInteger - 1;
                if (this.act.State == 1)
                {
                    this.act.State = 4;
                    this.hist.State = 4;
                }
            }

            if (hist != null)
            {
                hist.getFieldByName("Try").AsInteger = act.getFieldByName("Tries").AsInteger;
                switch (cmd)
                {
                    case 1:
                        hist.getFieldByName("Result").AsInteger = 101;
                        break;
                    case 2:
                        hist.getFieldByName("Result").AsInteger = 101;
                        break;
                    case 4:
                        hist.getFieldByName("Result").AsInteger = 102;
                        break;
                    case 5:
                        hist.getFieldByName("Result").AsInteger = 104;
                        break;
                    default:
                        log.Error("Unknown commandtype " + cmd);
                        break;
                }
                hist.getFieldByName("Active").AsInteger = 2;
            }
            return true;
        }

        /// <summary>
        /// Adds an unacknowledged answer linked to the current request id. It is stored only when
        /// storeAll runs with errCode 0 and all earlier stores succeeded.
        /// </summary>
        public void addUnacknowledgedAnswerKey(string theKey, int theKeyType)
        {
            Answer ans = new Answer();
            ans.initObject(this.answs);
            answs.Add(ans);
            ans.getFieldByName("idxWASRequest").AsInteger = this.getWASRequestID();
            ans.getFieldByName("Sentkey").AsString = theKey;
            ans.getFieldByName("Keytype").AsInteger = theKeyType; //doesn't depend on old Entrykeytype
            ans.getFieldByName("IsAcknowledged").AsBoolean = false;

        }

        /// <summary>
        /// Follows the same day rule as processCheckLicence, but the fallback comes from the
        /// project's per-module setting. For example ld = 0 returns "0" and leaves the history's
        /// next-check date unchanged.
        /// </summary>
        public string getNextValidation(WebProject proj, string module)
        {
            string sReturn = "";
            //get days to allow next request (CheckModuleDays) ------
            int ld = 0;
            if (act.getFieldByName("CheckLicenceDays").AsInteger != 0)
            {
                ld = act.getFieldByName("CheckLicenceDays").AsInteger;
            }
            else
            {
                ld = proj.getCheckModuleDays(module);
            }

            if (ld > 0)
            {
                TimeSpan toAdd = new TimeSpan(ld, 0, 0, 0);
                DateTime next = DateTime.Now.Add(toAdd);
                setHistNextCheckLicence(next);
                sReturn = SWUtil.getDateTimeToISOStr(next);
            }
            else
            {
                sReturn = ld.ToString();
            }
            return sReturn;
        }

        public string getEndValidation(WebProject proj, string module)
        {
            string sReturn = "";

            return sReturn;
        }

        /// <summary>
        /// Mode 0 returns an empty string with no database access. Otherwise it reads the value
        /// sets linked to the current activation: all of them, newest first by created, when
        /// lvsname is empty, or those with that LVSName. Only the first row is used. Its code must
        /// pass checkForDownload, and its full data must load. The transport data for the mode is
        /// then passed through encode64 and encryptBase64 with the constant key. Every failure is
        /// logged and returns an empty string.
        /// </summary>
        public string getLicData(int mode, string lvsname, string code)
        {
            string strRet = "";
            if (mode == 0)
            {
                log.Debug("Downlod no data");
            }
            else
            {
                string sql;
                if (lvsname.Equals(""))
                {
                    sql = "select v.* " +
                                "from " +
                                "tblLVSActivation a inner join " +
                                "tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet " +
                                "where a.idxWASActivation = " + act.getFieldByName("idWASActivation").AsInteger +
                                " order by v.created DESC";
                }
                else
                {
                    sql = "select v.* " +
                                "from " +
                                "tblLVSActivation a inner join " +
                                "tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet " +
                                "where a.idxWASActivation = " + act.getFieldByName("idWASActivation").AsInteger +
                                " and v.LVSName = '" + escapeSql(lvsname) + "'";
                }
                LicValueSets lvsColl = new LicValueSets();
                if (lvsColl.readCollFromDB(dbp, sql))
                {
                    if (lvsColl.Count > 0)
                    {
                        LicUploader lu = new LicUploader();
                        LicValueSet lvs = (LicValueSet)lvsColl[0];
                        if (lu.checkForDownload(code, lvs.getFieldByName("code").AsString))
                        {
                            if (lvs.readAllData(dbp))
                            {
                                strRet = lvs.getTransportData(mode);
                                // Strings are base64 encoded afterwards. Prevents from conflict with xml's base64 encoding
                                strRet = PelteLin.NET.PelteLin64.encode64(strRet);
                                strRet = PelteLin64.encryptBase64(strRet, LPWebConstants.ENCODEKEY_TRANSPORTSTRING_DOWN);
                            }
                            else
                            {
                                log.Error("Error reading data for LicValueSet");
                            }
                        }
                        else
                        {
                            log.Error("Security code for the LVS does not match");
                        }
                    }
                    else
                    {
                        log.Debug("No LicValueSets for this Activation found");
                    }
                }
                else
                {
                    log.Error("Error reading LicValueSets for download");
                }
            }
            return strRet;
        }
        #endregion
    }

    /// <summary>
    /// Holds status codes as public static ints rather than constants, so other code could reassign
    /// them; DataWorker reads only lpcNoError.
    /// </summary>
    public class lpConnConst
    {
        public static int lpcNoError = 0;
        public static int lpcNoProducts = 1;
        public static int lpcLoadConfigFailed = 2;
        public static int lpcNoModules = 3;
        public static int lpcLoadModFailed = 4;
        public static int lpcProductData = 5;
        public static int lpcModuleData = 6;
        public static int lpcLoadOrderFailed = 7;
        public static int lpcOrderData = 8;
        public static int lpcProcessOrderFailed = 9;
        public static int lpcWriteFailed = 10;
        public static int lpcLicenceTrouble = 11;
        public static int lpcWrongArguments = 12;
        public static int lpcWrongLicenceRelease = 13;



        public static string GetErrorStr(int iCode)
        {
            String ret = "";

            return ret;
        }
    }
}
