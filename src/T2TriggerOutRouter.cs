/*
 * Extends the Feldspar router so that many trigger-out types are produced by the receiver's own
 * trigger output registers. Those registers reach the front panel through a receiver BNC latch and
 * the Toronado RxBncOut mux. For those types, each setter programs one receiver register and
 * selects it on the BNC. For all other types, it first puts that register back into pulsed mode
 * and then defers to the base class, which uses shared lines and gates. Trigger 1 uses receiver
 * output 0 and BNC1; trigger 2 uses output 1 and BNC2.
 */
using System.Linq;
using Agilent.PhysicsServices;
using Agilent.PhysicsServices.RCU.BlockMemory;
using Agilent.Physics;
using Agilent.Physics.Data;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics.NativeWrapper;
using Agilent.CommonBaseband.Components.Description;
using Agilent.CommonBaseband.HWControl;
using Agilent.PhysicsDSPServices;
using Agilent.SAPhysics;
using Agilent.Physics.Logging;
using Agilent.Physics.Services;
using BlockMemoryManagerWrapper;


namespace HADS
{
    public class T2TriggerOutRouter : FeldsparTriggerOutRouter
    {
        /// <summary>
        /// Latches that choose which receiver trigger output feeds BNC1 and BNC2. Both must be
        /// assigned before Bind, which binds them without a null check.
        /// </summary>
        public Latch ml_RxBnc1Sel;
        public Latch ml_RxBnc2Sel;
        
        // Member variable: target Trigger out and RX BNC output
        private RxTriggerOutSel m_rtosToTrigOut1;
        private RxTriggerOutSel m_rtosToTrigOut2;

        // Constructor
        public T2TriggerOutRouter() : base()
        {
            // Fixed pairing used by both setters and their shutdown paths: trigger 1 with receiver
            // output 0, trigger 2 with output 1.
            m_rtosToTrigOut1 = RxTriggerOutSel.TrigOut0;
            m_rtosToTrigOut2 = RxTriggerOutSel.TrigOut1;
        }

        /// <summary>
        /// This setter never claims or releases shared lines or gates on the receiver path, and it
        /// does not consult m_ValidHardware.
        /// </summary>
        public override TriggerOutType Trigger1Out
        {
            // If user trys to set Trigger 1 out to something not driven by the receiver
            // trigger output, we first need to return trigger 1 back to its normal state
            set
            {
                // The receiver path covers Internal only when the source is IF_I_Trigger. Internal
                // with any other source, CpuTrig, and the remaining types go to the base class.
                if( ( TriggerOutType.Internal == value && TriggerSource.IF_I_Trigger == m_Trigger1Source )
                    || ( TriggerOutType.Sweeping == value )
                    || ( TriggerOutType.Measuring == value )
                    || ( TriggerOutType.SharedCardCageTrigLine == value )
                    || ( TriggerOutType.CpuSlave == value )
                    || ( TriggerOutType.LO_Unlocked == value )
                    || ( TriggerOutType.PLL1locked == value )
                    || ( TriggerOutType.NotApplicable == value )
                    || ( TriggerOutType.SyncTrigOuput == value ) )
                {
                    // If m_RxApi, its ReceiverApi or the Toronado router is missing, the value is
                    // dropped without touching any register or mux.
                    if( null != m_RxApi                           &&
                        null != m_RxApi.ReceiverApi               &&
                        null != m_ToronadoTriggerOutRouter )
                    {
                        // Disable RxBnc output as trigger out
                        ReceiverTriggerRegister rtr = null;
                        // Trigger 1 always writes receiver output 0, the same register that
                        // ShutdownRxTrigOut resets for m_rtosToTrigOut1.
                        rtr = m_RxApi.ReceiverApi.TriggerOutput[0];
                        // Mask, Level and Stretch are cleared before a single mask bit is set
                        // below, so each call starts from the same register state.
                        rtr.Mask = 0;
                        rtr.Level = false;
                        rtr.Stretch = 0;
                        
                        // Use the trigger out matrix on T2 to drive RxBnc1
                        if( ( TriggerOutType.Internal == value &&
                                TriggerSource.IF_I_Trigger == m_Trigger1Source ) || ( TriggerOutType.Sweeping == value ) ||
                                    ( TriggerOutType.Measuring == value ) )
                        {
                          // Example: Sweeping sets Run0 with Level true, and PLL1locked sets Run1.
                          // SyncTrigOuput sets SyncTrig with Stretch 30 and, unlike every other
                          // branch, leaves Level false.
                          rtr.MaskField.Run0 = 1;
                          rtr.Level = true;
                        }
                        else if( TriggerOutType.SharedCardCageTrigLine == value ) 
                        {
                          rtr.MaskField.Trig0 = 1;
                          rtr.Level = true;
                        }
                        else if( TriggerOutType.CpuSlave == value )
                        {
                          rtr.MaskField.Idle0 = 1;
                          rtr.Level = true;
                        }
                        else if( TriggerOutType.PLL1locked == value )
                        {
                          rtr.MaskField.Run1 = 1;
                          rtr.Level = true;
                        }
                        else if( TriggerOutType.NotApplicable == value )
                        {
                          rtr.MaskField.Trig1 = 1;
                          rtr.Level = true;
                        }
                        else if( TriggerOutType.LO_Unlocked == value )
                        {
                          rtr.MaskField.Idle1 = 1;
                          rtr.Level = true;
                        }
                        else if( TriggerOutType.SyncTrigOuput == value )
                        {
                          rtr.MaskField.SyncTrig = 1;
                          // Output a sync trigger
                          rtr.Stretch = 30; // This is a magic number from trial and error. 
                        }

                        // Setup RxBnc1 mux
                        SetupRxBncMux( ml_RxBnc1Sel, m_rtosToTrigOut1 );

                        // Switch Trigger 1 Out selection
                        m_ToronadoTriggerOutRouter.Trig1OutputMux = TriggerOutRouter.TrigOutputMux.RxBncOut;
                        // The output is enabled last, after the BNC latch selects output 0 and the
                        // mux points at RxBncOut.
                        m_ToronadoTriggerOutRouter.EnableTrigger1Out = true;
                    }
                }
                else
                {
                    // Output 0 is put back into pulsed mode before the base class reroutes trigger
                    // 1. This calls the RxTriggerOutSel overload; the base setter itself calls the
                    // empty SharedCardCageTrigger one.
                    ShutdownRxTrigOut(m_rtosToTrigOut1);
                    base.Trigger1Out = value;
                }
            }
        }

