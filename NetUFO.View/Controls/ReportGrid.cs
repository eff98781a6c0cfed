/*
 * A data grid that sets its own styling at init and builds its own columns when bound. Columns are
 * not generated from the data. DataBind adds a title link column and five read-only text columns,
 * then binds, so the data items must expose Id, Title, LocationCountry, LocationCity,
 * LocationState, Date and AgentCodeName.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;

namespace NetUFO.View.Controls
{
	/// <summary>
	/// Summary description for ReportGrid. This control adds its report columns when it is databound.
	/// </summary>
	public class ReportGrid : DataGrid
	{
		#region CONSTANTS
		
		/// <summary>
		/// Format for each title link; {0} is filled with the row's Id, so an Id X gives
		/// view_report.aspx?reportID=X.
		/// </summary>
		const string VIEW_URL = "view_report.aspx?reportID={0}";
		
		#endregion

		#region METHODS

		/// <summary>
		/// Automatic column generation is turned off, so only the columns added in DataBind appear
		/// rather than one per public property. Rows alternate between the default item style and
		/// the row_alternate class.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{			
			// Configuration
			AutoGenerateColumns = false;
			CssClass = "results";
			AlternatingItemStyle.CssClass = "row_alternate";
		}
		
		/// <summary>
		/// Columns are appended in display order: Title link, Country, City, State, Date, Agent.
		/// They are added on each call, before base.DataBind fills in the rows.
		/// </summary>
		public override void DataBind()
		{
			// Apply Report Columns
			HyperLinkColumn oHyperLinkColumn = new HyperLinkColumn();
			oHyperLinkColumn.HeaderText = "Title";
			oHyperLinkColumn.HeaderStyle.CssClass = "header";
			oHyperLinkColumn.DataNavigateUrlField = "Id";
			oHyperLinkColumn.DataNavigateUrlFormatString = VIEW_URL;
			oHyperLinkColumn.ItemStyle.CssClass = "item";
			oHyperLinkColumn.DataTextField = "Title";
			Columns.Add(oHyperLinkColumn);

			BoundColumn oBoundColumn = new BoundColumn();
			oBoundColumn.HeaderText = "Country";
			oBoundColumn.HeaderStyle.CssClass = "header";
			oBoundColumn.DataField = "LocationCountry";
			oBoundColumn.ItemStyle.CssClass = "item";
			oBoundColumn.ReadOnly = true;
			Columns.Add(oBoundColumn);
			
			oBoundColumn = new BoundColumn();
			oBoundColumn.HeaderText = "City";
			oBoundColumn.HeaderStyle.CssClass = "header";
			oBoundColumn.DataField = "LocationCity";
			oBoundColumn.ItemStyle.CssClass = "item";
			oBoundColumn.ReadOnly = true;
			Columns.Add(oBoundColumn);
			
			oBoundColumn = new BoundColumn();
			oBoundColumn.HeaderText = "State";
			oBoundColumn.HeaderStyle.CssClass = "header";
			oBoundColumn.DataField = "LocationState";
			oBoundColumn.ItemStyle.CssClass = "item";
			oBoundColumn.ReadOnly = true;
			Columns.Add(oBoundColumn);
			
			oBoundColumn = new BoundColumn();
			oBoundColumn.HeaderText = "Date";
			oBoundColumn.HeaderStyle.CssClass = "header";
			oBoundColumn.DataField = "Date";
			oBoundColumn.ItemStyle.CssClass = "item";
			oBoundColumn.ReadOnly = true;
			Columns.Add(oBoundColumn);

			oBoundColumn = new BoundColumn();
			oBoundColumn.HeaderText = "Agent";
			oBoundColumn.HeaderStyle.CssClass = "header";
			oBoundColumn.DataField = "AgentCodeName";
			oBoundColumn.ItemStyle.CssClass = "item";
			oBoundColumn.ReadOnly = true;
			Columns.Add(oBoundColumn);
			
			// DataBind
			base.DataBind();
		}

		#endregion
	}
}
