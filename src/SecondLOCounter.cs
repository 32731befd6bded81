/*
 * Translates the frequency reference's public counter settings (gate length, counter clock source,
 * gate clock source) to and from raw codes held in hardware latches, and reads the general-purpose
 * counter. Each getter reads a latch value and maps it through a class-private code enum. Each
 * setter maps the value back and writes the latch. SecondLOCounterP2 keeps this shape but uses its
 * own code tables and writes without first comparing with the current setting. SecondLOCounterPerf
 * fixes the clock sources at Default, drives gate length through a 0–3 code that also enables the
 * 2400 MHz counter, and adds status, enable and clear latches for that counter and its VCO. Bind
 * attaches the latches each variant uses to a HardwareManager.
 */
using System;

namespace HADS
{
    public class SecondLOCounter : LogicalMeasHW
    {
        /// <summary>
        /// Raw register latches behind the properties below. Bind attaches all four to the hardware
        /// manager, and every getter and setter in this class goes through them.
        /// </summary>
        public Latch RefGeneralCounterGateLength;
        public Latch RefGeneralCounterGateClockSource;
        public Latch RefGeneralCounterClockSource;
        public Latch RefGeneralPurposeCounter;

        public SecondLOCounter()
        {
        }

        /// <summary>
        /// Gate length is stored in the latch as the enum's integer value with no translation
        /// table, unlike the two clock-source properties.
        /// </summary>
        public virtual GenovaFrequencyReference.CounterGateLength 
            RefGeneralPurposeCounterGateLength
        {
            get
            {
                return (GenovaFrequencyReference.CounterGateLength) (int)
                    RefGeneralCounterGateLength.Value;
            }
            set
            {
                // Reads the latch back through the getter and writes only when the requested value
                // differs, so setting the current value produces no latch write.
                if (RefGeneralPurposeCounterGateLength != value) 
                {
                    // The value is narrowed to a byte before writing, so only the low eight bits
                    // of the enum value reach the latch.
                    RefGeneralCounterGateLength.Set((byte)value);
                }
            }
        }

        public virtual GenovaFrequencyReference.CounterClockSource RefGeneralPurposeCounterClockSource
        {
            get
            {
                GenovaFrequencyReference.CounterClockSource counterClockSource = 
                    GenovaFrequencyReference.CounterClockSource.Default;

                // The latch holds a hardware code, not the public enum value. For example, a raw
                // 17 maps to ExternalReference and a raw 256 maps to PhaseDet4800MHzOutput. A code
                // that matches no case leaves the result at Default.
                switch ((CounterClockSourceControl) (int)RefGeneralCounterClockSource.Value)
                {
                    case CounterClockSourceControl.Default:
                        counterClockSource = GenovaFrequencyReference.CounterClockSource.Default;
                        break;
                    case CounterClockSourceControl.ExternalReference:
                        counterClockSource = GenovaFrequencyReference.CounterClockSource.ExternalReference;
                        break;
                    case CounterClockSourceControl.Internal10MHzTimebase:
                        counterClockSource = GenovaFrequencyReference.CounterClockSource.Internal10MHzTimebase;
                        break;
                    case CounterClockSourceControl.PhaseDet4800MHzOutput:
                        counterClockSource = GenovaFrequencyReference.CounterClockSource.PhaseDet4800MHzOutput;
                        break;
                    case CounterClockSourceControl.System100MHzReferenceClock:
                        counterClockSource = GenovaFrequencyReference.CounterClockSource.System100MHzRefClock;
                        break;
                }

                return counterClockSource;
            }
            set
            {
                // The comparison reads the latch through the getter, so a redundant set costs one
                // read and no write.
                if (RefGeneralPurposeCounterClockSource != value)
                {
                    switch (value)
                    {
                        case GenovaFrequencyReference.CounterClockSource.Default:
                            RefGeneralCounterClockSource.Set((uint) 
                                CounterClockSourceControl.Default);
                            break;
                        case GenovaFrequencyReference.CounterClockSource.ExternalReference:
                            RefGeneralCounterClockSource.Set((uint)
                                CounterClockSourceControl.ExternalReference);
                            break;
                        case GenovaFrequencyReference.CounterClockSource.Internal10MHzTimebase:
                            RefGeneralCounterClockSource.Set((uint)
                                CounterClockSourceControl.Internal10MHzTimebase);
                            break;
                        case GenovaFrequencyReference.CounterClockSource.PhaseDet4800MHzOutput:
                            RefGeneralCounterClockSource.Set((uint)
                                CounterClockSourceControl.PhaseDet4800MHzOutput);
                            break;
                        case GenovaFrequencyReference.CounterClockSource.System100MHzRefClock:
                            RefGeneralCounterClockSource.Set((uint)
                                CounterClockSourceControl.System100MHzReferenceClock);
                            break;
                        // A public value with no hardware code is silently ignored, and the latch
                        // keeps its previous code.
                        default:
                            break;
                    }
                }
            }
        }

