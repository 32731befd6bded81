using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.SAPhysics;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.Timing;

namespace HADS.SigGen
{
	/// <summary>
	/// HADS SigGen Base FeldspaSource.  
    /// Not to be instantiated. Serves as parent src.
	/// All Feldsopar sources depend on this class.
	/// </summary>
	public abstract class SigGenBaseFeldsparSource : LogicalMeasHW
	{

		protected bool m_ValidHardware;

		protected const double sm_CwSampleRate = 2e8;
		protected const double sm_MaximumSampleRate = 2e8;

		/// <summary>
		/// Holds 65536 sequence repeats.
		/// </summary>
		protected const int sm_MaximumSequenceRepeats = (1 << 16);
		protected const int sm_MaximumSequenceCount = 4096;
		/// <summary>
		/// The field total is counted across all sequences together in CheckSequenceAndFieldCounts,
		/// not per sequence.
		/// </summary>
		protected const int sm_MaximumFieldCount = 4096;
		protected const uint sm_MinimumTriggerAdvanceFieldLength = 500;
		protected const int sm_UserRegisterCount = 4;

		/// <summary>
		/// True iff the hardware was bound and can be used.
		/// </summary>
		public bool ValidHardware
		{
			get { return m_ValidHardware; }
		}
		public double CwSampleRate
		{
			get { return sm_CwSampleRate; }
		}

		protected SourceApiWrapper m_SourceApi;

		#region Submodule references
        protected SigGenFeldsparArbManager m_SigGenFeldsparArbManager;
		protected SigGenDmaThread m_SigGenDmaThread;
		protected CRFSHardware m_CRFSHardware;
        protected CRFSInterruptMonitor m_InterruptMonitor;
		#endregion
		
		#region state variables
		protected SigGenFeldsparSourceConfig[] m_Config;
		protected MemorySegment m_BlockRamMemorySegment;
		#endregion

		/// <summary>
		/// Takes the per-source configs with the shared trigger and segment settings in
		/// sigGenConfig; the result tells success or failure.
		/// </summary>
		public abstract SigGenReturnCode SetupFeldsparSource(SigGenFeldsparSourceConfig[] config, SigGenBaseConfig sigGenConfig);

		#region LogicalMeasHW overrides
		public override void Bind(HardwareManager hwMgr)
		{
			m_SourceApi = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
			m_SigGenFeldsparArbManager = (SigGenFeldsparArbManager)hwMgr.GetHardware("SigGenFeldsparArbManager");
			m_SigGenDmaThread = (SigGenDmaThread)hwMgr.GetHardware("SigGenDmaThread");
			m_CRFSHardware = (CRFSHardware)hwMgr.GetHardware("CRFSHardware");
            m_InterruptMonitor = (CRFSInterruptMonitor)hwMgr.GetHardware("CRFSInterruptMonitor");
		}
		
		public override void Init()
		{
			// m_CRFSHardware and m_InterruptMonitor are not part of this check, yet the ALC
			// helpers use them, so ValidHardware true does not prove they are bound.
			if (m_SourceApi == null ||
				m_SigGenFeldsparArbManager == null ||
				m_SigGenDmaThread == null)
			{
				// Hardware is not bound properly
				m_ValidHardware = false;
			}
			else
			{
				m_ValidHardware = true;
			}
		}
		#endregion

