/*
 * Lists the reports for one location, using the location Id posted as the list box value from the
 * location reports page. Without that value the request goes back to the selection page. Otherwise
 * the value is parsed as a GUID, and the matching reports are fetched and bound to the grid.
 */
using System;
using System.Data.SqlTypes;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using NetUFO.View.Controls;
using NetUFO.Controller;

namespace NetUFO.View
{
	/// <summary>
	/// Summary description for LocationResults.
	/// </summary>
	public class LocationResults : System.Web.UI.Page
	{
		#region CONSTANTS

		const string KEY_LOCATION = "lstLocation";
		const string NO_LOCATION = "location_reports.aspx";

		#endregion

		#region CONTROLS

		protected Header header;
		protected Navigation navigation;
		protected DataGrid theGrid;
		protected Footer footer;

		#endregion

		#region METHODS

		protected override void OnLoad(EventArgs e)
		{
			if(Request[KEY_LOCATION] == null)
			{
				// Server.Transfer ends processing of this page, so the lookup below is not reached
				// when the key is missing.
				Server.Transfer(NO_LOCATION);
			}

			// SqlGuid throws a FormatException if the posted text is not a GUID.
			theGrid.DataSource = Report.GetReportsByLocation(new SqlGuid(Request[KEY_LOCATION]));
			theGrid.DataBind();
		}

		#endregion
	}
}
