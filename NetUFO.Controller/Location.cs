/*
 * Models a city, state and country place that tracks unsaved changes and writes itself through
 * stored procedures. Setting City, State or Country marks the object dirty. Insert and Update run
 * only while it is dirty and clear the flag after a successful commit. Insert also records the id
 * the procedure returns, and Update refuses to run without an id, so a new place has to be
 * inserted before it can be updated.
 */
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace NetUFO.Controller
{
	public class Location
	{
		private const string SQL_INSERT = "spInsertLocation";
		private const string SQL_UPDATE = "spUpdateLocation";
		private const string SQL_LIST_LOCATIONS = "spListLocations";

		private const string PARM_ID = "@Id";
		/// <summary>
		/// One length, 64, is shared by the city, state and country parameters.
		/// </summary>
		private const int PARM_STR_LEN = 64;
		private const string PARM_CITY = "@City";
		private const string PARM_STATE = "@State";	
		private const string PARM_COUNTRY = "@Country";	

		private SqlGuid m_guidID;
		private string m_strCity;
		private string m_strState;
		private string m_strCountry;
		/// <summary>
		/// Set by the property setters and by the four-argument constructor. Cleared only after a
		/// successful Insert or Update commit.
		/// </summary>
		private bool m_bDirty;

		private static SqlParameter[] GetInsertParameters()
		{
			SqlParameter[] aParms = Database.GetCached(SQL_INSERT);
			if(null == aParms)
			{
				aParms = new SqlParameter[3];
				aParms[0] = new SqlParameter(PARM_CITY, SqlDbType.NVarChar, PARM_STR_LEN);
				aParms[1] = new SqlParameter(PARM_STATE, SqlDbType.NVarChar, PARM_STR_LEN);
				aParms[2] = new SqlParameter(PARM_COUNTRY, SqlDbType.NVarChar, PARM_STR_LEN);
			}
			return aParms;
		}

		private static SqlParameter[] GetUpdateParameters()
		{
			SqlParameter[] aParms = Database.GetCached(SQL_UPDATE);
			if(null == aParms)
			{
				aParms = new SqlParameter[4];
				aParms[0] = new SqlParameter(PARM_ID, SqlDbType.UniqueIdentifier);
				aParms[1] = new SqlParameter(PARM_CITY, SqlDbType.NVarChar, PARM_STR_LEN);
				aParms[2] = new SqlParameter(PARM_STATE, SqlDbType.NVarChar, PARM_STR_LEN);
				aParms[3] = new SqlParameter(PARM_COUNTRY, SqlDbType.NVarChar, PARM_STR_LEN);
			}
			return aParms;
		}

		/// <summary>
		/// Starts clean, so calling Insert right away does nothing until a property is set. The
		/// country defaults to USA.
		/// </summary>
		public Location()
		{
			m_guidID = SqlGuid.Null;
			m_strCity = "";
			m_strState = "";
			m_strCountry = "USA";
			m_bDirty = false;
		}
	
		/// <summary>
		/// Marks the object dirty, so a Location loaded by GetList would be written again if Insert
		/// or Update were called on it.
		/// </summary>
		public Location(SqlGuid id, string strCity, string strState, string strCountry)
		{
			m_guidID = id;
			m_strCity = strCity;
			m_strState = strState;
			m_strCountry = strCountry;
			m_bDirty = true;
		}
		
		/// <summary>
		/// Country first, then a colon and two spaces, then city and state: USA, Reno and NV give
		/// "USA:  Reno, NV".
		/// </summary>
		public string GetDisplayText()
		{
			return m_strCountry + ":  " + m_strCity + ", " + m_strState;
		}

		/// <summary>
		/// Skips all work when the object is not dirty. On success it stores the id from the first
		/// column of the returned row and clears the flag. When the procedure call or the cast
		/// fails, it rolls back and rethrows with the flag still set.
		/// </summary>
		public void Insert()
		{
			if(false == m_bDirty)
				return;

			SqlParameter[] aParms = GetInsertParameters();
			aParms[0].Value = m_strCity;
			aParms[1].Value = m_strState;
			aParms[2].Value = m_strCountry;

			// In a transaction...
			SqlConnection connection = new SqlConnection(Database.CONNECTION_STRING);
			connection.Open();
			SqlTransaction tx = connection.BeginTransaction();
		
			try
			{
				m_guidID = new SqlGuid((System.Guid)Database.ExecuteScalar(Database.CONNECTION_STRING, CommandType.StoredProcedure, SQL_INSERT, aParms));		
				tx.Commit();
				m_bDirty = false;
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
		/// Returns without a database call when the object is clean or its id is null, for example
		/// a new Location whose City was set but which was never inserted. Otherwise it runs the
		/// update on the transaction's connection and clears the flag after the commit.
		/// </summary>
		public void Update()
		{
			if(false == m_bDirty || m_guidID.IsNull)
				return;

			SqlParameter[] aParms = GetUpdateParameters();
			aParms[0].Value = m_guidID;
			aParms[1].Value = m_strCity;
			aParms[2].Value = m_strState;
			aParms[3].Value = m_strCountry;

			// In a transaction...
			SqlConnection connection = new SqlConnection(Database.CONNECTION_STRING);
			connection.Open();
			SqlTransaction tx = connection.BeginTransaction();
		
			try
			{
				Database.ExecuteNonQuery(tx, CommandType.StoredProcedure, SQL_UPDATE, aParms);	
				tx.Commit();
				m_bDirty = false;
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
		/// Maps columns 0 to 3 to id, city, state and country. An empty result gives an empty list,
		/// and every returned item is marked dirty by the constructor.
		/// </summary>
		public static IList GetList()
		{
			IList data = new ArrayList();
			using(SqlDataReader dr = Database.ExecuteReader(Database.CONNECTION_STRING, CommandType.Text, SQL_LIST_LOCATIONS, null))
			{
				while(dr.Read())
				{
					Location l = new Location(dr.GetSqlGuid(0), dr.GetString(1), dr.GetString(2), dr.GetString(3));
					data.Add(l);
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

		public bool Dirty
		{
			get
			{
				return m_bDirty;
			}
		}

		public string City
		{
			get 
			{
				return m_strCity;
			}

			set
			{
				m_strCity = value;
				m_bDirty = true;
			}
		}

		public string State
		{
			get 
			{
				return m_strState;
			}

			set
			{
				m_strState = value;
				m_bDirty = true;
			}
		}

		public string Country
		{
			get 
			{
				return m_strCountry;
			}

			set
			{
				m_strCountry = value;
				m_bDirty = true;
			}
		}

		/// <summary>
		/// Builds the same string as GetDisplayText again on every read, so it always reflects the
		/// current field values.
		/// </summary>
		public string Display
		{
			get 
			{
				return GetDisplayText();
			}
		}
	}
}
