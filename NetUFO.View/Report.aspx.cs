/*
 * Form for a signed-in agent to file a new report with a title, text and location. A valid submit
 * inserts the report under the current agent and transfers to the report view, which, with no
 * reportID, shows that agent's latest report.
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
	/// Summary description for Report.
	/// </summary>
	public class ReportPage : System.Web.UI.Page
	{
		#region CONSTANTS
		
		const string MSG_FAILURE = "Failed to insert the report! Please try again.";
		const string XFER_TO = "view_report.aspx";

		#endregion

		#region CONTROLS

		protected TextBox txtReportTitle;
		protected TextBox txtReportText;
		protected LocationList lstLocation;
		protected RequiredFieldValidator valReportTitle;
		protected RequiredFieldValidator valReportText;
		protected Button btnSubmit;
		protected Header header;
		protected Navigation navigation;
		protected Footer footer;
		protected System.Web.UI.HtmlControls.HtmlForm frmReport;

		#endregion

		#region METHODS
		
		protected void SubmitClicked(object sender, EventArgs e)
		{
			if(IsValid)
			{
				try
				{					
					// Title and text are trimmed; the location Id comes from the selected list
					// item's value and is parsed as a GUID.
					Report.Insert(Agent.MyAgent.Id,
						new SqlGuid(lstLocation.SelectedItem.Value),
						txtReportTitle.Text.Trim(),
						txtReportText.Text.Trim());

					txtReportTitle.Text = txtReportText.Text = "";

					Server.Transfer(XFER_TO);
				}
				catch
				{
					valReportTitle.ErrorMessage = MSG_FAILURE;
					valReportTitle.IsValid = false;
				}
			}
		}				

		#endregion
	}
}
