using System;

namespace InstrumentManager.Core.Contracts.Meters
{
	/// <summary>
	/// Transducer status vector
	/// </summary>
	/// <seealso cref="System.Attribute" />
	[Flags]
	public enum PathTransducerStatus : uint
	{
		/// <summary>
		/// No errors, path/transducer valid and good performance
		/// </summary>
		StatusOk = 0,
		/// <summary>
		/// Bad performance (hw/sw failure)
		/// </summary>
		PerformanceBad = 0x00000001,
		/// <summary>
		/// No correlation function maximum peak found
		/// </summary>
		NoCorrelation = 0x02,
		/// <summary>
		/// SNR out of range (increase Auto SNR range or diagnostic gain)
		/// </summary>
		SnrRange = 0x04,
		/// <summary>
		/// Signal overflow(decrease diagnostic gain)
		/// </summary>
		SignalOverflow = 0x08,
		/// <summary>
		/// Min/Max zoom area value out of range (VoS)
		/// </summary>
		MinMaxZoomRange = 0x10,
		/// <summary>
		/// Envelope signal (signal level) too small/big
		/// After cross-over detection, samples count between both flanks of the signal are incremented for each sample in which level exceed preset envelop level.
		/// This counter detect (index of total number of error MSB bit)range errors.
		/// </summary>
		EnvelopeSigRange = 0x20,
		/// <summary>
		/// Envelope signal (signal level) standard deviation too high
		/// After cross-over detection, min and max are calculated for range + /- range/2 emphasis samples.
		/// Standard deviation is calculated from this values. If it is too high, this error is set.
		/// (error index number... LSB bit)
		/// </summary>
		EnvelopeSigSd = 0x40,
		/// <summary>
		/// Detection point on range, invalid cross-over (AGC index min/max limit)
		/// </summary>
		DetPointRange = 0x80,
		/// <summary>
		/// Detection point filter
		/// </summary>
		DetPtFilter = 0x100,
		/// <summary>
		/// Invalid transducers transit time difference in proving mode
		/// </summary>
		DeltaTError = 0x200,
		/// <summary>
		/// Transducers time constant limits exceeded - demodulation filter performance decreased
		/// </summary>
		DemodTransitTimeAccel = 0x400,
		/// <summary>
		/// Signal seeking, SNR and pressure thresholds not exceeded
		/// </summary>
		Seeking = 0x1000,
		/// <summary>
		/// Spare2
		/// </summary>
		Spare2 = 0x2000,
		/// <summary>
		/// Spare3
		/// </summary>
		Spare3 = 0x4000,
		/// <summary>
		/// Spare4
		/// </summary>
		Spare4 = 0x8000,
		/// <summary>
		/// Path velocity of sound out of range or can't be determined - flooded transducer or pipeline too short
		/// </summary>
		VoSRange = 0x10000,
		/// <summary>
		/// VoSOverall(velocity of gas) out of range or can't be determined
		/// </summary>
		VoGRange = 0x20000,
		/// <summary>
		/// Wet gas VoS condition active
		/// </summary>
		WetGasVoS = 0x40000,
		/// <summary>
		/// Wet gas VoG condition active
		/// </summary>
		WetGasVoG = 0x80000,
		/// <summary>
		/// Calculated or default (i.e. no sound issue occured) VoS substituted by HsSend or reference data
		/// </summary>
		Substitution = 0x100000,
		/// <summary>
		/// Status bad
		/// </summary>
		StatusBad = 0xFFFFFFFF
	}
}
