/*
 * Routes a receiver's two trigger outputs through shared card-cage trigger lines and external
 * trigger-out gates, adding receiver-register setup on top of FeldsparTriggerOutRouter. Each
 * TriggerNOut setter first checks the current source and the requested type. If they do not need
 * local handling, it clears the receiver register and defers to the base class. Otherwise it shuts
 * down the register on the line it already holds, requests a line and gate under its request ID,
 * then programs the receiver register, the DIF trigger and the output mux, in that order. Two
 * flags record when the inverted receiver output is live, and the polarity setters read them to
 * flip the stored polarity.
 */
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    public class WBDIFTriggerOutRouter : FeldsparTriggerOutRouter
    {
        /// <summary>
        /// True only while output 1 runs through an acquired line and gate whose receiver register
        /// has Invert set. It is cleared on every reroute and read by Trigger1OutPolarity.
        /// </summary>
        protected bool m_WBDIFReceiverTrig1OutStateMachineSignal;
        /// <summary>
        /// Same role as the output-1 flag, for output 2 and Trigger2OutPolarity.
        /// </summary>
        protected bool m_WBDIFReceiverTrig2OutStateMachineSignal;

        /// <summary>
        /// Only the setter is overridden, so reads of this property go to the base getter.
        /// </summary>
        public override TriggerOutType Trigger1Out
        {
            set
            {
                // PRETSSYNCIN and HardwareTrigger sources always take the final else and are
                // handled entirely by the base class.
                if (m_Trigger1Source != TriggerSource.PRETSSYNCIN && m_Trigger1Source != TriggerSource.HardwareTrigger)
                {
                    // Local handling covers HardwareTrigger with any other source, and
                    // FixedTrigger only with a HighBand source. For example, FixedTrigger with
                    // another source falls through to the base class.
                    if (value == TriggerOutType.HardwareTrigger
                        || (value == TriggerOutType.FixedTrigger
                        && m_Trigger1Source == TriggerSource.HighBand))
                    {
                        // Without valid hardware this branch changes nothing: no base call, no
                        // flag change and no register writes.
                        if (m_ValidHardware)
                        {
                            // The flag is cleared first, so it ends up true only if the
                            // acquisition below succeeds.
                            m_WBDIFReceiverTrig1OutStateMachineSignal = false;

                            // Clears the register on the line recorded by the previous setting
                            // before m_scctTrigOut1 is overwritten. A NONE line matches no
                            // register and is a no-op.
                            ShutdownRxTrigOut(m_scctTrigOut1);

                            bool enabled = MapTriggerOutTypeToTriggerOutEnable(value);

                            m_ToronadoTriggerOutRouter.EnableTrigger1Out = enabled;

                            if (enabled)
                            {
                                if (value == TriggerOutType.FixedTrigger)
                                {
                                    if (m_Trigger1Source == TriggerSource.HighBand)
                                    {
                                        // The line and gate are both requested under m_requestID1,
                                        // the same ID later used to release them.
                                        m_scctTrigOut1 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_requestID1);
                                        m_gateTrigOut1 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID1);

                                        // If either request returns NONE, nothing further is
                                        // programmed and the flag stays false. The mux keeps its
                                        // old value, although the Enable written above remains in
                                        // effect.
                                        if (m_scctTrigOut1 != SharedCardCageTrigger.NONE && m_gateTrigOut1 != ExtTrigOutGate.NONE)
                                        {
                                            m_WBDIFReceiverTrig1OutStateMachineSignal = true;

                                            // The receiver register is programmed first, then the
                                            // DIF trigger connecting line to gate, then the mux
                                            // selected from the gate.
                                            SetupRxTrigOut(m_scctTrigOut1, m_Trigger1Source);

                                            SetupDifTrigger(m_scctTrigOut1, m_gateTrigOut1);

                                            m_ToronadoTriggerOutRouter.Trig1OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut1);
                                        }
                                    }
                                }
                                else if (value == TriggerOutType.HardwareTrigger)
                                {
                                    m_scctTrigOut1 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_requestID1);
                                    m_gateTrigOut1 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID1);

                                    if (m_scctTrigOut1 != SharedCardCageTrigger.NONE && m_gateTrigOut1 != ExtTrigOutGate.NONE)
                                    {
                                        // This path writes register index 1 directly instead of
                                        // calling SetupRxTrigOut. It masks in Trig0 rather than
                                        // Run0, with the same Invert and stretch of 30.
                                        ReceiverTriggerRegister trigReg = ((ReceiverSettings)m_RxApi.ReceiverApi).TriggerOutput[1];

                                        trigReg.Invert = true;

                                        m_WBDIFReceiverTrig1OutStateMachineSignal = true;

                                        trigReg.MaskField.Trig0 = 1;
                                        trigReg.Stretch = 30;

                                        SetupDifTrigger(m_scctTrigOut1, m_gateTrigOut1);

                                        m_ToronadoTriggerOutRouter.Trig1OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut1);
                                    }
                                }
                            }
                            else
                            {
                                // When the mapped enable is false, the line and gate recorded from
                                // the previous setting are handed back under the same request ID.
                                // The fields themselves are not reset here.
                                m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(m_requestID1, m_scctTrigOut1);
                                m_SharedTrigMgr.ReleaseExtTrigOutGate(m_requestID1, m_gateTrigOut1);
                            }
                        }
                    }
                    else
                    {
                        // Before handing off to the base class, the held line's register mask is
                        // zeroed and the flag is dropped, so later polarity writes pass through
                        // unflipped.
                        ShutdownRxTrigOut(m_scctTrigOut1);
                        m_WBDIFReceiverTrig1OutStateMachineSignal = false;

                        base.Trigger1Out = value;
                    }
                }
                else
                {
                    ShutdownRxTrigOut(m_scctTrigOut1);
                    m_WBDIFReceiverTrig1OutStateMachineSignal = false;

                    base.Trigger1Out = value;
                }
            }
        }

      
        /// <summary>
        /// Mirror of Trigger1Out for output 2. It uses m_requestID2, m_scctTrigOut2/m_gateTrigOut2,
        /// EnableTrigger2Out, Trig2OutputMux and the output-2 flag.
        /// </summary>
        public override TriggerOutType Trigger2Out
        {
            set
            {
                if (m_Trigger2Source != TriggerSource.PRETSSYNCIN && m_Trigger2Source != TriggerSource.HardwareTrigger)
                {
                    if (value == TriggerOutType.HardwareTrigger
                        || (value == TriggerOutType.FixedTrigger
                        && m_Trigger2Source == TriggerSource.HighBand))
                    {
                        if (m_ValidHardware)
                        {
                            m_WBDIFReceiverTrig2OutStateMachineSignal = false;

                            ShutdownRxTrigOut(m_scctTrigOut2);

                            bool enabled = MapTriggerOutTypeToTriggerOutEnable(value);

                            m_ToronadoTriggerOutRouter.EnableTrigger2Out = enabled;

                            if (enabled)
                            {
                                if (value == TriggerOutType.FixedTrigger)
                                {
                                    if (m_Trigger2Source == TriggerSource.HighBand)
                                    {
                                        m_scctTrigOut2 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_requestID2);
                                        m_gateTrigOut2 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID2);

                                        if (m_scctTrigOut2 != SharedCardCageTrigger.NONE && m_gateTrigOut2 != ExtTrigOutGate.NONE)
                                        {
                                            m_WBDIFReceiverTrig2OutStateMachineSignal = true;

                                            SetupRxTrigOut(m_scctTrigOut2, m_Trigger2Source);

                                            SetupDifTrigger(m_scctTrigOut2, m_gateTrigOut2);

                                            m_ToronadoTriggerOutRouter.Trig2OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut2);
                                        }
                                    }
                                }
                                else if (value == TriggerOutType.HardwareTrigger)
                                {
                                    m_scctTrigOut2 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_requestID2);
                                    m_gateTrigOut2 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID2);

                                    if (m_scctTrigOut2 != SharedCardCageTrigger.NONE && m_gateTrigOut2 != ExtTrigOutGate.NONE)
                                    {
                                        // The direct path for output 2 writes register index 2,
                                        // with Invert, Trig0 and a stretch of 30.
                                        ReceiverTriggerRegister trigReg = ((ReceiverSettings)m_RxApi.ReceiverApi).TriggerOutput[2];

                                        trigReg.Invert = true;

                                        m_WBDIFReceiverTrig2OutStateMachineSignal = true;

                                        trigReg.MaskField.Trig0 = 1;
                                        trigReg.Stretch = 30;

                                        SetupDifTrigger(m_scctTrigOut2, m_gateTrigOut2);

                                        m_ToronadoTriggerOutRouter.Trig2OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut2);
                                    }
                                }
                            }
                            else
                            {
                                // Returns the previously recorded line and gate for output 2 under
                                // m_requestID2.
                                m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(m_requestID2, m_scctTrigOut2);
                                m_SharedTrigMgr.ReleaseExtTrigOutGate(m_requestID2, m_gateTrigOut2);
                            }
                        }
                    }
                    else
                    {
                        ShutdownRxTrigOut(m_scctTrigOut2);
                        m_WBDIFReceiverTrig2OutStateMachineSignal = false;

                        base.Trigger2Out = value;
                    }
                }
                else
                {
                    ShutdownRxTrigOut(m_scctTrigOut2);
                    m_WBDIFReceiverTrig2OutStateMachineSignal = false;

                    base.Trigger2Out = value;
                }
            }
        }

       
        /// <summary>
        /// The getter returns the stored base value, so after a flipped write it reads back the
        /// opposite of what was assigned.
        /// </summary>
        public override TriggerOutPolarity Trigger1OutPolarity
        {
            get
            {
                return base.Trigger1OutPolarity;
            }

            set
            {
                // When the flag is true, the register driving this output has Invert set, so the
                // opposite polarity is stored: Negative stores Positive, and any other value
                // stores Negative. The flag is sampled only at this moment, so a later Trigger1Out
                // change does not re-flip the stored value.
                if (m_WBDIFReceiverTrig1OutStateMachineSignal)
                {
                    if (value == TriggerOutPolarity.Negative)
                        base.Trigger1OutPolarity = TriggerOutPolarity.Positive;
                        else
                        base.Trigger1OutPolarity = TriggerOutPolarity.Negative;
                }
                else
                    base.Trigger1OutPolarity = value;
            }
        }

        /// <summary>
        /// Same flip rule as Trigger1OutPolarity, driven by the output-2 flag.
        /// </summary>
        public override TriggerOutPolarity Trigger2OutPolarity
        {
            get
            {
                return base.Trigger2OutPolarity;
            }

            set
            {
                if (m_WBDIFReceiverTrig2OutStateMachineSignal)
                {
                    if (value == TriggerOutPolarity.Negative)
                        base.Trigger2OutPolarity = TriggerOutPolarity.Positive;
                    else
                        base.Trigger2OutPolarity = TriggerOutPolarity.Negative;
                }
                else
                    base.Trigger2OutPolarity = value;
            }
        }

        /// <summary>
        /// Maps TRIG_OUT1 to receiver register index 1 and TRIG_OUT2 to index 2. Any other line
        /// value, including NONE, selects no register, and the method changes nothing.
        /// </summary>
        protected override void SetupRxTrigOut(SharedCardCageTrigger scctTrigOutSel, TriggerSource rxTrigSrc)
        {
            ReceiverTriggerRegister trigReg = null;

            switch (scctTrigOutSel)
            {
                case SharedCardCageTrigger.TRIG_OUT1:
                    trigReg = ((ReceiverSettings)m_RxApi.ReceiverApi).TriggerOutput[1];
                    break;

                case SharedCardCageTrigger.TRIG_OUT2:
                    trigReg = ((ReceiverSettings)m_RxApi.ReceiverApi).TriggerOutput[2];
                    break;
            }

            if (trigReg != null)
            {
                //inverted signal
                trigReg.Invert = true;

                // Only a HighBand source adds Run0 to the mask and sets the stretch. Other sources
                // get just the Invert bit, which leaves the mask as it was.
                if (rxTrigSrc == TriggerSource.HighBand)
                {
                    trigReg.MaskField.Run0 = 1;
                    //making the stretch 30
                    trigReg.Stretch = 30;
                }
            }
        }

        /// <summary>
        /// Uses the same line-to-register mapping as SetupRxTrigOut, so NONE or any unmatched line
        /// leaves every register untouched.
        /// </summary>
        protected override void ShutdownRxTrigOut(SharedCardCageTrigger scctTrigOutSel)
        {
            ReceiverTriggerRegister trigReg = null;

            switch (scctTrigOutSel)
            {
                case SharedCardCageTrigger.TRIG_OUT1:
                    trigReg = ((ReceiverSettings)m_RxApi.ReceiverApi).TriggerOutput[1];
                    break;

                case SharedCardCageTrigger.TRIG_OUT2:
                    trigReg = ((ReceiverSettings)m_RxApi.ReceiverApi).TriggerOutput[2];
                    break;
            }

            // Zeroing the whole mask drops the Run0 or Trig0 bit set by either setup path. Invert
            // and Stretch keep their last values.
            if (trigReg != null)
            {
                //mask off all instances of any kind of trigger to turn it off.
                trigReg.Mask = 0x00;
            }
        }
    }
}
