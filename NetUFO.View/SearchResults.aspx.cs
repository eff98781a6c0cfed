/*
 * Shows the reports matching a keyword posted from the search page. With no keyword in the request
 * it goes back to the search form. Otherwise the keyword is passed unchanged to
 * Report.GetReportsBySearch and the results are bound to the grid.
 */
using System;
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
	/// Summary description for SearchResults.
	/// </summary>
	public class SearchResults : System.Web.UI.Page
	{
		#region CONSTANTS

		const string KEY_KEYWORD = "txtKeyword";
		const string NO_KEYWORD = "search.aspx";

		#endregion

		#region CONTROLS
		
		protected DataGrid theGrid;
		protected Header header;
		protected Navigation navigation;
		protected Footer footer;

		#endregion

		#region METHODS

		protected override void OnLoad(EventArgs e)
		{
			if(Request[KEY_KEYWORD] == null)
			{
				// Server.Transfer stops this page, so the search below runs only when a keyword is
				// present.
				Server.Transfer(NO_KEYWORD);
			}

			theGrid.DataSource = Report.GetReportsBySearch(Request[KEY_KEYWORD]);
			theGrid.DataBind();
		}

		#endregion
	}
}
