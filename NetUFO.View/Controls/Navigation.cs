/*
 * Renders the page navigation bar, choosing its links by whether an agent is signed in. Anonymous
 * visitors get a home link to the public default page plus a login link. A signed-in agent gets a
 * home link to the start page and links to reporting, search, location reports and logout.
 */
using System;
using System.Web.UI;
using NetUFO.Controller;

namespace NetUFO.View.Controls
{
	/// <summary>
	/// Summary description for Navigation. This control renders web page navigation.
	/// </summary>
	public class Navigation : Control
	{
		#region CONSTANTS

		const String HTML_START = "<div class=\"nav\">";
		const String HTML_HOME = "<a href=\"default.aspx\">Home</a> : ";
		const String HTML_HOME_LOGGEDIN = "<a href=\"start.aspx\">Home</a> : ";
		const String HTML_REPORT = "<a href=\"report.aspx\">Report</a> : ";
		const String HTML_SEARCH = "<a href=\"search.aspx\">Search</a> : ";
		const String HTML_LOCATION_REPORTS = "<a href=\"location_reports.aspx\">Location Reports</a> : ";
		/// <summary>
		/// The last link in each branch (login or logout) has no trailing separator, so the " : "
		/// separators fall only between links.
		/// </summary>
		const String HTML_LOGIN = "<a href=\"login.aspx\">Login</a>";
		const String HTML_LOGOUT = "<a href=\"logout.aspx\">Logout</a>";
		const String HTML_END = "</div>";
		#endregion

		#region METHODS

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write(HTML_START);
			// A null Agent.MyAgent is the only sign-in test used here.
			if(Agent.MyAgent == null)
			{
				writer.Write(HTML_HOME);
				writer.Write(HTML_LOGIN);
			}
			else
			{
				writer.Write(HTML_HOME_LOGGEDIN);
				writer.Write(HTML_REPORT);
				writer.Write(HTML_SEARCH);
				writer.Write(HTML_LOCATION_REPORTS);
				writer.Write(HTML_LOGOUT);
			}
			writer.Write(HTML_END);
		}
		#endregion
	}
}
