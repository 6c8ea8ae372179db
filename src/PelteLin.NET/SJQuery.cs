/*
 * Holds one pooled database slot: a SqlConnection, a SqlCommand, the last SqlDataReader and an
 * optional SqlTransaction, with a State number that SJQueries uses to pick free slots. A caller
 * sets SQL, then calls open to read rows through ResultSet or execSQL for a non-query, then calls
 * close or setFree. The inTransactionMode flag on the shared SJDBProperty decides throughout
 * whether connections close and whether the command is enlisted in the transaction. startTA opens
 * the transaction, and commitTA or rollbackTA ends it and clears that flag.
 */
using System;
using System.Data.SqlClient;
using log4net;
using System.Reflection;
namespace PelteLin.NET
{
	/// <summary> Wrapper for a SQL query. Opens a connection for the query.
	/// 
	/// </summary>
	/// <seealso cref="SJQueries">
	/// </seealso>
	public class SJQuery
	{
		/// <summary>
		/// 0 after InitBlock, 1 after construction, 2 after setFree outside a transaction.
		/// SJQueries sets 4 while the query is handed out and treats any other value as free.
		/// </summary>
		private int iState;
		private SJDBProperty dbpParent;
		private System.String sSQLStmt;
		private long lRecordCount;

		private void  InitBlock()
		{
			iState = 0;
		}
		/// <summary> enter a sql statement</summary>
		public virtual System.String SQL
		{
			get
			{
				return sSQLStmt;
			}
			
			set
			{
				sSQLStmt = value;
			}
			
		}
		/// <summary> return recordset for this sql execution </summary>
		public virtual SqlDataReader ResultSet
		{
			get
			{
				return datareader;
			}
			
		}
		/// <summary> return statement</summary>
		public virtual SqlCommand Statement
		{
			get
			{
				return cmd;
			}
			
			set
			{
				cmd = value;
			}
			
		}
		public virtual int State
		{
			get
			{
				return iState;
			}
			
			set
			{
				iState = value;
			}
			
		}
		public virtual int Index
		{
			get
			{
				return idx;
			}
			
		}
		public virtual SqlConnection Connection
		{
			get
			{
				return con;
			}
			
			set
			{
				con = value;
			}
			
		}
		private int idx = -1;
		private SqlConnection con = null;
		private SqlCommand cmd = null;
		private SqlDataReader datareader = null;
		private SqlTransaction transaction = null;
    // log4net
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		
		/// <summary>
		/// Exceptions are only logged, so a failed construction can leave a query whose connection
		/// or command is null.
		/// </summary>
		public SJQuery(SJDBProperty dbp, int idx)
		{
			try
			{
				InitBlock();
				this.idx = idx;
				iState = 1;
				dbpParent = dbp;
				con = new SqlConnection(dbpParent.ConnectionString);
				cmd = new SqlCommand();
			}
			catch (System.Exception exc)
			{
        log.Error("Error creating a SJQuery", exc);
			}
		}
		
		/// <summary> A SJQuery is released and ready for usage.</summary>
		public virtual void  setFree()
		{
			lock (this)
			{
				try
				{
          // always try to close the connection
					if (datareader != null)
					{
	          datareader.Close();
						datareader = null;
					}
					
					// cmd becomes null, so Statement must be assigned again before open or
					// execSQL; the SJQueries getter does this when it hands the query out.
					if (cmd != null)
					{
						cmd = null;
					}
					// While the shared flag is set, the connection stays open and State is not
					// reset, so the pool does not treat this query as free.
					if (!dbpParent.inTransactionMode)
					{
            if (con.State == System.Data.ConnectionState.Open)
            {
              log.Debug("SJQuery(" + idx + "): Closing open connection...");

              con.Close();
            }
            else if (con.State == System.Data.ConnectionState.Closed)
            {
              log.Debug("SJQuery(" + idx + "): Connection is already closed.");
            }
            else
            { 
              log.Warn("SJQuery(" + idx + "): Connection to close is in state " + con.State + ". Trying to close...");
              try 
              {
                con.Close();
              }
              catch(Exception exc)
              {
                // This may throw an exception if the connection can not be closed for the current connection state
                log.Error("SJQuery(" + idx + "): Closing connection in non-open state failed.", exc);

              }
            }
						State = 2;
					}
					else
					{
						//Reset Command to avoid connection is currently executing erros
						Statement = new SqlCommand();
            log.Debug("SJQuery(" + idx + "): In Transaction. Connection stays open.");
					}
				}
				catch (System.Exception exc)
				{
					log.Error("SJQuery.setFree failed.", exc);
				}
			}
		}
		
