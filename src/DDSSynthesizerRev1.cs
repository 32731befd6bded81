using System;
using ASI.CommonBaseband.HWControl;
using ASI.CommonBaseband.HWControl.BusControl;
using ASI.CommonBaseband.HWControl.Definitions;
using Agilent.Physics.NativeWrapper;
using Agilent.PhysicsServices;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	/// <summary>
	/// Rev1 differs from Rev2 in that it doesn't have DAC Rev2.
	/// It has to control register directly, instead of letting
	/// the DAC Rev 2 logic handle the control register.
	/// </summary>
	public class DDSSynthesizerRev1 : DDSSynthesizerRev0
	{
		#region Extension to bind method

		//======================================
		//
		// BIND
		//
		//======================================
		/// <summary>
		/// Connects the Physics object to the other hardware
		/// objects it needs to communicate with [Physics Server Hardware Access Mode].
		/// </summary>
		/// <param name="hwMgr">Hardware Manager; a container of system hardware.</param>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			// Unsubscribe the handler from an earlier Bind first, so repeated binds never leave
			// two handlers on the same cal file.
			if (m_GriffinInfoHandler != null)
			{
				(AlignDataFactory.Instance.GetCalFile( "DDSInitInfos" ) as BasicCalFile).ItemChanged -=
					m_GriffinInfoHandler;
				m_GriffinInfoHandler = null;
			}
			BasicCalFile initInfosCal = AlignDataFactory.Instance.GetCalFile( "DDSInitInfos" ) as BasicCalFile;
			if (initInfosCal != null)
			{
				// Keep the delegate so the next Bind can remove exactly this subscription.
				initInfosCal.ItemChanged +=
					m_GriffinInfoHandler = new BasicCalFile.ItemChangedEventHandler( GriffinInfosRowChanged );
			}

			if (m_ConfigOptionHandler != null)
			{
				(AlignDataFactory.Instance.GetCalFile( "DDSConfigOptions" ) as BasicCalFile).ItemChanged -=
					m_ConfigOptionHandler;
				m_ConfigOptionHandler = null;
			}
			BasicCalFile cfgOptionsCal = AlignDataFactory.Instance.GetCalFile( "DDSConfigOptions" ) as BasicCalFile;
			if (cfgOptionsCal != null)
			{
				cfgOptionsCal.ItemChanged +=
					m_ConfigOptionHandler = new BasicCalFile.ItemChangedEventHandler( DDSConfigRowChanged );
			}
		}

		private void GriffinInfosRowChanged( object sender, CalFileChangedEventArgs e )
		{
			int index = e.Index;
			double Value = e.Value;

			m_DDSControl.DDSInitInfosRowChanged(index, Value);
		}

		private void DDSConfigRowChanged( object sender, CalFileChangedEventArgs e )
		{
			int index = e.Index;
			double Value = e.Value;

			switch (index)
			{
				case 0:
				case 1:
				case 2:
				case 3:
					uint val = (uint)Value;
					// Cast truncates toward zero, then clamps to 4 bits so 20.7 becomes 15; values
					// stay in [0,15].
					if (val > 15) val = 15;							// [0,15]
					m_XModeAttenBits[index] = val;
					break;
				case 8:		// DDSMinRefFreq
					DDSSynthesizer.sm_MinRefFreq = Value;
					// Truncating division: with a min ref frequency of 1e8, max R is 22. A value
					// of 0 divides to infinity before the int cast.
					DDSSynthesizer.sm_MaxRValue = (int)(2.2e9/DDSSynthesizer.sm_MinRefFreq);
					break;
				case 9:		// DDSMaxRefFreq
					DDSSynthesizer.sm_MaxRefFreq = Value;
					// Rounds to nearest, unlike the max R value above which truncates. A max ref
					// frequency of 0 gives an infinite quotient, and the int cast of that is
					// undefined.
					DDSSynthesizer.sm_MinRValue = (int)(0.85e9/DDSSynthesizer.sm_MaxRefFreq + 0.5);
					break;
			}
		}
		#endregion
	}

	/// <summary>
	/// In Rev1, HADS/X-mode LO dithering was not supported.
	/// Griffin in Rev1 simply had a NC port on the big pin
	/// connectors.
	/// 
	/// Rev2 differs from Rev1 and REv3 in that it has
	/// 'rev2' DAC logic, but the control register logic is the same
	/// as for 'rev1' DAC logic.
	/// </summary>
	public class DDSSynthesizerRev2 : DDSSynthesizerRev1
	{
		#region LODithering specific Constants

		/************************************************************/
		/***							  						  ***/
		/***                 GRIFFIN Register Addresses			  ***/
		/***							  						  ***/
		/************************************************************/
		// the Griffin registers we'll be using for LO Dithering
		protected const byte GriffinNcfgAAddress = 1;			// NCPROFA
		protected const byte GriffinMarkAAddress = 17;			// MARKPROFA
		protected const byte GriffinGateAddress = 61;			// GATE
		protected const byte GriffinMarkCAddress = 62;			// MARKPROFC
		protected const byte GriffinTrigFAddress = 63;			// TRIGF
		protected const byte GriffinTrigSAddress = 64;			// TRIGS
		protected const byte GriffinFinc0AAddress = 12;		// FINC0A
		protected const byte GriffinFinc1AAddress = 13;		// FINC1A
		protected const byte GriffinFinc2AAddress = 14;		// FINC2A
		protected const byte GriffinFinc3AAddress = 15;		// FINC3A

		#endregion

		public DDSFrequency m_LoDitherSweepRate;
		public Latch ml_DitherSweepTime;
		protected Latch ml_DitherTrigSelectLatch;
		protected Latch ml_DitherSendTriggerLatch;
		protected LoDitheringCompensator m_LoDitherCompensator;
		private bool m_LoDitherAlignmentEnabled;
		private bool m_LoDitheringEnabled;
		private int m_NCFGA_regVal;
		private int m_MARKA_regVal;
		private int m_MARKC_regVal;
		private int m_GATE_regVal;

		#region Extension to bind method

		//======================================
		//
		// BIND
		//
		//======================================
		/// <summary>
		/// Connects the Physics object to the other hardware
		/// objects it needs to communicate with [Physics Server Hardware Access Mode].
		/// </summary>
		/// <param name="hwMgr">Hardware Manager; a container of system hardware.</param>
		public override void Bind(HardwareManager hwMgr)
		{
			// Base binding must run first; it attaches the cal-file handlers that are swapped out
			// below.
			base.Bind(hwMgr);

			// might have been left as null if LoDitherCompensator isn't supported
			m_LoDitherCompensator = (hwMgr.GetHardware("LoDitheringCompensator") as LoDitheringCompensator);

			// The base Bind already hooked its own DDSConfigRowChanged, which reads the Rev1 index
			// layout; replace it so only the Rev2 handler runs.
			if (m_ConfigOptionHandler != null)
			{
				(AlignDataFactory.Instance.GetCalFile( "DDSConfigOptions" ) as BasicCalFile).ItemChanged -=
					m_ConfigOptionHandler;
				m_ConfigOptionHandler = null;
			}
			BasicCalFile cfgOptionsCal = AlignDataFactory.Instance.GetCalFile( "DDSConfigOptions" ) as BasicCalFile;
			if (cfgOptionsCal != null)
			{
				cfgOptionsCal.ItemChanged +=
					m_ConfigOptionHandler = new BasicCalFile.ItemChangedEventHandler( DDSConfigRowChanged );
			}
	
			// SetRefFrequency dereferences this without a null check, so a ref frequency change
			// needs this hardware present.
			m_LoDitherSweepRate = hwMgr.GetHardware("DDSLODitherSweepRate") as DDSFrequency;
			ml_DitherSweepTime.Bind(hwMgr);
			ml_DitherTrigSelectLatch.Bind(hwMgr);
			ml_DitherSendTriggerLatch.Bind(hwMgr);
		
			// initial values for REGISTER_NCFGA
			m_NCFGA_regVal = 0;
			// initial values for REGISTER_MARKA
			m_MARKA_regVal = 0;
			// initial values for REGISTER_GATE
			m_GATE_regVal = 1;
			// initial values for REGISTER_MARKC
			m_MARKC_regVal = 0x00000060;
		}
		#endregion

		#region Griffin RefFreg related

		//======================================
		//
		// SetRefFrequency
		//   - set ReferenceFreq in class as well as on DDS object.
		//
		//======================================
		public override void SetRefFrequency(double refFreq)
		{
			// check to see if the new ref freq doesn't match the old
			if (refFreq != m_RefFreq)
			{	//  if it doesn't, we need to update the DDS cal objects on the client side
				// Must come before the base call, which updates m_RefFreq; afterwards the
				// comparison would always be equal.
				m_LoDitherSweepRate.RefFreq = refFreq;
			}

			base.SetRefFrequency(refFreq);
		}

		#endregion

		#region Rev 2 of DDS far enough along to support LoDithering

		//======================================
		//
		// SetGriffinLODither
		//
		//
		//======================================
		public override void SetGriffinLODither(DDSSynthLODataAcqSegment loSeg)
		{
			bool loSeg_LoDitherOn = loSeg.LoDitherOn;

			// do we need to turn dithering ON?
			if( ( m_LoDitheringEnabled != loSeg_LoDitherOn )
				&& loSeg_LoDitherOn )
			{
				// set up trigger to go from pin 41 to pin 8
				// I2I = enable pin 5 -> pin 8  == 0x0010 == 16
				WriteGriffin( GriffinTrigSAddress,
					0x0010 );

                // Give the read path time to settle before reading back the registers.
                IoDelay( SkewReadWait );

				// Save the current values of these registers so turning dither off can restore
				// them via ResetDithering.
				m_NCFGA_regVal = ReadGriffin( 10 );
				m_MARKA_regVal = ReadGriffin( 26 );

				int ncfgA;
				int markA;

                ncfgA = 2048;		
                markA = 0x00020002;	

				// hold off main writes while we set up registers
				WriteGriffin( GriffinNcfgAAddress, ncfgA );
				WriteGriffin( GriffinMarkAAddress, markA );
			}

			// only reset if we're already idle or need to restart
			else if ( ( m_LoDitheringEnabled != loSeg_LoDitherOn )
				|| loSeg_LoDitherOn )
			{
				int ncfgA = m_NCFGA_regVal;
				int markA = m_MARKA_regVal;
				// While on, reload the dither values. When turning off, the values saved at
				// turn-on are restored.
				if (loSeg_LoDitherOn)
				{
					ncfgA = 0x00000800;
					markA = 0x00020002;
                }

				ResetDithering(ncfgA, markA);
			}

			// keep a local copy of control signal
			m_LoDitheringEnabled = loSeg_LoDitherOn;

			// Recompute the sweep every segment while on, including the first segment after
			// turn-on.
			if (loSeg.LoDitherOn)
			{
				CalcLoDitheringChanges(loSeg);
			}
		}

		/// <summary>
		/// A final NCFGA of 0 skips the write, leaving the 0 written at the start in place. MARKA
		/// is always written.
		/// </summary>
		private void ResetDithering(int finalNcfgAValue, int finalMarkAValue)
		{
			// hold off main writes while we zero out registers
			WriteGriffin( GriffinNcfgAAddress, 0 );
			WriteGriffin( GriffinMarkAAddress, 0x00000400 );

			// trigger main write -- this should reset pin 41 (in pin)
			WriteGriffin( GriffinTrigFAddress, 0x0001 );
			// Flush queued bus writes so the zeroing reaches the chip before the strobe is raised.
			m_BusCtrl.FlushIo();
			m_DDSControl.ml_Strobe.Set(1);

			// set dither DDS direct registers back to 0
			WriteGriffin( GriffinFinc0AAddress, 0 );
			WriteGriffin( GriffinFinc1AAddress, 0 );
			WriteGriffin( GriffinFinc2AAddress, 0 );
			WriteGriffin( GriffinFinc3AAddress, 0 );

			// trigger main write -- this should reset pin 41
			WriteGriffin( GriffinTrigFAddress, 0x0001 );

			// restore appropriate final register values as requested
			if( finalNcfgAValue != 0 )
			{
				WriteGriffin( GriffinNcfgAAddress, finalNcfgAValue );
			}

			WriteGriffin( GriffinMarkAAddress, finalMarkAValue );
		}

		#endregion

		#region Alignment Support

		public void SetupGriffinForLoDitherAlignment(bool enable)
		{
			// Alignment needs dithering stopped. Restore the values saved at turn-on and mark
			// dithering off so the next segment turns it on again from scratch.
			if( m_LoDitheringEnabled )
			{
				ResetDithering(m_NCFGA_regVal, m_MARKA_regVal);

				m_LoDitheringEnabled = false;
			}

			if (enable)
			{
				// Read GATE and MARKC only on the off-to-on edge; repeat enables would otherwise
				// overwrite the saved values with the alignment settings.
				if (m_LoDitherAlignmentEnabled != enable)
				{
					// need to read this stuff to set up for start/stop so as not to perturb the NCT itself
					ml_GriffinWrite.Set(2112);

                    IoDelay( SkewReadWait );

					m_GATE_regVal = ReadGriffin( 48 );

					m_MARKC_regVal = ReadGriffin( 49 );
				}

				// write new value to MARKC to set it to Rise mode -- used in alignment
				// Rise mode asynchronous Trig -- enables register (gated) edge detection 
				int markC = 0x000020 | 0x20000 | 0x001;
				WriteGriffin( GriffinMarkCAddress, markC );

				// write 0 to GATE to disable it
				// register GATE = 0x3D 
				WriteGriffin( GriffinGateAddress, 0 );

				// trigger main write
				WriteGriffin( GriffinTrigFAddress, 0x0001 );

				// return GATE to its previous value -- it'll be ignored because of MARKC setting
				// register GATE = 3D 
				WriteGriffin( GriffinGateAddress, 1 );
			}
			else // disabling LoDither
			{
				// Restore only if alignment was on; GATE and MARKC were saved only then.
				if (m_LoDitherAlignmentEnabled != enable)
				{
					// restore Gate and MarkC values to what they were before we started.
					WriteGriffin( GriffinGateAddress, m_GATE_regVal);
					WriteGriffin( GriffinMarkCAddress, m_MARKC_regVal);

					WriteGriffin( GriffinTrigFAddress, 0x0001 );
				}
			}

			// Updated last so the edge checks above compare against the previous state.
			m_LoDitherAlignmentEnabled = enable;
		}


		#endregion

		#region Send LoDither trigger to Dither ASIC (upconverter)

		public void TriggerLoDitherStart()
		{
			ml_DitherSendTriggerLatch.Set(0x01);
		}
		
		public void GrabLoDitherTriggerLine(SharedCardCageTrigger trigLine)
		{
			byte latchWord = 0;	// lo

			// Any trigger other than Lo1 or Lo2 writes 0, the same as releasing the line.
			switch(trigLine)
			{
				case SharedCardCageTrigger.Lo1:
					latchWord = 0x01;
					break;
				case SharedCardCageTrigger.Lo2:
					latchWord = 0x02;
					break;
			}

			ml_DitherTrigSelectLatch.Set(latchWord);
		}

		public void ReleaseLoDitherTriggerLine()
		{
			ml_DitherTrigSelectLatch.Set(0x00);
		}
		

		#endregion

		private void CalcLoDitheringChanges(DDSSynthLODataAcqSegment loSeg)
		{
			// Without a compensator or dithering support, no sweep values are written and the
			// segment frequencies are left unchanged.
			if (m_LoDitherCompensator == null ||
				m_LoDitherCompensator.DitheringSupported == false)
				return;

			// calculate my values.   
			decimal KValue = m_LoDitherCompensator.KValue;
			decimal NValue = m_LoDitherCompensator.NValue;

			//   K = Millimeter-Wave Harmonic Mixing LO scale factor
			decimal finc0AValue = System.Math.Round(KValue * (decimal)549755813888);
			
			//   N = Number of LO clock cycles to generate (Linear Sweep Duration) (positive 32-bit word)
			//   - COUNTER2 = 2N 
			decimal counter2Value = System.Math.Round((decimal)2d * NValue);

			//	Calculating current setting for LO frequency
			//   start frequency word: current start word - K * 2^38 * 2N
			decimal currLOStartFreqLatchValue = System.Math.Floor(m_DDSSegStartFreq.ConvertFreqToLatchValue(((DDSSynthLOFreqInfo)loSeg.Start).DDSFreq));
			// Start word moves down by K·2^38 per clock for 2N clocks, so the sweep of 2N steps at
			// FINC0A = K·2^39 lands back near the current start; 274877906944 is 2^38, half the
			// FINC0A scale 2^39.
			decimal ditherStartLatchValue = (currLOStartFreqLatchValue - (KValue * (decimal)274877906944) * counter2Value);
			loSeg.LoDitherStartFreq.DDSFreq = m_DDSSegStartFreq.ConvertLatchValueToFreq(ditherStartLatchValue);
			// Both acquisition start and stop use the dither start LO frequency.
			loSeg.DataAcqStart.LOFreq = loSeg.DataAcqStop.LOFreq = loSeg.LoDitherStartFreq.LOFreq;

			//   linear sweep duration: 2N
			ml_DitherSweepTime.Set((uint)counter2Value);

			m_LoDitherSweepRate.Set(finc0AValue, true);
		}

		private void DDSConfigRowChanged( object sender, CalFileChangedEventArgs e )
		{
			int index = e.Index;
			double Value = e.Value;

			switch (index)
			{
				// SOURCE XATTEN
				case 0:
				case 1:
				case 2:
				case 3:
					uint val = (uint)Value;
					if (val > 15) val = 15;							// [0,15]
					m_XModeAttenBits[index] = val;
					break;
				// MIN_REF_FREQ
				case 11:	
					DDSSynthesizer.sm_MinRefFreq = Value;
					// Same derivation as Rev1 but read from index 11, because the Rev2 config
					// table has a different row layout.
					DDSSynthesizer.sm_MaxRValue = (int)(2.2e9/DDSSynthesizer.sm_MinRefFreq);
					break;
				// MAX_REF_FREQ
				case 12:	
					DDSSynthesizer.sm_MaxRefFreq = Value;
					// Same rounding rule as Rev1; only the cal-file index of this option differs
					// (12 here, 9 in Rev1).
					DDSSynthesizer.sm_MinRValue = (int)(0.85e9/DDSSynthesizer.sm_MaxRefFreq + 0.5);
					break;
			}
		}
	}
}
