/*
 * Page where a signed-in agent picks a location from the self-binding location list to see its
 * reports. On a valid submit it hands the request to the results page with the posted form kept,
 * so that page can read the chosen location from Request under the list's id.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using NetUFO.View.Controls;

namespace NetUFO.View
{
	/// <summary>
	/// Summary description for LocationReports.
	/// </summary>
	public class LocationReports : System.Web.UI.Page
	{
		#region CONSTANTS

		const string SEARCH_RESULTS = "location_results.aspx";

		#endregion

		#region CONTROLS
		
		protected Header header;
		protected Navigation navigation;
		protected LocationList lstLocation;
		protected System.Web.UI.HtmlControls.HtmlForm frmSearchLocation;
		protected Footer footer;

		#endregion

		#region METHODS
		
		protected void SearchLocationClicked(object sender, EventArgs e)
		{
            if(IsValid)
			{
				// The true argument keeps the form collection across the transfer.
				Server.Transfer(SEARCH_RESULTS, true);
			}
		}

		#endregion
	}
}
