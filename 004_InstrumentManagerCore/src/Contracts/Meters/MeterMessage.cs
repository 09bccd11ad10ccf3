/*
 * Base meter message with no state of its own; the state-changed subclass holds a meter state and
 * the registers that changed, each stored exactly as passed, null included.
 */
using System.Collections.Generic;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;

namespace InstrumentManager.Core.Contracts.Messages
{
	[System.Serializable]
	public class MeterMessage
	{
		public MeterMessage()
		{
		}
	}

	[System.Serializable]
	public class MeterStateChangedMessage : MeterMessage
	{
		public MeterState Model { get; set; }
		public ICollection<BasicMeterValue> ChangedRegisters { get; set; }

		public MeterStateChangedMessage(MeterState model, ICollection<BasicMeterValue> changedRegisters)
		{
			this.Model = model;
			this.ChangedRegisters = changedRegisters;
		}
	}
}
