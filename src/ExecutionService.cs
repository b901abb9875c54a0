/*
 * Runs sessions for this reader on the engine's actual instrument and tears down engine
 * subscriptions when a run finishes or aborts. Preparation adds PLC measurement steps when the
 * protocol calls for them. SessionInExecution is set when a run starts and cleared by whichever
 * end path runs, while the Aborting flag decides whether completion or abort does the cleanup.
 */
using System;

using Brimerel.MIP.Platform.ApplicationServices;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.AscentBase.Domain;
using Brimerel.MIP.Reader.ApplicationServices;

using PlateOperation = Brimerel.MIP.Platform.Domain.PlateOperation;
using Repository = Brimerel.MIP.Platform.FileStorage.Repository;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.AscentBase.ApplicationServices
{
	public class ExecutionService : Platform.ApplicationServices.ExecutionService
	{
		public ExecutionService(IExecutionEngine engine, ILog log, IEventPublisher eventPublisher, IAuthorization authorization, ApplicationInformation appInfo)
			: base(engine, log, eventPublisher, authorization, appInfo)
		{ }

		/// <summary>
		/// Always returns true; failures surface only as exceptions thrown from ExecuteFunction.
		/// </summary>
		public override bool ExecuteSession(Session session)
		{
			// Set before execution starts, because HandleEngineSessionAborted ignores aborts while
			// SessionInExecution is null.
			SessionInExecution = session;
			ExecuteFunction(session);

			return true;
		}
		protected override void InitializePreExecutionChecker()
		{
			PreExecutionChecker = new PreExecutionChecker();
		}

		protected override void ExecutePreparationFunction(Session session)
		{
			if (session.Protocol.IsPlcMeasurement())
			{
				IDomainStepCreator stepCreator = GetDomainStepCreator();

				bool success = session.Protocol.AddPlcMeasurementSteps(stepCreator);
				// A failed step insertion stops preparation with an exception rather than running
				// an incomplete protocol.
				if (!success) { throw new Exception("Could not add plc measurement steps"); }
			}
		}

		protected override void ExecuteFunction(Session session)
		{
			// Engine, instrument and session are all checked before anything is logged or sent to
			// the engine.
			if (Engine == null) { throw new NullReferenceException("Engine"); }

			var actualInstrument = Engine.GetActualInstrument();
			
			if (actualInstrument == null) { throw new NullReferenceException("actualInstrument"); }

			if (session == null) { throw new ArgumentNullException("Session"); }
			if (session.Instrument == null) { throw new ArgumentNullException("session.Instrument"); }

			actualInstrument.WriteToLog(">>", "ExecutionService.ExecuteFunction()", session.Instrument.SerialNumber);
			// A disconnected instrument is only logged; execution is still handed to the engine.
			if (!actualInstrument.Connected)
			{
				actualInstrument.WriteToLog(">>", "ExecutionService.ExecuteFunction() ACTUAL INSTRUMENT IS NOT CONNECTED.", session.Instrument.SerialNumber);
			}

			bool leavePlateInAfterExecution = Repository.Instance.StoredApplicationSettings.LeavePlateInAfterExecution;
			Engine.ExecuteSession(session, leavePlateInAfterExecution, decimal.Zero, false, false);
		}

		/// <summary>
		/// Aborts arriving with no session in execution are dropped, so AbortEnded runs at most
		/// once per started session.
		/// </summary>
		protected override void HandleEngineSessionAborted(object sender, SessionAbortedEventArgs e)
		{
			if (SessionInExecution != null)
			{
				AbortEnded(sender, e);
			}
		}

		#region Aborting

		protected override void AbortEnded(object sender, SessionAbortedEventArgs e)
		{
			// Run log data is handled only when the engine response carries it.
			if (e.Reponse != null && e.Reponse.RunLogData != null)
			{
				HandleRunLogData(e.Reponse.RunLogData);
			}
			UnSubscribeToEngineResponses();
			SendAllDataSavedNotification();

			FireSessionAbortedEvent(sender, e);
			// Clearing both fields lets a new session start and stops HandleSessionExecuted from
			// repeating this cleanup.
			SessionInExecution = null;
			Aborting = false;
		}
		#endregion

		protected override void HandleSessionExecuted(object sender, SessionExecutedEventArgs e)
		{
			// The executed event always fires; cleanup is skipped while aborting because
			// AbortEnded performs it.
			FireSessionExecutedEvent(sender, e);

			if (!Aborting)
			{
				UnSubscribeToEngineResponses();

				SendAllDataSavedNotification();
				SessionInExecution = null;
			}
		}
		protected override IDomainStepCreator GetDomainStepCreator()
		{
			return new DomainStepCreator();
		}

		protected override void FillViewData(ExecutionLog log, Session session)
		{
			var instrumentCapability = new InstrumentCapability(session.Instrument);
			log.FillViewData(session, instrumentCapability);
		}
	}
}