        /// <summary>
        /// Same as Trigger1Out but for trigger 2: receiver output 1, ml_RxBnc2Sel, Trig2OutputMux
        /// and m_Trigger2Source.
        /// </summary>
        public override TriggerOutType Trigger2Out
        {
            // If user trys to set Trigger 2 out to something not driven by the receiver
            // trigger output, we first need to return trigger 2 back to its normal state
            set
            {
                if( ( TriggerOutType.Internal == value && TriggerSource.IF_I_Trigger == m_Trigger2Source )
                    || ( TriggerOutType.Sweeping == value )
                    || ( TriggerOutType.Measuring == value )
                    || ( TriggerOutType.SharedCardCageTrigLine == value )
                    || ( TriggerOutType.CpuSlave == value )
                    || ( TriggerOutType.LO_Unlocked == value )
                    || ( TriggerOutType.PLL1locked == value )
                    || ( TriggerOutType.NotApplicable == value )
                    || ( TriggerOutType.SyncTrigOuput == value ) )
                {
                    if( null != m_RxApi                           &&
                        null != m_RxApi.ReceiverApi               &&
                        null != m_ToronadoTriggerOutRouter )
                    {
                        // Disable RxBnc output as trigger out
                        ReceiverTriggerRegister rtr = null;
                        // Index 1 pairs with m_rtosToTrigOut2, so the register written here is the
                        // one ShutdownRxTrigOut later resets for trigger 2.
                        rtr = m_RxApi.ReceiverApi.TriggerOutput[1];
                        rtr.Mask = 0;
                        rtr.Level = false;
                        rtr.Stretch = 0;

                        // Use the trigger out matrix on T2 to drive RxBnc2
                        if( ( TriggerOutType.Internal == value &&
                                TriggerSource.IF_I_Trigger == m_Trigger2Source ) || ( TriggerOutType.Sweeping == value ) ||
                                    ( TriggerOutType.Measuring == value ) )
                        {
                            rtr.MaskField.Run0 = 1;
                            rtr.Level = true;
                        }
                        else if( TriggerOutType.SharedCardCageTrigLine == value )
                        {
                            rtr.MaskField.Trig0 = 1;
                            rtr.Level = true;
                        }
                        else if( TriggerOutType.CpuSlave == value )
                        {
                            rtr.MaskField.Idle0 = 1;
                            rtr.Level = true;
                        }
                        else if( TriggerOutType.PLL1locked == value )
                        {
                            rtr.MaskField.Run1 = 1;
                            rtr.Level = true;
                        }
                        else if( TriggerOutType.NotApplicable == value )
                        {
                            rtr.MaskField.Trig1 = 1;
                            rtr.Level = true;
                        }
                        else if( TriggerOutType.LO_Unlocked == value )
                        {
                            rtr.MaskField.Idle1 = 1;
                            rtr.Level = true;
                        }
                        else if( TriggerOutType.SyncTrigOuput == value )
                        {
                            rtr.MaskField.SyncTrig = 1;
                            // Output a sync trigger
                            rtr.Stretch = 30; // This is a magic number from trial and error. 
                        }

                        // Setup RxBnc2 mux
                        SetupRxBncMux( ml_RxBnc2Sel, m_rtosToTrigOut2 );

                        // Switch Trigger 2 Out selection
                        m_ToronadoTriggerOutRouter.Trig2OutputMux = TriggerOutRouter.TrigOutputMux.RxBncOut;
                        m_ToronadoTriggerOutRouter.EnableTrigger2Out = true;
                    }
                }
                else
                {
                    ShutdownRxTrigOut(m_rtosToTrigOut2);
                    base.Trigger2Out = value;
                }
            }
        }

