using System.Collections;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;

namespace NetUFO.Controller
{
	/// <summary>
	/// An report object, as required by the UFO spec.
	/// </summary>
	public class Report 
	{
		#region Constants

		// ---- THE STORED PROCEDURES USED BY THIS OBJECT ----

		private const string SQL_INSERT = "spInsertReport";
		private const string SQL_GET_REPORT = "spGetReport";
		private const string SQL_GET_LAST_REPORT = "spGetLastReport";
		private const string SQL_LIST_REPORTS_BY_LOCATION = "spListReportsByLocation";
		private const string SQL_LIST_REPORTS_BY_SEARCH = "spListReportsBySearch";

		// ---- THE PARAMETERS USED IN THESE STORED PROCEDURES ----

		private const string PARM_ID = "@Id";
		private const string PARM_AGENT_ID = "@AgentID";
		private const string PARM_LOCATION_ID = "@LocationID";
		private const string PARM_TITLE = "@Title";
		/// <summary>
		/// 128 is the parameter size for the title, so a longer title is cut to fit the parameter.
		/// </summary>
		private const int PARM_TITLE_LEN = 128;
		private const string PARM_TEXT = "@Text";
		private const string PARM_CRITERIA = "@Criteria";
		private const int PARM_CRITERIA_LEN = 64;

		#endregion

		#region Class-Level Declarations

		private SqlGuid m_guidID;
		private SqlDateTime m_dtDate;
		private string m_strTitle;
		private string m_strText;
		private SqlGuid m_guidAgentID;
		private string m_strAgentCodeName;
		private SqlGuid m_guidLocationID;
		private string m_strLocationCity;
		private string m_strLocationState;
		private string m_strLocationCountry;

		#endregion

		#region Private Methods

		/// <summary>
		/// Retrieves the parameters used in the sp that inserts a report.
		/// </summary>
		/// <returns>An array of SqlParameter objects.</returns>
		private static SqlParameter[] GetInsertParameters()
		{
			// Returns the cached array when there is one. Otherwise a fresh array is built and is
			// not cached here.
			SqlParameter[] parms = Database.GetCached(SQL_INSERT);
			if (parms == null)
			{
				parms = new SqlParameter[] {
											   new SqlParameter(PARM_AGENT_ID, SqlDbType.UniqueIdentifier),
											   new SqlParameter(PARM_LOCATION_ID, SqlDbType.UniqueIdentifier),
											   new SqlParameter(PARM_TITLE, SqlDbType.NVarChar, PARM_TITLE_LEN),
											   new SqlParameter(PARM_TEXT, SqlDbType.NText)
										   };
			}
			return parms;
		}

		/// <summary>
		/// Retrieves the parameters used in the sp that retrieves a report.
		/// </summary>
		/// <returns>An array of SqlParameter objects.</returns>
		private static SqlParameter[] GetReportParameters()
		{
			SqlParameter[] parms = Database.GetCached(SQL_GET_REPORT);
			if (parms == null)
			{
				parms = new SqlParameter[] {
											   new SqlParameter(PARM_ID, SqlDbType.UniqueIdentifier)
										   };
			}
			return parms;
		}

		/// <summary>
		/// Retrieves the parameters used in the sp that retrieves the last report.
		/// </summary>
		/// <returns>An array of SqlParameter objects.</returns>
		private static SqlParameter[] GetLastReportParameters()
		{
			SqlParameter[] parms = Database.GetCached(SQL_GET_LAST_REPORT);
			if (parms == null)
			{
				parms = new SqlParameter[] {
											   new SqlParameter(PARM_AGENT_ID, SqlDbType.UniqueIdentifier)
										   };
			}
			return parms;
		}

		/// <summary>
		/// Retrieves the parameters used in the sp that retrieves reports by location.
		/// </summary>
		/// <returns>An array of SqlParameter objects.</returns>
		private static SqlParameter[] GetListByLocationParameters()
		{
			SqlParameter[] parms = Database.GetCached(SQL_LIST_REPORTS_BY_LOCATION);
			if (parms == null)
			{
				parms = new SqlParameter[] {
											   new SqlParameter(PARM_LOCATION_ID, SqlDbType.UniqueIdentifier)
										   };
			}
			return parms;
		}

		/// <summary>
		/// Retrieves the parameters used in the sp that retrieves reports by search.
		/// </summary>
		/// <returns>An array of SqlParameter objects.</returns>
		private static SqlParameter[] GetListBySearchParameters()
		{
			SqlParameter[] parms = Database.GetCached(SQL_LIST_REPORTS_BY_SEARCH);
			if (parms == null)
			{
				parms = new SqlParameter[] {
											   new SqlParameter(PARM_CRITERIA, SqlDbType.NVarChar, PARM_CRITERIA_LEN)
										   };
			}
			return parms;
		}

