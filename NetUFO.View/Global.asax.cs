/*
 * Catches any unhandled request error at application level. It writes the innermost exception,
 * with its stack trace, to the Windows event log as an error entry under a fixed source name.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Web.SessionState;

namespace NetUFO.View
{
	/// <summary>
	/// Summary description for Global.
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
		#region CONSTANTS

		const string LOG_SOURCE = "NetUFO";

		#endregion

		#region METHODS

		protected void Application_Error(object sender, EventArgs e)
		{			
			// GetBaseException unwraps outer wrappers such as HttpUnhandledException, so the
			// logged text starts at the root cause.
			Exception exc = Context.Server.GetLastError().GetBaseException();
			EventLog.WriteEntry(LOG_SOURCE, exc.ToString(), EventLogEntryType.Error);
		}	
		
		#endregion
	}
}
