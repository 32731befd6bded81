/*
 * Drives one board's trigger output hardware by writing latches for two trigger outputs and an
 * optional PXI trigger line, and by asking an optional DifTrigger device to route the PXI line.
 * Each high-level output type is turned into a mux selection and an enable bit by two private
 * maps, and each property setter writes its latch only when the value changes or while m_NeedsInit
 * is set. Bind must run before Init, because Init reads the capabilities container that Bind
 * fetches. Init pushes defaults to every latch and then clears m_NeedsInit. MeasuringStarted and
 * MeasuringStopped raise and lower the CPU-out latches.
 */
using System;

using Agilent.Physics;
using HADS.SigAcq;

namespace HADS
{
    public class ToronadoTriggerOutRouter : TriggerOutRouter
    {
        #region members

        /// <summary>
        /// The nine latches from here to TriggerTwoCpuOut are bound and written without null
        /// checks, so each must be assigned before Bind is called.
        /// </summary>
        public Latch TriggerOneOutMux;
        public Latch TriggerTwoOutMux;
        public Latch TriggerOneOutPolarity;
        public Latch TriggerTwoOutPolarity;
        public Latch TriggerOneOutEnable;
        public Latch TriggerTwoOutEnable;
        public Latch TriggerOutPulseStretch;
        public Latch TriggerOneCpuOut;
        public Latch TriggerTwoCpuOut;
        /// <summary>
        /// The four ml_Pxi latches are optional: Bind, MeasuringStarted and MeasuringStopped check
        /// them for null, and every PXI setter also depends on m_pxiTrigSupported.
        /// </summary>
        public Latch ml_PxiTriggerOutMux;
        public Latch ml_PxiTriggerOutPolarity;
        public Latch ml_PxiTriggerOutEnable;
        public Latch ml_PxiTriggerCpuOut;

        /// <summary>
        /// The m_ fields below cache what was last written to each latch, so a setter can skip a
        /// write when the value is unchanged.
        /// </summary>
        private TriggerOutPolarity m_T1OutPolarity;
        private TriggerOutPolarity m_T2OutPolarity;
        private TriggerOutPolarity m_PxiOutPolarity;
        private TrigOutputMux m_T1OutMux;
        private TrigOutputMux m_T2OutMux;
        private TrigOutputMux m_PxiOutMux;
        private bool m_T1Enable;
        private bool m_T2Enable;
        private bool m_PxiTrigEnable;
        private Int32 m_TOutStretch;
        /// <summary>
        /// It is true from construction until the end of Init, so the first write of each setting
        /// reaches the hardware even when it equals the field's default.
        /// </summary>
        private bool m_NeedsInit; // Used to tell the system to push settings to HW even if no change

        /// <summary>
        /// PXI trigger line selected for output; -1 means no line, which keeps the PXI enable latch
        /// at 0 whatever EnablePxiTriggerOut holds.
        /// </summary>
        private Int32 m_pxiTrigOutIndex;
        /// <summary>
        /// False until Init copies it from the capabilities container, so PXI setters before Init
        /// change nothing.
        /// </summary>
        private bool  m_pxiTrigSupported;

        /// <summary>
        /// Fetched with an as-cast in Bind and may be null; every use is guarded by a null check.
        /// </summary>
        private DifTriggerLite m_DifTrig;
        /// <summary>
        /// Fetched with an as-cast in Bind and read in Init without a null check.
        /// </summary>
        private HWCapabilitiesContainer m_HwCapabilities;
        #endregion members
   

        #region constructors
        //---------------------------------------------------
        public ToronadoTriggerOutRouter() : base()
        {
            // PXI writes stay off until Init reads the hardware capabilities.
            m_NeedsInit = true;
            m_pxiTrigSupported = false;
        }
        #endregion constructors

        #region propertyies

