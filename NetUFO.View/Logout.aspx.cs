/*
 * Signs the agent out on load. It clears the forms authentication cookie, empties the session and
 * then abandons it, so a fresh session starts on the next request.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;

namespace NetUFO.View
{
	/// <summary>
	/// Summary description for Logout.
	/// </summary>
	public class Logout : System.Web.UI.Page
	{
		#region METHODS
	
		protected override void OnLoad(EventArgs e)
		{
			FormsAuthentication.SignOut();
			Session.Clear();
			Session.Abandon();
		}

		#endregion
	}
}
