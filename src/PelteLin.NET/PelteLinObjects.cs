namespace PelteLin.NET
{
    using System;
    using System.Collections;
    
    /// <summary>  
    ///  Class PelteLinObjects.
    /// 
    ///  PelteLin Baseobject storage.
    ///  Baseclass for list- and tablebased objects
    /// </summary>
    public class PelteLinObjects : ArrayList
    {
      private static log4net.ILog log = log4net.LogManager.GetLogger(
	System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      private string partQuery = "";
      private string countQuery = "";
      private int totalAtParts = -1;

      public string sObjectname;
      public Type tObjectname;
      SWDataFieldDefs fFieldDefs;
      DateTime fTSread;
      DateTime fTSrefresh;
      DateTime fTSstored;
      PelteLinObject fParentObj;
      String fSQL;
      int lastdel = 0;
      int lastins = 0;
      int lastupd = 0;

      int listsize = -1;          // size of list/table, -1 if not set
      int listpos = 0;            // current position of the first item in the list part
      int listlen = 0;            // length of list part to be seen. 0 if not read yet
      string sSortfield = "";     // sortfield
      bool bSortAscending = true; // if true sorted ascending, else descending

      bool fUseSelection;         // True if Selection is used, else false.

      #region getter/setter
      public virtual string PartQuery
      {
          get { return partQuery; }
          set
          {
              if(log.IsDebugEnabled) { log.Debug("called PelteLinObjects.setPartQuery('" + value + "')..."); }
              totalAtParts = -1;
              partQuery = value;
          }
      }

      /// <summary>  
      /// query to get total count of records 
      /// </summary>
      public virtual string CountQuery
      {
          get { return countQuery; }
          set
          {
              if(log.IsDebugEnabled) { log.Debug("called PelteLinObjects.setCountQuery('" + value + "')..."); }
              countQuery = value;
          }
      }

      /// <summary>  
      /// get FieldDefs for this table 
      /// </summary>
      public virtual SWDataFieldDefs FieldDefs
      {
          get { return fFieldDefs; }
      }
      
      /// <summary>  
      /// get size of list/table or size of entire data  
      /// </summary>
      public virtual int Listsize
      {
          get { return (listsize < 0) ? Count : listsize; }
          set { listsize = value; }
      }

      /// <summary>  
      ///  creates a new instance of the given type 
      /// </summary>
      public object CreateNewInstance(Type classType)
      {
	  object classRef = null;

	  Type[] paraTypesNone = new Type[0];
	  System.Reflection.ConstructorInfo[] info = null;
	  info = classType.GetConstructors();
	  if(info.Length == 0) 
	      throw new UnauthorizedAccessException();
	  for(int i=0;i<info.Length;i++) 
          {
	      System.Reflection.ParameterInfo[] paraList = info[i].GetParameters();
	      if(paraList.Length == 0) 
              {
		  classRef = classType.GetConstructor(paraTypesNone).Invoke(
		      new object[0]); 
		  break;
	      }
	      else 
              {
		  if(i == info.Length-1)
		      throw new MethodAccessException();
	      }
	  }
	  return classRef;
      }
    
      /// <summary>  
      /// position of the first record of the list part to be displayed ( 0-index based )
      /// </summary>
      public virtual int Listpos
      {
          get { return listpos; }
          set 
          { 
              if(log.IsDebugEnabled) { log.Debug("called PelteLinObjects.setListpos(" + value + ")..."); }
              listpos = value;
          }
      }

      /// <summary>  
      /// length of list part to be displayed
      /// </summary>
      public virtual int Listlen
      {
          get { return listlen; }
          set { 
              if(log.IsDebugEnabled) { log.Debug("called PelteLinObjects.setListlen(" + value + ")..."); }
              listlen = value; 
          }
      }

      /// <summary>  
      /// sortfield of list
      /// </summary>
      public virtual string Sortfield
      {
          get { return sSortfield; }
          set { sSortfield = value; }
      }

      /// <summary>  
      /// true if sorted ascending, false if descending
      /// </summary>
      public virtual bool SortAscending
      {
          get { return bSortAscending; }
          set { bSortAscending = value; }
      }

      /// <summary>  
      ///  position of first item of the page
      /// </summary>
      public virtual int ListposPageStart
      {
          get
          {
              int ret;
              ret = (listpos + 1 >= Count) ?  Count : listpos + 1;
              if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.getListposPageStart() returning " + System.Convert.ToString(ret)); }
              return ret;
          }
      }

      /// <summary>  
      /// position of last item of the page
      /// </summary>
      public virtual int ListposPageEnd
      {
          get
          {
              int ret;
              ret = (listpos + listlen >= Count) ?  Count : listpos + listlen;
              if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.getListposPageEnd() returning " + System.Convert.ToString(ret)); }
              return ret;
          }
      }

      /// <summary>  
      /// true if end is reached
      /// </summary>
      public virtual bool EndReached
      {
          get
          {
              bool ret;
              ret = (ListposPageEnd == Count) ? true : false ;
              if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.isEndReached() returning " + System.Convert.ToString(ret)); }
              return ret;
          }
      }

      /// <summary>  
      /// true if at start
      /// </summary>
      public virtual bool AtStart
      {
          get
          {
              bool ret;
              ret = (listpos == 0) ? true : false ;
              if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.isAtStart() returning " + System.Convert.ToString(ret)); }
              return ret;
          }
      }

      /// <summary>  
      /// true if at start part
      /// </summary>
      public virtual bool AtStartPart
      {
          get
          {
              bool ret;
              ret = (listpos == 0) ? true : false ;
              if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.isAtStartPart() returning " + System.Convert.ToString(ret)); }
              return ret;
          }
      }

      /// <summary>  
      /// return max index
      /// </summary>
      public virtual int MaxIdx
      {
          get
          {
              int ret = -1;

              for(int i=0;i<Count;i++) 
              {
                  if(((PelteLinObject)this[i]).Index > ret) 
                      ret = ((PelteLinObject)this[i]).Index;
              }
              return ret;
          }
      }

      /// <summary>  
      /// return record size the list currently holds, which is not deleted
      /// </summary>
      public virtual int RealSize
      {
          get
          {
              int ret = 0;
              PelteLinObject object_Renamed;

              for(int i=0;i<Count;i++) 
              {
                  object_Renamed = (PelteLinObject)this[i];
                  if((object_Renamed.State != PelteLinObject.ST_DEL) && (object_Renamed.State != PelteLinObject.ST_DELNC))
                      ret++;
              }
              if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.getRealSize() returning " + System.Convert.ToString(ret)); }
              return ret;
          }
      }

      /// <summary>  
      ///  Deleted objects after last Store 
      /// </summary>
      public virtual int LastDel
      {
          get { return lastdel; }
      }
      
      /// <summary>  
      ///  inserted objects after last Store 
      /// </summary>
      public virtual int LastIns
      {
          get { return lastins; }
      }
      
      /// <summary>  
      ///  updated objects after last Store 
      /// </summary>
      public virtual int LastUpd
      {
          get { return lastupd; }
      }
      
      /// <summary>  
      /// Modified objects after last Store 
      /// </summary>
      public virtual int LastModified
      {
          get { return lastdel + lastins + lastupd; }
      }

      #endregion

      /// <summary>  
      /// Constructor
      /// </summary>
      public PelteLinObjects(String theObjectname) : base()
      {
          sObjectname = theObjectname;
          fFieldDefs = new SWDataFieldDefs();
          fTSread = new DateTime(0);
          fTSrefresh = new DateTime(0);
          fTSstored = new DateTime(0);
          fSQL = "";
          fParentObj = null;

          fUseSelection = false;
      }

      public PelteLinObjects(Type theObjectname) : base()
      {
          tObjectname = theObjectname;
          fFieldDefs = new SWDataFieldDefs();
          fTSread = new DateTime(0);
          fTSrefresh = new DateTime(0);
          fTSstored = new DateTime(0);
          fSQL = "";
          fParentObj = null;

          fUseSelection = false;
      }

      /// <summary>  
      /// reads objects from a sql query
      /// </summary>
      /// <param name="dbp"> Database property object needed for proper tablename prefixing
      /// </param>
      /// <param name="sDoSQL"> the select string read
      /// </param>
      /// <returns> true if successfull 
      /// </returns>
      public virtual bool readCollFromDB(SJDBProperty dbp, String sDoSQL)
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.readCollFromDB('" + sDoSQL + "')..."); }

          bool fIsOK = false;

          if(dbp == null) 
          { log.Error(" readCollFromDB() dbp is null!"); }
          Clear();             // clear old content

          SJQuery theQuery = dbp.SJQuery;
          if(theQuery == null) 
          { log.Error(" readCollFromDB() SJQuery is null!"); }

          try 
          {
              fSQL = sDoSQL;
              theQuery.SQL = fSQL;
              theQuery.open();
              
	      bool hasErrors = false;
              while (theQuery.ResultSet.Read())
              {
		  Type classType;
		  if(tObjectname != null) 
		      classType = tObjectname;
		  else {
		      classType = Type.GetType(sObjectname, true);
		  }
                  PelteLinObject object_Renamed = (PelteLinObject) CreateNewInstance(classType);
                  
                  object_Renamed.initObject(this,Count);
                  if(!object_Renamed.readFromRecord(dbp,theQuery.ResultSet)) 
                      hasErrors = true;
                  Add(object_Renamed);
              }
              if(log.IsDebugEnabled) { log.Debug(" readCollFromDB() has read " + System.Convert.ToString(Count) + " objects."); }

              fTSread = DateTime.Now;
              fTSstored = new DateTime(0);
              fIsOK = !(hasErrors);
          }
          catch(Exception e)
          {
              log.Error("Error in PelteLinObjects::readCollFromDB: " + e.Message, e);
	      if(theQuery != null) 
		  log.Error(" used statement: '" + theQuery.SQL + "'")
		      ;
              fIsOK = false;
          }
          if(theQuery != null)
              theQuery.setFree();

          return fIsOK;
      }

      /// <summary>  
      /// returns the total Number of records which would be read with readPartFromDB
      /// </summary>
      /// <param name="dbp"> Database property object needed for proper tablename prefixing
      /// </param>
      /// <returns> number of total records
      /// </returns>
      public virtual int getTotalRecords(SJDBProperty dbp)
      {
          if(totalAtParts < 0)
              if(countQuery != null && !("".Equals(countQuery)))
              {
                  try {
                      totalAtParts = dbp.getInt(countQuery, "anz");
                  } catch(Exception e) {
                      log.Error("Error in PelteLinObjects::getTotalRecords: " + e.Message, e)
                          ;
                      totalAtParts = 0;
                  }
              }
              else {
                  log.Warn("  getTotalRecords has no countQuery");
                  totalAtParts = 0;
              }
          if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.getTotalRecords() returning " + System.Convert.ToString(totalAtParts)); }
          return totalAtParts;
      }

      /// <summary>  
      /// reads objects from a sql query as a part of the total result
      /// </summary>
      /// <param name="dbp"> Database property object needed for proper tablename prefixing
      /// </param>
      /// <param name="pos">  position of the first object to be read
      /// </param>
      /// <param name="cnt">  count of objects to be read
      /// </param>
      /// <returns> true if successfull 
      /// </returns>
      public virtual bool readPartFromDB(SJDBProperty dbp, int pos, int cnt)
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.readPartFromDB(pos=" + pos + ", cnt=" + cnt + ")..."); }

          bool fIsOK = false;

          if(pos == 0) 
              pos = 1;
          Clear();             // clear old content

          SJQuery theQuery = dbp.SJQuery;
          if(theQuery == null) 
          { log.Error(" readPartFromDB() SJQuery is null!"); }

          try 
          {
              if("".Equals(partQuery)) 
              {
                  throw new PelteLinException("readPartFromDB: no query set.");
              }

              // using SQL per product
              fSQL = "select * from (select a.*, rownum r from (" + partQuery + ") a where rownum < " +
                  (pos+cnt) + ") b where r >= " + (pos);
              
              theQuery.SQL = fSQL;
              theQuery.open();
              if (log.IsDebugEnabled) { log.Debug(" readPartFromDB() query open: '" + fSQL + "'"); }
              
	      bool hasErrors = false;
              while (theQuery.ResultSet.Read())
              {
                  Type classType;
                  if(tObjectname != null)
                      classType = tObjectname;
                  else
                      classType = System.Type.GetType(sObjectname);
                  PelteLinObject object_Renamed = (PelteLinObject) CreateNewInstance(classType);
                  object_Renamed.initObject(this,Count);
                  if(!object_Renamed.readFromRecord(dbp,theQuery.ResultSet)) 
                      hasErrors = true;
                  Add(object_Renamed);
              }
              if(log.IsDebugEnabled) { log.Debug(" readPartFromDB() has read " + System.Convert.ToString(Count) + " objects."); }

              fTSread = DateTime.Now;
              fTSstored = new DateTime(0);
              fIsOK = !(hasErrors);
          }
          catch(Exception e)
          {
              log.Error("Error in PelteLinObjects::readPartFromDB: " + e.Message, e);
	      if(theQuery != null) 
		  log.Error(" used statement: '" + theQuery.SQL + "'")
		      ;
              fIsOK = false;
          }
          if(theQuery != null)
              theQuery.setFree();

          return fIsOK;
      }

      /// <summary>  
      /// reads a part of a sql query result set using the given
      /// part query.
      /// </summary>
      /// <param name="dbp"> Database property object needed for proper tablename prefixing
      /// </param>
      /// <param name="partQry">  select statement to retrieve the elements of the requested part
      /// </param>
      /// <param name="countQry">  select statement to retrieve the total count of possible items
      /// </param>
      /// <returns> true, if successful.
      /// </returns>
      public virtual bool readCollFromDBasPart(SJDBProperty dbp, String partQry, String countQry)
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.readCollFromDBasPart('" + partQry + "', '" + countQry + "')..."); }
          PartQuery = partQry;
          CountQuery = countQry;

          listpos = 0;

          return readPartFromDB(dbp, listpos, listlen);
      }
      
      /// <summary>  
      /// Finds an object by its id
      /// </summary>
      public virtual PelteLinObject findObjectByID(String sID)
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.findObjectByID('" + sID + "')..."); }

          PelteLinObject objRet = null;
          
          for (int objnr = 0; objnr < Count; ++objnr)
          {
              if(((PelteLinObject)this[objnr]).State != PelteLinObject.ST_DEL && ((PelteLinObject)this[objnr]).State != PelteLinObject.ST_DELNC) {
                  if(((PelteLinObject) this[objnr]).Fields.ID.Equals(sID)) 
                  {
                      objRet = (PelteLinObject) this[objnr];
                      break;
                  }
              }
          }

          if (log.IsDebugEnabled)
          {
              if (objRet == null)
                  { log.Debug("PelteLinObjects.findObjectByID found none."); }
              else
                  { log.Debug("PelteLinObjects.findObjectByID found an object."); }
          }
          return objRet;
      }
      
      /// <summary>  
      /// Finds a certain object in the list.
      /// </summary>
      public virtual PelteLinObject findObject(PelteLinObject obj)
      {
          PelteLinObject objRet = null;
          
          for (int objnr = 0; objnr < Count; ++objnr)
          {
              if(this[objnr] == obj) 
              {
                  objRet = (PelteLinObject) this[objnr];
                  break;
              }
          }

          if (log.IsDebugEnabled)
          {
              if (objRet == null)
                  { log.Debug("PelteLinObjects.findObject found none."); }
              else
                  { log.Debug("PelteLinObjects.findObject found an object."); }
          }
          return objRet;
      }
  
      /// <summary>  
      /// reading the collection from a paging query
      /// </summary>
      public virtual bool readPagingFromDB(SJDBProperty dbp, int pos, int cnt, String tablename, 
          String order, String where_with_where)
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.readPagingFromDB(pos=" + pos + ", cnt=" + cnt + 
              ", tablename=" + tablename + ", order=" + order + ", where=" + where_with_where + "...");
          }

          bool fIsOK = false;

          if(pos == 0) 
              pos = 1;
          Clear();             // clear old content

          SJQuery theQuery = dbp.SJQuery;
          if(theQuery == null) 
          { log.Error(" readPagingFromDB() SJQuery is null!"); }

          try 
          {
              // using SQL per product
              fSQL = "WITH Ordered AS (SELECT ROW_NUMBER() OVER (ORDER BY " + order + ") AS RowNumber, * FROM " + 
                  tablename + " " + where_with_where +")"; 

              fSQL = fSQL + "SELECT * FROM Ordered WHERE RowNumber between " + pos + " and " + (pos + cnt - 1) + ";";
              theQuery.SQL = fSQL;
              theQuery.open();
              if (log.IsDebugEnabled) { log.Debug(" readPagingFromDB() query open: '" + fSQL + "'"); }
              
	      bool hasErrors = false;
              while (theQuery.ResultSet.Read())
              {
		      Type classType;
		      if(tObjectname != null) 
			  classType = tObjectname;
		      else {
			  classType = Type.GetType(sObjectname, true);
		      }
		      PelteLinObject object_Renamed = (PelteLinObject) CreateNewInstance(classType);
                  
                  object_Renamed.initObject(this,Count);
                  if(!object_Renamed.readFromRecord(dbp,theQuery.ResultSet)) 
                      hasErrors = true;
                  Add(object_Renamed);
              }
              if(log.IsDebugEnabled) { log.Debug(" readPagingFromDB() has read " + System.Convert.ToString(Count) + " objects."); }

              fTSread = DateTime.Now;
              fTSstored = new DateTime(0);
              fIsOK = !(hasErrors);
          }
          catch(Exception e)
          {
              log.Error("Error in PelteLinObjects::readPagingFromDB: " + e.Message, e);
	      if(theQuery != null) 
		  log.Error(" used statement: '" + theQuery.SQL + "'")
		      ;
              fIsOK = false;
          }
          if(theQuery != null)
              theQuery.setFree();

          return fIsOK;
      }

      /// <summary>  
      /// Finds an object by value of a certain field
      /// </summary>
      public virtual PelteLinObject findObjectByVal(String sField, String sVal)
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.findObjectByVal(field='" + sField + "', value='" + sVal + "')..."); }

          PelteLinObject objRet = null;
          
          for (int objnr = 0; objnr < Count; ++objnr)
          {
              {
                  if(((PelteLinObject)this[objnr]).State != PelteLinObject.ST_DEL && ((PelteLinObject)this[objnr]).State != PelteLinObject.ST_DELNC) {
                  if(((PelteLinObject) this[objnr]).getFieldByName(sField).AsString.Equals(sVal)) 
                  {
                      objRet = (PelteLinObject) this[objnr];
                      break;
                  }
                  }
              }
          }

          if (log.IsDebugEnabled)
          {
              if (objRet == null)
                  { log.Debug("PelteLinObjects.findObjectByVal found none."); }
              else
                  { log.Debug("PelteLinObjects.findObjectByVal found an object."); }
          }
          return objRet;
      }
      
      /// <summary>  
      /// Finds an object by its index
      /// </summary>
      public virtual PelteLinObject findObjectByIndex(int idx)
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.findObjectByIndex(" + idx + ")..."); }

          PelteLinObject objRet = null;
          
          for (int objnr = 0; objnr < Count; ++objnr)
          {
              {
                  if(((PelteLinObject)this[objnr]).State != PelteLinObject.ST_DEL && ((PelteLinObject)this[objnr]).State != PelteLinObject.ST_DELNC) {
                  if(((PelteLinObject) this[objnr]).Index == idx) 
                  {
                      objRet = (PelteLinObject) this[objnr];
                      break;
                  }
                  }
              }
          }

          if (log.IsDebugEnabled)
          {
              if (objRet == null)
                  { log.Debug("PelteLinObjects.findObjectByIndex found none."); }
              else
                  { log.Debug("PelteLinObjects.findObjectByIndex found an object."); }
          }
          return objRet;
      }
      
      /// <summary>  
      /// Finds an object by next value of a certain index, else by the next lower one
      /// </summary>
      public virtual PelteLinObject findObjectByIndexNext(int idx)
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.findObjectByIndexNext(" + idx + ")..."); }

          PelteLinObject objRet = null;
          
          for (int objnr = 0; objnr < Count; ++objnr)
          {
              {
                  if(((PelteLinObject)this[objnr]).State != PelteLinObject.ST_DEL && ((PelteLinObject)this[objnr]).State != PelteLinObject.ST_DELNC) {
                  if(((PelteLinObject) this[objnr]).Index > idx) 
                  {
                      objRet = (PelteLinObject) this[objnr];
                      break;
                  }
                  }
              }
          }

          if(objRet == null) {
              for(int i = idx-1; i >= 0; i--) {
                  PelteLinObject newObj = findObjectByIndex(i);
                  if(newObj != null) {
                      objRet = newObj;
                      break;
                  }
              }
          }

          if (log.IsDebugEnabled)
          {
              if (objRet == null)
                  { log.Debug("PelteLinObjects.findObjectByIndexNext found none."); }
              else
                  { log.Debug("PelteLinObjects.findObjectByIndexNext found an object."); }
          }
          return objRet;
      }
      #region storing
      
      /// <summary>  
      /// Stores objects into database
      /// </summary>
      public virtual bool storeCollInDB(SJDBProperty dbp)
      {
          bool fIsOK = true;

          lastdel = 0;
          lastins = 0;
          lastupd = 0;
          try {
              if(log.IsDebugEnabled) {
                  log.Debug("StoreCollInDB: now storing necessary items out of " + System.Convert.ToString(Count));
              }

              for(int i=0;i<Count;++i) 
              {
		  fIsOK = ((PelteLinObject)this[i]).storeInRecord(dbp) && fIsOK;
              }
              fTSstored = DateTime.Now;

              if(log.IsDebugEnabled) {
                  log.Debug(" Results --> out of " + System.Convert.ToString(Count) + ": " +
                      "inserted=" + lastins + ", updated=" + lastupd + ", deleted=" + lastdel + "");
              }
              removeDeleted();
          }
          catch(Exception e) {
              log.Error("Error in PelteLinObjects.storeCollInDB.", e);
              fIsOK = false;
          }

          return fIsOK;
      }
      #endregion

      /// <summary>  
      /// checks whether the object is in the collection and marked as deleted
      /// </summary>
      public virtual bool isInCollAndNotDeleted(PelteLinObject obj)
      {
          bool bRet = false;
              
          for (int objnr = 0; objnr < Count; ++objnr)
          {
              if(this[objnr] == obj) 
              {
                  if(((PelteLinObject)this[objnr]).State == PelteLinObject.ST_DEL || 
                      ((PelteLinObject)this[objnr]).State == PelteLinObject.ST_DELNC)
                      bRet = true;
                  break;
              }
          }
          return bRet;
      }
      #region deleting
      
      /// <summary>  
      /// Removes objects from collection and database.
      /// </summary>
      public virtual bool deleteObject(SJDBProperty dbp, PelteLinObject obj) {
          bool fIsOK = true;
          try {
              switch(obj.State) {
              case PelteLinObject.ST_NEW:
                  // new -> remove it from memory
                  log.Debug("Object to delete is new...");
                  Remove(obj);
                  break;
              case PelteLinObject.ST_UPD:
                  // changed. change state to deleted and store object
                  obj.State = PelteLinObject.ST_DEL;
                  fIsOK = storeCollInDB(dbp);
                  if (fIsOK == false) {
                      log.Error("Saving data after deletion failed.");
                      fIsOK = false;
                  }
                  else {
                      if (obj.State == PelteLinObject.ST_DELNC) {
                          // remove if state deletednocommit (must be committed yet)
                          log.Debug("Remove deleted object from collection...");
                          Remove(obj);
                      }
                  }
                  break;
              case PelteLinObject.ST_DEL:
              case PelteLinObject.ST_DELNC:
                  log.Info("Object already deleted...");
                  break;
              }
          }
          catch (Exception e) {
              log.Error("Error in PelteLinObjects::deleteObject.", e);
              fIsOK = false;
          }
          if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.deleteObject() returning " + System.Convert.ToString(fIsOK)); }

          return fIsOK;
      }
      
      /// <summary>  
      /// removes all to be deleted objects from list for not storing them again.
      /// </summary>
      public virtual void removeDeleted() {
          for(int objnr = 0; objnr < Count;) {
              if(((PelteLinObject)this[objnr]).State == PelteLinObject.ST_DELNC) 
              {
                  RemoveAt(objnr);
              } else
                  objnr++;
          }
      }

      /// <summary>  
      /// integrates a certain value in all objects of the family
      /// </summary>
      public virtual void integrateToFamily(String sFieldname, String sVal)
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.integrateToFamily(field='" + sFieldname + "', value='" + sVal + "')..."); }

          for (int objnr = 0; objnr < Count; ++objnr)
          {
              if(!((PelteLinObject) this[objnr]).getFieldByName(sFieldname).AsString.Equals(sVal)) 
              {
                  ((PelteLinObject) this[objnr]).getFieldByName(sFieldname).putAsString(sVal);
                  ((PelteLinObject) this[objnr]).setChanged(true);
              }
          }
    }
  
      /// <summary>  
      /// integrates a certain value in all objects of the family
      /// </summary>
      public virtual void integrateToFamily(String sFieldname1, String sVal1, 
          String sFieldname2, String sVal2)
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.integrateToFamily(" +
              "field1='" + sFieldname1 + "', value1='" + sVal1 + 
              "', field2='" + sFieldname2 + "', value2='" + sVal2 + "')..."); }

          for (int objnr = 0; objnr < Count; ++objnr)
          {
              if(!((PelteLinObject) this[objnr]).getFieldByName(sFieldname1).AsString.Equals(sVal1) || 
                  !((PelteLinObject) this[objnr]).getFieldByName(sFieldname2).AsString.Equals(sVal2)) 
              {
                  ((PelteLinObject) this[objnr]).getFieldByName(sFieldname1).putAsString(sVal1);
                  ((PelteLinObject) this[objnr]).getFieldByName(sFieldname2).putAsString(sVal2);
                  ((PelteLinObject) this[objnr]).setChanged(true);
              }
          }
    }
  
    #endregion
  
      #region "selection methodes
      
      /// <summary>  
      /// selects all objects of a family
      /// </summary>
      public virtual void selectAll()
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.selectAll()..."); }

          for(int i=0;i<Count;++i) 
          {
              ((PelteLinObject) this[i]).Selected = true;
          }
      }

      /// <summary>  
      /// unselects all objects of a family
      /// </summary>
      public virtual void unselectAll()
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.unselectAll()..."); }

          for(int i=0;i<Count;++i) 
          {
              ((PelteLinObject) this[i]).Selected = false;
          }
      }
      #endregion

      #region "view helper methodes
      /// <summary>  
      ///  position of first item of the page
      /// </summary>
      public virtual int getListposPageStartPart(SJDBProperty dbp)
      {
          int ret;
          ret = (listpos + 1 >= getTotalRecords(dbp)) ?  getTotalRecords(dbp) : listpos + 1;
          if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.getListposPageStartPart() returning " + System.Convert.ToString(ret)); }
          return ret;
      }

      /// <summary>  
      /// position of last item of the page
      /// </summary>
      public virtual int getListposPageEndPart(SJDBProperty dbp)
      {
          int ret;
          ret = (listpos + listlen >= getTotalRecords(dbp)) ?  getTotalRecords(dbp) : listpos + listlen;
          if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.getListposPageEndPart() returning " + System.Convert.ToString(ret)); }
          return ret;
      }

      /// <summary>  
      /// true if end is reached
      /// </summary>
      public virtual bool isEndReachedPart(SJDBProperty dbp)
      {
          bool ret;
          ret = (getListposPageEndPart(dbp) == getTotalRecords(dbp)) ? true : false ;
          if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.isEndReachedPart() returning " + System.Convert.ToString(ret)); }
          return ret;
      }

      /// <summary>  
      /// sets pos and len one page higher
      /// </summary>
      /// <returns> false if end was reached and pos was not increased
      /// </returns>
      public virtual bool nextParts()
      {
          bool ret = false;

          if(listpos + listlen < Listsize) 
          {
              listpos = listpos + listlen;
              ret = true;
          }
          if(listpos >= Listsize)
              listpos = Listsize - listlen;
          
          if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.nextParts() returning " + System.Convert.ToString(ret)); }
          return ret;
      }

      /// <summary>  
      /// sets pos and len one page lower
      /// </summary>
      /// <returns> false if start was reached and pos was not decreased
      /// </returns>
      public virtual bool prevParts()
      {
          bool ret = false;

          if(listpos > 0) 
          {
              listpos = listpos - listlen;
              ret = true;
          }
          if(listpos < 0)
              listpos = 0;

          if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.prevParts() returning " + System.Convert.ToString(ret)); }
          return ret;
      }
      
      /// <summary>  
      /// loads the next page from database
      /// </summary>
      /// <returns> false if reading the page failed
      /// </returns>
      public virtual bool loadNextParts(SJDBProperty dbp)
      {
          bool ret = false;

          if(listpos + listlen < getTotalRecords(dbp))
              listpos = listpos + listlen;
          if(listpos >= getTotalRecords(dbp))
              listpos = getTotalRecords(dbp) - listlen;
          
          try {
              ret = readPartFromDB(dbp, listpos+1, listlen);
          } catch(Exception e) {
              log.Error("loadNextParts failed.", e);
          }

          if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.loadNextParts() returning " + System.Convert.ToString(ret)); }
          return ret;
      }

      /// <summary>  
      /// loads the previous page from database
      /// </summary>
      /// <returns> false if reading the page failed
      /// </returns>
      public virtual bool loadPrevParts(SJDBProperty dbp)
      {
          bool ret = false;

          if(listpos > 0)
              listpos = listpos - listlen;
          if(listpos < 0)
              listpos = 0;

          try {
              ret = readPartFromDB(dbp, listpos+1, listlen);
          } catch(Exception e) {
              log.Error("loadPrevParts failed.", e);
          }

          if (log.IsDebugEnabled) { log.Debug("leaving PelteLinObjects.loadPrevParts() returning " + System.Convert.ToString(ret)); }
          return ret;
      }
      #endregion      
  
      /// <summary>  
      ///  add delete
      /// </summary>
      public virtual void addDel()
      {
          lastdel++;
      }
      
      /// <summary>  
      ///  add insert
      /// </summary>
      public virtual void addIns()
      {
          lastins++;
      }
      
      /// <summary>  
      ///  add update
      /// </summary>
      public virtual void addUpd()
      {
          lastupd++;
      }
      
      /// <summary>  
      /// set all items to new
      /// </summary>
      public virtual void setAllNew()
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.setAllNew()..."); }

          for(int objnr = 0; objnr < Count; ++objnr) 
          {
              if(((PelteLinObject)this[objnr]).State != PelteLinObject.ST_DEL &&
                  ((PelteLinObject)this[objnr]).State != PelteLinObject.ST_DELNC)
                  ((PelteLinObject)this[objnr]).State = PelteLinObject.ST_NEW;
          }
      }

      /// <summary>  
      /// set all items to deleted
      /// </summary>
      public virtual void setAllDel()
      {
          if (log.IsDebugEnabled) { log.Debug("called PelteLinObjects.setAllDel()..."); }

          for(int objnr = 0; objnr < Count; ++objnr) 
          {
              switch(((PelteLinObject)this[objnr]).State) 
              {
              case PelteLinObject.ST_NEW:
              case PelteLinObject.ST_DELNC:
                  ((PelteLinObject)this[objnr]).State = PelteLinObject.ST_DELNC;
                  break;
              default:
                  ((PelteLinObject)this[objnr]).State = PelteLinObject.ST_DEL;
                  break;
              }
          }
      }

      public virtual void logObjects(bool showOrg) {
          if(Count > 0) {
              log.Info("Logging all " + Count + " objects of " + FieldDefs.Tablename + "\n---------------------------");
              for(int objnr=0;objnr<Count;objnr++) {
                  log.Info("  item no " + objnr + ": ");
                  if(this[objnr] != null)
                      ((PelteLinObject)this[objnr]).logObject(showOrg);
                  else
                      log.Info("   object is null!");
              }
          } else {
              log.Info("No items of " + FieldDefs.Tablename);
          }
      }
    }
}
