using System;
using System.Data.SqlTypes;
using NetUFO.Controller;

namespace NetUFO.Example
{
	/// <summary>
	/// Adds the agent and the location given on the command line, then lists the agents and
	/// locations that the database holds.
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			if(args.Length != 5)
			{
				Console.WriteLine("Usage: mono NetUFO.Example.exe <code name> <password> <city> <state> <country>");
				return 1;
			}
			Agent.Insert(args[0], args[1]);
			new Location(SqlGuid.Null, args[2], args[3], args[4]).Insert();

			foreach(Agent a in Agent.GetList())
				Console.WriteLine("Agent:    " + a.CodeName);
			foreach(Location l in Location.GetList())
				Console.WriteLine("Location: " + l.GetDisplayText());
			return 0;
		}
	}
}