        //---------------------------------------------------
        public override TriggerOutType Trigger1Out
        {
            // Computes the mux and the enable from the type, then writes them in an order chosen
            // by whether the output is enabled at this moment.
            set
            {
                TriggerOutRouter.TrigOutputMux mux;
                bool enable;

                mux = MapTriggerOutTypeToTriggerOutMux(value);
                enable = MapTriggerOutTypeToTriggerOutEnable(value);

                // Reads the enable state from before this call, not the new one.
                if (m_T1Enable)
                {
                    // This is so the outputs deselect before the enables get turned on.
                    this.EnableTrigger1Out = enable;
                    this.Trig1OutputMux = mux;
                }
                else
                {
                    // When the output is currently off, the mux is set first so the output has its
                    // new source before it is turned on.
                    this.Trig1OutputMux = mux;
                    this.EnableTrigger1Out = enable;
                }
            }
        }

        //---------------------------------------------------
        public override TriggerOutType Trigger2Out
        {
            // Same logic as Trigger1Out, applied to the trigger 2 latches and m_T2Enable.
            set
            {
                TriggerOutRouter.TrigOutputMux mux;
                bool enable;

                mux = MapTriggerOutTypeToTriggerOutMux(value);
                enable = MapTriggerOutTypeToTriggerOutEnable(value);

                if (m_T2Enable)
                {
                    // This is so the outputs deselect before the enables get turned on.
                    this.EnableTrigger2Out = enable;
                    this.Trig2OutputMux = mux;
                }
                else
                {
                    this.Trig2OutputMux = mux;
                    this.EnableTrigger2Out = enable;
                }
            }
        }

        //---------------------------------------------------
        public override TriggerOutType PxiTriggerOut
        {
            // Ignored entirely when PXI is not supported; unlike the numbered outputs, the mux is
            // always written before the enable.
            set
            {
                if (m_pxiTrigSupported)
                {
                    TriggerOutRouter.TrigOutputMux mux;
                    bool enable;

                    mux = MapTriggerOutTypeToTriggerOutMux(value);
                    enable = MapTriggerOutTypeToTriggerOutEnable(value);

                    // The enable write below uses the current m_pxiTrigOutIndex, so a later
                    // PxiTriggerOutMux write is needed to route a new line.
                    this.PxiTrigOutputMux = mux;
                    this.EnablePxiTriggerOut = enable;
                }
            }
        }

        //---------------------------------------------------
        public override TriggerOutPolarity Trigger1OutPolarity
        {
            get
            {
                return m_T1OutPolarity;
            }
            set
            {
                // Invert writes 1 to the polarity latch; any other value writes 0.
                if (value != m_T1OutPolarity || m_NeedsInit)
                {
                    m_T1OutPolarity = value;

                    if (m_T1OutPolarity == TriggerOutPolarity.Invert)
                    {
                        TriggerOneOutPolarity.Set(1);
                    }
                    else
                    {
                        TriggerOneOutPolarity.Set(0);
                    }
                }
            }
        }

        //---------------------------------------------------
        public override TriggerOutPolarity Trigger2OutPolarity
        {
            get
            {
                return m_T2OutPolarity;
            }
            set
            {
                if (value != m_T2OutPolarity || m_NeedsInit)
                {
                    m_T2OutPolarity = value;

                    if (m_T2OutPolarity == TriggerOutPolarity.Invert)
                    {
                        TriggerTwoOutPolarity.Set(1);
                    }
                    else
                    {
                        TriggerTwoOutPolarity.Set(0);
                    }
                }
            }
        }

        //---------------------------------------------------
        public override TriggerOutPolarity PxiTriggerOutPolarity
        {
            get
            {
                return m_PxiOutPolarity;
            }
            set
            {
                // The cached polarity is changed only when PXI is supported, so the getter returns
                // whatever was last stored while supported.
                if (m_pxiTrigSupported )
                {
                    if (value != m_PxiOutPolarity || m_NeedsInit)
                    {
                        m_PxiOutPolarity = value;
    
                        if (m_PxiOutPolarity == TriggerOutPolarity.Invert)
                        {
                            ml_PxiTriggerOutPolarity.Set(1);
                        }
                        else
                        {
                            ml_PxiTriggerOutPolarity.Set(0);
                        }
                    }
                }
            }
        }

