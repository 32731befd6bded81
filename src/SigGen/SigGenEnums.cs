namespace HADS.SigGen
{
	/// <summary>
	/// This enum is used by the SigGen class to identify data in its
	/// GIO1, GIO2 banks used for monitoring on-board signals.
	/// </summary>
	public enum ABUSLineID
	{
		/// <summary>
		/// Power supply status: '+32V'
		/// </summary>
		ABUS_POS32CHK = 0,

		/// <summary>
		/// Power supply status: '+11V'
		/// </summary>
		ABUS_POS11CHK,
		
		/// <summary>
		/// Power supply: '+10V'
		/// </summary>
		POS10VA,

		/// <summary>
		/// Power supply: '+5V'
		/// </summary>
		POS5VA,
		
		/// <summary>
		/// Power supply: '+3.3v'
		/// </summary>
		POS3DOT3VA,
		
		/// <summary>
		/// Power supply: 'common voltage'
		/// </summary>
		ACOM,
		
		/// <summary>
		/// Power supply: '-3.3V'
		/// </summary>
		NEG3DOT3VA,
		
		/// <summary>
		/// Power supply: '-5V'
		/// </summary>
		NEG5VA,
		
		/// <summary>
		/// Power supply: '-6.1V'
		/// </summary>
		NEG6DOT1VA,
		
		/// <summary>
		/// Power supply: '-10V'
		/// </summary>
		NEG10VA,
		
		/// <summary>
		/// Amplifier bias ADC reading: '+12V Amp bias Vf1'
		/// </summary>
		ABUS_AMP_BIAS1,
		
		/// <summary>
		/// Amplifier bias ADC reading: '+12V Amp bias Vf2'
		/// </summary>
		ABUS_AMP_BIAS2,
		
		/// <summary>
		/// Negative 2.5V reference
		/// </summary>
		ABUS_NEG2DOT5V_REF,
		
		/// <summary>
		/// Positive 2.5V reference
		/// </summary>
		ABUS_POS2DOT5V_REF,
		
		/// <summary>
		/// Synthesizer varactor control voltage
		/// </summary>
		ABUS_VCO_TUNE,
		
		/// <summary>
		/// Hardware DET Synthesizer frequency control: in linear volt
		/// </summary>
		ABUS_DET_SYNTH,
		
		/// <summary>
		/// Hardware DET Synthesizer frequency control: in dBm
		/// </summary>
		ABUS_DET_SYNTH_DBM,
		
		/// <summary>
		/// Cable drive output to the modulator
		/// </summary>
		ABUS_LO_MOD_DRIVE,
		
		/// <summary>
		/// Reference leg LO drive level to Reference Mixer
		/// </summary>
		ABUS_PRE_LEVEL_REF,
		
		/// <summary>
		/// Detect leg LO drive level to DET Mixer
		/// </summary>
		ABUS_PRE_LEVEL_DET,
		
		/// <summary>
		/// Reference leg LO level DAC setting
		/// </summary>
		ABUS_LO_LEVEL_REF_DAC,
		
		/// <summary>
		/// Detect leg LO level at reference mixer in linear volt
		/// </summary>
		ABUS_DET_LO,
		
		/// <summary>
		/// Detect leg LO level at reference mixer in dBm
		/// </summary>
		ABUS_DET_LO_DBM,
		
		/// <summary>
		/// I mixer driving signal amplitude at the in-phase input pin
		/// </summary>
		ABUS_I_P,
		
		/// <summary>
		/// I mixer driving signal amplitude at the 180-degree input pin
		/// </summary>
		ABUS_I_N,
		
		/// <summary>
		/// Q mixer driving signal amplitude at the in-phase input pin
		/// </summary>
		ABUS_Q_P,
		
		/// <summary>
		/// Q mixer driving signal amplitude at the 180-degree input pin
		/// </summary>
		ABUS_Q_N,
		
		/// <summary>
		/// Varactor Bass Bond LO amplitude DAC setting
		/// </summary>
		ABUS_VBLO_DAC,
		
		/// <summary>
		/// Quad-Mixer tuning DAC setting
		/// </summary>
		ABUS_QUAD_DAC,
		
		/// <summary>
		/// Quad-Mixer PLL control voltage
		/// </summary>
		ABUS_QUAD_LOOP,
		
		/// <summary>
		/// Hardware DET amplitude transparency control voltage: in linear volt
		/// </summary>
		ABUS_DET_MOD,
		
		/// <summary>
		/// Hardware DET amplitude transparency control voltage: in dBm
		/// </summary>
		ABUS_DET_MOD_DBM,
		
		/// <summary>
		/// Temperature controller current DAC setting
		/// </summary>
		ABUS_TEMP_CTRL_CURR,
		
		/// <summary>
		/// ALC loop temperature error voltage
		/// </summary>
		ABUS_ALC_TEMP,
		
		/// <summary>
		/// ALC loop detector voltage feedback
		/// </summary>
		ABUS_ALC_DETECTOR,
		
		/// <summary>
		/// ALC loop detector voltage feedback in log
		/// </summary>
		ABUS_ALC_LOG_DET,
		
		/// <summary>
		/// ALC loop reference voltage in linear
		/// </summary>
		ABUS_ALC_REF,

		/// <summary>
		/// This member takes value 37. Removing it or moving it shifts every line after it,
		/// including ABUS_LINE_COUNT.
		/// </summary>
		ABUS_NEG10VPAL,

		/// <summary>
		/// ALC loop integrator control voltage
		/// </summary>
		ABUS_ALC_LOOP_INTC,
		
		/// <summary>
		/// Detect leg amplitude modulation control ALC loop output voltage in linear
		/// </summary>
		ABUS_ALC_MOD,
		
		/// <summary>
		/// ALC bulk voltage DAC setting value
		/// </summary>
		ABUS_ALC_BULK_R_DAC,
		/// <summary>
		/// ALC loop modulation voltage DAC setting value
		/// </summary>
		ABUS_ALC_MOD_BIAS_DAC,
		
		/// <summary>
		/// ALC loop modulation offset DAC setting value
		/// </summary>
		ABUS_ALC_MOD_OFFSET_DAC,
		
		/// <summary>
		/// Oscillator log offset DAC setting value
		/// </summary>
		ABUS_ALC_LOG_OFFSET_DAC,

		/// <summary>
		///  DET modulated signal amplitude at pre-filter input port lin
		/// </summary>
		ABUS_DET_MOD_FLT,

		/// <summary>
		/// DET modulated signal amplitude at pre-filter input port dBm
		/// </summary>
		ABUS_DET_MOD_FLT_DBM,

		/// <summary>
		/// ABUS Line Count
		/// </summary>
		ABUS_LINE_COUNT,
	}

	/// <summary>
	/// enum members used for DmaThreadStatus
	/// </summary>
	public enum DmaThreadStatus
	{
		/// <summary>
		/// Idle is 0, the default of an unset status.
		/// </summary>
		Idle,
		InNonCSMode,
		InCSMode,
		EndOfCS
	};

	/// <summary>
	/// All possible return codes for this class
	/// </summary>
	public enum SigGenReturnCode
	{
		/// <summary>
		/// Success is 0. Anything nonzero is some form of non-success.
		/// </summary>
		Success,
		Failure,
		Aborted,
		Timeout,
		ResourceMissing,
		TransactionIdInvalid
	};

	/// <summary>
	/// This enum is used to define possible transaction types submitted
	/// under SigGen. Transactions of the different types have skeleton
	/// code in SigGen ready for implementation when the features are
	/// by applications.
	/// </summary>
	public enum SigGenTransactionType
	{
		/// <summary>
		/// Numbered from 0 in this order, so new types belong at the end.
		/// </summary>
		MXGEmulation,
		ListSequence,
		PowerSearch
	};
}
