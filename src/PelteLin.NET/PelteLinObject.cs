/*
 * Represents one table row as a set of SWDataField values built from its collection's field
 * definitions, together with a lifecycle state and a result code for the last operation. The usual
 * order is: initObject binds the object to a collection and creates the fields; readFromRecord
 * fills them from a SqlDataReader and sets the state to OS_NORM; callers edit the fields; deleteMe
 * optionally marks the row. storeInRecord then picks INSERT, UPDATE or DELETE from the state and
 * change flags, runs it through an SJQuery taken from SJDBProperty, counts the result in the
 * collection and copies current values to original values. CompareTo lets the collection sort by
 * its Sortfield.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using log4net;
using System.Reflection;

namespace PelteLin.NET
{
	/// <summary>
	/// Summary description for PelteLinObject.
	/// </summary>
	/// 
    [Serializable]
	public class PelteLinObject: IComparable
	{
		/// <summary>
		/// Public aliases for the OS_ lifecycle states.
		/// </summary>
		public const int ST_NEW = PelteLinConstants.OS_NEW;
		public const int ST_UPD = PelteLinConstants.OS_NORM;
		public const int ST_DEL = PelteLinConstants.OS_DELETE;
		public const int ST_DELNC = PelteLinConstants.OS_DELETED;

		/// <summary>
		/// Stays null until initObject runs, so every field accessor below fails with a
		/// NullReferenceException before then.
		/// </summary>
		private SWDataFields fFields = null;

		private int fState = PelteLinConstants.OS_NEW;
		/// <summary>
		/// Result code of the most recent read or store. Negative values mean failure.
		/// </summary>
		private int fInfo = PelteLinConstants.INFO_NOINFO;

        private PelteLinObjects collection = null;
        private int fIndex = -1;
        private bool fInForm = false;
        /// <summary>
        /// Object-level change flag, set only through setChanged. It is separate from the per-field
        /// Changed flags that isChanged and hasChanges inspect. storeInRecord treats either one as
        /// a reason to update.
        /// </summary>
        private bool fChanged = false;
        private bool fValid = true;
        private bool fSelected = false;
        /// <summary>
        /// Message of the last caught exception. Each successful read or store clears it to an
        /// empty string.
        /// </summary>
        private string sLastInfo = "";

        private static ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public PelteLinObject()
		{
            InitBlock();
        }

        /// <summary>
        /// Resets the state and result code to the same values the field initializers already
        /// assign.
        /// </summary>
        private void InitBlock()
        {
            fState = PelteLinConstants.OS_NEW;
            fInfo = PelteLinConstants.INFO_NOINFO;
        }

        /// <summary>
        /// Appends the object after the collection's current highest index; for example, a MaxIdx
        /// of 4 gives this object index 5.
        /// </summary>
        public virtual void initObject(PelteLinObjects coll)
        {
            initObject(coll, coll.MaxIdx + 1);
        }
        /// <summary>
        /// Creates a fresh field set sized by the collection's definitions and points it back at
        /// this object. Calling it again discards any values the object already held.
        /// </summary>
        public virtual void initObject(PelteLinObjects coll, int theIndex)
        {
            collection = coll;
            fIndex = theIndex;
            fFields = new SWDataFields(collection.FieldDefs);
            fFields.createAll();
            fFields.Object = this;
        }

        /// <summary>
        /// Does nothing for an object in OS_DELETED and returns true in that case. On success the
        /// object becomes OS_NORM with fChanged cleared and INFO_READ_SUCCEEDED. Only an exception
        /// produces INFO_READ_FAILED and a false return; a false return value from
        /// fFields.readFromRecord does not change the outcome.
        /// </summary>
        public virtual bool readFromRecord(SJDBProperty dbp, SqlDataReader ds)
        {
            bool result;

            if (log.IsDebugEnabled)
            {
                log.Debug("called PelteLinObject.readFromRecord()...");
            }
            result = true;
            if(fState != PelteLinConstants.OS_DELETED)
            {
                try
                {
                    fFields.readFromRecord(ds);
                    fState = PelteLinConstants.OS_NORM;

                    fChanged = false;
                    fValid = true;
                    fInfo = PelteLinConstants.INFO_READ_SUCCEEDED;
                    sLastInfo = "";
                }
                catch (Exception ex)
                {
                    log.Error("Error in PelteLinObject.readFromRecord(table " + collection.FieldDefs.Tablename + ").", ex);
                    sLastInfo = ex.Message;
                    result = false;
                    fInfo = PelteLinConstants.INFO_READ_FAILED;
                }
                
            }
            else
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("object is deleted: no read.");
                }
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("leaving PelteLinObject.readFromRecord() returning " + result);
            }

            return result;
        }

        /// <summary>
        /// Writes the object to the database according to its state and returns false if the SQL
        /// step threw. Each branch counts its success through collection.addIns, addUpd or addDel.
        /// </summary>
        public virtual bool storeInRecord(SJDBProperty dbp)
        {
            bool result;
            bool fReady = false;

            SJQuery my_query = null;

            if (log.IsDebugEnabled)
            {
                log.Debug("called PelteLinObject.storeInRecord()...");
            }
            result = true;

            // Work is needed for new objects, for rows marked for deletion, and for normal objects
            // with either the object flag or any field change. Objects in OS_DELETED and unchanged
            // normal objects skip straight to setOrgData and return true.
            if ((fState == PelteLinConstants.OS_NEW || fState == PelteLinConstants.OS_DELETE) ||
                (fState == PelteLinConstants.OS_NORM && (fChanged || fFields.hasChanges())))
            {
                fReady = true;
                // A query is taken only when there is work to do. It is released through setFree
                // at the end of the method.
                my_query = dbp.SJQuery;
            }
            else
            {
                fReady = false;
            }

            if (fReady == true)
            {
                // 1st Step: write changes to database
                if (fState == PelteLinConstants.OS_NEW)
                {
                    // save all of the object's field data to a new record, using the INSERT SQL statement...
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(" storeInRecord() inserting new...");
                    }
                    // check for CreatedBy and created - fill if empty
                    if (getFieldByName("CreatedBy") != null 
                        && string.IsNullOrEmpty(getFieldByName("CreatedBy").AsString))
                    {
                        fFields.setStringField("CreatedBy", dbp.CurrentUser);
                    }
                    if (getFieldByName("Created") != null)
                    {
                        fFields.setDateField("Created", DateTime.Now);
                    }

                    try
                    {
                        string insrt_sql = "";
                        // A result of 0 means a plain INSERT, 1 means an INSERT followed by the
                        // identity phrase, and -1 means there are no writable columns and the SQL
                        // is empty.
                        int insert_result = fFields.buildInsertStmt(dbp, collection.FieldDefs.Tablename, ref insrt_sql);

                        my_query.SQL = insrt_sql;

                        if (insert_result == 0)
                        {
                            my_query.execSQL();
                            collection.addIns();
                        }
                        else if (insert_result == 1)
                        {
                            // Reads the row produced by the identity phrase. The value comes from
                            // the column named "id", and column 0 is what the null checks test.
                            my_query.open();
                            my_query.ResultSet.Read();

                            if (!my_query.ResultSet.HasRows)
                            {
                                log.Warn("no rows for identity!");
                            }

                            log.Debug("No of fields: " + Convert.ToInt32(my_query.ResultSet.FieldCount));

                            if (my_query.ResultSet.IsDBNull(0))
                            {
                                log.Warn("identity value is null!");
                            }

                            Int32 id_number = Convert.ToInt32(my_query.ResultSet["id"]);
                            if (!my_query.ResultSet.IsDBNull(0))
                            {
                                fFields.valueToIDField(id_number);
                            }
                            else
                            {
                                log.Warn("identity value is null!");
                            }
                        }
                        else
                        {
                            // Even when there are no columns to write, the steps below still mark
                            // the object as inserted.
                            log.Warn("no fields for INSERT-Operation!");
                        }

                        // the Object was written to the database, so it is in a 'normal' state
                        fState = PelteLinConstants.OS_NORM;
                        fChanged = false;
                        fValid = true;
                        fInfo = PelteLinConstants.INFO_INSERT_SUCCEEDED;
                        sLastInfo = "";

                    }
                    catch (Exception ex)
                    {
                        sLastInfo = ex.Message;
                        log.Error("Error in PelteLinObject.storeInRecord().", ex);
                        log.Error("Failed insert-query: " + my_query.SQL);
                        result = false;
                        fInfo = PelteLinConstants.INFO_INSERT_FAILED;
                    } 
                }
                else if (fState == PelteLinConstants.OS_NORM && (fChanged || fFields.hasChanges()))
                {
                    // save all changes made to the object's field data to its existing record, using the UPDATE SQL statement...
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(" storeInRecord() modifying..." + collection.FieldDefs.Tablename +" (" + fFields.getPKString(dbp)+")");
                    }
                    // check for ModifiedBy and Modified - fill if empty
                    if (getFieldByName("ModifiedBy") != null 
                        && string.IsNullOrEmpty(getFieldByName("ModifiedBy").AsString))
                    {
                        fFields.setStringField("ModifiedBy", dbp.CurrentUser);	
                    }
                    if (getFieldByName("Modified") != null)
                    {
                        fFields.setDateField("Modified", DateTime.Now);
                    }
                    try
                    {
                        // An empty statement means no field has Changed set. In that case nothing
                        // runs, the state, result code and fChanged stay as they were, and the
                        // method still returns true.
                        string updt_sql = fFields.buildUpdateStmt(dbp, collection.FieldDefs.Tablename);

                        if (!updt_sql.Equals(""))
                        {
                            my_query.SQL = updt_sql;
                            my_query.execSQL();
                            collection.addUpd();
                            fState = PelteLinConstants.OS_NORM;
                            fChanged = false;
                            fInfo = PelteLinConstants.INFO_UPDATE_SUCCEEDED;
                            sLastInfo = "";
                        }
                    }
                    catch (Exception ex)
                    {
                        sLastInfo = ex.Message;
                        log.Error("Error in PelteLinObject.storeInRecord().", ex);
                        log.Error("Failed update-query: " + my_query.SQL);
                        result = false;
                        fInfo = PelteLinConstants.INFO_UPDATE_FAILED;
                    }
                }
                else if (fState == PelteLinConstants.OS_DELETE)
                {
                    // the existing record is to be deleted from the database, using the DELETE SQL statement...
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(" storeInRecord() deleting..." + collection.FieldDefs.Tablename + " (" + fFields.getPKString(dbp) + ")");
                    }
                    // The statement is built outside the try block, so the exception getPKString
                    // throws for a table with no key leaves this method to the caller.
                    my_query.SQL = "DELETE FROM " + collection.FieldDefs.Tablename + " WHERE " + fFields.getPKString(dbp);
                    try
                    {
                        my_query.execSQL();
                        collection.addDel();
                        // Object's state is OS_DELETED, WHEN the DELETED record has been written tp the Database.
                        fState = PelteLinConstants.OS_DELETED;
                        fInfo = PelteLinConstants.INFO_DELETE_SUCCEEDED;
                        fChanged = false;
                        sLastInfo = "";
                    }
                    catch (Exception ex)
                    {
                        sLastInfo = ex.Message;
                        log.Error("Error in PelteLinObject.storeInRecord().", ex);
                        log.Error("Failed delete-query: " + my_query.SQL);
                        result = false;
                        fInfo = PelteLinConstants.INFO_DELETE_FAILED;
                    }
                }
            }

            // 2nd Step: last step, however, required.
            // after writing an object to the database, set ORGDATA to CURRENT data.
            if (result) setOrgData();

            if (my_query != null)
            {
                my_query.setFree();
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("leaving PelteLinObject.storeInRecord() returning " + result);
            }

            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sFName"></param>
        /// <returns></returns>
        public virtual SWDataField getFieldByName(string sFName)
		{
            if(sFName == null)
            {
                log.Warn("getFieldByName(null) will fail!");
            }
            if (fFields == null)
            {
                log.Warn("getFieldByName(" + sFName + ") on null-fields will fail!");
            }

            return fFields.getItemByName(sFName);
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sFName"></param>
        /// <param name="sDef"></param>
        /// <returns></returns>
        public virtual string getFieldValString(string sFName, string sDef)
		{
			return fFields.fieldValString(sFName, sDef);
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sFName"></param>
        /// <param name="dDef"></param>
        /// <returns></returns>
        public virtual double getFieldValDouble(string sFName, double dDef)
        {
            return fFields.fieldValDouble(sFName, dDef);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sFName"></param>
        /// <param name="bDef"></param>
        /// <returns></returns>
        public virtual bool getFieldValBoolean(string sFName, bool bDef)
        {
            return fFields.fieldValBoolean(sFName, bDef);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sFName"></param>
        /// <param name="iDef"></param>
        /// <returns></returns>
        public virtual int getFieldValInteger(string sFName, int iDef)
        {
            return fFields.fieldValInteger(sFName, iDef);
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void setOrgData()
		{
            if (log.IsDebugEnabled)
            {
                log.Debug("called PelteLinObject.setOrgData()...");
            }
            fFields.setOrgData();
		}

        /// <summary>
        /// 
        /// </summary>
        public virtual void resetData()
		{
            if (log.IsDebugEnabled)	
            {
                log.Debug("called PelteLinObject.resetData()...");
            }
            fFields.resetData();
		}

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual bool getChanged () 
		{
			return fChanged;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="hasChanged"></param>
        public virtual void setChanged (bool hasChanged)
		{
			fChanged = hasChanged;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual bool isChanged()
        {
            return fFields.hasChanges();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="showOrg"></param>
        public virtual void logObject(bool showOrg)
		{
            string sLog = "Object of " + collection.FieldDefs.Tablename + "\n---------------------------\n state is " + State + ", changed is " +
				getChanged() + ", index is " + Index + "\n";
			log.Info(sLog + fFields.getValuesToLog(showOrg) + "++++++++++++++++++++++++++++++++++");
		}

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public virtual string IDString
		{
			get
			{
				return fFields.ID;
			}
		}

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public virtual SWDataFields Fields
		{
			get
			{
				return fFields;
			}
		}

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public virtual int State
        {
            get
            {
                return fState;
            }
            set
            {
                fState = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public virtual int Index
		{
			get
			{
				return fIndex;
			}
			set
			{
				fIndex = value;
			}
		}

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public virtual bool Selected
        {
            get
            {
                return fSelected;
            }
            set
            {
                fSelected = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public virtual PelteLinObjects Collection
		{
			get
			{
				return collection;
			}
			set
			{
				collection = value;
			}
		}

        /// <summary>
        /// 
        /// </summary>
        public virtual void deleteMe()
		{
            if (log.IsDebugEnabled)	
            {
                log.Debug("called PelteLinObject.deleteMe()...");
            }
            if(State == PelteLinConstants.OS_NEW)
			{
				State = PelteLinConstants.OS_DELETED;

                if (log.IsDebugEnabled)
                {
                    log.Debug("deleteMe() set idx " + Index + " to OS_DELETED");
                }
            }
            if(State == PelteLinConstants.OS_NORM)
			{
				State = PelteLinConstants.OS_DELETE;
                if (log.IsDebugEnabled)
                {
                    log.Debug("deleteMe() set idx " + Index + " to OS_DELETE");
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public virtual string LastInfo
        {
            get
            {
                return sLastInfo;
            }
        }

        /// <summary>
        /// The argument is cast to PelteLinObject. An empty Sortfield, or one naming no field,
        /// gives 0. Datatypes outside the listed groups throw PelteLinException.
        /// </summary>
        public virtual int CompareTo(object o)
        {
            int iResult = 0;

            PelteLinObject swo = (PelteLinObject) o;
            SWDataField fld;

            if (!collection.Sortfield.Equals(""))
            {
                fld = this.getFieldByName(collection.Sortfield);
                if (fld != null)
                {
                    switch (fld.DatatypeFromDef)
                    {
                        case PelteLinConstants.TINYINT:
                        case PelteLinConstants.SMALLINT:
                        case PelteLinConstants.INTEGER:
                        case PelteLinConstants.BIGINT:
                        case PelteLinConstants.BOOLEAN:
                            // Integer-like types compare by subtraction; for example, 5 against 3
                            // gives 2, and a descending sort turns that into -2.
                            iResult = fld.AsInteger - swo.getFieldByName(collection.Sortfield).AsInteger;
                            break;
                        case PelteLinConstants.FLOAT:
                        case PelteLinConstants.DOUBLE:
                        case PelteLinConstants.NUMERIC:
                            iResult = fld.AsDouble.CompareTo(swo.getFieldByName(collection.Sortfield).AsDouble);
                            break;
                        case PelteLinConstants.DATE:
                        case PelteLinConstants.TIME:
                        case PelteLinConstants.TIMESTAMP:
                            iResult = fld.AsDate.CompareTo(swo.getFieldByName(collection.Sortfield).AsDate);
                            break;
                        case PelteLinConstants.CHAR:
                        case PelteLinConstants.VARCHAR:
                        case PelteLinConstants.LONGVARCHAR:
                            iResult = fld.AsString.CompareTo(swo.getFieldByName(collection.Sortfield).AsString);
                            break;
                        default:
                            throw new PelteLinException("compareTo: Datatype of field  " + fld.FieldnameFromDef + " is not supported yet.");
                    }
                }
            }

            // For a descending sort the sign flips; a result of 0 stays 0.
            if (!collection.SortAscending)
            {
                iResult = iResult * -1;
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("compareTo returns " + iResult);
            }

            return iResult;
        }
    }
}