		/// <summary> Starting a transaction.</summary>
		public virtual void  startTA()
		{
			try 
			{
        log.Debug("SJQuery(" + idx + "): Opening new connection to start a transaction...");
				// A fresh connection replaces con so the transaction is bound to it. execSQL and
				// open reuse con because it is open, and attach the transaction only while
				// inTransactionMode is set, which this method does not set.
				con = new SqlConnection(dbpParent.ConnectionString);
				con.Open();
				transaction = con.BeginTransaction();

      }
			catch(System.Exception exc)
			{
				log.Error("Error at starting transaction.", exc);
				setFree();
				throw;
			}
		}
		
		/// <summary> Commiting a started transaction.</summary>
		public virtual void  commitTA()
		{
			try 
			{
				transaction.Commit();
				// Clearing the shared flag first means later close and setFree calls close
				// connections again.
				dbpParent.inTransactionMode = false;
        if (con.State == System.Data.ConnectionState.Open)
        {
          log.Debug("SJQuery(" + idx + "): Closing an open connection after commiting the transaction...");

          con.Close();
        }
			}
			catch(System.Exception exc)
			{
				log.Error("Error at commiting transaction.", exc);
				throw;
			}
		}
		
		/// <summary> Rollback a started transaction.</summary>
		public virtual void  rollbackTA()
		{
			try 
			{
				// Unlike commitTA, failures here are logged but not rethrown.
				transaction.Rollback();
				dbpParent.inTransactionMode = false;
        
        if (con.State == System.Data.ConnectionState.Open)
        {
          log.Debug("SJQuery(" + idx + "): Closing an open connection after rollback of the transaction...");

          con.Close();
        }
			}
			catch(System.Exception exc)
			{
				log.Error("Error at transaction Rollback.", exc);
			}
		}

		
    public virtual void execSQL()
    {
      // -1 leaves CommandTimeout at the command's current value.
      execSQL(-1);
    }
    
    public virtual void execSQL(int commandTimeOutInSeconds)
    {
      // A connection in any state other than Open is replaced with a new one, not reopened.
      if (con.State != System.Data.ConnectionState.Open)
      {
        log.Debug("SJQuery(" + idx + "): Opening new connection in execSQL...");
        con = new SqlConnection(dbpParent.ConnectionString);
        con.Open();
      }

      cmd.Connection = con;
      
      if (dbpParent.inTransactionMode)
      {
        cmd.Transaction = transaction;
      }
      cmd.CommandText = sSQLStmt;

      if (commandTimeOutInSeconds >= 0)
      {
         cmd.CommandTimeout = commandTimeOutInSeconds; 
      }

      cmd.ExecuteNonQuery();
    }
    
    public virtual void open()
		  {
			if (cmd == null)
			{
				log.Error(" statement is NULL!");
			}
      if (log.IsDebugEnabled)
      {
        log.Debug(" executing Query '" + sSQLStmt + "'...");
      }

			if (con.State != System.Data.ConnectionState.Open)
      {
        log.Debug("SJQuery(" + idx + "): Opening new connection for a SJQuery.open...");
        con = new SqlConnection(dbpParent.ConnectionString);
        con.Open();
      }
			cmd.Connection = con;

      cmd.CommandText = sSQLStmt;
			if (dbpParent.inTransactionMode)
			{
				cmd.Transaction = transaction;
			}
			// The reader stays open for ResultSet until close or setFree, which also close the
			// connection outside a transaction.
			datareader = cmd.ExecuteReader();		  
		}
		
		/// <summary>
		/// Unlike setFree, this keeps the command and does not change State.
		/// </summary>
		public virtual void close()
		{
			if (datareader != null)
			{
        if (!datareader.IsClosed)
				  datareader.Close();
			}
			if (!dbpParent.inTransactionMode)
			{
        if (con.State == System.Data.ConnectionState.Open)
        {
          log.Debug("SJQuery(" + idx + "): Closing an open connection on closing SJQuery...");

          con.Close();
        }
			}
			else
			{
				//Normaly, do not close the connection immediately
			}
		}
	}
}
