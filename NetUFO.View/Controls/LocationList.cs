using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using NetUFO.Controller;

namespace NetUFO.View.Controls
{
	/// <summary>
	/// Summary description for LocationList. This control performs databinding on it's own.
	/// </summary>
	public class LocationList : ListBox
	{
		#region METHODS

		/// <summary>
		/// Binding in OnInit gives the list its items before posted data restores the selected
		/// item.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			DataSource = Location.GetList();
			DataTextField = "Display";
			DataValueField = "Id";
			DataBind();
		}

		#endregion
	}
}