        //-------------------------------------------------------------------
        // The current setting for the pxi trigger output mux.
        public override Int32 PxiTriggerOutMux
        {
            get
            {
                return m_pxiTrigOutIndex;
            }
            // Stores the PXI line index and recomputes the enable: the latch is 1 and DifTrig
            // selects the line only when PXI output is enabled and the index is not -1. For
            // example, index 3 while enabled writes 1 and calls SetPxiTrigOutSel(3, true); index
            // -1 writes 0 and calls SetPxiTrigOutSel(-1, false).
            set
            {
                if (m_pxiTrigSupported)
                {
                    if (value != m_pxiTrigOutIndex || m_NeedsInit)
                    {
                        // Stored before the latch write, so the branch below and any later enable
                        // change see the new index.
                        m_pxiTrigOutIndex = value;

                        // Put the_right_number in the Toronado
                        if (m_PxiTrigEnable && m_pxiTrigOutIndex != -1) 
                        {
                            ml_PxiTriggerOutEnable.Set(1);
                            // enable DifTrig OutSelPXITrigOut
                            if (m_DifTrig != null)
                                m_DifTrig.SetPxiTrigOutSel(m_pxiTrigOutIndex, true);
                        }
                        else
                        {
                            ml_PxiTriggerOutEnable.Set(0);
                            // disable DifTrig OutSelPXITrigOut
                            if (m_DifTrig != null)
                                m_DifTrig.SetPxiTrigOutSel(m_pxiTrigOutIndex, false);
                        }
                    }
                }
            }
        }
        //---------------------------------------------------
        public bool EnableTrigger1Out
        {
            get
            {
                return m_T1Enable;
            }
            set
            {
                // Writes 1 to the enable latch for true and 0 for false.
                if (value != m_T1Enable || m_NeedsInit)
                {
                    m_T1Enable = value;

                    // Put the_right_number in the Toronado
                    if (m_T1Enable)
                    {
                        TriggerOneOutEnable.Set(1);
                    }
                    else
                    {
                        TriggerOneOutEnable.Set(0);
                    }
                }
            }
        }

        //---------------------------------------------------
        public bool EnableTrigger2Out
        {
            get
            {
                return m_T2Enable;
            }
            set
            {
                if (value != m_T2Enable || m_NeedsInit)
                {
                    m_T2Enable = value;

                    // Put the_right_number in the Toronado
                    if (m_T2Enable)
                    {
                        TriggerTwoOutEnable.Set(1);
                    }
                    else
                    {
                        TriggerTwoOutEnable.Set(0);
                    }
                }
            }
        }

        //---------------------------------------------------
        public bool EnablePxiTriggerOut
        {
            get
            {
                return m_PxiTrigEnable;
            }
            set
            {
                // Shares the rule used by PxiTriggerOutMux: the latch reaches 1 only when enabled
                // and the stored index is not -1.
                if (m_pxiTrigSupported)
                {
                    if (value != m_PxiTrigEnable || m_NeedsInit)
                    {
                        m_PxiTrigEnable = value;

                        // Put the_right_number in the Toronado
                        if (m_PxiTrigEnable && m_pxiTrigOutIndex != -1)
                        {
                            // The DifTrig call gets the currently stored index, which may be the
                            // previous line if the index is about to change.
                            ml_PxiTriggerOutEnable.Set(1);
                            // enable DifTrig OutSelPXITrigOut
                            if (m_DifTrig != null)
                                m_DifTrig.SetPxiTrigOutSel(m_pxiTrigOutIndex, true);
                        }
                        else
                        {
                            ml_PxiTriggerOutEnable.Set(0);
                            // disable DifTrig OutSelPXITrigOut
                            if (m_DifTrig != null)
                                m_DifTrig.SetPxiTrigOutSel(m_pxiTrigOutIndex, false);
                        }
                    }
                }
            }
        }


        //---------------------------------------------------
        public TrigOutputMux Trig1OutputMux
        {
            get
            {
                return m_T1OutMux;
            }
            set
            {
                if (value != m_T1OutMux || m_NeedsInit)
                {
                    m_T1OutMux = value;
                    // The enum is written as its integer value; CpuOut, for example, writes 18.
                    TriggerOneOutMux.Set( (Int32) value);
                }
            }
        }

