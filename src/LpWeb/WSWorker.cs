/*
 * Serves the licence web calls. Each public method resolves the project, checks the ticket
 * (ALGCall checks the caller's IP instead) and opens its own database connection. A DataWorker
 * then records the request, the outcome is decided, and finishCall stores the rows and fills the
 * LPAdvResult. Activations and module checks look up the activation for project, module and entry
 * key. They either count tries or recognise the same machine through matching installation codes,
 * and they get keys from the key generator through ALGWorker. Acknowledge later confirms or undoes
 * an answer through its tblToAcknowledge row. The only state shared between calls is the project
 * set and its load result, which Refresh replaces as a whole.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using PelteLin.NET;
using LPWASInterface;

namespace LpWeb
{
	/// <summary>
	/// Does the work of the web service LpWs and of the pages that activate keys. One instance
	/// serves all requests at once: every call opens its own SJDBProperty and DataWorker.
	/// </summary>
	public class WSWorker
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		// the key tickets are made with (SWUtil.getTicket)
		private const string TICKETKEY = LPWebConstants.sCallTicketKey1 + LPWebConstants.sTicketKey2 + LPWebConstants.sCallTicketKey3;

		/// <summary>
		/// Refresh replaces this reference instead of changing the set in place. Methods that read
		/// it more than once first copy it to a local, so one call never mixes two configurations.
		/// volatile makes the new reference visible to every thread.
		/// </summary>
		private volatile WebProjects projects = new WebProjects();
		/// <summary>
		/// This holds the result of the last Refresh. loadResult reports it when no project can be
		/// used, and TestConfiguration and Version show it.
		/// </summary>
		private int iLoadResult = LPWebConstants.lpwNoProjects;

		public WSWorker()
		{
			// Refresh catches its own exceptions, so a broken configuration does not stop
			// construction; it leaves its result in iLoadResult instead.
			Refresh();
		}

		#region web methods

		public LPAdvResult ActivateModule(LPRequest request, string ip)
		{
			LPAdvResult result = new LPAdvResult();
			WebProject proj = null;
			SJDBProperty dbp = null;
			int rc = prepareCall(request.Projectname, request.Ticket, ref proj, ref dbp);
			if (rc == 0)
			{
				DataWorker dw = new DataWorker(dbp);
				// If the request cannot be recorded or the worker's objects cannot be created,
				// finishCall is never reached and only lpwDatabaseError is returned.
				if (!dw.protocolRequest(ip, request) || !dw.createObjects())
				{
					rc = LPWebConstants.lpwDatabaseError;
				}
				else
				{
					string keys = "";
					// Every request type other than REQ_CHECKKEY is handled as a module
					// activation. activate uses this value directly as the activation key type.
					int requesttype = (request.Requesttype == LPWebConstants.REQ_CHECKKEY) ? LPWebConstants.REQ_CHECKKEY : LPWebConstants.REQ_ACTIVATEMODULE;
					rc = activate(dw, dbp, proj, requesttype, request.Projectname, request.Modulename, request.EntryKey,
					              request.InstCodes, request.Customername, ref keys);
					finishCall(dw, rc, keys, proj, result);
					// finishCall may replace rc with a storage error, so rc is taken back from the
					// result before the final assignment writes it again.
					rc = result.Returncode;
				}
			}
			result.Returncode = rc;
			return result;
		}

		public LPAdvResult AdvActivateModule(LPAdvRequest request, string ip)
		{
			LPAdvResult result = new LPAdvResult();
			// Uploads and downloads branch off before prepareCall because prepareLicCall runs
			// prepareCall itself and also looks up the activation.
			if (request.Requesttype == LPWebConstants.REQ_UPLOADLIC)
			{
				result.Returncode = UploadLic(request, ip);
				return result;
			}
			if (request.Requesttype == LPWebConstants.REQ_DOWNLOADLIC)
			{
				return DownloadLic(request, ip);
			}

			WebProject proj = null;
			SJDBProperty dbp = null;
			int rc = prepareCall(request.Projectname, request.Ticket, ref proj, ref dbp);
			if (rc != 0)
			{
				result.Returncode = rc;
				return result;
			}
			DataWorker dw = new DataWorker(dbp);
			if (!dw.protocolAdvRequest(ip, request) || !dw.createObjects())
			{
				result.Returncode = LPWebConstants.lpwDatabaseError;
				return result;
			}

			string keys = "";
			int usedCopyProtection = 0;
			string instcode = "";
			switch (request.Requesttype)
			{
				case LPWebConstants.REQ_CHECKKEY:
				case LPWebConstants.REQ_ACTIVATEMODULE:
					rc = activate(dw, dbp, proj, request.Requesttype, request.Projectname, request.Modulename, request.EntryKey,
					              request.InstCodes, request.Customername, ref keys);
					break;
				case LPWebConstants.REQ_CHECKLICENCE:
					string errormessage = "";
					// The licence check passes on only the first installation code whose type the
					// project uses, together with that type's number.
					getCopyProtection(proj, request.InstCodes, ref usedCopyProtection, ref instcode);
					rc = dw.processCheckLicence(request.Projectname, request.EntryKey, request.Modulename, request.Customername,
					                            usedCopyProtection, instcode, proj, ref keys, ref errormessage);
					break;
				case LPWebConstants.REQ_CHECKMODULE:
					rc = checkModule(dw, dbp, proj, request.Projectname, request.Modulename, request.EntryKey, ref keys);
					break;
				case LPWebConstants.REQ_DEACTIVATELICENCE:
					// The two deactivations differ only in the module (empty for a licence) and in
					// the activation key type they look up.
					rc = dw.processDeactivate(request.Projectname, "", request.EntryKey, LPWebConstants.ACTIVATIONKEYTYPE_CHECKLICENCE, proj);
					break;
				case LPWebConstants.REQ_DEACTIVATEMODULE:
					rc = dw.processDeactivate(request.Projectname, request.Modulename, request.EntryKey, LPWebConstants.ACTIVATIONKEYTYPE_ACTIVATEMODULE, proj);
					break;
				default:
					log.Warn("Unknown requesttype " + request.Requesttype);
					// An unknown type still goes through finishCall, with onlyStoreRequest set,
					// and ends with lpwUnknownRequesttype.
					dw.onlyStoreRequest = true;
					rc = LPWebConstants.lpwUnknownRequesttype;
					break;
			}
			finishCall(dw, rc, keys, proj, result);
			// Only key checks, module activations and module checks may pass on the project's
			// NewWebActivationForModule. Every other type reports WEBACTIVATION_DO_NOT_CHANGE,
			// even on success.
			if (request.Requesttype != LPWebConstants.REQ_CHECKKEY && request.Requesttype != LPWebConstants.REQ_ACTIVATEMODULE
				&& request.Requesttype != LPWebConstants.REQ_CHECKMODULE)
			{
				result.NewWebActivationState = LPWebConstants.WEBACTIVATION_DO_NOT_CHANGE;
			}
			return result;
		}

		public int UploadLic(LPAdvRequest request, string ip)
		{
			WebProject proj = null;
			SJDBProperty dbp = null;
			DataWorker dw = null;
			int rc = prepareLicCall(request, ip, ref proj, ref dbp, ref dw);
			// prepareLicCall leaves dw null when prepareCall failed or the request could not be
			// recorded, so there is nothing to store. If dw exists but rc is not 0, for example
			// because the key does not exist, finishCall still records the request.
			if (dw == null)
			{
				return rc;
			}
			if (rc == 0)
			{
				dw.setAckType(LPWebConstants.ACK_NONE);
				rc = dw.licuploader.buildObjectsFromTransportstring(dbp, request.LVSName, request.LicData, dw.getWASActivationID(),
				                                                   LPWebConstants.LVSSOURCE_UPLOAD, request.SecurityCode, proj.MultipleLVS,
				                                                   proj.LvsDefaultName, proj.LvsOverwriteServerChanges);
				// useLicUploader is set only when building the objects from LicData returned 0.
				dw.useLicUploader = (rc == 0);
			}
			LPAdvResult result = new LPAdvResult();
			finishCall(dw, rc, "", proj, result);
			// The code comes from finishCall, so a failure to store replaces a successful build.
			return result.Returncode;
		}

		public LPAdvResult DownloadLic(LPAdvRequest request, string ip)
		{
			LPAdvResult result = new LPAdvResult();
			WebProject proj = null;
			SJDBProperty dbp = null;
			DataWorker dw = null;
			int rc = prepareLicCall(request, ip, ref proj, ref dbp, ref dw);
			if (dw == null)
			{
				result.Returncode = rc;
				return result;
			}
			string lic = "";
			if (rc == 0)
			{
				dw.setAckType(LPWebConstants.ACK_NONE);
				// The boolean argument is true for every DownloadMode except DOWNLOAD_CHANGEDDATA.
				rc = dw.licuploader.downloadLic(dbp, request.LVSName, dw.getWASActivationID(), LPWebConstants.LVSSOURCE_UPLOAD,
				                                request.DownloadMode != LPWebConstants.DOWNLOAD_CHANGEDDATA, request.SecurityCode, ref lic, proj.MultipleLVS);
			}
			finishCall(dw, rc, "", proj, result);
			result.NewWebActivationState = LPWebConstants.WEBACTIVATION_DO_NOT_CHANGE;
			// LicData is returned only when the whole call returned 0, storing included. Otherwise
			// lic is dropped.
			if (result.Returncode == 0)
			{
				result.LicData = lic;
			}
			return result;
		}

		public int Acknowledge(string ip, string ticket, int ackID, bool ok)
		{
			int rc = 0;
			try
			{
				SJDBProperty dbp = openDB();
				if (dbp == null)
				{
					return LPWebConstants.lpwDatabaseError;
				}
				// Each early return in this try leaves the tblToAcknowledge row in place; only a
				// run through to the end deletes it.
				ToAcknowledges acks = new ToAcknowledges();
				if (!readCollFromDB(dbp, acks, "select * from tblToAcknowledge where idToAcknowledge = @id", new SqlParameter("@id", ackID)))
				{
					return LPWebConstants.lpwDatabaseError;
				}
				if (acks.Count == 0)
				{
					log.Info("Acknowledge " + ackID + " not found.");
					// An unknown ackID is reported like an unknown key.
					return LPWebConstants.lpwKeyDoesNotExist;
				}
				ToAcknowledge ack = (ToAcknowledge)acks[0];
				int idWASRequest = ack.getFieldByName("idxWASRequest").AsInteger;
				int idWASActivation = ack.getFieldByName("idxWASActivation").AsInteger;
				int idHistory = ack.getFieldByName("idxHistory").AsInteger;

				WASRequests reqs = new WASRequests();
				if (!readCollFromDB(dbp, reqs, "select * from tblWASRequest where idWASRequest = @id", new SqlParameter("@id", idWASRequest)))
				{
					return LPWebConstants.lpwDatabaseError;
				}
				// The project comes from the acknowledged request's Projectname. When that request
				// is missing, proj is null and the call ends, which guarantees reqs[0] exists
				// further down.
				WebProject proj = (reqs.Count > 0) ? projects.getProject(((WASRequest)reqs[0]).getFieldByName("Projectname").AsString) : null;
				if (proj == null)
				{
					return LPWebConstants.lpwUnknownProject;
				}
				// The ticket is checked against the project of the acknowledged request, not
				// against a project named by the caller.
				if (!isTicketAccepted(ticket, proj))
				{
					return LPWebConstants.lpwSecurityError;
				}

				if (ok)
				{
					// A positive acknowledgement only marks all answers of the request as
					// acknowledged. Activation and history stay as they are.
					execSQL(dbp, "update tblAnswer set IsAcknowledged = 1 where idxWASRequest = @id", new SqlParameter("@id", idWASRequest));
				}
				else
				{
					switch (ack.getFieldByName("AckType").AsInteger)
					{
						case LPWebConstants.ACK_STANDARD_NEW:
						case LPWebConstants.ACK_STANDARD:
						case LPWebConstants.ACK_CHECKLIC_NEW:
						case LPWebConstants.ACK_CHECKLIC:
							WASActivations acts = new WASActivations();
							if (!readCollFromDB(dbp, acts, "select * from tblWASActivation where idWASActivation = @id", new SqlParameter("@id", idWASActivation)))
							{
								return LPWebConstants.lpwDatabaseError;
							}
							if (acts.Count > 0)
							{
								WASActivation act = (WASActivation)acts[0];
								// The activation gets the acknowledged request as idxWASRequest
								// before removeTry runs. The Tries value that removeTry leaves is
								// then written by a separate update.
								act.getFieldByName("idxWASRequest").AsInteger = idWASRequest;
								if (!act.removeTry(dbp))
								{
									return LPWebConstants.lpwDatabaseError;
								}
								execSQL(dbp, "update tblWASActivation set Tries = @tries where idWASActivation = @id",
								        new SqlParameter("@tries", act.getFieldByName("Tries").AsInteger), new SqlParameter("@id", idWASActivation));
							}
							break;
						case LPWebConstants.ACK_DEACTIVATELIC:
							// the histories of this machine that the deactivation switched off become active again
							WASRequests coll = new WASRequests();
							// The acknowledged request needs its installation codes for the
							// comparison. coll holds the requests whose histories on this
							// activation are inactive, leaving out the acknowledged history
							// itself, and it also needs codes for each of its requests.
							if (!reqs.readAllData(dbp)
							    || !readCollFromDB(dbp, coll, "select a.*, h.idHistory from tblWASRequest a, tblHistory h where h.idxWASActivation = @act"
							                       + " and h.idxWASRequest = a.idWASRequest and h.Active = @active and h.idHistory <> @hist",
							                       new SqlParameter("@act", idWASActivation), new SqlParameter("@active", LPWebConstants.HIST_ACTIVE_NO),
							                       new SqlParameter("@hist", idHistory))
							    || !coll.readAllData(dbp))
							{
								return LPWebConstants.lpwDatabaseError;
							}
							// Only requests from the acknowledged request's machine remain in
							// coll, and their histories are set active again below.
							coll.filterForThisWASRequest((WASRequest)reqs[0], proj.CheckInstCodeTypes, proj.MinIdenticalInstcodes, true, proj.IgnoreLocalInstCodes);
							foreach (WASRequest r in coll)
							{
								execSQL(dbp, "update tblHistory set Active = @active where idHistory = @id",
								        new SqlParameter("@active", LPWebConstants.HIST_ACTIVE_YES), new SqlParameter("@id", r.getFieldByName("idHistory").AsInteger));
							}
							// Then Tries rises by one and the acknowledged request's own history
							// is set inactive.
							execSQL(dbp, "update tblWASActivation set Tries = Tries + 1 where idWASActivation = @id", new SqlParameter("@id", idWASActivation));
							execSQL(dbp, "update tblHistory set Active = @active where idHistory = @id",
							        new SqlParameter("@active", LPWebConstants.HIST_ACTIVE_NO), new SqlParameter("@id", idHistory));
							break;
						default:
							// Any other AckType only sets the acknowledged history inactive.
							execSQL(dbp, "update tblHistory set Active = @active where idHistory = @id",
							        new SqlParameter("@active", LPWebConstants.HIST_ACTIVE_NO), new SqlParameter("@id", idHistory));
							break;
					}
				}
				execSQL(dbp, "delete from tblToAcknowledge where idToAcknowledge = @id", new SqlParameter("@id", ackID));
			}
			catch (Exception e)
			{
				log.Error("Acknowledge failed.", e);
				// Exceptions from any step, the updates by execSQL included, become
				// lpwDatabaseError. Updates that ran before the failure remain in the database.
				rc = LPWebConstants.lpwDatabaseError;
			}
			return rc;
		}

		/// <summary>
		/// reads the language file and the project configuration again
		/// </summary>
		public int Refresh()
		{
			int rc = LPWebConstants.lpwLoadConfigFailed;
			try
			{
				// A failure to read the language file is only logged; the projects are still
				// loaded.
				LPWASLanguageCollection.ReadLanguageFile();
			}
			catch (Exception e)
			{
				log.Error("Reading the language file failed.", e);
			}
			try
			{
				WebProjects newProjects = new WebProjects();
				rc = newProjects.readFromXML(SWUtil.getAppConfig("LicProtectorWSConfig", "licprotectorws.config", true));
				// A load that returns 0 but yields no projects is reported as lpwNoProjects.
				if (rc == 0 && newProjects.Count == 0)
				{
					rc = LPWebConstants.lpwNoProjects;
				}
				// The new set replaces the old one even when rc is not 0. Only an exception keeps
				// the previous set in use.
				iLoadResult = rc;
				projects = newProjects;
				log.Debug(newProjects.Count + " projects loaded, result " + rc);
			}
			catch (Exception e)
			{
				log.Error("Loading the project configuration failed.", e);
				// After an exception the old set stays, and iLoadResult gets the rc reached so
				// far, lpwLoadConfigFailed if readFromXML threw.
				iLoadResult = rc;
			}
			return rc;
		}

		public string TestConfiguration(string project, string moduleID)
		{
			string s = "";
			try
			{
				WebProjects prjs = projects;
				s += "Configuration loaded with result " + iLoadResult + ", " + prjs.Count + " project(s).\n";
				bool found = false;
				for (int i = 0; i < prjs.Count; i++)
				{
					WebProject proj = (WebProject)prjs[i];
					// A null or empty project tests every loaded project.
					if (project != null && project != "" && proj.ProjectID != project)
					{
						continue;
					}
					found = true;
					bool ok = true;
					bool warn = false;
					s += proj.testConfiguration(ref ok, ref warn) + "\n";
					// The generator application and its configuration are both looked for under
					// fitPath(GeneratorPath). Lines starting with ">>>" mark problems.
					if (!File.Exists(SWUtil.fitPath(proj.GeneratorPath) + proj.GeneratorApp))
					{
						s += ">>> Key generator '" + SWUtil.fitPath(proj.GeneratorPath) + proj.GeneratorApp + "' not found.\n";
					}
					if (!File.Exists(SWUtil.fitPath(proj.GeneratorPath) + proj.GeneratorConfig))
					{
						s += ">>> Key generator configuration '" + SWUtil.fitPath(proj.GeneratorPath) + proj.GeneratorConfig + "' not found.\n";
					}
					if (moduleID != null && moduleID != "")
					{
						// The module check applies to each tested project, so with no project
						// given every project is searched for the module.
						clModule mod = proj.Modules.findModule(moduleID);
						if (mod == null)
						{
							s += ">>> Module '" + moduleID + "' not found.\n";
						}
						else if (!mod.IsConfiguredForALG)
						{
							s += ">>> Module '" + moduleID + "' is not configured for the key generator.\n";
						}
						else
						{
							s += "Module '" + moduleID + "' ok.\n";
						}
					}
				}
				// found also stays false when no project is loaded at all.
				if (!found)
				{
					s += ">>> Project '" + project + "' not found.\n";
				}
				// Each test opens a new connection through openDB.
				s += (openDB() != null) ? "Database ok.\n" : ">>> Database not reachable.\n";
			}
			catch (Exception e)
			{
				log.Error("TestConfiguration failed.", e);
				s += ">>> Test failed: " + e.Message;
			}
			return s;
		}

		public string Version(bool fullInfo)
		{
			// If reading the version throws, "unknown" is returned. If only the configuration part
			// throws, the version alone is returned.
			string s = "unknown";
			try
			{
				s = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				if (fullInfo)
				{
					s += "; configuration " + SWUtil.getAppConfig("LicProtectorWSConfig", "licprotectorws.config", true)
					     + " loaded with result " + iLoadResult + ", " + projects.Count + " project(s)";
				}
			}
			catch (Exception e)
			{
				log.Error("Version failed.", e);
			}
			return s;
		}

		public int SendCustomerinfo(LPCustomerinfo cust)
		{
			WebProject proj = null;
			SJDBProperty dbp = null;
			int rc = prepareCall(cust.Projectname, cust.Ticket, ref proj, ref dbp);
			if (rc != 0)
			{
				return rc;
			}
			WASActivations acts = new WASActivations();
			// Activations are matched by project and entry key only, so licence and module
			// activations of the same key are all linked.
			if (!readCollFromDB(dbp, acts, "select * from tblWASActivation where Projectname = @project and Entrykey = @entry",
			                    new SqlParameter("@project", cust.Projectname), new SqlParameter("@entry", cust.EntryKey)))
			{
				return LPWebConstants.lpwDatabaseError;
			}
			if (acts.Count == 0)
			{
				return LPWebConstants.lpwKeyDoesNotExist;
			}
			try
			{
				// The link check, the customer row and its links are in one transaction, so a
				// failure rolls all of them back.
				dbp.startTransaction();
				bool linked = false;
				foreach (WASActivation act in acts)
				{
					SJQuery q = dbp.SJQuery;
					q.SQL = "select count(*) from tblCustomerInfoWASActivation where idxWASActivation = @id";
					q.Statement.Parameters.AddWithValue("@id", act.getFieldByName("idWASActivation").AsInteger);
					q.open();
					// Once a link is found, the later queries still run, but their result is no
					// longer read.
					linked = linked || (q.ResultSet.Read() && Convert.ToInt32(q.ResultSet[0]) > 0);
					q.close();
					q.setFree();
				}
				// With CIMAPPING_KEEPFIRST and an existing link, nothing is stored and the empty
				// transaction is committed with rc 0. Every other case stores one new
				// CustomerInfo.
				if (!(linked && proj.CustomerInfoMapping == LPWebConstants.CIMAPPING_KEEPFIRST))
				{
					CustomerInfos cis = new CustomerInfos();
					CustomerInfo ci = new CustomerInfo();
					ci.initObject(cis);
					cis.Add(ci);
					ci.getFieldByName("CompanyName").AsString = cust.CompanyName;
					ci.getFieldByName("Salutation").AsString = cust.Salutation;
					ci.getFieldByName("AcademicTitle").AsString = cust.AcademicTitle;
					ci.getFieldByName("JobTitle").AsString = cust.JobTitle;
					ci.getFieldByName("FirstName").AsString = cust.FirstName;
					ci.getFieldByName("LastName").AsString = cust.LastName;
					ci.getFieldByName("StreetAddress1").AsString = cust.StreetAddress1;
					ci.getFieldByName("StreetAddress2").AsString = cust.StreetAddress2;
					ci.getFieldByName("ZIP").AsString = cust.ZIP;
					ci.getFieldByName("City").AsString = cust.City;
					ci.getFieldByName("State").AsString = cust.State;
					ci.getFieldByName("Country").AsString = cust.Country;
					ci.getFieldByName("Phone1").AsString = cust.Phone1;
					ci.getFieldByName("Phone2").AsString = cust.Phone2;
					ci.getFieldByName("eMail").AsString = cust.EMail;
					ci.getFieldByName("Language").AsString = cust.Language;
					ci.getFieldByName("WebAddress").AsString = cust.WebAddress;
					ci.getFieldByName("Projectname").AsString = cust.Projectname;
					ci.getFieldByName("EntryKey").AsString = cust.EntryKey;
					ci.getFieldByName("Newsletter1").AsBoolean = cust.Newsletter1;
					ci.getFieldByName("Newsletter2").AsBoolean = cust.Newsletter2;
					ci.getFieldByName("Newsletter3").AsBoolean = cust.Newsletter3;
					ci.getFieldByName("Newsletter4").AsBoolean = cust.Newsletter4;
					ci.getFieldByName("Customer1").AsString = cust.Customer1;
					ci.getFieldByName("Customer2").AsString = cust.Customer2;
					if (!cis.storeCollInDB(dbp))
					{
						throw new Exception("Storing the customer failed.");
					}
					// The one customer row is linked to every found activation. With
					// CIMAPPING_ONLYLAST each activation's older links are deleted first; other
					// mappings keep them.
					foreach (WASActivation act in acts)
					{
						if (proj.CustomerInfoMapping == LPWebConstants.CIMAPPING_ONLYLAST)
						{
							execSQL(dbp, "delete from tblCustomerInfoWASActivation where idxWASActivation = @act",
							        new SqlParameter("@act", act.getFieldByName("idWASActivation").AsInteger));
						}
						// The link takes idCustomerInfo as it stands after storeCollInDB.
						execSQL(dbp, "insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (@ci, @act)",
						        new SqlParameter("@ci", ci.getFieldByName("idCustomerInfo").AsInteger),
						        new SqlParameter("@act", act.getFieldByName("idWASActivation").AsInteger));
					}
				}
				dbp.commit();
			}
			catch (Exception e)
			{
				log.Error("SendCustomerinfo failed.", e);
				// rollback runs only if the transaction is still open. The call returns
				// lpwStoreError for any failure in the block.
				if (dbp.inTransactionMode)
				{
					dbp.rollback();
				}
				rc = LPWebConstants.lpwStoreError;
			}
			return rc;
		}

		public ALGCallResult ALGCall(string ip, string projectname, string order, string config)
		{
			ALGCallResult result = new ALGCallResult();
			// The local copy keeps the project and the count check on one set even if Refresh runs
			// meanwhile.
			WebProjects prjs = projects;
			WebProject proj = prjs.getProject(projectname);
			if (proj == null)
			{
				// When no project is loaded, the load result explains why; otherwise the name is
				// unknown.
				result.Returncode = (prjs.Count == 0) ? loadResult() : LPWebConstants.lpwUnknownProject;
				return result;
			}
			// This call is admitted by the caller's IP, and no ticket is checked. It neither opens
			// the database nor stores anything.
			if (!proj.checkALGCallIP(ip))
			{
				log.Warn("ALGCall from " + ip + " is not allowed for project " + projectname);
				result.Returncode = LPWebConstants.lpwClientIPNotAllowed;
				return result;
			}
			XmlDocument xmlOrder = new XmlDocument();
			try
			{
				xmlOrder.LoadXml(order);
			}
			catch (Exception e)
			{
				log.Warn("ALGCall: the order is no XML.", e);
				result.Returncode = LPWebConstants.lpwALGCallXMLOrderError;
				return result;
			}
			// Missing nodes give "", and a missing or non-numeric CopyProtection gives 0. Only
			// ProductID must be present.
			string product = xmlText(xmlOrder, "LP-Order/Product/ProductID");
			string regname = xmlText(xmlOrder, "LP-Order/Registration/RegistrationName");
			int usedCopyProtection = SWUtil.strToIntDef(xmlText(xmlOrder, "LP-Order/Registration/CopyProtection"), 0);
			string instcode = xmlText(xmlOrder, "LP-Order/Registration/InstallationCode");
			if (product == "")
			{
				result.Returncode = LPWebConstants.lpwALGCallXMLOrderError;
				return result;
			}
			XmlDocument xmlConfig = new XmlDocument();
			try
			{
				xmlConfig.LoadXml(config);
			}
			catch (Exception e)
			{
				log.Warn("ALGCall: the config is no XML.", e);
				result.Returncode = LPWebConstants.lpwALGCallXMLConfigError;
				return result;
			}

			ALGkeys algKeys = new ALGkeys();
			string moreinfo = "";
			int rc = new ALGWorker().execALG(proj.GeneratorPath, proj.GeneratorApp, proj.GeneratorConfig, product, regname,
			                                 instcode, usedCopyProtection, ref algKeys, ref moreinfo, xmlConfig);
			// An unreadable generator output is reported with the ALGCall-specific code.
			if (rc == LPWebConstants.lpwBadALGOutput)
			{
				rc = LPWebConstants.lpwALGCallKeyOutputXMLError;
			}
			result.Returncode = rc;
			if (rc == 0)
			{
				result.Keys = algKeys.getKeys();
			}
			return result;
		}

		#endregion

		#region private methods

		private int loadResult()
		{
			// For example, a clean load (0) that found no projects still reports lpwNoProjects
			// rather than success.
			return (iLoadResult != 0) ? iLoadResult : LPWebConstants.lpwNoProjects;
		}

		/// <summary>
		/// project, ticket and database for a call
		/// </summary>
		private int prepareCall(string projectname, string ticket, ref WebProject proj, ref SJDBProperty dbp)
		{
			// The checks run in a fixed order: loaded projects, project name, ticket, database.
			// proj is set as soon as the project is found, but dbp only when 0 is returned.
			WebProjects prjs = projects;
			if (prjs.Count == 0)
			{
				return loadResult();
			}
			proj = prjs.getProject(projectname);
			if (proj == null)
			{
				log.Info("Unknown project '" + projectname + "'");
				return LPWebConstants.lpwUnknownProject;
			}
			if (!isTicketAccepted(ticket, proj))
			{
				log.Info("Call without a valid ticket for project '" + projectname + "'");
				return LPWebConstants.lpwSecurityError;
			}
			dbp = openDB();
			return (dbp != null) ? 0 : LPWebConstants.lpwDatabaseError;
		}

		/// <summary>
		/// prepareCall, then the request is entered and the activation of the licence or module is looked up
		/// </summary>
		private int prepareLicCall(LPAdvRequest request, string ip, ref WebProject proj, ref SJDBProperty dbp, ref DataWorker dw)
		{
			int rc = prepareCall(request.Projectname, request.Ticket, ref proj, ref dbp);
			if (rc != 0)
			{
				return rc;
			}
			dw = new DataWorker(dbp);
			if (!dw.protocolAdvRequest(ip, request) || !dw.createObjects())
			{
				dw = null;
				return LPWebConstants.lpwDatabaseError;
			}
			// An empty or null module means the licence's activation is used; otherwise the
			// module's activation is used.
			int keytype = (request.Modulename == null || request.Modulename == "") ? LPWebConstants.ACTIVATIONKEYTYPE_CHECKLICENCE : LPWebConstants.ACTIVATIONKEYTYPE_ACTIVATEMODULE;
			int n = dw.getNumberOfActivations(request.Projectname, request.Modulename == null ? "" : request.Modulename, request.EntryKey, keytype);
			if (n < 0)
			{
				// Both failures keep dw, so finishCall still records the request alone.
				dw.onlyStoreRequest = true;
				return LPWebConstants.lpwDatabaseError;
			}
			if (n == 0)
			{
				dw.onlyStoreRequest = true;
				return LPWebConstants.lpwKeyDoesNotExist;
			}
			// The found activation is used with history result 0 and HIST_ACTIVE_NEVER, so uploads
			// and downloads never create an active history.
			dw.processFoundActivation();
			dw.setHistResult(0);
			dw.setHistActive(LPWebConstants.HIST_ACTIVE_NEVER);
			return 0;
		}

		/// <summary>
		/// stores all rows of the call and fills the result
		/// </summary>
		private void finishCall(DataWorker dw, int rc, string keys, WebProject proj, LPAdvResult result)
		{
			// Without an activation only the request row can be stored.
			if (dw.act == null)
			{
				dw.onlyStoreRequest = true;
			}
			int ackId = -1;
			// ackId starts at -1, and result.Ack gets whatever storeAll leaves in it.
			int storeRc = dw.storeAll(rc, ref ackId);
			if (storeRc != 0)
			{
				// A storage error wins over the outcome of the call.
				rc = storeRc;
			}
			result.Returncode = rc;
			result.Ack = ackId;
			// Keys and the project's NewWebActivationForModule go out only on success.
			if (rc == 0)
			{
				result.Keys = keys;
				result.NewWebActivationState = proj.NewWebActivationForModule;
			}
			else
			{
				result.NewWebActivationState = LPWebConstants.WEBACTIVATION_DO_NOT_CHANGE;
			}
		}

		/// <summary>
		/// key check (type 1) and module activation (type 2)
		/// </summary>
		private int activate(DataWorker dw, SJDBProperty dbp, WebProject proj, int requesttype, string project, string module,
		                     string entrykey, string instcodes, string customername, ref string keys)
		{
			if (module == null)
			{
				module = "";
			}
			if (entrykey == null)
			{
				entrykey = "";
			}
			// With EntryRequired an empty entry key is refused before any lookup.
			if (proj.EntryRequired && entrykey == "")
			{
				dw.onlyStoreRequest = true;
				return LPWebConstants.lpwBadInput;
			}
			// The request type is used directly as the activation key type, so for key checks it
			// is compared with ACTIVATIONKEYTYPE_CHECKKEY below.
			int keytype = requesttype;
			int n = dw.getNumberOfActivations(project, module, entrykey, keytype);
			if (n < 0)
			{
				dw.onlyStoreRequest = true;
				return LPWebConstants.lpwDatabaseError;
			}
			if (n == 0)
			{
				// With ActivationKeyRequired an unknown key is refused. Otherwise the first call
				// creates the activation and records a successful, active history.
				if (proj.ActivationKeyRequired)
				{
					log.Info("Activation key '" + entrykey + "' does not exist");
					dw.onlyStoreRequest = true;
					return LPWebConstants.lpwKeyDoesNotExist;
				}
				dw.createWASActivation(project, module, entrykey, keytype);
				dw.setHistResult(LPWebConstants.HIST_ACTIVATION_SUCC);
				dw.setHistActive(LPWebConstants.HIST_ACTIVE_YES);
			}
			else
			{
				dw.processFoundActivation();
				// A locked activation fails before any try is counted and is recorded with a
				// never-active history.
				if (dw.act.getFieldByName("IsLocked").AsBoolean)
				{
					log.Info("Activation key '" + entrykey + "' is locked");
					dw.setHistResult(LPWebConstants.HIST_ACTIVATION_FAILED);
					dw.setHistActive(LPWebConstants.HIST_ACTIVE_NEVER);
					return LPWebConstants.lpwKeyIsLocked;
				}
				// With AllowReactivation a call from a machine that already has an active history
				// succeeds without using a try.
				if (proj.AllowReactivation && isSameMachine(dw, dbp, proj))
				{
					dw.enterHistoryWithoutTry(LPWebConstants.HIST_ACTIVATION_SUCC);
				}
				else
				{
					int maxTries;
					if (keytype == LPWebConstants.ACTIVATIONKEYTYPE_CHECKKEY)
					{
						// maxTries is -1 when the project's matching check flag
						// (CheckActivationKeys or CheckEntries) is false. Otherwise it is the
						// allowed number of uses.
						maxTries = proj.CheckActivationKeys ? proj.NoOfAllowedKeyOccur : -1;
					}
					else
					{
						maxTries = proj.CheckEntries ? proj.NoOfAllowedEntryOccur : -1;
					}
					// checkKeyOk returning 0 counts a try, 1 succeeds without one, -2 means
					// locked, and anything else means the key is used up.
					switch (dw.act.checkKeyOk(maxTries))
					{
						case 0:
							dw.enterHistoryAndIncTries(LPWebConstants.HIST_ACTIVATION_SUCC);
							break;
						case 1:
							dw.enterHistoryWithoutTry(LPWebConstants.HIST_ACTIVATION_SUCC);
							break;
						case -2:
							dw.setHistResult(LPWebConstants.HIST_ACTIVATION_FAILED);
							dw.setHistActive(LPWebConstants.HIST_ACTIVE_NEVER);
							return LPWebConstants.lpwKeyIsLocked;
						default:
							log.Info("No more tries for activation key '" + entrykey + "'");
							dw.setHistResult(LPWebConstants.HIST_ACTIVATION_FAILED);
							dw.setHistActive(LPWebConstants.HIST_ACTIVE_NEVER);
							return LPWebConstants.lpwKeyAlreadyUsed;
					}
				}
			}

			// The product is the module name. With an empty module it is the ModuleNumber of the
			// first module marked IsProductId. If there is no product, the call returns 0 with
			// empty keys.
			string product = module;
			if (product == "")
			{
				foreach (clModule mod in proj.Modules)
				{
					if (mod.IsProductId)
					{
						product = mod.ModuleNumber;
						break;
					}
				}
			}
			if (product != "")
			{
				int usedCopyProtection = 0;
				string instcode = "";
				getCopyProtection(proj, instcodes, ref usedCopyProtection, ref instcode);
				ALGkeys algKeys = new ALGkeys();
				string moreinfo = "";
				int rc = new ALGWorker().execALG(proj.GeneratorPath, proj.GeneratorApp, proj.GeneratorConfig, product, customername,
				                                 instcode, usedCopyProtection, ref algKeys, ref moreinfo);
				if (rc != 0)
				{
					log.Error("execALG for product " + product + " failed: " + moreinfo);
					// When the generator fails, invalidateTry undoes the try of this call and the
					// generator's return code is passed on.
					dw.invalidateTry(requesttype);
					return rc;
				}
				// This fills keys and records the keys of the answer through dw.
				algKeys.returnAndProtocollAnswerKeys(dbp, dw, ref keys);
			}
			return 0;
		}

		/// <summary>
		/// module check (type 21), like the licence check for the module's activation
		/// </summary>
		private int checkModule(DataWorker dw, SJDBProperty dbp, WebProject proj, string project, string module, string entrykey, ref string keys)
		{
			int n = dw.getNumberOfActivations(project, module == null ? "" : module, entrykey == null ? "" : entrykey,
			                                  LPWebConstants.ACTIVATIONKEYTYPE_ACTIVATEMODULE);
			if (n < 0)
			{
				dw.onlyStoreRequest = true;
				return LPWebConstants.lpwDatabaseError;
			}
			if (n == 0)
			{
				dw.onlyStoreRequest = true;
				return LPWebConstants.lpwKeyDoesNotExist;
			}
			dw.processFoundActivation();
			// The history starts as failed and never active, so the early returns below leave a
			// failed history behind.
			dw.setHistResult(LPWebConstants.HIST_CHECKLICENCE_FAILED);
			dw.setHistActive(LPWebConstants.HIST_ACTIVE_NEVER);
			if (dw.act.getFieldByName("IsLocked").AsBoolean)
			{
				// A locked module activation is recorded as frozen: the history is inactive (not
				// "never") and the acknowledgement type is ACK_CHECKLIC_FREEZE.
				dw.setHistResult(LPWebConstants.HIST_CHECKLICENCE_FREEZE);
				dw.setHistActive(LPWebConstants.HIST_ACTIVE_NO);
				dw.setAckType(LPWebConstants.ACK_CHECKLIC_FREEZE);
				return LPWebConstants.lpwKeyIsLocked;
			}
			if (!isSameMachine(dw, dbp, proj))
			{
				// Only a check from a different machine uses a try. Case 0 raises Tries directly
				// on the activation object.
				switch (dw.act.checkKeyOk(proj.CheckEntries ? proj.NoOfAllowedEntryOccur : -1))
				{
					case 0:
						dw.act.getFieldByName("Tries").AsInteger = dw.act.getFieldByName("Tries").AsInteger + 1;
						break;
					case 1:
						break;
					case -2:
						return LPWebConstants.lpwKeyIsLocked;
					default:
						return LPWebConstants.lpwKeyAlreadyUsed;
				}
			}
			dw.enterHistoryWithoutTry(LPWebConstants.HIST_CHECKLICENCE_SUCC);
			dw.setAckType(LPWebConstants.ACK_CHECKLIC);
			// keys here are the next validation data, not keys from the generator.
			keys = dw.getNextValidation(proj, module);
			return 0;
		}

		/// <summary>
		/// true if an active history of the activation comes from the machine of this request
		/// </summary>
		private bool isSameMachine(DataWorker dw, SJDBProperty dbp, WebProject proj)
		{
			WASRequests coll = new WASRequests();
			// The query takes the requests behind the activation's active histories in request
			// order. If a read fails, the machine counts as different.
			if (readCollFromDB(dbp, coll, "select a.* from tblWASRequest a, tblHistory h where h.idxWASActivation = @act"
			                   + " and h.idxWASRequest = a.idWASRequest and h.Active = @active order by a.idWASRequest",
			                   new SqlParameter("@act", dw.getWASActivationID()), new SqlParameter("@active", LPWebConstants.HIST_ACTIVE_YES))
			    && coll.readAllData(dbp))
			{
				// With bNoLocalhost set, a request with no eligible codes matches none of them.
				coll.filterForThisWASRequest(dw.req, proj.CheckInstCodeTypes, proj.MinIdenticalInstcodes, true, proj.IgnoreLocalInstCodes);
				return coll.Count > 0;
			}
			return false;
		}

		/// <summary>
		/// the first install code of the request whose type the project uses
		/// </summary>
		private void getCopyProtection(WebProject proj, string instcodes, ref int usedCopyProtection, ref string instcode)
		{
			usedCopyProtection = 0;
			instcode = "";
			if (instcodes == null)
			{
				return;
			}
			// Position i in the semicolon list stands for type i+1. For example, with instcodes "
			// ;ABC;DEF" and InstCodeTypes holding 2 and 3, the result is type 2 with "ABC". With
			// only 3 it is type 3 with "DEF". With no match the result is 0 and "".
			string[] codes = instcodes.Split(';');
			for (int i = 0; i < codes.Length; i++)
			{
				if (codes[i].Trim() != "" && proj.InstCodeTypes.Contains(i + 1))
				{
					usedCopyProtection = i + 1;
					instcode = codes[i].Trim();
					return;
				}
			}
		}

		/// <summary>
		/// A ticket holds the caller's time (SWUtil.getTicket); it is valid for TicketValidMinutes.
		/// Projects with AcceptCallWithoutValidTicket take calls without a valid one.
		/// </summary>
		private bool isTicketAccepted(string ticket, WebProject proj)
		{
			bool valid = false;
			try
			{
				// A ticket must be exactly six characters long; anything else is never valid.
				if (ticket != null && ticket.Length == 6)
				{
					// The ticket is decrypted with TICKETKEY and read as a count of minutes.
					long lMinutes = PelteLin64.getBase64AsLongInt(PelteLin64.decryptBase64(ticket, TICKETKEY));
					// These are the current UTC minutes since DateTime.MinValue.
					long lNow = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMinute;
					// The difference may go either way. With TicketValidMinutes 10 and a ticket of
					// 100, a current value of 107 is valid and 112 is not.
					valid = Math.Abs(lNow - lMinutes) <= proj.TicketValidMinutes;
				}
			}
			catch (Exception e)
			{
				// A ticket that cannot be decoded counts as invalid.
				log.Warn("Checking the ticket failed.", e);
			}
			return valid || proj.AcceptCallWithoutValidTicket;
		}

		private SJDBProperty openDB()
		{
			try
			{
				// Each call gets a new connection built from the "AS3" connection string. Any
				// failure gives null.
				SJDBProperty dbp = new SJDBProperty("", ConfigurationManager.ConnectionStrings["AS3"].ConnectionString);
				if (dbp.open("", ""))
				{
					return dbp;
				}
			}
			catch (Exception e)
			{
				log.Error("Opening the database failed.", e);
			}
			return null;
		}

		/// <summary>
		/// WASRequest.readInstcodes also uses this method.
		/// </summary>
		internal static bool readCollFromDB(SJDBProperty dbp, PelteLinObjects coll, string sql, params SqlParameter[] parameters)
		{
			bool ok = false;
			// The collection is cleared first. After a failure it may hold the rows read before
			// the error.
			coll.Clear();
			SJQuery q = dbp.SJQuery;
			try
			{
				q.SQL = sql;
				q.Statement.Parameters.AddRange(parameters);
				q.open();
				while (q.ResultSet.Read())
				{
					// Each row becomes an object of the collection's item type and is initialised
					// with its index before its fields are read.
					PelteLinObject obj = (PelteLinObject)coll.CreateNewInstance(coll.tObjectname);
					obj.initObject(coll, coll.Count);
					obj.readFromRecord(dbp, q.ResultSet);
					coll.Add(obj);
				}
				ok = true;
			}
			catch (Exception e)
			{
				log.Error("Reading '" + sql + "' failed.", e);
			}
			// The query is freed both after success and after a caught error.
			q.setFree();
			return ok;
		}

		/// <summary>
		/// Unlike readCollFromDB, this lets exceptions reach the caller. The query is freed in
		/// every case.
		/// </summary>
		internal static void execSQL(SJDBProperty dbp, string sql, params SqlParameter[] parameters)
		{
			SJQuery q = dbp.SJQuery;
			try
			{
				q.SQL = sql;
				q.Statement.Parameters.AddRange(parameters);
				q.execSQL();
				q.close();
			}
			finally
			{
				q.setFree();
			}
		}

		private static string xmlText(XmlDocument doc, string xpath)
		{
			XmlNode node = doc.SelectSingleNode(xpath);
			// A missing node gives "", and the text of a found node is trimmed.
			return (node != null) ? node.InnerText.Trim() : "";
		}

		#endregion
	}
}
