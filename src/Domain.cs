using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
	/// <summary>
	/// Makes steps only for the names this model runs; any other name gets none, so it is refused.
	/// </summary>
	public class DomainStepCreator : IDomainStepCreator
	{
		public Step CreateStep(string name)
		{
			return name is "Measurement" or "Shake" or "PlcMeasurement" or "Blank" ? new Step { Name = name } : null;
		}
	}

	public class PreExecutionChecker : IPreExecutionChecker
	{
		public bool Check(Session session) => session.Protocol.Steps.Count > 0;
	}

	public class InstrumentCapability(Instrument instrument) : IInstrumentCapability
	{
		public int[] Filters => instrument.Filters;
	}

	public class ProtocolRules(Session session) : IProtocolRules
	{
		public bool CanEdit => !session.Executed;
	}

	public class ResultRules(Session session) : IResultRules
	{
		public bool CanEdit => session.Executed;
	}
}
