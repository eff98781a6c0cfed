/*
 * Keyword search form. Once the required-field validator passes, the request is transferred to the
 * results page with the form preserved, so the keyword arrives there as Request["txtKeyword"], the
 * text box's id.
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
	/// Summary description for Search.
	/// </summary>
	public class Search : System.Web.UI.Page
	{
		#region CONSTANTS

		const string SEARCH_RESULTS = "search_results.aspx";

		#endregion
		
		#region CONTROLS
		
		protected TextBox txtKeyword;
		protected RequiredFieldValidator valKeyword;		
		protected Header header;
		protected Navigation navigation;
		protected Footer footer;
		protected System.Web.UI.HtmlControls.HtmlForm frmSearch;

		#endregion

		#region METHODS
		
		protected void SearchClicked(object sender, EventArgs e)
		{
			if(IsValid)
			{
				Server.Transfer(SEARCH_RESULTS, true);
			}
		}

		#endregion
	}
}