		#endregion Private Methods

		#region Constructors

		// ---- DEFAULT CONSTRUCTOR ----
		public Report()
		{
			// ---- INITIALIZE DECLARATIONS ----
			m_guidID = SqlGuid.Null;
			// Strings start empty rather than null, so the getters and GetDisplayDateLocation
			// never concatenate a null field.
			m_strTitle = "";
			m_strText = "";
			m_guidAgentID = SqlGuid.Null;
			m_strAgentCodeName = "";
			m_guidLocationID = SqlGuid.Null;
			m_strLocationCity = "";
			m_strLocationState = "";
			m_strLocationCountry = "";
		}

		/// <summary>
		/// Creates a report from the passed parameters
		/// </summary>
		/// <param name="reportID">The id of the new report.</param>
		/// <param name="dt">The date of the report.</param>
		/// <param name="strTitle">The title of the report.</param>
		/// <param name="strText">The text of reporter's sighting.</param>
		/// <param name="agentID">The id of the new report's agent.</param>
		/// <param name="locationId">The id of the report's location.</param>
		public Report(SqlGuid reportID, SqlDateTime dt, string strTitle, string strText, SqlGuid agentID, string strAgentCodeName, SqlGuid locationId, string strLocationCity, string strLocationState, string strLocationCountry)
		{
			m_guidID = reportID;
			m_dtDate = dt;
			m_strTitle = strTitle;
			m_strText = strText;
			m_guidAgentID = agentID;
			m_strAgentCodeName = strAgentCodeName;
			m_guidLocationID = locationId;
			m_strLocationCity = strLocationCity;
			m_strLocationState = strLocationState;
			m_strLocationCountry = strLocationCountry;
		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Inserts a report.
		/// </summary>
		/// <param name="agentID">The id of the new report'ss agent.</param>
		/// <param name="strTitle">The title of the new report.</param>
		/// <param name="strText">The text of the new report.</param>
		public static void Insert(SqlGuid agentID, SqlGuid locationID, string strTitle, string strText)
		{
			// ---- PARAMETERS ----
			SqlParameter[] parms = GetInsertParameters();
			// The indexes follow the array order in GetInsertParameters: agent, location, title,
			// text.
			parms[0].Value = agentID;
			parms[1].Value = locationID;
			parms[2].Value = strTitle;
			parms[3].Value = strText;

			SqlConnection cn = new SqlConnection(Database.CONNECTION_STRING);
			cn.Open();
			// The insert below runs on cn, inside this transaction.
			SqlTransaction transaction = cn.BeginTransaction();

			try
			{
				// ---- PERSIST TO DATABASE ----
				Database.ExecuteNonQuery(transaction, CommandType.StoredProcedure, SQL_INSERT, parms);

				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				// The throw keeps the original exception and stack after the rollback.
				throw;
			}
			finally
			{
				// The finally block closes cn on every path, including when Commit or Rollback
				// throws.
				cn.Close();
			}
		}

		/// <summary>
		/// Retrieves a report from the database.
		/// </summary>
		/// <param name="id">The id of the report to retrieve.</param>
		/// <returns>The report object, otherwise null.</returns>
		public static Report GetReport(SqlGuid id)
		{
			// ---- PARAMETERS ----
			SqlParameter[] parms = GetReportParameters();
			parms[0].Value = id;

			// ---- RETRIEVE OBJECT ----
			using (SqlDataReader reader = Database.ExecuteReader(Database.CONNECTION_STRING, CommandType.StoredProcedure, SQL_GET_REPORT, parms))
			{
				if (reader.Read())
				{
					// Column order must match the constructor: id, date, title, text, agent id,
					// code name, location id, city, state, country. Any column that comes back as
					// NULL makes GetGuid, GetDateTime or GetString throw.
					return new Report(reader.GetGuid(0), reader.GetDateTime(1), reader.GetString(2), reader.GetString(3), reader.GetGuid(4), reader.GetString(5), reader.GetGuid(6), reader.GetString(7), reader.GetString(8), reader.GetString(9));
				}
			}

			// Null is returned when no row matches the id.
			return null;
		}


		/// <summary>
		/// Retrieves an agent's last report from the database.
		/// </summary>
		/// <param name="AgentID">The id of the agent.</param>
		/// <returns>The report object, otherwise null.</returns>
		public static Report GetLastReport(SqlGuid AgentID)
		{
			// ---- PARAMETERS ----
			SqlParameter[] parms = GetLastReportParameters();
			parms[0].Value = AgentID;

			// ---- RETRIEVE OBJECT ----
			using (SqlDataReader reader = Database.ExecuteReader(Database.CONNECTION_STRING, CommandType.StoredProcedure, SQL_GET_LAST_REPORT, parms))
			{
				if (reader.Read())
				{
					// The column layout is the same as in GetReport.
					return new Report(reader.GetGuid(0), reader.GetDateTime(1), reader.GetString(2), reader.GetString(3), reader.GetGuid(4), reader.GetString(5), reader.GetGuid(6), reader.GetString(7), reader.GetString(8), reader.GetString(9));
				}
			}

			// Null is returned when the agent has no report.
			return null;
		}

		/// <summary>
		/// Retrieves a collection of report's by location from the database.
		/// </summary>
		/// <param name="id">The id of the locaion.</param>
		/// <returns>An IList of the retreived reports.</returns>
		public static IList GetReportsByLocation(SqlGuid id)
		{
			// The list is never null. If no rows match, the caller gets an empty list.
			IList list = new ArrayList();

			// ---- PARAMETERS ----
			SqlParameter[] parms = GetListByLocationParameters();
			parms[0].Value = id;
			
			// ---- RETRIEVE COLLECTION ----
			using (SqlDataReader reader = Database.ExecuteReader(Database.CONNECTION_STRING, CommandType.StoredProcedure, SQL_LIST_REPORTS_BY_LOCATION, parms))
			{
				while (reader.Read())
				{
					// The list procedures return nine columns with no report text, so every column
					// after the title sits one position lower than in GetReport, and Text is set
					// to "". Reports from this list therefore never carry their text.
					Report rpt = new Report(reader.GetGuid(0), reader.GetDateTime(1), reader.GetString(2), "", reader.GetGuid(3), reader.GetString(4), reader.GetGuid(5), reader.GetString(6), reader.GetString(7), reader.GetString(8));
					list.Add(rpt);
				}
			}

			return list;
		}

		/// <summary>
		/// Retrieves a collection of report's by search from the database.
		/// </summary>
		/// <param name="strCriteria">The search criteria.</param>
		/// <returns>An IList of the retreived reports.</returns>
		public static IList GetReportsBySearch(string strCriteria)
		{
			IList list = new ArrayList();

			// ---- PARAMETERS ----
			SqlParameter[] parms = GetListBySearchParameters();
			// The criteria are wrapped in % so the procedure can match them anywhere in the text,
			// e.g. "disc" becomes "%disc%". The value then holds up to 62 characters of criteria
			// before reaching the 64-character parameter size.
			parms[0].Value = "%" + strCriteria + "%";
			
			// ---- RETRIEVE COLLECTION ----
			using (SqlDataReader reader = Database.ExecuteReader(Database.CONNECTION_STRING, CommandType.StoredProcedure, SQL_LIST_REPORTS_BY_SEARCH, parms))
			{
				while (reader.Read())
				{
					// This uses the same nine-column layout as GetReportsByLocation, and Text is
					// likewise left empty.
					Report rpt = new Report(reader.GetGuid(0), reader.GetDateTime(1), reader.GetString(2), "", reader.GetGuid(3), reader.GetString(4), reader.GetGuid(5), reader.GetString(6), reader.GetString(7), reader.GetString(8));
					list.Add(rpt);
				}
			}

			return list;
		}

		#endregion

		#region Properties

		public SqlGuid Id
		{
			get { return m_guidID; }
		}
		public SqlDateTime Date
		{
			get { return m_dtDate; }
		}
		public string Title
		{
			get { return m_strTitle; }
		}
		public string Text
		{
			get { return m_strText; }
		}

		public SqlGuid AgentId
		{
			get { return m_guidAgentID; }
		}
		public string AgentCodeName
		{
			get { return m_strAgentCodeName; }
		}

		public SqlGuid LocationId
		{
			get { return m_guidLocationID; }
		}
		public string LocationCity
		{
			get { return m_strLocationCity; }
		}
		public string LocationState
		{
			get { return m_strLocationState; }
		}
		public string LocationCountry
		{
			get { return m_strLocationCountry; }
		}

		/// <summary>
		/// This property returns the same text as GetDisplayDateLocation.
		/// </summary>
		public string DateLocation
		{
			get { return GetDisplayDateLocation(); }
		}

		#endregion

		#region Public Methods
		public string GetDisplayDateLocation()
		{
			// Builds "Country:  City, State Date", with two spaces after the colon. A report from
			// the default constructor has a null date, so this call yields the country, city and
			// state strings as they stand followed by SqlDateTime's null text.
			return m_strLocationCountry + ":  " + m_strLocationCity + ", " + m_strLocationState + " " + m_dtDate.ToString();
		}
		#endregion
	}
}
