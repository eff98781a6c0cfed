/*
 * Shows one report with its followups and lets the agent add a followup. The report comes from the
 * reportID query value or, when that is absent, from the current agent's latest report. In both
 * cases it is kept in the application cache under its Id string for a fixed number of hours,
 * sharing entries with the web service's GetReport. Text fields are HTML-encoded before going into
 * literals.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlTypes;
using NetUFO.View.Controls;
using NetUFO.Controller;

namespace NetUFO.View
{
	/// <summary>
	/// Summary description for ViewReport.
	/// </summary>
	public class ViewReport : System.Web.UI.Page
	{
		#region CONSTANTS
		
		/// <summary>
		/// Prefix for transferring back to this page for a given report; the report Id is appended.
		/// </summary>
		const string SELF = "view_report.aspx?reportID=";
		const string KEY_REPORT = "reportID";
		const string NO_REPORT = "search.aspx";
		const string CAPTION_PREFIX = "Report From Agent ";
		const string MSG_FAILURE = "Failed to insert the followup! Please try again.";

		#endregion

		#region CONTROLS

		protected Repeater theFollowups;
		protected Literal ltrlCaption;		
		protected Literal ltrlReportTitle;
		protected Literal ltrlDateLoc;
		protected Literal ltrlReport;
		protected TextBox txtFollowup;
		protected RequiredFieldValidator valFollowup;
		protected Header header;
		protected Navigation navigation;
		protected Footer footer;
		protected System.Web.UI.HtmlControls.HtmlForm frmAdd;

		#endregion

		#region MEMBERS
		
		/// <summary>
		/// Set in OnLoad, which runs before postback events, so SubmitClicked can use it.
		/// </summary>
		private Report m_oReport;

		#endregion

		#region METHODS

		protected override void OnLoad(EventArgs e)
		{
			if(Request[KEY_REPORT] == null)
			{
				m_oReport = Report.GetLastReport(Agent.MyAgent.Id);
				if(m_oReport == null)
				{
					Server.Transfer(NO_REPORT);
				}
				// The entry is added only if missing, since Cache.Add does not replace an existing
				// item.
				if(Page.Cache[m_oReport.Id.ToString()] == null)
				{
					Page.Cache.Add(m_oReport.Id.ToString(),
						m_oReport,
						null,
						DateTime.Now.AddHours(Database.CACHE_EXPIRE_HOURS),
						System.Web.Caching.Cache.NoSlidingExpiration,
						System.Web.Caching.CacheItemPriority.Normal,
						null);
				}
			}
			else
			{
				if(Page.Cache[Request[KEY_REPORT]] != null)
				{
					m_oReport = (Report)Page.Cache[Request[KEY_REPORT]];
				}
				else
				{
					m_oReport = Report.GetReport(new SqlGuid(Request[KEY_REPORT]));
					// An unknown report Id sends the request to the search page.
					if(m_oReport == null)
					{
						Server.Transfer(NO_REPORT);
					}
					Page.Cache.Add(m_oReport.Id.ToString(),
						m_oReport,
						null,
						DateTime.Now.AddHours(Database.CACHE_EXPIRE_HOURS),
						System.Web.Caching.Cache.NoSlidingExpiration,
						System.Web.Caching.CacheItemPriority.Normal,
						null);
				}
			}

			// Encoding keeps stored report text from being read as markup.
			ltrlCaption.Text = Server.HtmlEncode(CAPTION_PREFIX + m_oReport.AgentCodeName);
			ltrlReportTitle.Text = Server.HtmlEncode(m_oReport.Title);
			ltrlDateLoc.Text = Server.HtmlEncode(m_oReport.DateLocation);
			ltrlReport.Text = Server.HtmlEncode(m_oReport.Text);
			theFollowups.DataSource = Followup.GetList(m_oReport.Id);
			theFollowups.DataBind();
		}

		protected void SubmitClicked(object sender, EventArgs e)
		{
			if(IsValid)
			{
				try
				{					
					Followup.Insert(m_oReport.Id,
						Agent.MyAgent.Id,
						txtFollowup.Text.Trim());

					// Transferring to this page with the report's Id reloads it, so the new
					// followup appears in the list.
					Server.Transfer(SELF + m_oReport.Id.ToString());
				}
				catch
				{
					valFollowup.ErrorMessage = MSG_FAILURE;
					valFollowup.IsValid = false;
				}
			}
		}
		
		#endregion
	}
}