		/// <summary>
		/// Contains all the major elements to reset the state of the Feldspar Arb state.
		/// </summary>
		public void ResetState()
		{
			// make sure the DMA thread is clean
			m_SigGenDmaThread.StopActivity();

            // make sure if we are in control stream mode, we disable it 
            // before we stop the ARB and remove the ALC hardware
            m_SourceApi.SetControlStreamMode(false);

            this.m_SourceApi.SourceApi.ControlStream.Disconnect();

            // Make sure the ALC is in the correct mode before we stop the ARB and remove the hardware
            SetALCBeforeStoppingMoonstoneARB();


			this.m_SourceApi.SourceApi.Stop();
			this.m_SourceApi.SourceApi.Signal.Reset();

			this.m_SourceApi.SourceApi.ClearErrors(SourceError.All);
			this.m_SourceApi.SourceApi.ClearEvents(SourceEvent.All);

			// Clears every user register, sm_UserRegisterCount of them, so nothing carries over to
			// the next setup.
			for (int i = 0; i < sm_UserRegisterCount; i++)
			{
				this.m_SourceApi.SourceApi.WriteUserRegister(i, 0);
			}
			this.m_SourceApi.SourceApi.Channels[0].Arb.SequenceList.Clear();
			this.m_SourceApi.SourceApi.TriggerQueueEnabled = false;
			this.m_SourceApi.SourceApi.SyncAssertQueueEnabled = false;

			this.m_SourceApi.SourceApi.Channels[0].Level = 1;
			this.m_SourceApi.SourceApi.DacConstant.I = 0;
			this.m_SourceApi.SourceApi.DacConstant.Q = 0;
           
			// None of the reset settings reach the hardware until this Apply.
			this.m_SourceApi.SourceApi.Apply();
		}
		public SigGenReturnCode Start(bool doApply)
		{
			SigGenReturnCode retVal = SigGenReturnCode.Success;

			// Ensure source state gets set into HW.
			try
			{
                
				if(doApply)
                {
					// Apply(true) is called only when asked, so the caller can skip it if the
					// state was applied already.
					m_SourceApi.SourceApi.Apply(true);
                }

				m_SourceApi.SourceApi.Start();

                // The ALC hold is released only after the ARB runs, so the loop closes on a live
                // signal.
                SetALCAfterStartingMoonstoneARB();
			}
			catch (Exception sourceStartException)
			{
				// In the event reporting is made not fatal, this branch must be made code safe.
				insertError(ReportEnumType.Fatal, sourceStartException.Message.ToString());
				retVal = SigGenReturnCode.Failure;
			}
			return retVal;
		}

        /// <summary>
        /// Sets ALC before stopping the moonstone ARB
        /// </summary>
        public void SetALCBeforeStoppingMoonstoneARB()
        {
            // Make sure the ALC is in manual mode
            this.m_CRFSHardware.ApplySequencerMode(false);

            // Force the ALC to hold and then switch to speed control
            this.m_CRFSHardware.ALCGateHoldLatch.Set(0, true);                  // Hold
            // The hold must be set before speed control 2 is chosen; together they keep the level
            // fixed while the ARB stops.
            this.m_CRFSHardware.ALCSpeedControlLatch.Set(2, true);              // Speed control with FET closed
        }


        /// <summary>
        /// Sets ALC after starting the moonstone ARB
        /// </summary>
        public void SetALCAfterStartingMoonstoneARB()
        {
            // Release the hold and switch to full bandwidth ALC
            this.m_CRFSHardware.ALCGateHoldLatch.Set(1, true);                  // Closed Loops

            // The loop gets time to settle at full bandwidth before normal speed is chosen and
            // interrupts are turned on, so settling does not raise status interrupts.
            this.m_CRFSHardware.DelayForSettling(300);                          // Allow time for ALC to stabilize

            this.m_CRFSHardware.ALCSpeedControlLatch.Set(0, true);              // Normal loop speed

            // Enable status interrupts
            this.m_InterruptMonitor.EnableStatusInterrupts();
        }

		#region helpers
		#region SetupFeldsparChannel
		protected void SetupFeldsparChannel(
			SigGenFeldsparSourceChannelConfig chanConfig, int chanIndex)
		{
		    // The index is not checked; the source API decides what happens for a channel that
		    // does not exist.
		    SourceChannel channel = this.m_SourceApi.SourceApi.Channels[chanIndex];

            channel.CenterFrequency = chanConfig.CenterFrequency;
            channel.DeviationScale = chanConfig.DeviationScale;
            channel.Input = SetupInputMode(chanConfig.InputMode);
            channel.Level = chanConfig.Level;
            channel.Modulation = SetupModulationType(chanConfig.ModulationType);
            channel.Output = SetupOutputMode(chanConfig.OutputMode);
            
            channel.PhaseNoiseBreakHigh = chanConfig.PhaseNoiseBreakHigh;
            channel.PhaseNoiseBreakLow = chanConfig.PhaseNoiseBreakLow;
            channel.PhaseNoiseLevel = chanConfig.PhaseNoiseLevel;
            channel.SampleRate = chanConfig.SampleRate;
		}
		#endregion  // SetupFeldsparChannel

				
		#region SetupMarkerRoutingAndPolarity
		protected void SetupMarkerRoutingAndPolarity(SigGenFeldsparSourceConfig config)
		{
			byte rfBlankMarker = 0;
			byte alcHoldMarker = 0;
			short markerPolarity = 0;

			// Only list and sweep waveforms use routing from the config; other types not named
			// here leave the markers unchanged.
			if(config.WaveformType == CRFSWaveformType.List ||
				config.WaveformType == CRFSWaveformType.Sweep )
			{
				rfBlankMarker  = config.PulseRouting;
				alcHoldMarker = config.ALCHoldRouting;
				markerPolarity = config.MarkerPolarity;

				SetupMarker(rfBlankMarker, alcHoldMarker, markerPolarity);
			}
			else if(config.WaveformType == CRFSWaveformType.Continuous)
			{
				// In CW freq, we are disabling the markers that are used
				// to control the pulse modulator.  The pulse modulator
				// shouldn't be active in cw mode.
				SetupMarker(rfBlankMarker, alcHoldMarker, markerPolarity);
			}
		}
		#endregion  // SetupMarkerRoutingAndPolarity

		
		#region SetupMarker
		