        // Bind()
        public override void Bind(HardwareManager hwMgr)
        {
            // base.Bind runs first, so m_RxApi and m_ValidHardware are settled before the BNC
            // latches are bound.
            base.Bind(hwMgr);
            ml_RxBnc1Sel.Bind(hwMgr);
            ml_RxBnc2Sel.Bind(hwMgr);
        }

        // SetT2Trig2OutMux()
        public virtual void SetT2Trig2OutMux(RxTriggerOutSel moonTrigOutSelect)
        {
            // Setup RxBnc2 mux
            SetupRxBncMux( ml_RxBnc2Sel, moonTrigOutSelect );

            // Switch mux back to RxBncOut (i.e., Trigger2Out will be overridden by RxBnc trigger out)
            m_ToronadoTriggerOutRouter.Trig2OutputMux = TriggerOutRouter.TrigOutputMux.RxBncOut;
            // Trigger 2 is enabled only after the mux points at RxBncOut. Unlike Trigger2Out, this
            // leaves the receiver registers as they are and lets the caller point BNC2 at any
            // receiver output.
            m_ToronadoTriggerOutRouter.EnableTrigger2Out = true;
        }

        // DisableT2Trig2Out()
        public virtual void DisableT2Trig2Out()
        {
            // Use CPU trigger if no RxBnc trigger out
            m_ToronadoTriggerOutRouter.EnableTrigger2Out = false;
        }

        // ShutdownRxTrigOut()
        protected virtual void ShutdownRxTrigOut(RxTriggerOutSel trigOutSel)
        {
            // This overload is separate from the base hook that takes a SharedCardCageTrigger. It
            // does nothing when the receiver API or its ReceiverApi is missing.
            if (null != m_RxApi && null != m_RxApi.ReceiverApi)
            {
                // If we were using the RxBnc trigger out as the user's trigger out,
                // leave the rxbnc trigger out line in a tri-stated (Pulsed) mode so that
                // the trigger out line is tri-stated on the conclusion of the sweep.
                ReceiverTriggerRegister rtr = null;

                // Maps TrigOut0, TrigOut1 and TrigOut2 to register indices 0, 1 and 2.
                switch (trigOutSel)
                {
                    case RxTriggerOutSel.TrigOut0:
                        rtr = m_RxApi.ReceiverApi.TriggerOutput[0];
                        break;
                    case RxTriggerOutSel.TrigOut1:
                        rtr = m_RxApi.ReceiverApi.TriggerOutput[1];
                        break;
                    case RxTriggerOutSel.TrigOut2:
                        rtr = m_RxApi.ReceiverApi.TriggerOutput[2];
                        break;
                }
                // The mask is cleared first so that Pulse is the only mask bit this method sets,
                // with Level false and Stretch 4096.
                rtr.Mask = 0;
                rtr.Level = false;
                rtr.MaskField.Pulse = 1;
                rtr.Stretch = 4096;
            }
        }

        // SetupRxBncMux()
        protected virtual void SetupRxBncMux(Latch rxBncLatch, RxTriggerOutSel trigOutSel)
        {
            // Writes the latch code for the chosen output: TrigOut0 gives 0x1, TrigOut1 gives 0x2
            // and TrigOut2 gives 0x3. A null latch or any other value writes nothing.
            if( null != rxBncLatch )
            {
                switch (trigOutSel)
                {
                    case RxTriggerOutSel.TrigOut0:
                        {
                            rxBncLatch.Set(0x1);
                            break;
                        }
                    case RxTriggerOutSel.TrigOut1:
                        {
                            rxBncLatch.Set(0x2);
                            break;
                        }
                    case RxTriggerOutSel.TrigOut2:
                        {
                            rxBncLatch.Set(0x3);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Values 0 to 2 match the receiver TriggerOutput indices chosen in ShutdownRxTrigOut.
        /// </summary>
        public enum RxTriggerOutSel
        {
            TrigOut0 = 0x0,      
            TrigOut1 = 0x1,
            TrigOut2 = 0x2
        }


    }  // end of class T2TriggerOutRouter


} // end of namespace HADS
