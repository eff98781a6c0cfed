/*
 * Handles the agent sign-in form. After the required-field validators pass, the code name and
 * password are checked with Agent.Validate. On success a non-persistent forms authentication
 * ticket is issued. On failure the code-name validator is reused to show an error.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using NetUFO.View.Controls;
using NetUFO.Controller;

namespace NetUFO.View
{
	/// <summary>
	/// Summary description for Login.
	/// </summary>
	public class Login : System.Web.UI.Page
	{
		#region CONSTANTS

		const string URL_DEFAULT = "default.aspx";
		const string URL_SUCCESS = "start.aspx";
		const string MSG_FAILURE = "Login failed! Please try again.";

		#endregion		

		#region CONTROLS

		protected TextBox txtAgentCodeName;
		protected TextBox txtPassword;
		protected Header header;
		protected Navigation navigation;
		protected RequiredFieldValidator valPassword;
		protected RequiredFieldValidator valAgentCodeName;
		protected Button btnSubmit;
		protected Footer footer;
		protected System.Web.UI.HtmlControls.HtmlForm frmLogin;

		#endregion

		#region METHODS

		protected void SubmitClicked(object sender, EventArgs e)
		{
			if(IsValid)
			{
				String strName = txtAgentCodeName.Text;
				if(Agent.Validate(strName, txtPassword.Text))
				{
					// When the return URL ends with default.aspx, the cookie is set and the
					// request is transferred to the start page, so the agent lands there instead
					// of the public home. Any other return URL goes through RedirectFromLoginPage.
					if(FormsAuthentication.GetRedirectUrl(strName, false).EndsWith(URL_DEFAULT))
					{
						FormsAuthentication.SetAuthCookie(strName, false);
						Server.Transfer(URL_SUCCESS);						
					}
					else
					{
						FormsAuthentication.RedirectFromLoginPage(strName, false);
					}
				}
				else
				{
					// Marking the validator invalid makes the page invalid and shows the failure
					// message in the validator's place.
					valAgentCodeName.ErrorMessage = MSG_FAILURE;
					valAgentCodeName.IsValid = false;
				}
			}
		}		

		#endregion
	}
}
