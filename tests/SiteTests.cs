/*
 * Drives the running site through Browser and checks the HTML it returns, while the controller is
 * called directly to set up rows and to check what the pages stored. The constructor gives each
 * test its own agent, with password secret, and its own location, both named with a random word so
 * that assertions find only this test's rows in the shared database.
 */
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using NetUFO.Controller;
using Xunit;

namespace NetUFO.Tests
{
	/// <summary>
	/// Each job of the site, through the pages and the web service that the test command starts.
	/// </summary>
	public class SiteTests
	{
		private readonly string m_strWord = Guid.NewGuid().ToString("N").Substring(0, 10);
		private readonly string m_strAgent;
		private readonly SqlGuid m_guidAgent;
		private readonly Location m_location;
		private readonly Browser m_browser = new Browser();

		public SiteTests()
		{
			m_strAgent = "Agent" + m_strWord;
			m_guidAgent = Agent.Insert(m_strAgent, "secret");
			m_location = new Location(SqlGuid.Null, "Roswell" + m_strWord, "NM", "USA");
			m_location.Insert();
		}

		private Report InsertReport()
		{
			Report.Insert(m_guidAgent, m_location.Id, "Lights " + m_strWord, "Three discs over the base, then " + m_strWord + " gone.");
			// The report is read back through GetLastReport for its Id and text, as this test's
			// agent has no other report.
			return Report.GetLastReport(m_guidAgent);
		}

		[Fact]
		public void LogInRefusesAWrongPasswordAndAnEmptyField()
		{
			string strPage = m_browser.Get("login.aspx");
			Assert.Contains("Login failed! Please try again.", m_browser.Post("login.aspx", strPage, "txtAgentCodeName", m_strAgent, "txtPassword", "wrong", "btnSubmit", "Login"));
			string strEmpty = m_browser.Post("login.aspx", strPage, "txtAgentCodeName", "", "txtPassword", "secret", "btnSubmit", "Login");
			Assert.Contains("Please enter your code name.", strEmpty);
			// With an empty code name the login must not happen, so no logout link may appear.
			Assert.DoesNotContain("logout.aspx", strEmpty);
		}

		[Fact]
		public void LogInShowsTheAgentsNavigationAndLogOutTheAnonymousOne()
		{
			Assert.Contains("<a href=\"logout.aspx\">", m_browser.LogIn(m_strAgent, "secret"));
			m_browser.Get("logout.aspx");
			string strHome = m_browser.Get("default.aspx");
			Assert.Contains("<a href=\"login.aspx\">", strHome);
			Assert.DoesNotContain("logout.aspx", strHome);
			// After logout, report.aspx must show the login form instead of the report form.
			Assert.Contains("frmLogin", m_browser.Get("report.aspx"));
		}

		[Fact]
		public void FileAReport()
		{
			m_browser.LogIn(m_strAgent, "secret");
			// The reply to the post is expected to be the view of the new report; Browser decodes
			// entities, so the raw ampersand in the text matches.
			string strView = m_browser.Post("report.aspx", m_browser.Get("report.aspx"), "lstLocation", m_location.Id.ToString(),
				"txtReportTitle", "Lights " + m_strWord, "txtReportText", "Three discs & a beam", "btnSubmit", "File Report");
			Assert.Contains("Report From Agent " + m_strAgent, strView);
			Assert.Contains("Lights " + m_strWord, strView);
			Assert.Contains("Three discs & a beam", strView);
			// DateLocation of the stored report must name the chosen location, which shows the
			// list's choice reached the database.
			Assert.Contains("Roswell" + m_strWord, Report.GetLastReport(m_guidAgent).DateLocation);
		}

		[Fact]
		public void SearchListsAReportWhoseLinkOpensIt()
		{
			Report report = InsertReport();
			m_browser.LogIn(m_strAgent, "secret");
			string strResults = m_browser.Post("search.aspx", m_browser.Get("search.aspx"), "txtKeyword", m_strWord.ToUpper(), "btnSearch", "Search");
			Assert.Contains("Lights " + m_strWord, strResults);
			// The regex stops at the closing quote of the href, so the first link found must be
			// exactly this report's.
			string strLink = Regex.Match(strResults, "view_report\\.aspx\\?reportID=[^\"]*").Value;
			Assert.Equal("view_report.aspx?reportID=" + report.Id, strLink);
			Assert.Contains(report.Text, m_browser.Get(strLink));
		}

