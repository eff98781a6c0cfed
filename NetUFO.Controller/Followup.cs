/*
 * Stores and lists follow-up notes that agents attach to reports, each read back with its author's
 * code name. Parameter arrays come from Database's cache when present or are built fresh, and
 * values are set by index in the order the builders define. Insert writes through a transaction
 * held on its own connection. GetList reads through a reader whose connection closes when it is
 * disposed. Instances expose only getters, so a Followup is fixed once constructed.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Collections;

namespace NetUFO.Controller
{
	public class Followup
	{
		private const string SQL_INSERT = "spInsertFollowup";
		private const string SQL_GET_FOLLOWUP = "spGetFollowup";
		private const string SQL_LIST_FOLLOWUPS = "spListFollowups";

		private const string PARM_ID = "@Id";
		private const string PARM_AGENT_ID = "@AgentID"; 
		private const string PARM_REPORT_ID = "@ReportID";	
		private const string PARM_TEXT = "@Text";

		private SqlGuid m_guidID;
		private SqlDateTime m_dtDate;
		private string m_strText;
		private SqlGuid m_guidReportID;
		private SqlGuid m_guidAgentID;
		private string m_strAgentCodeName;

		/// <summary>
		/// Index order is report id, agent id, text, and Insert relies on it when assigning values.
		/// </summary>
		private static SqlParameter[] GetInsertParameters()
		{
			SqlParameter[] aParms = Database.GetCached(SQL_INSERT);
			if(null == aParms)
			{
				aParms = new SqlParameter[3];
				aParms[0] = new SqlParameter(PARM_REPORT_ID, SqlDbType.UniqueIdentifier);
				aParms[1] = new SqlParameter(PARM_AGENT_ID, SqlDbType.UniqueIdentifier);
				aParms[2] = new SqlParameter(PARM_TEXT, SqlDbType.Text);
			}
			return aParms;
		}

		private static SqlParameter[] GetFollowupParameters()
		{
			SqlParameter[] aParms = Database.GetCached(SQL_GET_FOLLOWUP);
			if(null == aParms)
			{
				aParms = new SqlParameter[1];
				aParms[0] = new SqlParameter(PARM_ID, SqlDbType.UniqueIdentifier);
			}
			return aParms;
		}

		private static SqlParameter[] GetFollowupListParameters()
		{
			SqlParameter[] aParms = Database.GetCached(SQL_LIST_FOLLOWUPS);
			if(null == aParms)
			{
				aParms = new SqlParameter[1];
				aParms[0] = new SqlParameter(PARM_REPORT_ID, SqlDbType.UniqueIdentifier);				
			}
			return aParms;
		}

		/// <summary>
		/// Leaves the date unset, so it keeps the default value of its type.
		/// </summary>
		public Followup()
		{
			m_guidID = SqlGuid.Null;			
			m_strText = "";
			m_guidReportID = SqlGuid.Null;
			m_guidAgentID = SqlGuid.Null;
			m_strAgentCodeName = "";
		}

		/// <summary>
		/// The argument order (id, report id, date, text, agent id, code name) differs from the
		/// field declaration order. GetList passes columns 0 to 5 in exactly this argument order.
		/// </summary>
		public Followup(SqlGuid id, SqlGuid reportID, SqlDateTime dt, string strText, SqlGuid agentID, string strAgentCodeName)
		{
			m_guidID = id;
			m_dtDate = dt;
			m_strText = strText;
			m_guidReportID = reportID;
			m_guidAgentID = agentID;
			m_strAgentCodeName = strAgentCodeName;
		}

		/// <summary>
		/// Runs the insert procedure on the transaction's connection, commits on success, and on
		/// any exception rolls back and rethrows. The connection is closed in finally either way.
		/// Nothing is returned, so the caller does not learn the new follow-up's id.
		/// </summary>
		public static void Insert(SqlGuid reportID, SqlGuid agentID, string strText)
		{
			SqlParameter[] aParms = GetInsertParameters();
			aParms[0].Value = reportID;
			aParms[1].Value = agentID;
			aParms[2].Value = strText;

			// In a transaction...
			SqlConnection connection = new SqlConnection(Database.CONNECTION_STRING);
			connection.Open();
			SqlTransaction tx = connection.BeginTransaction();
		
			try
			{
				Database.ExecuteNonQuery(tx, CommandType.StoredProcedure, SQL_INSERT, aParms);		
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
		/// Columns must arrive as id, report id, date, text, agent id and agent code name.
		/// GetString throws on a NULL text or code name, since it cannot return a null value.
		/// </summary>
		public static IList GetList(SqlGuid reportID)
		{
			IList data = new ArrayList();

			SqlParameter[] aParms = GetFollowupListParameters();
			aParms[0].Value = reportID;
			
			using(SqlDataReader dr = Database.ExecuteReader(Database.CONNECTION_STRING, CommandType.StoredProcedure, SQL_LIST_FOLLOWUPS, aParms))
			{
				while(dr.Read())
				{
					Followup f = new Followup(dr.GetSqlGuid(0), dr.GetSqlGuid(1), dr.GetSqlDateTime(2), dr.GetString(3), dr.GetSqlGuid(4), dr.GetString(5));
					data.Add(f);
				}
			}

			return data;
		}

		public SqlGuid Id
		{
			get
			{
				return m_guidID;
			}
		}

		public SqlDateTime Date
		{
			get
			{
				return m_dtDate;
			}
		}

		public string Text
		{
			get
			{
				return m_strText;
			}
		}

		public SqlGuid ReportId
		{
			get
			{
				return m_guidReportID;
			}
		}

		public SqlGuid AgentId
		{
			get
			{
				return m_guidAgentID;
			}
		}

		public string AgentCodeName
		{
			get
			{
				return m_strAgentCodeName;
			}
		}
	}
}
