/*
 * Web service that exposes locations, reports and followups as DataSets for outside callers. Each
 * method builds one named table whose columns are all strings, with the first column, id, as
 * primary key. It then copies one row per domain object, converting Ids and dates with ToString.
 * Report lists share GetReportDataSet, while single-report lookups use the application cache with
 * the same keys and expiry as the report view page.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Web;
using System.Web.SessionState;
using System.Web.Services;
using System.Web.Caching;
using NetUFO.Controller;

namespace NetUFO.View
{
	/// <summary>
	/// Summary description for WebServices.
	/// </summary>
	[WebService(Description="Retrieves NetUFO Data for use in USRA external organizations.")]
	public class WebServices : System.Web.Services.WebService
	{
		#region METHODS

		/// <summary>
		/// Builds the "reports" set with a "report" table from a list of Report objects; an empty
		/// list gives an empty table. Because id is the primary key, two items with the same Id
		/// make Rows.Add throw a ConstraintException.
		/// </summary>
		private DataSet GetReportDataSet(IList l)
		{
			DataSet oSet = new DataSet("reports");
			DataTable oTable = oSet.Tables.Add("report");
			oTable.Columns.Add("id", typeof(String));
			oTable.Columns.Add("location_id", typeof(String));
			oTable.Columns.Add("agent_id", typeof(String));
			oTable.Columns.Add("date", typeof(String));
			oTable.Columns.Add("country", typeof(String));
			oTable.Columns.Add("city", typeof(String));
			oTable.Columns.Add("state", typeof(String));
			oTable.Columns.Add("agent", typeof(String));
			oTable.Columns.Add("title", typeof(String));
			// Setting the primary key requires id to be unique and non-null in every row.
			oTable.PrimaryKey = new DataColumn[] { oTable.Columns[0] };
			DataRow oRow;
			foreach(Report o in l)
			{
				oRow = oTable.NewRow();
				oRow["id"] = o.Id.ToString();
				oRow["location_id"] = o.LocationId.ToString();
				oRow["agent_id"] = o.AgentId.ToString();
				oRow["date"] = o.Date.ToString();
				oRow["country"] = o.LocationCountry;
				oRow["city"] = o.LocationCity;
				oRow["state"] = o.LocationState;
				oRow["agent"] = o.AgentCodeName;
				oRow["title"] = o.Title;
				oTable.Rows.Add(oRow);
			}
			return oSet;
		}

		/// <summary>
		/// Returns every location from Location.GetList, one row each, in the order the list gives
		/// them.
		/// </summary>
		[WebMethod]
		public DataSet GetLocations()
		{
			DataSet oSet = new DataSet("locations");
			DataTable oTable = oSet.Tables.Add("location");
			oTable.Columns.Add("id", typeof(String));
			oTable.Columns.Add("country", typeof(String));
			oTable.Columns.Add("city", typeof(String));
			oTable.Columns.Add("state", typeof(String));
			oTable.PrimaryKey = new DataColumn[] { oTable.Columns[0] };
			DataRow oRow;
			foreach(Location o in Location.GetList())
			{				
				oRow = oTable.NewRow();
				oRow["id"] = o.Id.ToString();
				oRow["country"] = o.Country;
				oRow["city"] = o.City;
				oRow["state"] = o.State;
				oTable.Rows.Add(oRow);
			}
			return oSet;
		}

		[WebMethod]
		public DataSet GetReportsByLocation(String locationId)
		{
			// locationId must be GUID text; SqlGuid throws a FormatException otherwise.
			return GetReportDataSet(Report.GetReportsByLocation(new SqlGuid(locationId)));
		}

		[WebMethod]
		public DataSet GetReportsBySearch(String criteria)
		{
			// The search text is passed unchanged to the report search.
			return GetReportDataSet(Report.GetReportsBySearch(criteria));
		}

		[WebMethod]
		public DataSet GetReport(String reportId)
		{			
			// Reports are cached by their Id string, so a reportId in the same text form as
			// Id.ToString() is served from the cache without a query.
			Report oReport = (Report)Context.Cache[reportId];
			if(oReport == null)
			{
				oReport = Report.GetReport(new SqlGuid(reportId));
				// Only found reports are cached; a miss leaves no cache entry and yields the empty
				// table below.
				if(oReport != null)
				{
					Context.Cache.Add(oReport.Id.ToString(),
						oReport,
						null,
						DateTime.Now.AddHours(Database.CACHE_EXPIRE_HOURS),
						System.Web.Caching.Cache.NoSlidingExpiration,
						System.Web.Caching.CacheItemPriority.Normal,
						null);
				}
			}

			// Same layout as GetReportDataSet, plus a text column holding the full report body.
			DataSet oSet = new DataSet("reports");
			DataTable oTable = oSet.Tables.Add("report");
			oTable.Columns.Add("id", typeof(String));
			oTable.Columns.Add("location_id", typeof(String));
			oTable.Columns.Add("agent_id", typeof(String));
			oTable.Columns.Add("date", typeof(String));
			oTable.Columns.Add("country", typeof(String));
			oTable.Columns.Add("city", typeof(String));
			oTable.Columns.Add("state", typeof(String));
			oTable.Columns.Add("agent", typeof(String));
			oTable.Columns.Add("title", typeof(String));
			oTable.Columns.Add("text", typeof(String));
			oTable.PrimaryKey = new DataColumn[] { oTable.Columns[0] };
			DataRow oRow;			
			// When no report matches, the set still holds the table and its columns but has no
			// rows.
			if(oReport != null)
			{				
				oRow = oTable.NewRow();
				oRow["id"] = oReport.Id.ToString();
				oRow["location_id"] = oReport.LocationId.ToString();
				oRow["agent_id"] = oReport.AgentId.ToString();
				oRow["date"] = oReport.Date.ToString();
				oRow["country"] = oReport.LocationCountry;
				oRow["city"] = oReport.LocationCity;
				oRow["state"] = oReport.LocationState;
				oRow["agent"] = oReport.AgentCodeName;
				oRow["title"] = oReport.Title;
				oRow["text"] = oReport.Text;
				oTable.Rows.Add(oRow);
			}			
			return oSet;
		}

		/// <summary>
		/// Lists the followups for one report, each with its report, agent and date; reportId must
		/// parse as a GUID.
		/// </summary>
		[WebMethod]
		public DataSet GetFollowups(String reportId)
		{
			DataSet oSet = new DataSet("followups");
			DataTable oTable = oSet.Tables.Add("followup");
			oTable.Columns.Add("id", typeof(String));
			oTable.Columns.Add("report_id", typeof(String));
			oTable.Columns.Add("agent_id", typeof(String));
			oTable.Columns.Add("date", typeof(String));
			oTable.Columns.Add("agent", typeof(String));
			oTable.Columns.Add("text", typeof(String));
			oTable.PrimaryKey = new DataColumn[] { oTable.Columns[0] };
			DataRow oRow;
			foreach(Followup o in Followup.GetList(new SqlGuid(reportId)))
			{
				oRow = oTable.NewRow();
				oRow["id"] = o.Id.ToString();
				oRow["report_id"] = o.ReportId.ToString();
				oRow["agent_id"] = o.AgentId.ToString();
				oRow["date"] = o.Date.ToString();
				oRow["agent"] = o.AgentCodeName;
				oRow["text"] = o.Text;
				oTable.Rows.Add(oRow);
			}
			return oSet;
		}

		#endregion
	}
}
