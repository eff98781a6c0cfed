/*
 * Stores agents through stored procedures, checks a code name and password against the database,
 * and keeps the signed-in agent in the web session. Each public call gets a parameter array from
 * Database's cache as a clone, or builds a fresh one. It fills the values by index and passes the
 * array to a Database helper. Validate is the member here that writes MyAgent, and it does so only
 * when the validation procedure returns a row.
 */
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Web;

namespace NetUFO.Controller
{
	public class Agent
	{
		private const string KEY_AGENT = "Agent";
		private const string SQL_INSERT = "spInsertAgent";
		private const string SQL_UPDATE = "spUpdateAgent";
		private const string SQL_LIST_AGENTS = "spListAgents";
		private const string SQL_VALIDATE = "spValidateAgent";

		private const string PARM_ID = "@Id";
		private const string PARM_CODENAME = "@CodeName";
		private const int PARM_CODENAME_LEN = 32;
		private const string PARM_PASSWORD = "@Password";
		private const int PARM_PASSWORD_LEN = 16;

		private SqlGuid m_guidID;
		private string m_strCodeName;

		/// <summary>
		/// Positions matter: Insert writes the code name to index 0 and the password to index 1, so
		/// any array cached under the same key must keep that order.
		/// </summary>
		private static SqlParameter[] GetInsertParameters()
		{
			SqlParameter[] aParms = Database.GetCached(SQL_INSERT);
			if(null == aParms)
			{
				aParms = new SqlParameter[2];
				aParms[0] = new SqlParameter(PARM_CODENAME, SqlDbType.NVarChar, PARM_CODENAME_LEN);
				aParms[1] = new SqlParameter(PARM_PASSWORD, SqlDbType.NVarChar, PARM_PASSWORD_LEN);
			}
			return aParms;
		}

		/// <summary>
		/// The id comes first here, ahead of the code name and password, and Update assigns values
		/// by these same indexes.
		/// </summary>
		private static SqlParameter[] GetUpdateParameters()
		{
			SqlParameter[] aParms = Database.GetCached(SQL_UPDATE);
			if(null == aParms)
			{
				aParms = new SqlParameter[3];
				aParms[0] = new SqlParameter(PARM_ID, SqlDbType.UniqueIdentifier);
				aParms[1] = new SqlParameter(PARM_CODENAME, SqlDbType.NVarChar, PARM_CODENAME_LEN);
				aParms[2] = new SqlParameter(PARM_PASSWORD, SqlDbType.NVarChar, PARM_PASSWORD_LEN);
			}
			return aParms;
		}

		private static SqlParameter[] GetValidateParameters()
		{
			SqlParameter[] aParms = Database.GetCached(SQL_VALIDATE);
			if(null == aParms)
			{
				aParms = new SqlParameter[2];
				aParms[0] = new SqlParameter(PARM_CODENAME, SqlDbType.NVarChar, PARM_CODENAME_LEN);
				aParms[1] = new SqlParameter(PARM_PASSWORD, SqlDbType.NVarChar, PARM_PASSWORD_LEN);
			}
			return aParms;
		}

		public Agent()
		{
			m_guidID = SqlGuid.Null;
			m_strCodeName = "";
		}
	
		public Agent(SqlGuid id, string strCodeName)
		{
			m_guidID = id;
			m_strCodeName = strCodeName;
		}

		/// <summary>
		/// Returns the new agent's id, read as the first column of the first row the insert
		/// procedure returns. A null or DBNull result makes the cast throw, which goes through the
		/// rollback-and-rethrow path.
		/// </summary>
		public static SqlGuid Insert(string strCodeName, string strPassword)
		{
			SqlParameter[] aParms = GetInsertParameters();
			aParms[0].Value = strCodeName;
			aParms[1].Value = strPassword;

			// In a transaction...
			SqlConnection connection = new SqlConnection(Database.CONNECTION_STRING);
			// The connection opened here holds the transaction and is closed in finally whether or
			// not the commit happened.
			connection.Open();
			SqlTransaction tx = connection.BeginTransaction();
		
			SqlGuid guidID = SqlGuid.Null;
			try
			{
				guidID = new SqlGuid((System.Guid)Database.ExecuteScalar(Database.CONNECTION_STRING, CommandType.StoredProcedure, SQL_INSERT, aParms));		
				tx.Commit();
			}
			catch
			{
				tx.Rollback();
				throw;
			}
			finally
			{
				connection.Close();
			}
			return guidID;
		}

		/// <summary>
		/// Does nothing, and raises no error, when the id is null or either string is empty.
		/// Otherwise it runs the update procedure on the transaction's own connection through the
		/// transaction overload of ExecuteNonQuery, and any exception rolls back before it is
		/// rethrown.
		/// </summary>
		public static void Update(SqlGuid id, string strCodeName, string strPassword)
		{
			if(id.IsNull || 0 == strCodeName.Length || 0 == strPassword.Length)
				return;

			SqlParameter[] aParms = GetUpdateParameters();
			aParms[0].Value = id;
			aParms[1].Value = strCodeName;
			aParms[2].Value = strPassword;

			// In a transaction...
			SqlConnection connection = new SqlConnection(Database.CONNECTION_STRING);
			connection.Open();
			SqlTransaction tx = connection.BeginTransaction();
		
			try
			{
				Database.ExecuteNonQuery(tx, CommandType.StoredProcedure, SQL_UPDATE, aParms);	
				tx.Commit();
			}
			catch
			{
				tx.Rollback();
				throw;
			}
			finally
			{
				connection.Close();
			}
		}

		/// <summary>
		/// On a match it returns true and puts in the session an agent built from column 0 (id) and
		/// column 1 (code name) of the first row. With no row it returns false and leaves MyAgent
		/// as it was.
		/// </summary>
		public static bool Validate(string strCodeName, string strPassword)
		{
			SqlParameter[] aParms = GetValidateParameters();
			aParms[0].Value = strCodeName;
			aParms[1].Value = strPassword;

			using(SqlDataReader dr = Database.ExecuteReader(Database.CONNECTION_STRING, CommandType.StoredProcedure, SQL_VALIDATE, aParms))
			{
				if(dr.Read())
				{
					MyAgent = new Agent(dr.GetSqlGuid(0), dr.GetString(1));
					return true;
				}
			}			
			return false;
		}

		/// <summary>
		/// Passes null for parameters, which Prepare skips. Each row becomes one Agent in reader
		/// order, and an empty result gives an empty list.
		/// </summary>
		public static IList GetList()
		{
			IList data = new ArrayList();
			using(SqlDataReader dr = Database.ExecuteReader(Database.CONNECTION_STRING, CommandType.StoredProcedure, SQL_LIST_AGENTS, null))
			{
				while(dr.Read())
				{
					Agent a = new Agent(dr.GetSqlGuid(0), dr.GetString(1));
					data.Add(a);
				}
			}
			return data;
		}

		/// <summary>
		/// Reads and writes the session entry under KEY_AGENT, so it needs a current HTTP request
		/// with session state. The getter returns null when nothing has been stored under that key.
		/// </summary>
		public static Agent MyAgent
		{
			get
			{
				return (Agent)HttpContext.Current.Session[KEY_AGENT];
			}

			set
			{
				HttpContext.Current.Session[KEY_AGENT] = value;
			}
		}

		public SqlGuid Id
		{
			get
			{
				return m_guidID;
			}
		}

		public string CodeName
		{
			get 
			{
				return m_strCodeName;
			}
		}
	}
}