        //---------------------------------------------------
        public TrigOutputMux Trig2OutputMux
        {
            get
            {
                return m_T2OutMux;
            }
            set
            {
                if (value != m_T2OutMux || m_NeedsInit)
                {
                    m_T2OutMux = value;
                    TriggerTwoOutMux.Set((Int32)value);
                }
            }
        }

        //---------------------------------------------------
        public TrigOutputMux PxiTrigOutputMux
        {
            get
            {
                return m_PxiOutMux;
            }
            set
            {
                // Both the support flag and the change test must hold before the latch is written.
                if ((m_pxiTrigSupported) && (value != m_PxiOutMux || m_NeedsInit))
                {
                    m_PxiOutMux = value;
                    ml_PxiTriggerOutMux.Set((Int32)value);
                }
            }
        }

        //---------------------------------------------------
        public Int32 TriggerOutPeriodStretch
        {
            get
            {
                return m_TOutStretch;
            }
            set
            {
                if (value != m_TOutStretch || m_NeedsInit)
                {
                    m_TOutStretch = value;
                    // The value is passed to the latch unchanged, with no range check here.
                    TriggerOutPulseStretch.Set(value);
                }
            }
        }

        #endregion propertyies
        
        #region methods   

        //-------------------------------------------------------------------
        public override void Bind(HardwareManager hwMgr)
        {
            // Each latch is bound to the hardware manager before any setter can write it.
            TriggerOneOutMux.Bind(hwMgr);
            TriggerTwoOutMux.Bind(hwMgr);
            TriggerOneOutPolarity.Bind(hwMgr);
            TriggerTwoOutPolarity.Bind(hwMgr);
            TriggerOneOutEnable.Bind(hwMgr);
            TriggerTwoOutEnable.Bind(hwMgr);
            TriggerOutPulseStretch.Bind(hwMgr);
            TriggerOneCpuOut.Bind(hwMgr);
            TriggerTwoCpuOut.Bind(hwMgr);

            // Both lookups use an as-cast, so a missing or differently typed device gives null.
            m_HwCapabilities = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            m_DifTrig = hwMgr.GetHardware("DifTrigger") as DifTriggerLite;

            // Optional PXI latches are bound only if they were assigned.
            if (ml_PxiTriggerOutMux != null)
            {
                ml_PxiTriggerOutMux.Bind(hwMgr);
            }
            if (ml_PxiTriggerOutPolarity != null)
            {
                ml_PxiTriggerOutPolarity.Bind(hwMgr);
            }
            if (ml_PxiTriggerOutEnable != null)
            {
                ml_PxiTriggerOutEnable.Bind(hwMgr);
            }
            if (ml_PxiTriggerCpuOut != null)
            {
                ml_PxiTriggerCpuOut.Bind(hwMgr);
            }
        }
        //-------------------------------------------------------------------
        public override void Init()
        {
            // Set to default values
            Trigger1Out = TriggerOutType.TriggerOutHardwareReset;
            Trigger2Out = TriggerOutType.TriggerOutHardwareReset;
            // These run before m_pxiTrigSupported is read, while m_NeedsInit still forces every
            // write through.
            Trigger1OutPolarity = TriggerOutPolarity.Normal;
            Trigger2OutPolarity = TriggerOutPolarity.Normal;
            TriggerOutPeriodStretch = 0;
            // Must follow Bind, since m_HwCapabilities is set there and is not checked for null;
            // PXI defaults are written only when the hardware reports support.
            m_pxiTrigSupported = m_HwCapabilities.PxiTriggerSuppported;
            if (m_pxiTrigSupported)
            {
                PxiTriggerOut = TriggerOutType.TriggerOutHardwareReset;
                PxiTriggerOutPolarity = TriggerOutPolarity.Normal;
            }

            // Cleared last, so every default above was written even if it matched the cached
            // value; after this, setters write only on change.
            m_NeedsInit = false;
        }

        //-------------------------------------------------------------------
        public override void MeasuringStarted()
        {
            // Drives each present CPU-out latch to 1; the PXI one also requires PXI support.
            if (TriggerOneCpuOut != null)
            {
                TriggerOneCpuOut.Set(1);
            }
            if (TriggerTwoCpuOut != null)
            {
                TriggerTwoCpuOut.Set(1);
            }
            if (ml_PxiTriggerCpuOut != null && m_pxiTrigSupported)
            {
                ml_PxiTriggerCpuOut.Set(1);
            }
        }