		private void SetupMarker(byte rfBlankMrkNum, byte alcHoldMrkNum,
			short markerPolarity)
		{
			// Any set bit in the high byte means the opto path, which forces bOpto to 0 so neither
			// generator is inverted.
			bool opto = (markerPolarity & 0xFF00) != 0;  // Pulse modulator is controllable only through ECLTRG1, no OPTO marker
			byte markerVals = (byte)(markerPolarity & 0xFF);
			// The low byte holds one polarity bit per marker: bit n-1 is for marker n.
			byte bOpto = (byte)(opto ? 0 : markerVals);  // zero does nothing it's not legal
			
			// Marker numbers are 1 to 4; 0 or anything out of range falls to the default branch
			// and turns off RF blanking.
			if(rfBlankMrkNum >= 1 && rfBlankMrkNum <= 4)
			{
				//get mask set up for selected markers
				int markerMask = (1 << (rfBlankMrkNum - 1));
				//To avoid tiny blips at BlankOn and BlankOff edges, mask DataMark with delayed TESTTRIG
				this.m_SourceApi.SourceApi.TriggerGenerator[1].Mask.DataMark = markerMask;
				this.m_SourceApi.SourceApi.TriggerGenerator[1].Level = true; //assert ruining TESTTRIG
				// 1300 clocks at 312.5 MHz is 1300 / 312.5e6 = 4.16 us of delay.
				this.m_SourceApi.SourceApi.DataDelayCount = 1300; // Delay the assertion of the data markers by 5 usec with 1300 @ 312.5 Mhz
				this.m_SourceApi.SourceApi.NoDelayMarks.Mask = 0;
				this.m_SourceApi.SourceApi.NoDelayMarks.DataMark = markerMask;
				//Stretch the TRIG 5 usec beyond the point were it is both asserted and the data markers are asserted
				this.m_SourceApi.SourceApi.TriggerGenerator[1].Stretch = 1300;
				// The shift binds tighter than the subtraction, so this reads bit rfBlankMrkNum-1
				// of bOpto; for marker 2 with bOpto 0x02, invert is true.
				bool invert = ((bOpto >> rfBlankMrkNum - 1) & 1) != 0;
				this.m_SourceApi.SourceApi.TriggerGenerator[1].Invert = invert;
			}
			else
			{
				this.m_SourceApi.SourceApi.TriggerGenerator[1].Mask.DataMark = 0;
				this.m_SourceApi.SourceApi.TriggerGenerator[1].Level = true;
				this.m_SourceApi.SourceApi.TriggerGenerator[1].Invert = true; // default condition (assertert low)
				this.m_SourceApi.SourceApi.TriggerGenerator[1].Stretch = 0;
				this.m_SourceApi.SourceApi.DataDelayCount = 0; // default delay setting
				this.m_SourceApi.SourceApi.NoDelayMarks.Mask = 0;
			}

			if(alcHoldMrkNum >= 1 && alcHoldMrkNum <= 4)
			{
				//get mask set up for selected markers
                int markerMask = (1 << (alcHoldMrkNum - 1));
                // The ALC hold generator gets no delay or stretch, unlike the RF blanking one.
                this.m_SourceApi.SourceApi.TriggerGenerator[2].Mask.DataMark = markerMask;
                this.m_SourceApi.SourceApi.TriggerGenerator[2].Level = true; //assert ruining TESTTRIG2
				bool invert = ((bOpto >> alcHoldMrkNum - 1) & 1) != 0;
				this.m_SourceApi.SourceApi.TriggerGenerator[2].Invert = invert;
			}
			else
			{
				this.m_SourceApi.SourceApi.TriggerGenerator[2].Mask.DataMark = 0;
				this.m_SourceApi.SourceApi.TriggerGenerator[2].Level = true;
				this.m_SourceApi.SourceApi.TriggerGenerator[2].Invert = true; // default condition (assertert low)
			}
		}
		#endregion  // SetupMarker

