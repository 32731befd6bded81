using System;
using Agilent.Physics;


namespace HADS.SigAcq
{
    // dif trigger for AXIe instruments that have a PXI board
    public class DifTriggerLite : DifTrigger
    {
        // Latches
        public Latch ml_PxiTrigInOutSel;
        public Latch ml_PxiTrigInputMux;
        public Latch ml_PxiTrigInOutStatus;

        /// <summary>
        /// Read in Init, so Bind must run first and must find HWCapabilitiesContainer.
        /// </summary>
        HWCapabilitiesContainer m_HwCapabilities;

        // indicates if the pxi triggering is supported or not
        bool m_pxiTrigSupported = false;

        public DifTriggerLite()
        {
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            m_HwCapabilities = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;

            // The PXI latches are optional and bound only when present.
            if (ml_PxiTrigInOutSel != null)
            {
                this.ml_PxiTrigInOutSel.Bind(hwMgr);
            }

            if (ml_PxiTrigInputMux != null)
            {
                this.ml_PxiTrigInputMux.Bind(hwMgr);
            }

            if (ml_PxiTrigInOutStatus != null)
            {
                this.ml_PxiTrigInOutStatus.Bind(hwMgr);
            }
        }

        public override void Init()
        {
            base.Init();

            m_pxiTrigSupported = m_HwCapabilities.PxiTriggerSuppported;

            // PXI latches are initialised only when the hardware reports PXI trigger support.
            if (m_pxiTrigSupported)
            {
                ml_PxiTrigInOutSel.Set((byte)0);
                ml_PxiTrigInputMux.Set((byte)0);
            }
        }

