// Stand-in for the MIP platform, its execution engine and the instrument.
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Platform.Domain
{
	public enum PlateOperation { }
	public interface ILog { }
	public interface IEventPublisher { }
	public interface IAuthorization { }
	public interface IDomainStepCreator { Step CreateStep(string name); }
	public interface IPreExecutionChecker { bool Check(Session session); }
	public interface IInstrumentCapability { int[] Filters { get; } }
	public interface IProtocolRules { bool CanEdit { get; } }
	public interface IResultRules : IProtocolRules { }
	public interface IStepManager { bool AddStep(string name); }
	public interface IResultManager : IStepManager { }

	public class Session { public Protocol Protocol = new Protocol(); public Instrument Instrument; public bool Executed; }
	public class Step { public string Name; }
	public class EngineResponse { public string RunLogData; }
	public class SessionAbortedEventArgs { public EngineResponse Reponse; }
	public class SessionExecutedEventArgs { }

	public class Instrument
	{
		public string SerialNumber; public int[] Filters; public bool Connected;
		public void WriteToLog(string prefix, string text, string serialNumber) => Console.WriteLine($"{prefix} {serialNumber} {text}");
	}

	public class Protocol
	{
		public List<Step> Steps = new List<Step>();
		public bool Plc;
		public bool IsPlcMeasurement() => Plc;

		public bool AddPlcMeasurementSteps(IDomainStepCreator stepCreator)
		{
			Step step = stepCreator.CreateStep("PlcMeasurement");
			if (step != null) { Steps.Insert(0, step); }
			return step != null;
		}
	}

	public class ExecutionLog
	{
		public string ViewData;
		public void FillViewData(Session session, IInstrumentCapability capability) => ViewData = session.Instrument.SerialNumber + " filters " + string.Join(",", capability.Filters);
	}
}

namespace Brimerel.MIP.Platform.FileStorage
{
	public class ApplicationSettings { public bool LeavePlateInAfterExecution; }

	public class Repository
	{
		public static readonly Repository Instance = new Repository();
		public ApplicationSettings StoredApplicationSettings = new ApplicationSettings();
	}
}

namespace Brimerel.MIP.Platform.ApplicationServices
{
	public class ApplicationInformation { }

	public interface IExecutionEngine
	{
		event EventHandler<SessionExecutedEventArgs> SessionExecuted;
		event EventHandler<SessionAbortedEventArgs> SessionAborted;
		Instrument GetActualInstrument();
		void ExecuteSession(Session session, bool leavePlateIn, decimal amount, bool option, bool otherOption);
	}

	public class ExecutionEngine : IExecutionEngine
	{
		public event EventHandler<SessionExecutedEventArgs> SessionExecuted;
		public event EventHandler<SessionAbortedEventArgs> SessionAborted;
		public Instrument Instrument;
		public Instrument GetActualInstrument() => Instrument;

		public void ExecuteSession(Session session, bool leavePlateIn, decimal amount, bool option, bool otherOption)
		{
			Console.WriteLine("Engine: leave plate in " + leavePlateIn);
			session.Executed = Instrument.Connected;
			if (session.Executed) { SessionExecuted?.Invoke(this, new SessionExecutedEventArgs()); }
			else { SessionAborted?.Invoke(this, new SessionAbortedEventArgs { Reponse = new EngineResponse { RunLogData = "instrument not connected" } }); }
		}
	}

	public abstract class ExecutionService
	{
		protected readonly IExecutionEngine Engine;
		protected IPreExecutionChecker PreExecutionChecker;
		protected Session SessionInExecution;
		protected bool Aborting;

		protected ExecutionService(IExecutionEngine engine, ILog log, IEventPublisher eventPublisher, IAuthorization authorization, ApplicationInformation appInfo) => Engine = engine;

		public abstract bool ExecuteSession(Session session);
		protected abstract void InitializePreExecutionChecker();
		protected abstract void ExecutePreparationFunction(Session session);
		protected abstract void ExecuteFunction(Session session);
		protected abstract void HandleEngineSessionAborted(object sender, SessionAbortedEventArgs e);
		protected abstract void AbortEnded(object sender, SessionAbortedEventArgs e);
		protected abstract void HandleSessionExecuted(object sender, SessionExecutedEventArgs e);
		protected abstract IDomainStepCreator GetDomainStepCreator();
		protected abstract void FillViewData(ExecutionLog log, Session session);
		public ExecutionLog GetExecutionLog(Session session) { var log = new ExecutionLog(); FillViewData(log, session); return log; }

		public bool Execute(Session session)
		{
			InitializePreExecutionChecker();
			ExecutePreparationFunction(session);
			if (!PreExecutionChecker.Check(session)) { return false; }
			Engine.SessionExecuted += HandleSessionExecuted;
			Engine.SessionAborted += HandleEngineSessionAborted;
			return ExecuteSession(session);
		}

		protected void HandleRunLogData(string runLogData) => Console.WriteLine("Run log: " + runLogData);
		protected void SendAllDataSavedNotification() => Console.WriteLine("AllDataSaved");
		protected void FireSessionAbortedEvent(object sender, SessionAbortedEventArgs e) => Console.WriteLine("SessionAborted");
		protected void FireSessionExecutedEvent(object sender, SessionExecutedEventArgs e) => Console.WriteLine("SessionExecuted");

		protected void UnSubscribeToEngineResponses()
		{
			Engine.SessionExecuted -= HandleSessionExecuted;
			Engine.SessionAborted -= HandleEngineSessionAborted;
		}
	}
}

namespace Brimerel.MIP.Reader.Domain
{
	public class ReaderProtocolManager(IDomainStepCreator stepCreator) : IStepManager
	{
		private Protocol protocol;
		private IProtocolRules rules;

		public void EditProtocol(Protocol protocol, IProtocolRules rules) => (this.protocol, this.rules) = (protocol, rules);

		public bool AddStep(string name)
		{
			Step step = rules.CanEdit ? stepCreator.CreateStep(name) : null;
			if (step != null) { protocol.Steps.Add(step); }
			return step != null;
		}
	}

	public class ReaderResultManager(IDomainStepCreator stepCreator) : ReaderProtocolManager(stepCreator), IResultManager { }
}

namespace Brimerel.MIP.Reader.ApplicationServices
{
	public abstract class SessionService
	{
		protected SessionService(ILog log, IEventPublisher eventPublisher, IAuthorization authorization) { }

		public abstract IStepManager GetProtocolManager(Protocol protocol, IProtocolRules rules);
		public abstract IProtocolRules GetProtocolRules(Session session);
		public abstract IResultRules GetResultRules(Session session);
		public abstract IResultManager GetResultManager(Protocol protocol, IResultRules rules);
		protected abstract void FillViewData(ExecutionLog log, Session session);
		public ExecutionLog GetExecutionLog(Session session) { var log = new ExecutionLog(); FillViewData(log, session); return log; }
	}
}
