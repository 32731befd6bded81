/*
 * Maps the two streaming mark setups of an IQ request onto the Feldspar fast-I/O mark sources, and
 * routes a cardcage trigger to the AIF trigger line; it later undoes both. Bind must run first to
 * fetch the three hardware objects from the hardware manager. SetupMarks and ShutdownMarks return
 * at once when streaming is off. During setup, SetMarkSource lets the two mark slots claim at most
 * one magnitude (video) mark and one cardcage mark, and records each claim through ref parameters;
 * the claimed cardcage mark then chooses which Toronado line is set up. ShutdownMarks reads back
 * which fast-I/O slot holds AIF to pick the Toronado line to shut down, then turns both marks off.
 */
using Agilent.Physics;
using Agilent.Physics.Logging;


namespace HADS.SigAcq
{
    public class FeldsparWBDIFStreamMarkRouter : LogicalMeasHW
    {
        #region Fields -----------------------------------------------------------------------------

        /// <summary>
        /// Filled by Bind with "as" casts, so each is null when the named hardware is absent or of
        /// another type; only m_AifTriggerRoute is checked for null before use.
        /// </summary>
        FeldsparWBDIFFastIOControl m_FastIOControl;
        AifTriggerRoute m_AifTriggerRoute;
        ToronadoTrigger m_ToronadoTrigger;

        #endregion Fields



        #region Methods ----------------------------------------------------------------------------

        public override void Bind(HardwareManager hwMgr)
        {
            m_FastIOControl = hwMgr.GetHardware("FeldsparWBDIFFastIOControl") as FeldsparWBDIFFastIOControl;
            m_AifTriggerRoute = hwMgr.GetHardware("WideBandAifTriggerRoute") as AifTriggerRoute;
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
        }

        public bool SetupMarks(SacqIQConfig iqConfig, int rxChan, AbortHandler abortHandler)
        {
            bool bStatus = true;

            // A non-streaming request returns true without touching any hardware.
            if (IsStreaming(iqConfig) == false)
            {
                return bStatus;
            }

            SacqTriggerConfig trigConfig = iqConfig.TriggerConfig;

            // Both start at None so the first mark of each kind claims it in SetMarkSource.
            // Example: Mark1 External and Mark2 RFBurst gives Mark1 AIF and cardcageMark = Mark1's
            // setup; Mark2 then finds the cardcage taken, logs an error and gets Off.
            SacqTriggerConfig.StreamingMarkSetup cardcageMark = new SacqTriggerConfig.StreamingMarkSetup() { Source = TriggerSource.None };
            SacqTriggerConfig.StreamingMarkSetup videoMark = new SacqTriggerConfig.StreamingMarkSetup() { Source = TriggerSource.None };

            // Set the FastIOControl settings on the Feldspar run controller
            m_FastIOControl.FastIOMark1 = SetMarkSource(ref cardcageMark, ref videoMark, trigConfig.StreamingMark1Setup);
            // Mark1 is processed first, so it wins whenever both slots want the same resource.
            m_FastIOControl.FastIOMark2 = SetMarkSource(ref cardcageMark, ref videoMark, trigConfig.StreamingMark2Setup);

            // If the magnitude trigger is being used as a mark, set the Feldspar mark type by receiver channel.
            if (trigConfig.HasStreamingMark(TriggerSource.Magnitude))
            {
                // Receiver channel 0 selects FeldsparDSub2Main; every other channel number selects
                // FeldsparDSub2Adc.
                if (rxChan == 0)
                {
                    trigConfig.FeldsparMarkType = TriggerSource.FeldsparDSub2Main;
                }
                else
                {
                    trigConfig.FeldsparMarkType = TriggerSource.FeldsparDSub2Adc;
                }
            }


            SharedCardCageTrigger cardCageTriggerLine;
            // A cardcage trigger is being used to set one of the marks
            switch (cardcageMark.Source)
            {
                case TriggerSource.RFBurst:
                case TriggerSource.FMReceiver:
                case TriggerSource.External:
                    cardCageTriggerLine = m_ToronadoTrigger.SetupDifTriggerLine(cardcageMark.Source, cardcageMark.Level);
                    break;
                case TriggerSource.WidebandBurst:
                    cardCageTriggerLine = m_ToronadoTrigger.SetupWBBurstLine(trigConfig, cardcageMark.Level);
                    break;
                case TriggerSource.None:
                default:
                    cardCageTriggerLine = SharedCardCageTrigger.None;
                    break;
            }

            // Route the Toronado trigger line to the AIF trigger line on the cardcage
            if (m_AifTriggerRoute != null)
            {
                m_AifTriggerRoute.Signal = cardCageTriggerLine;
            }


            // The result is always true; rejected marks are reported through HadsErrorBuilder in
            // SetMarkSource instead.
            return bStatus;
        }