        #region SetupTrigger Functions
        //==============SetupTrigger Functions
        //This function takes the sweep trigger setup configuration and
        //sets the triggers using the real-time engine.
        // returns false if the requested trigger could not be set
        public override bool SetupTrigger(SacqTriggerConfig trigger)
        {
            bool result = true;
            DifTrigMux armSelSig = DifTrigMux.Off;		//used if Armer is used
            DifTrigMux trigSelSig = DifTrigMux.Off;     //specifies the trigger line selection method for trigger reference

            // if we're using settled, tell the trig mux to use it
            if (trigger.UseSettled)
            {
                armSelSig = DifTrigMux.Settled;
            }



            if (trigger.TriggerType == TriggerSource.RfBurstTrig ||
                (trigger.FrameSyncMode == PeriodTrigSyncSource.RFBurstTrigger
                    && (trigger.TriggerType == TriggerSource.Line ||
                        trigger.TriggerType == TriggerSource.Frame)))
            {
                // we're using the RFCarrierBurstTrigger 
                PathModelOptions opt = PathModelOptions.Instance;
                // The burst trigger arrives on CardTrig1 except on the CXA_m family, where it uses
                // AnalogIfTrig.
                trigSelSig = DifTrigMux.CardTrig1;

                // cxa doesn't have a pxi board, the RFBCT connects to the trig mux directly
                if (opt.ProductFamily.Equals("CXA_m"))
                {
                    trigSelSig = DifTrigMux.AnalogIfTrig;
                }

                SetSweepTriggerPolarity(!trigger.TriggerSlopeInvert);
                SetRFBurstTrigLevel(trigger.TriggerLevel);

                SetSweepTrigMux((ushort)trigSelSig);
                SetSweepTrigQualMux(0);
                SetSweepTrigQualInv(0);

                SetSweepArmMux((ushort)armSelSig);
                SetSweepArmInv(0);
                SetSweepArmQualMux(0);
                SetSweepArmQualInv(0);
            }
            else if (TriggerSource.CardCageTrig1 == trigger.TriggerType)
            {
                // CardCageTrig1 is routed to AnalogIfTrig on this hardware.
                trigSelSig = DifTrigMux.AnalogIfTrig;
                SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);

                SetSweepTrigMux((ushort)trigSelSig);
                SetSweepTrigQualMux(0);
                SetSweepTrigQualInv(0);

                SetSweepArmMux((ushort)armSelSig);
                SetSweepArmInv(0);
                SetSweepArmQualMux(0);
                SetSweepArmQualInv(0);
            }
            else if (trigger.TriggerType >= TriggerSource.PXITriggerBus0 &&
                    (trigger.TriggerType <= TriggerSource.PXITriggerBus7))
            {
                // Line index 0..7 comes from the enum offset, which relies on PXITriggerBus0..7
                // being consecutive values.
                int trigLine = trigger.TriggerType - TriggerSource.PXITriggerBus0;
                SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
                trigSelSig = DifTrigMux.CardTrig2;

                // this will be the same for either up to 8 trigger type
                SetSweepTrigMux((ushort)trigSelSig);
                SetSweepTrigQualMux(0);
                SetSweepTrigQualInv(0);

                SetSweepArmMux((ushort)armSelSig);
                SetSweepArmInv(0);
                SetSweepArmQualMux(0);
                SetSweepArmQualInv(0);

                // this will be specific to each line
                this.ml_PxiTrigInputMux.Set((byte)trigLine);

                // further configuration is needed
                SetPxiTrigInSel(trigLine);
            }
            else if (trigger.TriggerType == TriggerSource.Line || trigger.TriggerType == TriggerSource.Frame)
            {
                PeriodTrigSyncSource sync = trigger.FrameSyncMode;
                if (sync >= PeriodTrigSyncSource.ExtPXITrigIn0 && sync <= PeriodTrigSyncSource.ExtPXITrigIn7)
                {
                    // Relies on ExtPXITrigIn0..7 being consecutive values, giving a line index of
                    // 0..7.
                    int trigLine = trigger.FrameSyncMode - PeriodTrigSyncSource.ExtPXITrigIn0;

                    trigSelSig = DifTrigMux.CardTrig2;
                    SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);

                    // this will be the same for either up to 8 trigger type
                    SetSweepTrigMux((ushort)trigSelSig);
                    SetSweepTrigQualMux(0);
                    SetSweepTrigQualInv(0);

                    SetSweepArmMux((ushort)armSelSig);
                    SetSweepArmInv(0);
                    SetSweepArmQualMux(0);
                    SetSweepArmQualInv(0);
                    // this will be specific to each line
                    this.ml_PxiTrigInputMux.Set((byte)trigLine);

                    // further configuration is needed
                    SetPxiTrigInSel(trigLine);
                }
                else
                    result = base.SetupTrigger(trigger);
            }
            else
                result = base.SetupTrigger(trigger);

            return result;

        }

        /// <summary>
        /// This takes a byte, so it is an overload, not an override: calls with a ushort still
        /// reach the base SetGateTrigMux. It selects a PXI input line instead of the gate trigger
        /// mux.
        /// </summary>
        public void SetGateTrigMux(byte pxiTrigInIndex)
        {
            this.ml_PxiTrigInputMux.Set(pxiTrigInIndex);
            SetPxiTrigInSel(pxiTrigInIndex);
        }

        public void SetPxiTrigInSel(int m_pxiTrigInIndex)
        {
            // Clears the bit of the chosen input line in the current status and writes the result,
            // e.g. status 0x0F with line 2 gives 0x0B.
            int trigg = 0;
            ml_PxiTrigInOutStatus.Get(ref trigg);

            //zero the inline trigger bit
            trigg &= ~(1 << m_pxiTrigInIndex);

            ml_PxiTrigInOutSel.Set((byte)trigg);
        }

        public void SetPxiTrigOutSel(int m_pxiTrigOutIndex, bool turnOn)
        {
            int trigg = 0;
            ml_PxiTrigInOutStatus.Get(ref trigg);

            // With turnOn the written value has only the requested bit set, e.g. index 3 gives
            // 0x08, whatever the status held; with turnOff only that bit is cleared.
            if (turnOn)
            {
                trigg = (0) | (1 << m_pxiTrigOutIndex);
            }
            else
            {
                trigg &= ~(1 << m_pxiTrigOutIndex);
            }
            this.ml_PxiTrigInOutSel.Set((byte)trigg);
        }


        #endregion




    }
}