        //-------------------------------------------------------------------
        public override void MeasuringStopped()
        {
            // Returns the same latches to 0, mirroring MeasuringStarted.
            if (TriggerOneCpuOut != null)
            {
                TriggerOneCpuOut.Set(0);
            }
            if (TriggerTwoCpuOut != null)
            {
                TriggerTwoCpuOut.Set(0);
            }
            if (ml_PxiTriggerCpuOut != null && m_pxiTrigSupported)
            {
                ml_PxiTriggerCpuOut.Set(0);
            }
        }

        //-------------------------------------------------------------------
        // Translates the enumeration for trigger out type -a common HWControl
        // type  into the enumeration defined internal to the TriggerOutRouter
        // I think that this implementation is called "leaky" abstraction 
        // because all of the knowledge of the different types of trigger outputs
        // is passed into this class.  A non-leaky abstraction would have all of
        // the trigger output types encapsulated in their own classes which would
        // not pass the details "upward" to Trigger1/2Out or PxiTrigOut.
        private TrigOutputMux MapTriggerOutTypeToTriggerOutMux (TriggerOutType arg)
        {
            // The initial value is always overwritten by the switch. Any type not listed, such as
            // TriggerOutHardwareReset, selects SweepTrigInput.
            TrigOutputMux mux = TrigOutputMux.SweepArm;
            // LoonArm and InternalSweep share one selection; SweepIn, for instance, maps to
            // GateTrigInput (9).
            switch (arg)
            {
                case (TriggerOutType.LoonArm):
                case (TriggerOutType.InternalSweep):
                {
                    mux = TrigOutputMux.IntSwp;
                    break;
                }
                case (TriggerOutType.CpuOut):
                {
                    mux = TrigOutputMux.CpuOut;
                    break;
                }
                case (TriggerOutType.SweepIn):
                {
                    mux = TrigOutputMux.GateTrigInput;
                    break;
                }
                case (TriggerOutType.FreqCounter):
                {
                    mux = TrigOutputMux.Gate;
                    break;
                }
                case (TriggerOutType.MeasParam1):
                {
                    mux = TrigOutputMux.BucketLSB;
                    break;
                }
                case (TriggerOutType.ComplexPair):
                {
                    mux = TrigOutputMux.MagnitudeTrig;
                    break;
                }
                case (TriggerOutType.TwistRec):
                {
                    mux = TrigOutputMux.CountSweep;
                    break;
                }
                case (TriggerOutType.SweepArm):
                {
                    mux = TrigOutputMux.SweepArm;
                    break;
                }

                default:
                {
                    mux = TrigOutputMux.SweepTrigInput;
                    break;
                }
            }
            return mux;
        }

        //-------------------------------------------------------------------
        // Maps trigger out enums to trigger out enables.
        // Returns true if output is enabled, else returns false.
        //
        // This is kind of a "leaky" abstraction because we're managing
        // the trigger specifics here instead of hiding them in their 
        // own classes.
        private bool MapTriggerOutTypeToTriggerOutEnable(TriggerOutType arg)
        {
            bool enabled;
            // Every type that has its own case in the mux map is enabled here; anything else, such
            // as TriggerOutHardwareReset, disables the output, so hardware reset gives
            // SweepTrigInput with the output off.
            switch (arg)
            {
                case (TriggerOutType.SweepIn):
                case (TriggerOutType.FreqCounter):
                case (TriggerOutType.CpuOut):
                case (TriggerOutType.ComplexPair):
                case (TriggerOutType.LoonArm):
                case (TriggerOutType.InternalSweep):
                case (TriggerOutType.MeasParam1):
                case (TriggerOutType.SweepArm):
                case (TriggerOutType.TwistRec):
                {
                    enabled = true;
                    break;
                }
                default:
                {
                    enabled = false;
                    break;
                }
            }
            return enabled;
        }
        #endregion methods
    }
}
