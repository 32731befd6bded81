/*
 * Sets up and tears down trigger routing for the measurement path, on top of the ToronadoTrigger
 * base. Bind must run first: it resolves the hardware objects, binds the latches, and subscribes
 * to swept-trigger-latency cal rows that fill the table read by GetSweptTriggerLatency.
 * SetupTrigger first clears any wideband-burst or FMT setup the new config no longer uses. It then
 * picks a setup path from the trigger source and its control route. For FMT and RFWBBurst it
 * claims a shared card-cage line from SharedTriggerManager and temporarily rewrites the config's
 * TriggerType to the matching CardCageTrig source, so the common setup paths act on that line,
 * then restores it. The m_IsWBBurstTrig and m_IsFMTTrig flags record which claimed lines
 * ShutdownTrigger must release; SetupDifTriggerLine and ShutdownDifTriggerLine manage a separate
 * line kept in m_TriggerOutLine.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Security;
using Util;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;
using Agilent.Physics.Timing;
using HADS.RFHW;
using HADS.IfUUT;

namespace HADS.SigAcq
{
	/// <summary>
	/// ml_SweepTrigMux, ml_SweepTrigToIntSwp, m_DifTrigger and Name are used here but not declared
	/// in this class, so they come from ToronadoTrigger.
	/// </summary>
	public class T2Trigger : ToronadoTrigger
	{
	    /// <summary>
	    /// Bound unconditionally in Bind, so it must be assigned before Bind runs; it is set to
	    /// SweepTriggerExternalInput whenever Toronado is bypassed.
	    /// </summary>
	    public Latch ml_RxTrig1Sel;
	    /// <summary>
	    /// May be null: Bind and SetupTrigger check it first. Callers of the public
	    /// RouteIntSwpFromReceiver overloads need it assigned and bound.
	    /// </summary>
	    public Latch ml_RxIntSwpSel;

	    /// <summary>
	    /// These fields are filled in Bind through "as" casts, so each is null if the hardware
	    /// manager has no matching object of that type.
	    /// </summary>
	    private RFBurstTrigger m_WBBurstTrigger;
	    private IFMuxSignalRoute m_IFMuxSignalRoute;
        private ReceiverApiWrapper m_ReceiverApi;                    // T2
        private B2TriggerOutRouter m_B2TriggerOutRouter;             // B2 Trigger Routing Assembly version 70A01 606-03059
        private SharedTriggerManager m_SharedTrigMgr;

	    /// <summary>
	    /// Set true only when SetupWBBurstTrigger obtained Card1 or Card2. m_WBBurstTrigLine keeps
	    /// its last value even after the flag is cleared.
	    /// </summary>
	    private bool m_IsWBBurstTrig;
	    private SharedCardCageTrigger m_WBBurstTrigLine;

	    /// <summary>
	    /// Set in SetupTrigger only when the claimed FMT line is Card1 or Card2; cleared by
	    /// ClearFMTTrigger.
	    /// </summary>
	    private bool m_IsFMTTrig;
	    private SharedCardCageTrigger m_FMTTrigLine;

        /// <summary>
        /// Values are cast to int and written to latches, so member order fixes the hardware codes
        /// shown beside them.
        /// </summary>
        protected enum RxTriggerMuxValues
        {
            SweepTriggerExternalInput,  // 0
            SweepArmExternalInput,      // 1
            GateTriggerExternalInput,   // 2
            GateArmExternalInput,       // 3
        }

        // Swept triggering latency values
        private static int SweptTriggerLatencyTableLen = 8;
        /// <summary>
        /// Filled by cal-file row index through SweptTriggerLatencyRowChanged; entries stay 0.0
        /// until a row arrives. GetSweptTriggerLatency reads indexes 1 to 7 and never index 0.
        /// </summary>
        private double[] m_TriggerLatencies = new double[SweptTriggerLatencyTableLen];

        // Trigger routing configuration values
        private SharedCardCageTrigger m_TriggerOutLine;

        public T2Trigger()
        {
            m_IsWBBurstTrig = false;
            m_IsFMTTrig = false;
        }

        #region Properties

        public bool IsWBBurstTrig
        {
            get { return m_IsWBBurstTrig; }
        }

        public SharedCardCageTrigger WBBurstTrigLine
        {
            get { return m_WBBurstTrigLine; }
        }

        #endregion

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			// Missing hardware yields null here rather than an exception; later code checks for
			// null where these are optional.
			m_WBBurstTrigger = hwMgr.GetHardware("RFBurstTrigger") as RFBurstTrigger;
			m_IFMuxSignalRoute = hwMgr.GetHardware("IFMuxSignalRoute") as IFMuxSignalRoute;
            m_ReceiverApi = hwMgr.GetHardware("T2ReceiverApiWrapper") as ReceiverApiWrapper;           // T2
            m_B2TriggerOutRouter = hwMgr.GetHardware("B2TriggerOutRouter") as B2TriggerOutRouter;      // B2 Trigger Routing Assembly
            m_SharedTrigMgr = SharedTriggerManager.Instance;

			// Binding the optional sweep-select latch is skipped when it is null, and SetupTrigger
			// also checks that it is Bound before routing.
			ml_RxTrig1Sel.Bind(hwMgr);
			if (ml_RxIntSwpSel != null)
			{
				ml_RxIntSwpSel.Bind(hwMgr);
			}

			// Add handler for when cal files change
		    var calFile = AlignDataFactory.Instance.GetCalFile("SweptTriggerLatency") as BasicCalFile;
            // Without the cal file no handler is attached, and every latency lookup returns 0.0.
            if (calFile != null)
            {
                calFile.ItemChanged += SweptTriggerLatencyRowChanged;
            }
        }

        // Setup the trigger source for the node measurement
        // This is called by the configuration loader during the selection of which trigger will be used
        //  for the current measurement.
        // Return false if the trigger configuration failed
        public override bool SetupTrigger(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            // Stays false for any control route a case below does not handle.
            bool result = false;

            // Cleanup FMT triggering
            if (trigger.TriggerType != TriggerSource.RFWBBurst && 
                (trigger.TriggerType != TriggerSource.Periodic || trigger.FrameSyncMode != PeriodTrigSyncSource.RFWBBurst))
            {
                // Reached only when neither the trigger nor a Periodic frame sync uses the
                // wideband burst. The burst setup is still kept if the config carries an RFWBBurst
                // streaming mark. For example, Periodic with FrameSyncMode RFWBBurst skips this
                // block, so its claimed line stays in use.
                if (!trigger.HasStreamingMark(TriggerSource.RFWBBurst))     // B2 Manual data transfer
                {
                    ClearWBBurstTrigger(trigger);
                }
            }
            if (trigger.TriggerType != TriggerSource.FMT)
            {
                // This resets only the flag and the config's CurrentCardCageTrigger. The line goes
                // back to the manager in ShutdownTrigger, which runs while the flag is still set.
                ClearFMTTrigger(trigger);
            }


            if (ml_RxIntSwpSel != null && ml_RxIntSwpSel.Bound)
            {
                // True selects SweepArmExternalInput (1). False goes through the bool overload,
                // which selects SweepTriggerExternalInput (0), so that overload's
                // GateTriggerExternalInput branch is not reached from here.
                if (trigger.RxDrivesIntSwp)
                {
                    RouteIntSwpFromReceiver((int)RxTriggerMuxValues.SweepArmExternalInput);
                }
                else
                {
                    RouteIntSwpFromReceiver(trigger.RxDrivesIntSwp);
                }
            }

            switch (trigger.TriggerType)
            {
                case TriggerSource.FMT:
                    // B2 trigger mux routing ASM CR077 06A01 606-03248
                    if (m_B2TriggerOutRouter != null)
                    {
                        // Mux routing on the optional router is disabled before the FMT line is
                        // claimed; absent hardware simply skips this.
                        m_B2TriggerOutRouter.DisableMuxRouting(true);   // Disable routing
                    }
                    SetupFMTTrigger(trigger);
                    // If the manager returns neither Card1 nor Card2, TriggerType stays FMT and
                    // the flag stays false, so ShutdownTrigger will not release this line.
                    switch (m_FMTTrigLine)
                    {
                        case SharedCardCageTrigger.Card1:
                            trigger.TriggerType = TriggerSource.CardCageTrig1;
                            m_IsFMTTrig = true;
                            break;

                        case SharedCardCageTrigger.Card2:
                            trigger.TriggerType = TriggerSource.CardCageTrig2;
                            m_IsFMTTrig = true;
                            break;
                    }

                    // Only these three routes set result; any other route returns false with
                    // TriggerType already restored.
                    switch (trigger.TriggerControlRoute)
                    {
                        case SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync:
                            result = SetupTriggerToronadoNoSync(trigger, abortHandler);
                            break;
                        case SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger:
                            result = base.SetupTrigger(trigger, abortHandler);
                            break;
                        case SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver:
                            result = SetupTriggerBypassToronado(trigger, abortHandler);
                            break;
                    }
                    // Restores the source so later code such as ReleaseIntSwp and ClearFMTTrigger
                    // sees FMT rather than the card-cage substitute.
                    trigger.TriggerType = TriggerSource.FMT;
                    break;

                case TriggerSource.RFWBBurst:
                    SetupWBBurstTrigger(trigger);
                    // Same substitution as FMT, but m_IsWBBurstTrig is set inside
                    // SetupWBBurstTrigger rather than here.
                    switch (m_WBBurstTrigLine)
                    {
                        case SharedCardCageTrigger.Card1:
                            trigger.TriggerType = TriggerSource.CardCageTrig1;
                            break;

                        case SharedCardCageTrigger.Card2:
                            trigger.TriggerType = TriggerSource.CardCageTrig2;
                            break;
                    }

                    // Only the two Toronado routes are handled for the burst trigger; other routes
                    // leave result false.
                    switch (trigger.TriggerControlRoute)
                    {
                        case SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger:
                            result = base.SetupTrigger(trigger, abortHandler);
                            break;
                        case SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync:
                            result = SetupTriggerToronadoNoSync(trigger, abortHandler);
                            break;
                    }
                    trigger.TriggerType = TriggerSource.RFWBBurst;
                    break;

                case TriggerSource.RFWBBurstArm:
                    // The arm variant always bypasses Toronado, whatever TriggerControlRoute says.
                    result = SetupTriggerBypassToronado(trigger, abortHandler);
                    break;

                case TriggerSource.Immediate:

					// T2: External Trigger Mux is not controlled using WaveformCoordinator or TriggerManager
					if (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger)
					{
						result = base.SetupTrigger(trigger, abortHandler);
					}
					else
					{
						// Non-Toronado routes need no setup for Immediate, so the setup counts as
						// successful.
						result = true;
					}

                    break;

                default:
                    // Every other source is routed by its control route; the FeldsparReceiver
                    // route needs no setup here and reports success.
                    switch (trigger.TriggerControlRoute)
                    {
                        case SacqTriggerConfig.TriggerControlRouteType.ToCardCageTrigger1:
                            result = SetupTriggerThroughCardCageTriggerLine(trigger, abortHandler);
                            break;

                        case SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger:
                            result = base.SetupTrigger(trigger, abortHandler);
                            break;

                        case SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync:
                            result = SetupTriggerToronadoNoSync(trigger, abortHandler);
                            break;

                        case SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig:
                            result = SetupTriggerBypassToronado(trigger, abortHandler);
                            break;

                        case SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver:
                            result = true;
                            break;
                    }

                    if (result)
                    {
                        if (trigger.TriggerType == TriggerSource.SingleTI)
                        {
                            // Only after a successful setup does SingleTI also set the base sweep
                            // trigger mux to 3.
                            ml_SweepTrigMux.Set(3);
                        }
                    }
                    break;
            }

            return result;
        }

		// Shuts down the currently active trigger
		public override bool ShutdownTrigger(SacqTriggerConfig trigger)
		{
            // shutdown base triggers
			base.ShutdownTrigger(trigger);
            // The base result is ignored and true is always returned. The flags are not reset
            // here; the Clear methods reset them on the next SetupTrigger or in
            // ShutdownWBBurstLine.
            if (m_IsWBBurstTrig)
            {
                m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(Name, m_WBBurstTrigLine);
            }
            if (m_IsFMTTrig)
            {
                m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(Name, m_FMTTrigLine);
            }

            return true;
		}

	    // Retrieve expected latency value for T2 driver setup triggers
        // Values are based on CalTable:SweptTriggerLatency
        public override double GetSweptTriggerLatency(TriggerSource trig, PeriodTrigSyncSource syncSrc)
        {
            // Unmapped sources and sync modes fall through and return 0.0. The index used for each
            // source must match the row order of the SweptTriggerLatency cal table.
            double latencyTableValue = 0.0;
            switch (trig)
            {
                // Both external inputs share row 1.
                case TriggerSource.External1:
                case TriggerSource.External2:
                    latencyTableValue = m_TriggerLatencies[1];
                    break;

                case TriggerSource.Video:
                    latencyTableValue = m_TriggerLatencies[2];
                    break;

                case TriggerSource.RFWBBurst:
                    latencyTableValue = m_TriggerLatencies[3];
                    break;

                case TriggerSource.Line:
                    latencyTableValue = m_TriggerLatencies[7];
                    break;

                case TriggerSource.Periodic:
                case TriggerSource.PeriodicSyncOut:
                    // Periodic triggers take their latency from the sync source; for example,
                    // ExtSrcEdge reads row 4 and RFWBBurst reads row 6.
                    switch (syncSrc)
                    {
                        case PeriodTrigSyncSource.ExtSrc:
                        case PeriodTrigSyncSource.ExtSrcEdge:
                            latencyTableValue = m_TriggerLatencies[4];
                            break;

                        case PeriodTrigSyncSource.External3:
                            latencyTableValue = m_TriggerLatencies[5];
                            break;

                        case PeriodTrigSyncSource.RFWBBurst:
                            latencyTableValue = m_TriggerLatencies[6];
                            break;
                        
                        default:
                            // no pre-calibrated values
                            break;
                    }
                    break;

                case TriggerSource.Immediate:
					// no pre-calibrated values
                    break;

                case TriggerSource.HwSweep:
					// no pre-calibrated values
                    break;
            }

		    return latencyTableValue;
		}

        public void RouteIntSwpFromReceiver(bool routeFromReceiver)
        {
            // True selects GateTriggerExternalInput (2) and false selects
            // SweepTriggerExternalInput (0).
            if (routeFromReceiver)
                RouteIntSwpFromReceiver((int)RxTriggerMuxValues.GateTriggerExternalInput);
            else
                RouteIntSwpFromReceiver((int)RxTriggerMuxValues.SweepTriggerExternalInput);
        }

		// Overloaded function that sets ml_RxIntSwpSel to the given mux value.
        public void RouteIntSwpFromReceiver(int routeFromReceiver)
        {
            // Writes the raw value to the optional latch, so it must be assigned and bound before
            // this is called.
            ml_RxIntSwpSel.Set(routeFromReceiver);
        }

        #region Protected Virtual Methods

        protected override bool SetupTriggerToronadoNoSync(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            // With paired sync, the sweep-to-IntSwp path is held at 0 during setup and reopened to
            // 1 below. Without paired sync it is still set to 1 at the end.
            if (trigger.PairedSync)                 // Straight Pulse Routing
            {
                ml_SweepTrigToIntSwp.Set(0);
            }
            // The returned result comes only from the DIF setup; the settle wait below does not
            // change it.
            bool result = m_DifTrigger.SetupTrigger(trigger);

            // Wait for Synth Settled or delay
            if (m_ReceiverApi.ReceiverApi.RxFpga.HaveCapability(Agilent.CommonBaseband.HWControl.RxFpga.Capability.LO)
                && trigger.WaitForLOSettled)
            {
                // Polls the receiver FPGA status until Settled is nonzero or the 1.0 delay on the
                // DelayTimer ends. A timeout proceeds without reporting failure. m_ReceiverApi is
                // dereferenced without a null check here.
                bool delayDone = false;
                DelayTimer delayTimer = new DelayTimer();
                delayTimer.SetDelay(1.0);
                var status = m_ReceiverApi.ReceiverApi.RxFpga.Status;
                do
                {
                    status.Read();
                    delayDone = delayTimer.DelayDone();
                } while ((status.Settled == 0) && (!delayDone));
            }
            ml_SweepTrigToIntSwp.Set(1);

            return result;
        }

        // Overridden to release InvertedSettled bit if used
        public override void ReleaseIntSwp(SacqTriggerConfig trigger)
        {
            // Only the NoSync route with paired sync claims the inverted settled bit, so every
            // other combination releases nothing.
            if (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync)
            {
                if (trigger.PairedSync)
                {
                    switch (trigger.TriggerType)
                    {
                        case TriggerSource.None:
                        case TriggerSource.Immediate:
                        case TriggerSource.RFWBBurstArm:
                            // No Inverted Settled bit in use
                            break;
                        default:
                            m_DifTrigger.ReleaseInvertedSettled();
                            break;
                    }
                }
            }
        }

		/// <summary>
		/// Sends the DIF setup straight to the receiver trigger input, with ml_RxTrig1Sel selecting
		/// the external sweep trigger.
		/// </summary>
		protected virtual bool SetupTriggerBypassToronado(SacqTriggerConfig trigger, AbortHandler abortHandler)
		{
			bool result = m_DifTrigger.SetupTrigger(trigger);
            ml_RxTrig1Sel.Set((int)RxTriggerMuxValues.SweepTriggerExternalInput);
			return result;
		}

		protected virtual bool SetupTriggerThroughCardCageTriggerLine(SacqTriggerConfig trigger, AbortHandler abortHandler)
		{
            return m_DifTrigger.SetupTrigger(trigger);
		}

        protected override void SetupWBBurstSyncSource(SacqTriggerConfig trigger)
        {
            SetupWBBurstTrigger(trigger);
        }

        /// <summary>
        /// If either burst hardware object is missing, no line is requested and the previous
        /// m_WBBurstTrigLine value is returned.
        /// </summary>
        public override SharedCardCageTrigger SetupWBBurstLine(SacqTriggerConfig trigger, double level)
        {
            SetupWBBurstTrigger(trigger, level);
            return m_WBBurstTrigLine;
        }

        public override void ShutdownWBBurstLine(SacqTriggerConfig trigger)
        {
            // Releases the line only while the flag is set, and ClearWBBurstTrigger then clears
            // the flag, so a second call does not release again.
            if (m_IsWBBurstTrig)
            {
                m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(Name, m_WBBurstTrigLine);
            }
            ClearWBBurstTrigger(trigger);
        }

        public override SharedCardCageTrigger SetupDifTriggerLine(TriggerSource trigger, double level)
        {
            // Without a T2DifTrigger the request falls back to the base implementation.
            T2DifTrigger t2DifTrigger = m_DifTrigger as T2DifTrigger;
            if (t2DifTrigger != null)
            {
                // Map trigger to port
                ushort trigPort = 0;
                switch (trigger)
                {
                    // External2 maps to ExtTrig1 on port 1 and External1 maps to ExtTrig2 on port
                    // 2. GateIn uses port 5 with no level set, and any other source uses port 0.
                    case TriggerSource.External2:
                        t2DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig1, level);
                        trigPort = 1;
                        break;
                    case TriggerSource.External1:
                        t2DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig2, level);
                        trigPort = 2;
                        break;
                    case TriggerSource.GateIn:
                        trigPort = 5;
                        break;
                    default:
                        trigPort = 0;
                        break;
                }

                // Each call requests a new line and overwrites m_TriggerOutLine;
                // ShutdownDifTriggerLine disables and releases only the most recent one.
                m_TriggerOutLine = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(Name);
                t2DifTrigger.SetCardCageTrigMux(m_TriggerOutLine, trigPort);
                t2DifTrigger.SetCardCageTrigEnable(m_TriggerOutLine, true);

                return m_TriggerOutLine;
            }
            else
            {
                return base.SetupDifTriggerLine(trigger, level);
            }
        }

        public override void ShutdownDifTriggerLine()
        {
            T2DifTrigger t2DifTrigger = m_DifTrigger as T2DifTrigger;
            if (t2DifTrigger != null)
            {
                // The line is disabled and its mux reset to 0 before release, the reverse of the
                // order used in SetupDifTriggerLine.
                t2DifTrigger.SetCardCageTrigEnable(m_TriggerOutLine, false);
                t2DifTrigger.SetCardCageTrigMux(m_TriggerOutLine, 0);
                m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(Name, m_TriggerOutLine);
            }
            else
            {
                base.ShutdownDifTriggerLine();
            }
        }

        #endregion

        #region Private Methods

	    // Handle swept trigger latency calibration data that has been updated
        private void SweptTriggerLatencyRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Update the latency value in our local table
            int index = e.Index;
            // Rows at or beyond the table length of 8 are ignored rather than growing the table.
            if (index < m_TriggerLatencies.Length)
            {
                m_TriggerLatencies[index] = e.Value;
            }
        }

        private void SetupWBBurstTrigger(SacqTriggerConfig trigConfig)
        {
            // Uses the config's own TriggerLevel; SetupWBBurstLine passes an explicit level
            // instead.
            SetupWBBurstTrigger(trigConfig, trigConfig.TriggerLevel);
        }

        private void SetupWBBurstTrigger(SacqTriggerConfig trigConfig, double level)
        {
            // With either hardware object missing, nothing is configured, no line is claimed and
            // the flag stays unchanged.
            if (m_WBBurstTrigger != null && m_IFMuxSignalRoute != null)
            {
                // Relative mode sets level and peak-hold time and clears the ADC read before
                // enabling. Absolute mode disables relative triggering and sets the level less the
                // external amp correction. For example, level -20 with an adjust of 3 programs
                // -23.
                if (trigConfig.RelativeWBBurstTrigger)
                {
                    m_WBBurstTrigger.RelBctTriggerLevel = level;
                    m_WBBurstTrigger.RelBctTriggerPeakHoldTime = trigConfig.RelativeWBBurstTriggerPeakHoldTime;
                    m_IFMuxSignalRoute.ClearAdcRead();

                    // This should be last after all levels have been setup for RelBct triggering
                    m_WBBurstTrigger.RelBctTriggerEnable = true;
                }
                else
                {
                    m_WBBurstTrigger.RelBctTriggerEnable = false;
                    m_WBBurstTrigger.SetRFBurstTriggerLevel(level - trigConfig.ExtAmpCorBurstTriggerAdjust);
                }

                // The claimed line is also written to the config, so its CurrentCardCageTrigger
                // shows which line this burst trigger drives.
                m_WBBurstTrigLine = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(Name);
                trigConfig.CurrentCardCageTrigger = m_WBBurstTrigLine;

                // Card1 routes to TrigOut1 and Card2 to TrigOut3. Any other result leaves the
                // burst unrouted, resets its DAC and does not set the flag.
                switch (m_WBBurstTrigLine)
                {
                    case SharedCardCageTrigger.Card1:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.TrigOut1;
                        m_IsWBBurstTrig = true;
                        break;

                    case SharedCardCageTrigger.Card2:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.TrigOut3;
                        m_IsWBBurstTrig = true;
                        break;

                    default:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.None;
                        m_WBBurstTrigger.ResetRFBurstTriggerDac();
                        break;
                }
            }
        }

        private void ClearWBBurstTrigger(SacqTriggerConfig trigConfig)
        {
            // Does nothing unless a line was set up, so repeated calls are harmless. The line
            // itself is not released here.
            if (m_WBBurstTrigger != null && m_IsWBBurstTrig)
            {
                m_WBBurstTrigger.ResetRFBurstTriggerDac();
                m_WBBurstTrigger.RelBctTriggerEnable = false;
                m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.None;
                m_IsWBBurstTrig = false;
                trigConfig.CurrentCardCageTrigger = SharedCardCageTrigger.None;
            }
        }

        private void SetupFMTTrigger(SacqTriggerConfig trigConfig)
        {
            // Only claims the line; SetupTrigger decides from the returned value whether to set
            // m_IsFMTTrig.
            m_FMTTrigLine = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(Name);
            trigConfig.CurrentCardCageTrigger = m_FMTTrigLine;
        }

        private void ClearFMTTrigger(SacqTriggerConfig trigConfig)
        {
            // Only changes state if an FMT line was marked in use. The line stays claimed with the
            // manager until ShutdownTrigger releases it.
            if (m_IsFMTTrig)
            {
                m_IsFMTTrig = false;
                trigConfig.CurrentCardCageTrigger = SharedCardCageTrigger.None;
            }
        }

        #endregion
    }
}