		#region Source Parameter Convertors
		protected void PreloadWaveformData()
		{
			// Only the first Continuous config loads CW data; the break means later CW entries are
			// skipped. The data comes from that config's channel 0.
			for (int index = 0; index < m_Config.Length; index++)
			{
				if (m_Config[index].WaveformType == CRFSWaveformType.Continuous)
				{
					m_SigGenFeldsparArbManager.LoadCwData(
						m_Config[index].SourceChannelConfig[0].ModulationType,
						m_Config[index].SourceChannelConfig[0].ModulationDepth,
						ref m_BlockRamMemorySegment);
					break;
				}
			}
		}

		protected SigGenReturnCode CheckSequenceAndFieldCounts(SequenceList seqList)
		{
			SigGenReturnCode retVal = SigGenReturnCode.Success;
			int sequenceCount = 0;
			int fieldCount = 0;

			// The sequence count just equals seqList.Count; the loop is needed only to add up the
			// fields.
			for (int index = 0; index < seqList.Count; index++)
			{
				sequenceCount++;
				fieldCount += ((Sequence)seqList[index]).FieldList.Count;
			}


			// Either total above 4096 fails the whole list; exactly 4096 passes.
			if (sequenceCount > sm_MaximumSequenceCount ||
				fieldCount > sm_MaximumFieldCount)
			{
				insertError(ReportEnumType.Fatal,
					"The total number of Moonstone Sequences or Fields in the SequenceList exceeds maximum HW limit of 4K");
				retVal = SigGenReturnCode.Failure;
			}
			return retVal;
		}

		private Source.ModulationTypes SetupModulationType(CRFSModulationType modulationType)
		{
			// A modulation type with no case maps to AM by default.
			Source.ModulationTypes retType = Source.ModulationTypes.AM;

			switch (modulationType)
			{
				case CRFSModulationType.IQOff:
				case CRFSModulationType.IQOn:
					retType = Source.ModulationTypes.IQ;
					break;

				case CRFSModulationType.AMOnIQOff:
					retType = Source.ModulationTypes.AM;
					break;

				case CRFSModulationType.IQOnAMOff:
					retType = Source.ModulationTypes.IQAM;
					break;
			}
			return retType;
		}

		private Source.Inputs SetupInputMode(CRFSourceInputMode inputMode)
		{
			// The mapping is not by name, for example Off gives IQSignal and IQInput gives Off;
			// the hardware depends on these pairs, so change them only together with it. Unlisted
			// modes return Off.
			Source.Inputs retInput = Source.Inputs.Off;

			switch (inputMode)
			{
				case CRFSourceInputMode.Off:
					retInput = Source.Inputs.IQSignal;
					break;

				case CRFSourceInputMode.AmModulation:
					retInput = Source.Inputs.ICmplxSignal;
					break;

				case CRFSourceInputMode.IQInput:
					retInput = Source.Inputs.Off;  // VENUS needs an IQ mode!
					break;

				case CRFSourceInputMode.PhaseNoise:
					retInput = Source.Inputs.QCmplxSignal;
					break;

				case CRFSourceInputMode.UserFile:
					retInput = Source.Inputs.ExtMod;
					break;
			}
			return retInput;
		}

		private Source.Outputs SetupOutputMode(CRFSourceOutputMode outputMode)
		{
			// An unlisted output mode returns Off.
			Source.Outputs retOutput = Source.Outputs.Off;

			switch (outputMode)
			{
				case CRFSourceOutputMode.Off:
					retOutput = Source.Outputs.Off;
					break;

				case CRFSourceOutputMode.Marker:
					retOutput = Source.Outputs.Marker;
					break;

				case CRFSourceOutputMode.Modulation:
					retOutput = Source.Outputs.Modulation;
					break;

				case CRFSourceOutputMode.Preview:
					retOutput = Source.Outputs.Preview;
					break;
			}
			return retOutput;
		}
		#endregion
		#endregion  // helpers
    }
}
