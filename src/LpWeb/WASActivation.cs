using System;
using PelteLin.NET;
using log4net;
using log4net.Config;

namespace LpWeb
{
	/// <summary>
	/// An activation record for a key, holding its history entries.
	/// </summary>
	public class WASActivation: PelteLinObject
	{
		
		private Histories histories;
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public WASActivation() : base()
		{
			InitBlock();
			histories = new Histories();
		}

		private void InitBlock() 
		{
		}
		/// <summary>
		/// Checks, if this key may be usable once again, by comparing Tries and MaxTries.
		/// </summary>
		/// <param name="maxTries">This general value will be overridden by value from this activation.</param>
		/// <param name="idxWASRequest">idxWASRequest to used to add incremented tries to history</param>
		/// <param name="hist">history object where to store the result</param>
		/// <returns>True if it may be used once again, otherwise false.</returns>
		public bool isKeyOk(int maxTries, int idxWASRequest, History hist)
		{
			bool keyOk = false;

			log.Debug("isKeyOk()...");
			if (this.getFieldByName("IsLocked").AsBoolean == true)
			{
				log.Info("Key '" + this.getFieldByName("Entrykey").AsString + "' is locked!");
				keyOk = false;
			}
			else
			{
				int usedMaxTries = maxTries;

				// A record MaxTries of 0 means no per-key limit, so the parameter applies.
				if (this.getFieldByName("MaxTries").AsInteger != 0)
				{
					usedMaxTries = this.getFieldByName("MaxTries").AsInteger;
					log.Info("Using MaxTries-value " + Convert.ToString(usedMaxTries) + " for this WASActivation.");
				}

				// -1 means unlimited use.
				if (this.getFieldByName("Tries").AsInteger < usedMaxTries || usedMaxTries == -1)
				{
					log.Info("Key found but another usage is allowed.");
					keyOk = true;
					this.getFieldByName("Tries").AsInteger += 1;

					hist.getFieldByName("Try").AsInteger = this.getFieldByName("Tries").AsInteger;
					hist.getFieldByName("Result").AsInteger = 1;
					hist.getFieldByName("idxWASActivation").AsInteger = getFieldByName("idWASActivation").AsInteger;
					hist.getFieldByName("idxWASRequest").AsInteger = idxWASRequest;
				}
				else
				{
					log.Info("Key '" + this.getFieldByName("Entrykey").AsString + "' has exceeded the allowed tries (" + usedMaxTries + ").");
					keyOk = false;
				}
			}

			return keyOk;
		}

        /// <summary>
		/// Checks, if this key is available, or may be usable once again, by comparing Tries and MaxTries.
		/// </summary>
		/// <param name="maxTries">This general value will be overridden by value from this activation.</param>
		/// <returns>-3 If "Entrykey" is not found, or another exception was thrown.
        ///          -2 if "Entrykey" is locked,
        ///          -1 if it was exceeded the usable tries by comparing "Tries" and "MaxTries".
        ///           0 if it is available and it may be usable once again.
        ///           1 if it may even be used for unlimited
        ///           </returns>
		public int checkKeyOk(int maxTries)
		{
			int keyOk = -3;

			log.Debug("ckeckKeyOk()...");
			if (this.getFieldByName("IsLocked").AsBoolean == true)
			{
				log.Info("Key '" + this.getFieldByName("Entrykey").AsString + "' is locked!");
				keyOk = -2;
			}
			else
			{
				int usedMaxTries = maxTries;

				if (this.getFieldByName("MaxTries").AsInteger != 0)
				{
					usedMaxTries = this.getFieldByName("MaxTries").AsInteger;
					log.Info("Using MaxTries-value " + Convert.ToString(usedMaxTries) + " for this WASActivation.");
				}

				// With usedMaxTries -1 this test fails for any Tries of 0 or more, so unlimited
				// keys reach the next branch and return 1.
				if (this.getFieldByName("Tries").AsInteger < usedMaxTries)
				{
					log.Info("(Another) usage is allowed.");
					keyOk = 0;
				}
                else if (usedMaxTries == -1)
                {
                    log.Info("Key found but infinite usage is allowed.");
                    keyOk = 1;
                }
				else
				{
					log.Info("Key '" + this.getFieldByName("Entrykey").AsString + "' has exceeded the allowed tries (" + usedMaxTries + ").");
					keyOk = -1;
				}
			}

			return keyOk;
		}

		/// <summary>
		/// Only the histories are read here, so the result is that of readHistories.
		/// </summary>
		public bool readAllData(SJDBProperty dbp)
		{
			bool retVal = true;
			log.Debug("called WASActivation.readAllData()...");
			if(retVal)
			{
				retVal = readHistories(dbp);
			}
			log.Debug("WASActivation.readAllData leaving with "+retVal);
			return retVal;
		}

		public bool readHistories(SJDBProperty dbp)
		{
			bool retVal = false;
			log.Debug("called WASActivation.readHistories()...");
			
			try
			{
                // The collection is replaced before reading, so earlier in-memory entries are
                // dropped even if the read fails.
                histories = new Histories();
                if (histories.readCollFromDB(dbp, "select * from tblHistory where idxWASActivation = " + this.IDString))
                {
                    log.Debug("   successful");
                    retVal = true;
                }
                else
                {
                    log.Error("   failed!");
                }
			}
			catch(Exception ex)
			{
				log.Error("WASActivation.readHistories() failed.", ex);
			}
			
			return retVal;
		}

		public bool storeAllData(SJDBProperty dbp)
		{
			log.Debug("called WASActivation.storeAllData()...");
			bool retVal = true;
			// This record's ID is passed as the idxWASActivation value, so the record must already
			// have its ID.
			histories.integrateToFamily("idxWASActivation", this.IDString);
			if(!histories.storeCollInDB(dbp))
			{
				log.Error("WASActivation.storeAllData: Saving of Histories failed.");
				retVal = false;
			}
			return retVal;
		}

		/// <summary>
		/// Deletes the history rows for this activation and its idxWASRequest, then lowers Tries in
		/// memory only. If the delete fails, Tries is unchanged.
		/// </summary>
		public bool removeTry(SJDBProperty dbp)
		{
			log.Debug("removeTry in WASActivation");
			bool retVal = true;
			try
			{
				if( dbp.execQuery("delete from tblHistory " 
					+" where idxWASActivation = " + this.getFieldByName("idWASActivation").AsInteger
					+ " and idxWASRequest = " +  this.getFieldByName("idxWASRequest").AsInteger) )
				{
					log.Debug("deleted History entry successfully. Now reducing tries...");
					this.getFieldByName("Tries").AsInteger -= 1;
					// Tries never drops below 0. For example, Tries 0 becomes -1 and is reset to
					// 0, and Tries 1 becomes 0.
					if(this.getFieldByName("Tries").AsInteger <= 0)
					{
						log.Debug("WASActivation has to be removed...");
						this.getFieldByName("Tries").AsInteger = 0;
					}
					else
					{
						log.Debug("WASActivation has now " + this.getFieldByName("Tries").AsInteger + " tries done.");
					}
				}
				else
				{
					log.Error("Deleting from history failed.");
					retVal = false;
				}
			}
			catch (Exception ex)
			{
				log.Error("removeTry failed.", ex);
				retVal = false;
			}
			return retVal;
		}
	}
}
