/*
 * A list of SWDataField values aligned by position with an SWDataFieldDefs, so element i belongs
 * to definition i. It finds fields by name through the definitions and reads all of them from a
 * data reader. From the field kinds and write locks it builds INSERT and UPDATE statements and key
 * WHERE clauses. It also copies values between current and original and reports whether any field
 * changed. PelteLinObject creates it in initObject and sets itself as the owner through Object.
 */
using System;
using System.Collections;
using log4net;
using System.Reflection;
using System.Data.SqlClient;

namespace PelteLin.NET
{
	/// <summary>
	/// Summary description for DataFields.
	/// </summary>
	public class SWDataFields: ArrayList
	{
		/// <summary>
		/// The owning object. It is set by PelteLinObject.initObject after createAll.
		/// </summary>
		private PelteLinObject fObj = null;
		private SWDataFieldDefs fMyDefs = null;

        private static ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="defs"></param>
		public SWDataFields(SWDataFieldDefs defs)
		{
            InitBlock();
            fMyDefs = defs;
            fObj = null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public virtual SWDataField getItemByName(string sName)
		{
            SWDataField result;
            
			int recno = fMyDefs.getIndexByName(sName);
			if(recno<0)
			{
                if(sName.ToLower() != "createdby" && sName.ToLower() != "created" && sName.ToLower() != "modifiedby" && sName.ToLower() != "modified")
                {
                    log.Warn("getItemByName(" + sName + ") returns null!");
                }
                else
                {
                    // no warning for missing createdby, created and modifiedby/modified fields, since they will not exist if table has no
                    // such fields ...
                }
				result = null;
			}
			else
			{
				result = (SWDataField) this[recno];
			}
			
			return result;
		}

        /// <summary>
        /// 
        /// </summary>
        public virtual void createAll()
		{
			int recfrom = 1;

			if(Count != 0)
			{
				recfrom = Count+1;
			}

			for(int i=recfrom;i<=fMyDefs.Count;i++)
			{
				this.Add(new SWDataField(this, i-1));
			}
		}

        #region Private helper methods
        private void InitBlock()
		{
		}
        #endregion

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public virtual PelteLinObject Object 
		{
			set 
			{
				fObj = value;
			}
			get
			{
				return fObj;
			}
		}

        /// <summary>
        /// 
        /// </summary>
        public virtual SWDataFieldDefs MyDefs 
		{
			get
			{
				return fMyDefs;
			}
		}

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual bool readFromRecord(SqlDataReader ds)
		{
			bool result = true;

			for(int i=0; i< Count; i++)
			{
                result = this[i].readFromRecord(ds);
                if (result == false)
                {
                    break;
                }
			}

			return result;			
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dbp"></param>
        /// <returns></returns>
        public virtual string getPKString(SJDBProperty dbp)
		{
			string result = "";

			int idx;
			for(idx = 0; idx<Count; idx++)
			{
				if((fMyDefs[idx].Fieldtype == PelteLinConstants.FT_DBKEY) ||
					(fMyDefs[idx].Fieldtype == PelteLinConstants.FT_DBKEYID))
				{
					if(!result.Equals(""))
					{
						result = result + " AND ";
					}
					result = result + fMyDefs[idx].Fieldname + "=" + this[idx].getQueryString(dbp);
				}
			}

            if (result.Equals(""))
		        throw new PelteLinException("getPKString: Table has no PK.");
			
			return result;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dbp"></param>
        /// <param name="sTablename"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public virtual int buildInsertStmt(SJDBProperty dbp, string sTablename, ref string sql)
		{
			int result;
			bool addIdPhrase = false;

			string selField = "";
			string selValues = "";

			int idx;
			for(idx = 0; idx < Count; idx++)
			{
				if((fMyDefs[idx].Fieldtype == PelteLinConstants.FT_DATABASE) || 
					(fMyDefs[idx].Fieldtype == PelteLinConstants.FT_DBKEY))
				{
                    if (!this[idx].WriteLockedFromDef)
					{
						if(!selField.Equals(""))
						{
							selField += ",";
						}
						selField = selField + "[" + fMyDefs[idx].Fieldname + "]";
						
						if(!selValues.Equals(""))
						{
							selValues += ",";
						}
						selValues += this[idx].getQueryString(dbp);
					}
				}
				else
				{
					if (fMyDefs[idx].Fieldtype == PelteLinConstants.FT_DBKEYID)
					{
						addIdPhrase = true;
					}
				}
			}
			
			if(!selField.Equals(""))
			{
				result = 0;

				sql = "INSERT INTO " + sTablename + " (" + selField + ") VALUES (" + selValues + ") ";

				if(addIdPhrase)
				{
					sql += dbp.addInsertStmtIDphrase();
					result = 1;
				}
			}
			else
			{
				sql = "";
				result = -1;
			}
			
			if(log.IsDebugEnabled)
			{
				log.Debug("buildInsertStmt is: " + result);
			}

			return result;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dbp"></param>
        /// <param name="sTablename"></param>
        /// <returns></returns>
        public virtual string buildUpdateStmt(SJDBProperty dbp, string sTablename)
		{
			string selStr = "";
			string sqlStr = "UPDATE " + sTablename + " SET ";

			for(int idx = 0; idx < Count; idx++)
			{
                if ((fMyDefs[idx].Fieldtype == PelteLinConstants.FT_DATABASE) ||
                    (fMyDefs[idx].Fieldtype == PelteLinConstants.FT_DBKEY))
                {
                    if (!this[idx].WriteLockedFromDef)
                    {
                        if (this[idx].Changed)
                        {
                            if (!selStr.Equals(""))
                            {
                                sqlStr = sqlStr + selStr + ",";
                            }
                            selStr = "[" + fMyDefs[idx].Fieldname + "]=" + this[idx].getQueryString(dbp);
                        }
                    }
                    else
                    {
                        // Logged for each write-locked field, whether or not it changed.
                        log.Info("Field is write-locked!");
                    }
				}
			}
			
			if(!selStr.Equals(""))
			{
                sqlStr = sqlStr + selStr + " WHERE " + getPKString(dbp);
			}
			else
			{
				sqlStr = "";
			}
			
			if(log.IsDebugEnabled)
			{
				log.Debug("buildUpdateStmt is: " + sqlStr);
			}

			return sqlStr;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lID"></param>
        public virtual void valueToIDField(int lID)
		{
			for(int i=0; i< Count; i++)
			{
				if(fMyDefs[i].Fieldtype == PelteLinConstants.FT_DBKEYID)
				{
					this[i].putAsInteger(lID);
					break;
				}
			}
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sFName"></param>
        /// <param name="sValue"></param>
        public virtual void setStringField(string sFName, string sValue)
        {
            SWDataField itDF = getItemByName(sFName);
            if (itDF != null)
            {
                itDF.putAsString(sValue);
            }
            else
            {
                throw new PelteLinException("setStringField: Field " + sFName + " does not exist.");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sFName"></param>
        /// <param name="dValue"></param>
        public virtual void setDoubleField(string sFName, double dValue)
        {
            SWDataField itDF = getItemByName(sFName);
            if (itDF != null)
            {
                itDF.putAsDouble(dValue);
            }
            else
            {
                throw new PelteLinException("setFloatField: Field " + sFName + " does not exist.");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sFName"></param>
        /// <param name="dtValue"></param>
        public virtual void setDateField(string sFName, DateTime dtValue)
        {
            SWDataField itDF = getItemByName(sFName);
            if (itDF != null)
            {
                itDF.putAsDate(dtValue);
            }
            else
            {
                throw new PelteLinException("setDateField: Field " + sFName + " does not exist.");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sFName"></param>
        /// <param name="sDef"></param>
        /// <returns></returns>
        public virtual string fieldValString(string sFName, string sDef)
        {
            string result;

            SWDataField itDF = getItemByName(sFName);
            if (itDF != null)
            {
                result = itDF.AsString;
            }
            else
            {
                result = sDef;
            }

            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sFName"></param>
        /// <param name="fDef"></param>
        /// <returns></returns>
        public virtual double fieldValDouble(string sFName, double fDef)
        {
            double result;

            SWDataField itDF = getItemByName(sFName);
            if (itDF != null)
            {
                result = itDF.AsDouble;
            }
            else
            {
                result = fDef;
            }

            return result;
        }


        /// <summary>
        /// gets a fields value as a boolean or a default value, should field not exist
        /// </summary>
        /// <param name="sFName"></param>
        /// <param name="bDef"></param>
        /// <returns></returns>
        public virtual bool fieldValBoolean(string sFName, bool bDef)
        {
            bool result;

            SWDataField itDF = getItemByName(sFName);
            if (itDF != null)
            {
                result = itDF.AsBoolean;
            }
            else
            {
                result = bDef;
            }

            return result;
        }

        public virtual int fieldValInteger(string sFName, int iDef)
		{
			int result;

			SWDataField itDF;
			itDF = getItemByName(sFName);
			if(itDF != null)
			{
				result = itDF.AsInteger;
			}
			else
			{
				result = iDef;
			}

			return result;
		}

        /// <summary>
        /// 
        /// </summary>
        public virtual void resetData()
		{
			for(int i = 0; i < Count; i++)
			{
				this[i].resetDataToOrg();
			}
		}

        /// <summary>
        /// 
        /// </summary>
        public virtual void setOrgData()
		{
			for(int i=0; i < Count; i++)
			{
				this[i].setOrgData();
			}
		}

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual bool hasChanges()
        {
            bool result = false;

            for (int i = 0; i < Count; i++)
            {
                if (this[i].Changed)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="showOrg"></param>
        /// <returns></returns>
        public virtual string getValuesToLog(bool showOrg)
		{
			string result = "";

			for(int i=0; i < Count; i++)
			{
				result += MyDefs[i].Fieldname + ": " + this[i].ValToLog;
				if(showOrg)
				{
					result += " \t " + this[i].OrgValToLog;
				}

				if(this[i].Changed)
				{
					result += " \t CHG";
				}
				else
				{
					result += " \t ---";
				}
				result += "\n";
			}

			return result;
		}

        /// <summary>
        /// returns the SWDataField at the indexed position of the Arraylist
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public new SWDataField this[int index]
        {
            get
            {
                return base[index] as SWDataField;
            }
            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// Cuts all textual fields to their defined size. 
        /// Used to make setting of Fields of type String safe wrt SQL Exceptions
        /// </summary>
        public void CutFieldsToFieldsize ()
        {
            int fs;
            for (int i=0; i<Count; i++)
            {
                if (this[i].DatatypeFromDef == PelteLinConstants.VARCHAR) 
                {
                    fs = fMyDefs[this[i].Index].Fieldsize;
                    if (fs > 0)
                    {
                        if (this[i].AsString.Length > fs)
                        {
                            this[i].AsString = this[i].AsString.Substring(0, fs);
                        }
                        else
                        {
                            //no need to cut
                        }
                    }
                    else
                    {
                        //no fieldsize?!?
                    }
                }
                else
                {
                    //no text field, no fiieldsize control needed
                }
            }        
        }

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public virtual string ID
        {
            get
            {
                string strResult = "";
                for (int i=0; i<Count;i++)
                {
                    if ((MyDefs[i].Fieldtype==PelteLinConstants.FT_DBKEY) || (MyDefs[i].Fieldtype==PelteLinConstants.FT_DBKEYID))
                    {
                        if (!strResult.Equals(""))
                        {
                            strResult += PelteLinConstants.SWDELIMETER;
                        }
                        strResult += this[i].AsString;
                    }
                }
                if (strResult.Equals(""))
                {
                    log.Warn("No PK-Data for Object from table " + MyDefs.Tablename);
                }
                return strResult;
            }
        }
    }
        #endregion
}
