/*
 * Tests capture console output and check the printed lines, using Probe to drive the model's
 * execution service against an engine whose instrument can differ from the session's.
 */
using System;
using System.IO;

using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.AscentBase.ApplicationServices;
using Xunit;

using Engine = Brimerel.MIP.Platform.ApplicationServices.ExecutionEngine;
using Repository = Brimerel.MIP.Platform.FileStorage.Repository;

public class Tests
{
	private readonly StringWriter output = new StringWriter();

	/// <summary>
	/// Console output is redirected for each test instance, so each test reads what was written
	/// since that instance was made.
	/// </summary>
	public Tests() => Console.SetOut(output);

	private class Probe : ExecutionService
	{
		public Probe(Instrument actual) : base(new Engine { Instrument = actual }, null, null, null, null) { }
		public Session Running => SessionInExecution;
	}

	/// <summary>
	/// The instrument is connected; with withStep false the protocol has no steps.
	/// </summary>
	private static Session NewSession(bool withStep = true)
	{
		var session = new Session { Instrument = new Instrument { Connected = true } };
		if (withStep) { session.Protocol.Steps.Add(new Step { Name = "Shake" }); }
		return session;
	}

	[Fact]
	public void ExampleEditsRunsAndShowsASession()
	{
		var settings = Repository.Instance.StoredApplicationSettings;
		Program.Main(new[] { "SN1", "Shake", "Spin" });
		// The shared settings singleton is switched on for the second run and reset afterwards, so
		// later runs see false again.
		settings.LeavePlateInAfterExecution = true;
		Program.Main(new[] { "SN1", "Shake" });
		settings.LeavePlateInAfterExecution = false;

		Assert.StartsWith("Step Shake added: True\nStep Spin added: False\n>> SN1 ExecutionService.ExecuteFunction()\nEngine: leave plate in False\nSessionExecuted\nAllDataSaved\nExecuted: True\nBlank result added: True\nView data: SN1 filters 405,450,620 | SN1 filters 405,450,620\n", output.ToString());
		Assert.Contains("in True", output.ToString());
	}

	[Fact]
	public void DisconnectedInstrumentAbortsTheRun()
	{
		// A new Instrument has Connected false, so the stub engine raises SessionAborted with its
		// run log text.
		var probe = new Probe(new Instrument());

		probe.Execute(NewSession());

		Assert.EndsWith("NOT CONNECTED.\nEngine: leave plate in False\nRun log: instrument not connected\nAllDataSaved\nSessionAborted\n", output.ToString());
		Assert.Null(probe.Running);
	}

	[Fact]
	public void ErrorPathsStopTheRun()
	{
		Session session = NewSession();

		// A session with no steps is expected to make Execute return false.
		Assert.False(new Probe(session.Instrument).Execute(NewSession(false)));
		Assert.Equal("actualInstrument", Assert.Throws<NullReferenceException>(() => new Probe(null).Execute(session)).Message);
		session.Instrument = null;
		Assert.Throws<ArgumentNullException>(() => new Probe(new Instrument()).Execute(session));
	}

	[Fact]
	public void PlcStepComesFirstAndEditingFollowsTheRun()
	{
		Session plc = NewSession(), plain = NewSession();
		plc.Protocol.Plc = true;
		var service = new SessionService(null, null, null);

		// Before any run the result rules refuse the Blank step, and after the run the protocol
		// rules refuse Shake.
		Assert.False(service.GetResultManager(plain.Protocol, service.GetResultRules(plain)).AddStep("Blank"));
		new Probe(plc.Instrument).Execute(plc);
		new Probe(plain.Instrument).Execute(plain);
		Assert.False(service.GetProtocolManager(plain.Protocol, service.GetProtocolRules(plain)).AddStep("Shake"));

		// The PLC step is expected first, ahead of the Shake step added by NewSession, while the
		// plain protocol keeps only Shake.
		Assert.Equal("PlcMeasurement", plc.Protocol.Steps[0].Name);
		Assert.Single(plain.Protocol.Steps);
	}
}
