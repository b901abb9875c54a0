/*
 * Edits, runs and shows one session from the command line: the first argument is the instrument
 * serial number, the rest are step names, and each printed line reports one outcome.
 */
using System;

using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.AscentBase.ApplicationServices;

using Engine = Brimerel.MIP.Platform.ApplicationServices.ExecutionEngine;

// Does the platform's part: edits, runs and shows a session through this model's services.
public static class Program
{
	public static void Main(string[] args)
	{
		var instrument = new Instrument { SerialNumber = args[0], Filters = new[] { 405, 450, 620 }, Connected = true };
		var session = new Session { Instrument = instrument };
		var sessions = new SessionService(null, null, null);
		var execution = new ExecutionService(new Engine { Instrument = instrument }, null, null, null, null);

		foreach (string name in args[1..])
		{
			// A manager is fetched for each name, with rules read from the session at that moment,
			// so a refused name prints False and the loop goes on to the next one.
			Console.WriteLine($"Step {name} added: " + sessions.GetProtocolManager(session.Protocol, sessions.GetProtocolRules(session)).AddStep(name));
		}
		Console.WriteLine("Executed: " + execution.Execute(session));
		Console.WriteLine("Blank result added: " + sessions.GetResultManager(session.Protocol, sessions.GetResultRules(session)).AddStep("Blank"));
		Console.WriteLine("View data: " + execution.GetExecutionLog(session).ViewData + " | " + sessions.GetExecutionLog(session).ViewData);
	}
}
