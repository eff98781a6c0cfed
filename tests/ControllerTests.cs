/*
 * Checks agents, locations and reports through the controller's static calls against the shared
 * database, reading each row back through the full lists rather than trusting the object in hand.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using NetUFO.Controller;
using Xunit;

namespace NetUFO.Tests
{
	/// <summary>
	/// Agents and locations through the controller, and the rules of its calls that the site's jobs rest on.
	/// </summary>
	public class ControllerTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own word; the database
		/// keeps rows between runs, and the word keeps code names unique and searches confined to
		/// this test's rows.
		/// </summary>
		private readonly string m_strWord = Guid.NewGuid().ToString("N").Substring(0, 10);

		private static Agent FindAgent(SqlGuid id)
		{
			return Agent.GetList().Cast<Agent>().Single(a => a.Id.Equals(id));
		}

		private static Location FindLocation(SqlGuid id)
		{
			return Location.GetList().Cast<Location>().Single(l => l.Id.Equals(id));
		}

		[Fact]
		public void AgentsAreInsertedUpdatedAndListed()
		{
			SqlGuid id = Agent.Insert("Agent" + m_strWord, "secret");
			Assert.Equal("Agent" + m_strWord, FindAgent(id).CodeName);
			Agent.Update(id, "Renamed" + m_strWord, "other");
			Assert.Equal("Renamed" + m_strWord, FindAgent(id).CodeName);
		}

		[Fact]
		public void AgentUpdateIgnoresAnEmptyFieldAndInsertRefusesATakenCodeName()
		{
			SqlGuid id = Agent.Insert("Agent" + m_strWord, "secret");
			Agent.Update(id, "Renamed" + m_strWord, "");
			// The test expects the code name unchanged after both calls, so an update whose
			// password is empty also leaves the code name alone.
			Agent.Update(id, "", "other");
			Assert.Equal("Agent" + m_strWord, FindAgent(id).CodeName);
			// A code name already in use must make Insert throw SqlException from the database.
			Assert.Throws<SqlException>(() => Agent.Insert("Agent" + m_strWord, "other"));
		}

		[Fact]
		public void LocationsAreInsertedUpdatedAndListed()
		{
			Location location = new Location(SqlGuid.Null, "Roswell" + m_strWord, "NM", "USA");
			location.Insert();
			Assert.Equal("USA:  Roswell" + m_strWord + ", NM", FindLocation(location.Id).GetDisplayText());
			location.State = "AZ";
			location.Update();
			Assert.Equal("AZ", FindLocation(location.Id).State);
			Assert.False(location.Dirty);
		}

		[Fact]
		public void LocationUpdateDoesNothingForAnUnchangedOrUninsertedLocation()
		{
			Location fresh = new Location();
			fresh.City = "Phoenix" + m_strWord;
			fresh.Update();
			// Update on a location that has no Id is expected to write nothing and leave Dirty
			// set.
			Assert.True(fresh.Dirty);
			Location location = new Location(SqlGuid.Null, "Roswell" + m_strWord, "NM", "USA");
			location.Insert();
			Location other = FindLocation(location.Id);
			other.City = "Phoenix" + m_strWord;
			other.Update();
			// location was not changed after Insert, so its Update must not write its older city
			// over the change made through other.
			location.Update();
			Assert.Equal("Phoenix" + m_strWord, FindLocation(location.Id).City);
		}

		[Fact]
		public void SearchMatchesInsideATitleOrTextAndListsCarryNoText()
		{
			SqlGuid agent = Agent.Insert("Agent" + m_strWord, "secret");
			Location location = new Location(SqlGuid.Null, "Roswell", "NM", "USA");
			location.Insert();
			Report.Insert(agent, location.Id, "Disc" + m_strWord + "s at dusk", "Lights.");
			Report.Insert(agent, location.Id, "Cigar", "A craft like a cigar" + m_strWord + " hovered.");
			// ToUpper: the search must ignore case and find the word inside a title as well as
			// inside a text.
			Assert.Equal(2, Report.GetReportsBySearch(m_strWord.ToUpper()).Count);
			Report found = (Report)Report.GetReportsBySearch("cigar" + m_strWord)[0];
			Assert.Equal("Cigar", found.Title);
			// Search and location lists come without the text; only GetReport fills it.
			Assert.Equal("", found.Text);
			Assert.Equal("Agent" + m_strWord, found.AgentCodeName);
			Assert.Equal("", ((Report)Report.GetReportsByLocation(location.Id)[0]).Text);
			Assert.Equal("A craft like a cigar" + m_strWord + " hovered.", Report.GetReport(found.Id).Text);
		}

		[Fact]
		public void GetReportAndGetLastReportGiveNullWhenNothingMatches()
		{
			Assert.Null(Report.GetReport(new SqlGuid(Guid.NewGuid())));
			Assert.Null(Report.GetLastReport(Agent.Insert("Agent" + m_strWord, "secret")));
		}
	}
}
