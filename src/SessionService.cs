/*
 * Supplies this reader's protocol and result managers and the rules for a session. Each manager is
 * built with a new DomainStepCreator and bound to the given protocol and rules through
 * EditProtocol before it is returned, so callers receive a ready instance. View data is filled
 * from the capability of the session's instrument.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ApplicationServices;
using Brimerel.MIP.Reader.AscentBase.Domain;

using Repository = Brimerel.MIP.Platform.FileStorage.Repository;
using MIPProtocol = Brimerel.MIP.Platform.Domain.Protocol;



namespace Brimerel.MIP.Reader.AscentBase.ApplicationServices
{
	public class SessionService : Brimerel.MIP.Reader.ApplicationServices.SessionService
	{
		public SessionService(ILog log, IEventPublisher eventPublisher, IAuthorization authorization)
			: base(log, eventPublisher, authorization)
		{
		}

		public override IStepManager GetProtocolManager(Protocol protocol, IProtocolRules rules)
		{
			// A new manager is built on every call, so no editing state is shared between
			// protocols.
			ReaderProtocolManager protocolManager = new ReaderProtocolManager(new DomainStepCreator());
			protocolManager.EditProtocol(protocol, rules);
			return protocolManager;
		}
		public override IProtocolRules GetProtocolRules(Session session)
		{
			return new ProtocolRules(session);
		}
		public override IResultRules GetResultRules(Session session)
		{
			return new ResultRules(session);
		}
		/// <summary>
		/// Mirrors GetProtocolManager, but builds a result manager bound to result rules.
		/// </summary>
		public override IResultManager GetResultManager(Protocol protocol, IResultRules rules)
		{
			ReaderResultManager resultManager = new ReaderResultManager(new DomainStepCreator());
			resultManager.EditProtocol(protocol, rules);
			return resultManager;
		}

		protected override void FillViewData(ExecutionLog log, Session session)
		{
			// Capability is derived from session.Instrument, so a session without an instrument
			// cannot fill view data here.
			var instrumentCapability = new InstrumentCapability(session.Instrument);
			log.FillViewData(session, instrumentCapability);
		}

	}
}
