/*
 * Runs SQL Server commands through ADO.NET. Each Execute method builds a new SqlCommand and lets
 * Prepare bind the connection, the optional transaction, the command text and the parameters. It
 * then clears the parameters from the command after it runs. A shared table keyed by command name
 * holds parameter templates, and GetCached hands out clones so callers can set values without
 * touching the stored copies.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace NetUFO.Controller
{
	public abstract class Database
	{
		public static readonly string CONNECTION_STRING = ConfigurationSettings.AppSettings["ConnectionString"];
		/// <summary>
		/// A missing setting gives 0, since Convert.ToInt32 turns a null string into zero.
		/// </summary>
		public static readonly int CACHE_EXPIRE_HOURS = Convert.ToInt32(ConfigurationSettings.AppSettings["CacheExpireHours"]);
		/// <summary>
		/// Shared by every caller in the process. It is wrapped by Hashtable.Synchronized so that
		/// writes from concurrent callers are serialized.
		/// </summary>
		private static Hashtable m_htParameters = Hashtable.Synchronized(new Hashtable());

		/// <summary>
		/// Opens the connection only if it is not already open, which lets the transaction overload
		/// reuse the open connection its transaction already holds.
		/// </summary>
		private static void Prepare(SqlCommand cmd, SqlConnection conn, SqlTransaction tx, 
			CommandType type, string strCmd, SqlParameter[] aParms)
		{
			if(conn.State != ConnectionState.Open)
				conn.Open();
			
			cmd.Connection = conn;
			cmd.CommandType = type;			
			if(null != tx)
				cmd.Transaction = tx;
			cmd.CommandText = strCmd;
			if(null != aParms)
			{
				foreach (SqlParameter param in aParms)
					cmd.Parameters.Add(param);
			}
		}

		/// <summary>
		/// Stores the array itself, replacing any earlier entry for the key. Later callers receive
		/// clones, not these objects.
		/// </summary>
		public static void Cache(string key, params SqlParameter[] aParms)
		{
			m_htParameters[key] = aParms;
		}

		/// <summary>
		/// Returns null when nothing is cached, which tells callers to build their own array.
		/// Otherwise each element is cloned: a cached pair gives a new two-element array whose
		/// Value changes never reach the cache.
		/// </summary>
		public static SqlParameter[] GetCached(string key)
		{	
			SqlParameter[] cached = (SqlParameter[])m_htParameters[key];			
			if(null == cached)
				return null;
			
			// Clone the CachedSqlParameters...
			SqlParameter[] aParms = new SqlParameter[cached.Length];
			for(int i = 0, j = cached.Length; i < j; ++i)				
				aParms[i] = (SqlParameter)((ICloneable)cached[i]).Clone();
			return aParms;		
		}

		public static int ExecuteNonQuery(string strConnect, CommandType type, string strCmd, params SqlParameter[] aParms)
		{
			SqlCommand cmd = new SqlCommand();
			using(SqlConnection conn = new SqlConnection(strConnect))
			{
				Prepare(cmd, conn, null, type, strCmd, aParms);
				int nRet = cmd.ExecuteNonQuery();
				// Clearing detaches the parameters, because an SqlParameter can belong to only one
				// parameter collection at a time.
				cmd.Parameters.Clear();
				return nRet;
			}
		}

		public static int ExecuteNonQuery(SqlTransaction tx, CommandType type, string strCmd, params SqlParameter[] aParms)
		{
			SqlCommand cmd = new SqlCommand();
			Prepare(cmd, tx.Connection, tx, type, strCmd, aParms);
			int nRet = cmd.ExecuteNonQuery();
			cmd.Parameters.Clear();
			return nRet;
		}

		public static SqlDataReader ExecuteReader(string strConnect, CommandType type, string strCmd, params SqlParameter[] aParms)
		{
			SqlCommand cmd = new SqlCommand();
			SqlConnection conn = new SqlConnection(strConnect);
			try
			{
				Prepare(cmd, conn, null, type, strCmd, aParms);
				// CloseConnection ties the connection's lifetime to the reader, so the caller must
				// dispose the reader. If anything fails before the reader is returned, the catch
				// closes the connection itself.
				SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				cmd.Parameters.Clear();
				return dr;
			}
			catch
			{
				conn.Close();
				throw;
			}
		}

		public static object ExecuteScalar(string strConnect, CommandType type, string strCmd, params SqlParameter[] aParms)
		{
			SqlCommand cmd = new SqlCommand();
			using(SqlConnection conn = new SqlConnection(strConnect))
			{
				Prepare(cmd, conn, null, type, strCmd, aParms);
				object obj = cmd.ExecuteScalar();
				cmd.Parameters.Clear();
				return obj;
			}
		}
	}
}