        public virtual GenovaFrequencyReference.CounterGateClockSource RefGeneralPurposeCounterGateClockSource
        {
            get
            {
                GenovaFrequencyReference.CounterGateClockSource counterGateClockSource =
                    GenovaFrequencyReference.CounterGateClockSource.Default;

                // Same scheme as the counter clock source, with one extra code: raw 257 maps to
                // ExternalPPSReference. Unknown codes fall back to Default.
                switch ((GateClockSourceControl) (int)RefGeneralCounterGateClockSource.Value)
                {
                    case GateClockSourceControl.Default:
                        counterGateClockSource = GenovaFrequencyReference.CounterGateClockSource.Default;
                        break;
                    case GateClockSourceControl.ExternalPPSReference:
                        counterGateClockSource = GenovaFrequencyReference.CounterGateClockSource.ExternalPPSReference;
                        break;
                    case GateClockSourceControl.ExternalRFReference:
                        counterGateClockSource = GenovaFrequencyReference.CounterGateClockSource.ExternalRFReference;
                        break;
                    case GateClockSourceControl.Internal10MHzTimebase:
                        counterGateClockSource = GenovaFrequencyReference.CounterGateClockSource.Internal10MHzTimebase;
                        break;
                    case GateClockSourceControl.PhaseDet4800MHzOutput:
                        counterGateClockSource = GenovaFrequencyReference.CounterGateClockSource.PhaseDet4800MHzOutput;
                        break;
                    case GateClockSourceControl.System100MHzRefClock:
                        counterGateClockSource = GenovaFrequencyReference.CounterGateClockSource.System100MHzRefClock;
                        break;
                }

                return counterGateClockSource;
            }
            set
            {
                // Writes only on change, as in the other base-class setters.
                if (RefGeneralPurposeCounterGateClockSource != value)
                {
                    switch (value)
                    {
                        case GenovaFrequencyReference.CounterGateClockSource.Default:
                            RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.Default);
                            break;
                        case GenovaFrequencyReference.CounterGateClockSource.ExternalPPSReference:
                            RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.ExternalPPSReference);
                            break;
                        case GenovaFrequencyReference.CounterGateClockSource.ExternalRFReference:
                            RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.ExternalRFReference);
                            break;
                        case GenovaFrequencyReference.CounterGateClockSource.Internal10MHzTimebase:
                            RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.Internal10MHzTimebase);
                            break;
                        case GenovaFrequencyReference.CounterGateClockSource.PhaseDet4800MHzOutput:
                            RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.PhaseDet4800MHzOutput);
                            break;
                        case GenovaFrequencyReference.CounterGateClockSource.System100MHzRefClock:
                            RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.System100MHzRefClock);
                            break;
                        // Unmapped values leave the gate clock source latch untouched.
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the counter latch into a uint and widens it to double. The value is a raw count,
        /// with no gate-length scaling applied here.
        /// </summary>
        public virtual double RefCounterValue
        {
            get
            {
                uint refCount = 0;
                RefGeneralPurposeCounter.Get(ref refCount);
                return refCount;
            }
        }

        /// <summary>
        /// Binds each of the four latches the properties use. Derived classes that override Bind
        /// decide for themselves which latches get attached.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            RefGeneralCounterGateLength.Bind(hwMgr);
            RefGeneralCounterGateClockSource.Bind(hwMgr);
            RefGeneralCounterClockSource.Bind(hwMgr);
            RefGeneralPurposeCounter.Bind(hwMgr);
        }

        /// <summary>
        /// Init only clears the inherited m_sync flag. It writes nothing to the latches.
        /// </summary>
        public override void Init()
        {
            m_sync = false;
        }

        /// <summary>
        /// Base scaling is a plain factor of 1000; for example, a counter reading of 2.4 yields
        /// 2400. SecondLOCounterPerf replaces this with a formula that depends on gate length.
        /// </summary>
        public virtual double SecondLOTuningCurveTrueFrequency(double freq)
        {
            return freq * 1000;
        }

        /// <summary>
        /// Fixed step of 5 here; the Perf variant returns 2.
        /// </summary>
        public virtual int SecondLOTuningCurveVoltStep()
        {
            return 5;
        }

        /// <summary>
        /// The base variant reports the 2400 MHz counter as ready and the VCO as usable without
        /// reading hardware. The two enable setters below do nothing here; SecondLOCounterPerf
        /// overrides all four with latch access.
        /// </summary>
        public virtual bool Is2400MHzCounterReady()
        {
            return true;
        }

        public virtual bool Is2400MHzVCOUsable()
        {
            return true;
        }

        public virtual void Set2400MHzVCOUsableEnable(bool val)
        {
        }

        public virtual void Set2400MHzCounterReadyEnable(bool val)
        {
        }

        /// <summary>
        /// Hardware codes for the counter clock source in this variant. The nested enum is private,
        /// so derived classes declaring their own enum of the same name use their own codes in
        /// their overridden accessors.
        /// </summary>
        private enum CounterClockSourceControl
        {
            Default = 0,
            System100MHzReferenceClock = 1,
            Internal10MHzTimebase = 16,
            ExternalReference = 17,
            PhaseDet4800MHzOutput = 256,
        }

        /// <summary>
        /// Gate clock source codes for this variant. They match the counter codes except for the
        /// extra ExternalPPSReference code.
        /// </summary>
        private enum GateClockSourceControl
        {
            Default = 0,
            System100MHzRefClock = 1,
            Internal10MHzTimebase = 16,
            ExternalRFReference = 17,
            PhaseDet4800MHzOutput = 256,
            ExternalPPSReference = 257
        }
    }

    /// <summary>
    /// Same three settings as the base class, but with different hardware codes and with setters
    /// that write every time.
    /// </summary>
    public class SecondLOCounterP2 : SecondLOCounter
    {
        public SecondLOCounterP2()
            : base()
        {
        }

        /// <summary>
        /// Same direct cast as the base getter. The setter writes the value as a uint on every
        /// call, with no change check and no byte narrowing.
        /// </summary>
        public override GenovaFrequencyReference.CounterGateLength RefGeneralPurposeCounterGateLength
        {
            get
            {
                return (GenovaFrequencyReference.CounterGateLength)(int)
                    RefGeneralCounterGateLength.Value;
            }
            set
            {
                RefGeneralCounterGateLength.Set((uint)value);
            }
        }

        public override GenovaFrequencyReference.CounterClockSource RefGeneralPurposeCounterClockSource
        {
            get
            {
                GenovaFrequencyReference.CounterClockSource counterClockSource =
                    GenovaFrequencyReference.CounterClockSource.Default;

                // Resolves against this class's own CounterClockSourceControl, so the codes are 0
                // and 4–7. For example, raw 5 maps to Internal10MHzTimebase, where the base class
                // expects 16. Unknown codes give Default.
                switch ((CounterClockSourceControl) (int)RefGeneralCounterClockSource.Value)
                {
                    case CounterClockSourceControl.Default:
                        counterClockSource = GenovaFrequencyReference.CounterClockSource.Default;
                        break;
                    case CounterClockSourceControl.ExternalReference:
                        counterClockSource = GenovaFrequencyReference.CounterClockSource.ExternalReference;
                        break;
                    case CounterClockSourceControl.Internal10MHzTimebase:
                        counterClockSource = GenovaFrequencyReference.CounterClockSource.Internal10MHzTimebase;
                        break;
                    case CounterClockSourceControl.PhaseDet4800MHzOutput:
                        counterClockSource = GenovaFrequencyReference.CounterClockSource.PhaseDet4800MHzOutput;
                        break;
                    case CounterClockSourceControl.System100MHzReferenceClock:
                        counterClockSource = GenovaFrequencyReference.CounterClockSource.System100MHzRefClock;
                        break;
                }

                return counterClockSource;
            }
            set
            {
                // Writes unconditionally, so setting the current value still produces a latch
                // write.
                switch (value)
                {
                    case GenovaFrequencyReference.CounterClockSource.Default:
                        RefGeneralCounterClockSource.Set((uint)CounterClockSourceControl.Default);
                        break;
                    case GenovaFrequencyReference.CounterClockSource.ExternalReference:
                        RefGeneralCounterClockSource.Set((uint)CounterClockSourceControl.ExternalReference);
                        break;
                    case GenovaFrequencyReference.CounterClockSource.Internal10MHzTimebase:
                        RefGeneralCounterClockSource.Set((uint)CounterClockSourceControl.Internal10MHzTimebase);
                        break;
                    case GenovaFrequencyReference.CounterClockSource.PhaseDet4800MHzOutput:
                        RefGeneralCounterClockSource.Set((uint)CounterClockSourceControl.PhaseDet4800MHzOutput);
                        break;
                    case GenovaFrequencyReference.CounterClockSource.System100MHzRefClock:
                        RefGeneralCounterClockSource.Set((uint)CounterClockSourceControl.System100MHzReferenceClock);
                        break;
                    default:
                        break;
                }
            }
        }

        public override GenovaFrequencyReference.CounterGateClockSource RefGeneralPurposeCounterGateClockSource
        {
            get
            {
                GenovaFrequencyReference.CounterGateClockSource counterGateClockSource =
                    GenovaFrequencyReference.CounterGateClockSource.Default;

                // P2 gate codes: 1 is ExternalPPSReference and 4–7 are the internal and RF
                // sources. Any other raw value reads as Default.
                switch ((GateClockSourceControl) (int) RefGeneralCounterGateClockSource.Value)
                {
                    case GateClockSourceControl.Default:
                        counterGateClockSource = GenovaFrequencyReference.CounterGateClockSource.Default;
                        break;
                    case GateClockSourceControl.ExternalPPSReference:
                        counterGateClockSource = GenovaFrequencyReference.CounterGateClockSource.ExternalPPSReference;
                        break;
                    case GateClockSourceControl.ExternalRFReference:
                        counterGateClockSource = GenovaFrequencyReference.CounterGateClockSource.ExternalRFReference;
                        break;
                    case GateClockSourceControl.Internal10MHzTimebase:
                        counterGateClockSource = GenovaFrequencyReference.CounterGateClockSource.Internal10MHzTimebase;
                        break;
                    case GateClockSourceControl.PhaseDet4800MHzOutput:
                        counterGateClockSource = GenovaFrequencyReference.CounterGateClockSource.PhaseDet4800MHzOutput;
                        break;
                    case GateClockSourceControl.System100MHzRefClock:
                        counterGateClockSource = GenovaFrequencyReference.CounterGateClockSource.System100MHzRefClock;
                        break;
                }

                return counterGateClockSource;
            }
            set
            {
                // Like the base class, this writes to the gate clock source latch.
                switch (value)
                {
                    case GenovaFrequencyReference.CounterGateClockSource.Default:
                        RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.Default);
                        break;
                    case GenovaFrequencyReference.CounterGateClockSource.ExternalPPSReference:
                        RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.ExternalPPSReference);
                        break;
                    case GenovaFrequencyReference.CounterGateClockSource.ExternalRFReference:
                        RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.ExternalRFReference);
                        break;
                    case GenovaFrequencyReference.CounterGateClockSource.Internal10MHzTimebase:
                        RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.Internal10MHzTimebase);
                        break;
                    case GenovaFrequencyReference.CounterGateClockSource.PhaseDet4800MHzOutput:
                        RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.PhaseDet4800MHzOutput);
                        break;
                    case GenovaFrequencyReference.CounterGateClockSource.System100MHzRefClock:
                        RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.System100MHzRefClock);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Delegates to the base, so the same four latches are bound.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
        }

        public override void Init()
        {
            m_sync = false;
        }

        /// <summary>
        /// P2 counter clock codes, used only by this class's overrides.
        /// </summary>
        private enum CounterClockSourceControl
        {
            Default = 0,
            System100MHzReferenceClock = 4,
            Internal10MHzTimebase = 5,
            ExternalReference = 6,
            PhaseDet4800MHzOutput = 7
        }

        /// <summary>
        /// P2 gate clock codes. ExternalPPSReference is 1 here, where the base class uses 257.
        /// </summary>
        private enum GateClockSourceControl
        {
            Default = 0,
            ExternalPPSReference = 1,
            System100MHzRefClock = 4,
            Internal10MHzTimebase = 5,
            ExternalRFReference = 6,
            PhaseDet4800MHzOutput = 7
        }
    }

    /// <summary>
    /// Counter for the variant with a 2400 MHz counter and VCO status. The clock sources are fixed,
    /// gate length uses a 0–3 code, and the extra latches expose ready, usable, enable and clear
    /// bits.
    /// </summary>
    public class SecondLOCounterPerf : SecondLOCounter
    {
        /// <summary>
        /// Status, enable and clear latches for the 2400 MHz counter and VCO. The Is2400MHz*
        /// methods read the done and not-usable latches, and the Set2400MHz* methods write the
        /// enable and clear latches.
        /// </summary>
        public Latch REFDB_Is2400VCOUsbleLatch;
        public Latch REFDB_Is2400VCONotUsableLatch;
        public Latch REFDB_Is2400CounterReadyLatch;
        public Latch REFDB_Is2400CounterDoneLatch;
        public Latch REFDB_2400MCounterEnable;
        public Latch REFDB_Is2400VCOUsbleEnableLatch;
        public Latch REFDB_Is2400CounterReadyEnableLatch;
        public Latch REFDB_Is2400VCOUsbleClearLatch;
        public Latch REFDB_Is2400CounterReadyClearLatch;
        protected SecondLOCounterGateLength m_SecondLOCounterGateLength;
        protected bool m_RefCounterEnable;

        public SecondLOCounterPerf()
            : base()
        {
        }

        public override GenovaFrequencyReference.CounterGateLength RefGeneralPurposeCounterGateLength
        {
            get
            {
                // Maps the 0–3 latch code to the public gate length. Code 0 (Div10000) and any
                // other unmatched code fall through to Div100000000. For example, raw 2 reads as
                // Div1000000.
                switch (RefSecondLOCounterGateLength)
                {
                    case SecondLOCounterGateLength.Div100000:
                        return GenovaFrequencyReference.CounterGateLength.Div100000;
                    case SecondLOCounterGateLength.Div1000000:
                        return GenovaFrequencyReference.CounterGateLength.Div1000000;
                    case SecondLOCounterGateLength.Div10000000:
                        return GenovaFrequencyReference.CounterGateLength.Div10000000;
                }

                return GenovaFrequencyReference.CounterGateLength.Div100000000;
            }
            set
            {
                // Only three public lengths have a code here. Any other value is ignored and
                // leaves both the latch and the counter enable as they were.
                switch (value)
                {
                    case GenovaFrequencyReference.CounterGateLength.Div100000:
                        RefSecondLOCounterGateLength = SecondLOCounterGateLength.Div100000;
                        break;
                    case GenovaFrequencyReference.CounterGateLength.Div1000000:
                        RefSecondLOCounterGateLength = SecondLOCounterGateLength.Div1000000;
                        break;
                    case GenovaFrequencyReference.CounterGateLength.Div10000000:
                        RefSecondLOCounterGateLength = SecondLOCounterGateLength.Div10000000;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Raw gate-length code, which is also the exponent used by
        /// SecondLOTuningCurveTrueFrequency.
        /// </summary>
        public SecondLOCounterGateLength RefSecondLOCounterGateLength
        {
            get
            {
                return (SecondLOCounterGateLength) (int)
                    RefGeneralCounterGateLength.Value;
            }
            set
            {
                // Every write of a gate length also turns the 2400 MHz counter enable on. Callers
                // cannot change the gate length while keeping the counter disabled.
                RefGeneralCounterGateLength.Set((uint)value);
                RF2400MCounterEnable = true;
            }
        }

        /// <summary>
        /// This variant has no selectable counter clock source. The getter always reports Default
        /// and the setter discards its value, so RefGeneralCounterClockSource is never touched;
        /// Bind here does not bind it.
        /// </summary>
        public override GenovaFrequencyReference.CounterClockSource RefGeneralPurposeCounterClockSource
        {
            get
            {
                return GenovaFrequencyReference.CounterClockSource.Default;
            }
            set
            {
            }
        }

        /// <summary>
        /// Likewise fixed at Default, so RefGeneralCounterGateClockSource is neither read, written
        /// nor bound in this variant.
        /// </summary>
        public override GenovaFrequencyReference.CounterGateClockSource RefGeneralPurposeCounterGateClockSource
        {
            get
            {
                return GenovaFrequencyReference.CounterGateClockSource.Default;
            }
            set
            {
            }
        }

        public bool RF2400MCounterEnable
        {
            // Reads the enable latch as a byte; any nonzero value counts as enabled.
            get
            {
                byte bTemp = 0;
                REFDB_2400MCounterEnable.Get(ref bTemp);
                if (bTemp != 0x00)
                    return true;

                return false;
            }
            set
            {
                // Compares the latch value with 1 or 0 and writes only on a mismatch, so repeated
                // enables from the gate-length setter do not rewrite the latch.
                if (REFDB_2400MCounterEnable.Value != (uint) (value ? 1 : 0))
                {
                    REFDB_2400MCounterEnable.Set(value ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// Replaces the base binding entirely. It binds the counter, the gate length latch and
        /// every 2400 MHz latch, but not the two clock-source latches, which this variant's
        /// overrides never use.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            RefGeneralPurposeCounter.Bind(hwMgr);
            REFDB_2400MCounterEnable.Bind(hwMgr);
            REFDB_Is2400VCOUsbleLatch.Bind(hwMgr);
            REFDB_Is2400VCONotUsableLatch.Bind(hwMgr);
            REFDB_Is2400CounterReadyLatch.Bind(hwMgr);
            REFDB_Is2400CounterDoneLatch.Bind(hwMgr);
            RefGeneralCounterGateLength.Bind(hwMgr);
            REFDB_Is2400VCOUsbleEnableLatch.Bind(hwMgr);
            REFDB_Is2400CounterReadyEnableLatch.Bind(hwMgr);
            REFDB_Is2400VCOUsbleClearLatch.Bind(hwMgr);
            REFDB_Is2400CounterReadyClearLatch.Bind(hwMgr);
        }

        public override void Init()
        {
            m_sync = false;
        }

        public override double SecondLOTuningCurveTrueFrequency(double freq)
        {
            // The scale is 1000 / 10^code, and the result is multiplied by 60. For example, code 2
            // (Div1000000) gives 1000/100 = 10, so freq × 600. Code 0 gives freq × 60000, and code
            // 3 gives freq × 60.
            double gateLengthScale = 1000 / Math.Pow(10, (double) RefSecondLOCounterGateLength);
            return freq * gateLengthScale * 60;
        }

        public override int SecondLOTuningCurveVoltStep()
        {
            return 2;
        }

        /// <summary>
        /// Any nonzero value in the done latch means ready. Only 0 reports not ready.
        /// </summary>
        public override bool Is2400MHzCounterReady()
        {
            uint count = 0;
            REFDB_Is2400CounterDoneLatch.Get(ref count);
            if (count == 0)
                return false;
            
            return true;
        }

        public override bool Is2400MHzVCOUsable()
        {
            uint count = 0;
            // Only a raw value of exactly 1 reports the VCO as unusable. Zero or any other value
            // reports it usable.
            REFDB_Is2400VCONotUsableLatch.Get(ref count);
            if (count == 1)
                return false;

            return true;
        }

        /// <summary>
        /// The enable and clear setters each write 1 for true and 0 for false to their own latch,
        /// on every call with no change check.
        /// </summary>
        public override void Set2400MHzVCOUsableEnable(bool val)
        {
            REFDB_Is2400VCOUsbleEnableLatch.Set(val == true ? 1 : 0);
        }

        public override void Set2400MHzCounterReadyEnable(bool val)
        {
            REFDB_Is2400CounterReadyEnableLatch.Set(val == true ? 1 : 0);
        }

        public virtual void Set2400MHzVCOUsbleClear(bool val)
        {
            REFDB_Is2400VCOUsbleClearLatch.Set(val == true ? 1 : 0);
        }

        public virtual void Set2400MHzCounterReadyClear(bool val)
        {
            REFDB_Is2400CounterReadyClearLatch.Set(val == true ? 1 : 0);
        }

        private enum CounterClockSourceControl
        {
            Default = 0,
            System100MHzRefClock = 4,
            Internal10MHzTimebase = 5,
            ExternalReference = 6,
            PhaseDet4800MHzOutput = 7
        }

        private enum GateClockSourceControl
        {
            Default = 0,
            ExternalPPSReference = 1,
            System100MHzRefClock = 4,
            Internal10MHzTimebase = 5,
            ExternalRFReference = 6
        }

        /// <summary>
        /// Code n stands for division by 10^(n+4). The true-frequency formula relies on these
        /// values being consecutive from 0.
        /// </summary>
        public enum SecondLOCounterGateLength
        {
            Div10000 = 0x00,
            Div100000 = 0x01,
            Div1000000 = 0x02,
            Div10000000 = 0x03
        }
    }

    /// <summary>
    /// Adds nothing to SecondLOCounterPerf, so all counter, gate length and 2400 MHz behaviour is
    /// inherited unchanged.
    /// </summary>
    public class SecondLOCounterPlus : SecondLOCounterPerf
    {
        public SecondLOCounterPlus()
            : base()
        {
        }
    }
}