        /// <summary>
        /// Take down the aif trigger line and also set the feldspar hw back to default.
        /// </summary>
        /// <returns>True if successful.</returns>
        public bool ShutdownMarks(SacqIQConfig iqConfig)
        {
            bool bStatus = true;

            if (IsStreaming(iqConfig) == false)
            {
                return bStatus;
            }

            SacqTriggerConfig trigConfig = iqConfig.TriggerConfig;

            // Used as is when neither slot holds AIF; the switch below shuts down a Toronado line
            // only for the four cardcage sources.
            SacqTriggerConfig.StreamingMarkSetup aifTriggerSetup = new SacqTriggerConfig.StreamingMarkSetup();

            // Reads the hardware mark state rather than the config, so it relies on SetupMarks
            // having run for this same config. Mark1 is checked first, matching setup, where only
            // one slot can get AIF.
            if (m_FastIOControl.FastIOMark1 == FeldsparWBDIFFastIOControl.MarkSource.AIF)
            {
                aifTriggerSetup = trigConfig.StreamingMark1Setup;
            }
            else if (m_FastIOControl.FastIOMark2 == FeldsparWBDIFFastIOControl.MarkSource.AIF)
            {
                aifTriggerSetup = trigConfig.StreamingMark2Setup;
            }

            switch (aifTriggerSetup.Source)
            {
                case TriggerSource.RFBurst:
                case TriggerSource.FMReceiver:
                case TriggerSource.External:
                    m_ToronadoTrigger.ShutdownDifTriggerLine();
                    break;
                case TriggerSource.WidebandBurst:
                    m_ToronadoTrigger.ShutdownWBBurstLine(iqConfig.TriggerConfig);
                    break;
                case TriggerSource.ReceiverRuntimeErrors:
                case TriggerSource.LocalOscillatorFail:
                case TriggerSource.None:
                default:
                    break;
            }

            // Disable the AIF Mark trigger, return the cardcage to high impedance.
            if (m_AifTriggerRoute != null)
            {
                // Order of teardown: Toronado line first, then the AIF route back to None, then
                // both fast-I/O marks Off.
                m_AifTriggerRoute.Signal = SharedCardCageTrigger.None;
            }

            // Turn off the Feldspar Hw marks
            m_FastIOControl.FastIOMark1 = FeldsparWBDIFFastIOControl.MarkSource.Off;
            m_FastIOControl.FastIOMark2 = FeldsparWBDIFFastIOControl.MarkSource.Off;

            return bStatus;
        }

        /// <summary>
        /// Check whether we are in a mode that streaming marks could be used
        /// </summary>
        static bool IsStreaming(SacqIQConfig iqConfig)
        {
            // Any IQStreaming value other than Off counts as streaming.
            return iqConfig.IQStreaming != IQStreamingType.Off;
        }

        /// <summary>
        /// Set the trigger Src according to the type, while making sure one isn't used for 2 trigger types
        /// </summary>
        private FeldsparWBDIFFastIOControl.MarkSource SetMarkSource(ref SacqTriggerConfig.StreamingMarkSetup cardcageMark, ref SacqTriggerConfig.StreamingMarkSetup videoMark, SacqTriggerConfig.StreamingMarkSetup markSetup)
        {
            // None, ApbFMT and Immediate use no shared resource and may appear in both slots.
            // Magnitude claims the video mark, and the four cardcage sources claim the cardcage
            // mark. Any other source is logged and gets Off.
            switch (markSetup.Source)
            {
                case TriggerSource.None:
                    return FeldsparWBDIFFastIOControl.MarkSource.Off;
                case TriggerSource.ApbFMT:
                    return FeldsparWBDIFFastIOControl.MarkSource.FMT;
                case TriggerSource.Immediate:
                    return FeldsparWBDIFFastIOControl.MarkSource.Immediate;
                case TriggerSource.Magnitude:
                    // Null or None means unclaimed; assigning to the ref parameter writes
                    // markSetup back into the caller's local, so the next slot sees the claim.
                    if ((videoMark == null) || (videoMark.Source == TriggerSource.None))
                    {
                        videoMark = markSetup;
                        return FeldsparWBDIFFastIOControl.MarkSource.Mag;
                    }
                    else
                    {
                        HadsErrorBuilder.Instance.insertError(ReportEnumType.RequestedConfigNotSettable, string.Format("Cannot support {0}: video trigger is already in use.", markSetup));
                        return FeldsparWBDIFFastIOControl.MarkSource.Off;
                    }
                case TriggerSource.RFBurst:
                case TriggerSource.FMReceiver:
                case TriggerSource.External:
                case TriggerSource.WidebandBurst:
                    if ((cardcageMark == null) || (cardcageMark.Source == TriggerSource.None))
                    {
                        cardcageMark = markSetup;
                        return FeldsparWBDIFFastIOControl.MarkSource.AIF;
                    }
                    else
                    {
                        HadsErrorBuilder.Instance.insertError(ReportEnumType.RequestedConfigNotSettable, string.Format("Cannot support {0}: cardcage trigger is already in use.", markSetup));
                        return FeldsparWBDIFFastIOControl.MarkSource.Off;
                    }
                default:
                    HadsErrorBuilder.Instance.insertError(ReportEnumType.RequestedConfigNotSettable, string.Format("{0} is not a supported parameter for StreamingMark1 or StreamingMark2.", markSetup));
                    return FeldsparWBDIFFastIOControl.MarkSource.Off;
            }
        }

        #endregion Methods
    }
}
