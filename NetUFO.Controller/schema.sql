-- NetUFO's database for PostgreSQL: the tables, and one function for each stored procedure that
-- NetUFO.Controller calls (through the SQL Server stand-in in stubs/), returning its columns in
-- the order that the controller reads them.
CREATE TABLE Agents (Id uuid PRIMARY KEY DEFAULT gen_random_uuid(), CodeName text NOT NULL UNIQUE, Password text NOT NULL);
CREATE TABLE Locations (Id uuid PRIMARY KEY DEFAULT gen_random_uuid(), City text NOT NULL, State text NOT NULL, Country text NOT NULL);
CREATE TABLE Reports (Id uuid PRIMARY KEY DEFAULT gen_random_uuid(), Date timestamp NOT NULL DEFAULT localtimestamp,
	Title text NOT NULL, Text text NOT NULL, AgentId uuid NOT NULL REFERENCES Agents, LocationId uuid NOT NULL REFERENCES Locations);
CREATE TABLE Followups (Id uuid PRIMARY KEY DEFAULT gen_random_uuid(), ReportId uuid NOT NULL REFERENCES Reports,
	Date timestamp NOT NULL DEFAULT localtimestamp, Text text NOT NULL, AgentId uuid NOT NULL REFERENCES Agents);

CREATE VIEW ReportDetails AS SELECT r.Id, r.Date, r.Title, r.Text, a.Id AS AgentId, a.CodeName, l.Id AS LocationId, l.City, l.State, l.Country
	FROM Reports r JOIN Agents a ON a.Id = r.AgentId JOIN Locations l ON l.Id = r.LocationId;
CREATE VIEW ReportList AS SELECT Id, Date, Title, AgentId, CodeName, LocationId, City, State, Country FROM ReportDetails;
CREATE VIEW FollowupDetails AS SELECT f.Id, f.ReportId, f.Date, f.Text, a.Id AS AgentId, a.CodeName
	FROM Followups f JOIN Agents a ON a.Id = f.AgentId;

CREATE FUNCTION spInsertAgent(CodeName text, Password text) RETURNS uuid LANGUAGE sql AS
	$$ INSERT INTO Agents (CodeName, Password) VALUES (spInsertAgent.CodeName, spInsertAgent.Password) RETURNING Id $$;
CREATE FUNCTION spUpdateAgent(Id uuid, CodeName text, Password text) RETURNS void LANGUAGE sql AS
	$$ UPDATE Agents SET CodeName = spUpdateAgent.CodeName, Password = spUpdateAgent.Password WHERE Agents.Id = spUpdateAgent.Id $$;
CREATE FUNCTION spListAgents() RETURNS TABLE (AgentId uuid, AgentCodeName text) LANGUAGE sql AS
	$$ SELECT Id, CodeName FROM Agents ORDER BY CodeName $$;
CREATE FUNCTION spValidateAgent(CodeName text, Password text) RETURNS TABLE (AgentId uuid, AgentCodeName text) LANGUAGE sql AS
	$$ SELECT Id, CodeName FROM Agents WHERE Agents.CodeName = spValidateAgent.CodeName AND Agents.Password = spValidateAgent.Password $$;

CREATE FUNCTION spInsertLocation(City text, State text, Country text) RETURNS uuid LANGUAGE sql AS
	$$ INSERT INTO Locations (City, State, Country) VALUES (spInsertLocation.City, spInsertLocation.State, spInsertLocation.Country) RETURNING Id $$;
CREATE FUNCTION spUpdateLocation(Id uuid, City text, State text, Country text) RETURNS void LANGUAGE sql AS
	$$ UPDATE Locations SET City = spUpdateLocation.City, State = spUpdateLocation.State, Country = spUpdateLocation.Country
	WHERE Locations.Id = spUpdateLocation.Id $$;
CREATE FUNCTION spListLocations() RETURNS SETOF Locations LANGUAGE sql AS
	$$ SELECT * FROM Locations ORDER BY Country, State, City $$;

CREATE FUNCTION spInsertReport(AgentID uuid, LocationID uuid, Title text, Text text) RETURNS void LANGUAGE sql AS
	$$ INSERT INTO Reports (AgentId, LocationId, Title, Text) VALUES (spInsertReport.AgentID, spInsertReport.LocationID, spInsertReport.Title, spInsertReport.Text) $$;
CREATE FUNCTION spGetReport(Id uuid) RETURNS SETOF ReportDetails LANGUAGE sql AS
	$$ SELECT * FROM ReportDetails WHERE ReportDetails.Id = spGetReport.Id $$;
CREATE FUNCTION spGetLastReport(AgentID uuid) RETURNS SETOF ReportDetails LANGUAGE sql AS
	$$ SELECT * FROM ReportDetails WHERE ReportDetails.AgentId = spGetLastReport.AgentID ORDER BY Date DESC LIMIT 1 $$;
CREATE FUNCTION spListReportsByLocation(LocationID uuid) RETURNS SETOF ReportList LANGUAGE sql AS
	$$ SELECT * FROM ReportList WHERE ReportList.LocationId = spListReportsByLocation.LocationID ORDER BY Date DESC $$;
CREATE FUNCTION spListReportsBySearch(Criteria text) RETURNS SETOF ReportList LANGUAGE sql AS
	$$ SELECT l.* FROM ReportList l JOIN Reports r ON r.Id = l.Id WHERE r.Title ILIKE Criteria OR r.Text ILIKE Criteria ORDER BY l.Date DESC $$;

CREATE FUNCTION spInsertFollowup(ReportID uuid, AgentID uuid, Text text) RETURNS void LANGUAGE sql AS
	$$ INSERT INTO Followups (ReportId, AgentId, Text) VALUES (spInsertFollowup.ReportID, spInsertFollowup.AgentID, spInsertFollowup.Text) $$;
CREATE FUNCTION spListFollowups(ReportID uuid) RETURNS SETOF FollowupDetails LANGUAGE sql AS
	$$ SELECT * FROM FollowupDetails WHERE FollowupDetails.ReportId = spListFollowups.ReportID ORDER BY Date $$;