		[Fact]
		public void LocationReportsListAReport()
		{
			InsertReport();
			m_browser.LogIn(m_strAgent, "secret");
			string strResults = m_browser.Post("location_reports.aspx", m_browser.Get("location_reports.aspx"), "lstLocation", m_location.Id.ToString(), "btnSearch", "List Reports");
			Assert.Contains("Lights " + m_strWord, strResults);
			Assert.Contains("Roswell" + m_strWord, strResults);
		}

		[Fact]
		public void ReadAReportAndAddAFollowup()
		{
			Report report = InsertReport();
			m_browser.LogIn(m_strAgent, "secret");
			string strUrl = "view_report.aspx?reportID=" + report.Id;
			string strPage = m_browser.Get(strUrl);
			Assert.Contains(report.Text, strPage);
			string strAfter = m_browser.Post(strUrl, strPage, "txtFollowup", "Radar confirms " + m_strWord, "btnSubmit", "Add Followup");
			Assert.Contains("Radar confirms " + m_strWord, strAfter);
			// The followup is shown with the posting agent's code name followed by a comma.
			Assert.Contains(m_strAgent + ",", strAfter);
			// Exactly one followup must exist for the report, so the post was stored once.
			Assert.Single(Followup.GetList(report.Id));
		}

		private static string Soap(string strMethod, string strArgument)
		{
			// Builds a SOAP 1.1 envelope in the tempuri.org namespace with the arguments as raw
			// XML inside the method element, and posts it with the SOAPAction header through a
			// fresh client, so no login is involved; the reply XML comes back undecoded.
			string strBody = "<?xml version=\"1.0\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + strMethod
				+ " xmlns=\"http://tempuri.org/\">" + strArgument + "</" + strMethod + "></soap:Body></soap:Envelope>";
			StringContent content = new StringContent(strBody, Encoding.UTF8, "text/xml");
			content.Headers.Add("SOAPAction", "\"http://tempuri.org/" + strMethod + "\"");
			return new HttpClient().PostAsync(Browser.SITE + "WebServices.asmx", content).Result.Content.ReadAsStringAsync().Result;
		}

		[Fact]
		public void TheWebServiceAnswersEachMethodBySoap()
		{
			Report report = InsertReport();
			Followup.Insert(report.Id, m_guidAgent, "Followup " + m_strWord);
			// Each assertion compares a raw run of elements, so it also fixes the order of the
			// fields in the returned row.
			Assert.Contains("<id>" + m_location.Id + "</id><country>USA</country><city>Roswell" + m_strWord + "</city>", Soap("GetLocations", ""));
			string strRow = "<id>" + report.Id + "</id><location_id>" + m_location.Id + "</location_id><agent_id>" + m_guidAgent + "</agent_id>";
			Assert.Contains(strRow, Soap("GetReportsByLocation", "<locationId>" + m_location.Id + "</locationId>"));
			Assert.Contains(strRow, Soap("GetReportsBySearch", "<criteria>" + m_strWord + "</criteria>"));
			Assert.Contains("<title>Lights " + m_strWord + "</title><text>" + report.Text + "</text>", Soap("GetReport", "<reportId>" + report.Id + "</reportId>"));
			Assert.Contains("<agent>" + m_strAgent + "</agent><text>Followup " + m_strWord + "</text>", Soap("GetFollowups", "<reportId>" + report.Id + "</reportId>"));
		}

		[Fact]
		public void AnUnhandledErrorIsWrittenToTheEventLog()
		{
			// MONO_EVENTLOG_TYPE must be set, starting with local:, and the rest of it is the
			// folder where the event log writes its files.
			string strFolder = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring("local:".Length);
			m_browser.LogIn(m_strAgent, "secret");
			string[] aBefore = Directory.GetFiles(strFolder, "*", SearchOption.AllDirectories);
			// A location id that is not a Guid raises a FormatException the page leaves unhandled;
			// some new file under the folder must then name it with source NetUFO.
			m_browser.Get("location_results.aspx?lstLocation=not-a-guid");
			string[] aNew = Directory.GetFiles(strFolder, "*", SearchOption.AllDirectories).Except(aBefore).ToArray();
			Assert.Contains(aNew, f => File.ReadAllText(f).Contains("Source: NetUFO") && File.ReadAllText(f).Contains("FormatException"));
		}
	}
}
