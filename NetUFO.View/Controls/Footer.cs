using System;
using System.Web.UI;

namespace NetUFO.View.Controls
{
	/// <summary>
	/// Summary description for Footer. This control renders any web page footer necessary.
	/// </summary>
	public class Footer : Control
	{
		#region CONSTANTS

		const String HTML_START = "<br clear=\"all\" /><div class=\"footer\">";
		const String HTML_COPYRIGHT = "*** CONFIDENTIAL MATERIAL - EYES ONLY *** IUnknown Corporation";
		const String HTML_END = "</div>";
		#endregion

		#region METHODS

		protected override void Render(HtmlTextWriter writer)
		{
			DateTime curDate = DateTime.Today;

			writer.Write(HTML_START);
			writer.Write(HTML_COPYRIGHT);
			writer.Write(" 2002 ");
			// In the start year itself the footer shows only the single year.
			if(curDate.Year > 2002)
			{
				writer.Write("- {0} ", curDate.Year.ToString());
			}
			writer.Write(HTML_END);
		}

		#endregion
	}
}
