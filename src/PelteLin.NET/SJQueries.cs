using System;
using System.Collections;
using System.Data.SqlClient;
using log4net;
using System.Reflection;

namespace PelteLin.NET
{
	public class SJQueries:ArrayList
	{
		private SJDBProperty dbp;

		private void  InitBlock()
		{
		}
		public virtual SJQuery SJQuery
		{
			/// <summary> searches the free SJQuery in the pool</summary>
			get
			{
				lock (this)
				{
					SJQuery sjq = null;
					
					for (int i = 0; (i < Count); i++)
					{
						int currentidx = (lastqry + i + 1) % this.Count;
						SJQuery cursjq = ((SJQuery) this[currentidx]);
						
						if (cursjq.State != 4)
						{
							// found an free SJQuery
							cursjq.State = 4;
							sjq = cursjq;
							lastqry = currentidx;
							
							cursjq.Connection = new SqlConnection(dbp.ConnectionString);
							cursjq.Statement = new SqlCommand();
							
							break;
						}
						else
						{
							log.Debug(" SJQuery (" + currentidx + ") is already used...");
						}
					}

					if (sjq == null)
					{
						// did not find a free SJQuery
						log.Info("  no free SJQuery found...");
						if (this.Count < HARD_BUFFER_LIMIT)
						{
							// create a new SJQuery
							log.Info("    create a new SJQuery (" + (this.Count + 1) + ")...");
							sjq = new SJQuery(dbp, this.Count);
							sjq.State = 4;
							Add(sjq);
							lastqry = Count - 1;
						}
						else
						{
							log.Error("  limit (" + HARD_BUFFER_LIMIT + ") exceeded.");
							throw new PelteLinException("Can not create new SJQuery. Too many in use!");
						}
					}
					if (sjq != null)
					{
					}
					else
					{
						log.Error("no SJQuery to return!");
					}
					return sjq;
				}
			}
			
		}
    // log4net
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private int lastqry = - 1;
		
		/// <summary> the quantity of SJQuery objects opened when the class is instantiated the first time
		/// 
		/// </summary>
		/// <seealso cref="This">
		/// number will grow (see HARD_BUFFER_LIMIT) because more threads are working.
		/// </seealso>
		public const int DEFAULT_BUFFER_SIZE = 20;
		
		/// <summary> maximal number of SJQueries are opend in parallel. 
		/// 
		/// </summary>
		/// <seealso cref="Why You should not change this">
		/// because else you will open more connections to the database as the database connector can handel
		/// </seealso>
		public const int HARD_BUFFER_LIMIT = 100;
		
		public SJQueries(SJDBProperty dbp)
		{
			InitBlock();
			this.dbp = dbp;
			for (int i = 0; (i < DEFAULT_BUFFER_SIZE); i++)
			{
				SJQuery sjq = new SJQuery(this.dbp, i);
				Add(sjq);
			}
		}
		
		public void  setFree()
		{
			for (int i = 0; (i < Count); i++)
			{
				(this[i] as SJQuery).setFree();
			}
		}
	}
}
