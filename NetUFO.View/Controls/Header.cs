using System;
using System.Web.UI;

namespace NetUFO.View.Controls
{
	/// <summary>
	/// Summary description for Header. This control renders any web page header necessary.
	/// </summary>
	public class Header : Control
	{
		#region CONSTANTS
		
		const String HTML_START = "<div class=\"header\">";
		const String HTML_TITLE = "NetUFO Reporting";
		const String HTML_END = "</div>";

		#endregion

		#region METHODS

		/// <summary>
		/// Always writes the same title block, whatever the page or login state.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write(HTML_START);
			writer.Write(HTML_TITLE);
			writer.Write(HTML_END);
		}

		#endregion
	}
}
