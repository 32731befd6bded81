/*
 * Represents fractional-N values, a frequency divided by the synthesizer reference, and packs them
 * into 64-bit register words for LO sweeps. NFInfo defines the shared interface. NFFreqInfo stores
 * a frequency and derives NF from it, while NFDeltaInfo stores NF directly. NFExtIncInfo and
 * NFCompInfo add Decimal copies and pack words scaled by 2^80 into a 9-bit upper increment field
 * and a 55-bit lower compensation field. FracNSweepInfo groups the start, stop, increment,
 * pre-start, post-stop, step and gate-backup-step values, and each subclass picks which kind backs
 * each slot. NFflt64 is the signed fixed-point form with a 2^-48 LSB used for the plainer words.
 */
using Agilent.Physics;
using System;
using System.Diagnostics;

namespace HADS
{
    public abstract class NFInfo
    {
        /// <summary>
        /// Scale factors for the extended words: 2^80 turns NF into counts, and 2^9 splits off the
        /// nine increment bits.
        /// </summary>
        public readonly static decimal TwoRaisedTo80D = decimal.Parse("1208925819614629174706176");
        public readonly static decimal TwoRaisedTo9D = decimal.Parse("512");

        // Valid Int Values for everything but NF
        public const ulong NegativeSign = 0x8000000000000000;
        /// <summary>
        /// The top bit of a 64-bit word doubles as an overflow marker, and a magnitude that reaches
        /// it is replaced by a limit value. MaxIncBitVal is every bit except the top one, and
        /// MaxULVal is all 64 bits set.
        /// </summary>
        public const ulong MaxIncBitVal = 0x7fffffffffffffff;
        public const ulong MaxULVal     = 0xffffffffffffffff;

        // Valid NF masks
        public const ulong IncrementMask    = 0xff80000000000000;
        public const ulong CompensationMask = 0x007fffffffffffff;
        public const long MaxCompBitVal = +0x3fffffffffffffL;
        public const long MinCompBitVal = -0x40000000000000L;

        protected Double m_RefFreq;
        protected Boolean m_Active;

        /// <summary>
        /// Trace.Assert(false) reports a failure through the trace listeners, and the instance is
        /// left with a zero reference and no active value.
        /// </summary>
        public NFInfo()
        {
            Trace.Assert(false);
        }
        /// <summary>
        /// A non-positive reference is replaced by 1.0, so the NF divisions in subclasses never
        /// divide by zero or flip sign. Objects start inactive until a setter stores a value.
        /// </summary>
        protected NFInfo(Double refFreq)
        {
            m_RefFreq = refFreq;

            m_Active = false;

            if (0.0 >= m_RefFreq)
            {
                m_RefFreq = 1.0;
            }
        }
        /// <summary>
        /// The base members assert and return placeholders (0, NaN). Each subclass overrides only
        /// what its kind supports, so calling an unsupported member reports a failure rather than
        /// throwing.
        /// </summary>
        public virtual Double Freq
        {
            get
            {
                Trace.Assert(false);
                return 0.0;
            }
            set
            {
                Trace.Assert(false);
            }
        }
        public virtual Decimal HiResFreq
        {
            get
            {
                Trace.Assert(false);
                return 0M;
            }
            set
            {
                Trace.Assert(false);
            }
        }
        /// <summary>
        /// Fractional-N Numeric Fraction (F/N)
        /// </summary>
        public virtual Double NF
        {
            get
            {
                Trace.Assert(false);
                return Double.NaN;
            }
            set
            {
                Trace.Assert(false);
            }
        }
        public virtual Decimal HiResNF
        {
            get
            {
                Trace.Assert(false);
                return 0M;
            }
        }
        /// <summary>
        /// Default packing: NF × 2^48 truncated toward zero, returned as two's complement.
        /// </summary>
        public virtual UInt64 Bits
        {
            get
            {
                return new NFflt64(NF).getBits();
            }
        }
        public Boolean Active
        {
            get
            {
                return m_Active;
            }
        }
        public Double RefFreq
        {
            get
            {
                return m_RefFreq;
            }
        }
        public virtual void SetNF(Decimal value)
        {
            Trace.Assert(false);
        }
        /// <summary>
        /// Inactive values print as empty text, so unset slots stay blank.
        /// </summary>
        public override string ToString()
        {
            if (Active)
            {
                return NF.ToString();
            }
            return string.Empty;
        }
    }
    /// <summary>
    /// Keeps a frequency in both Double and Decimal form; NF is derived on each read as frequency
    /// divided by reference.
    /// </summary>
    public class NFFreqInfo : NFInfo
    {
        protected Double m_Freq;
        protected Decimal m_HiResFreq;

        public NFFreqInfo(Double refFreq)
            : base(refFreq)
        {
            m_Freq = 0.0;
            m_HiResFreq = 0M;
        }
        public override Double NF
        {
            get
            {
                return m_Freq / m_RefFreq;
            }
        }
        public override Double Freq
        {
            get
            {
                return m_Freq;
            }
            set
            {
                // Both setters update the two forms together and mark the value active, so Freq
                // and HiResFreq agree apart from Double rounding.
                m_Freq = value;
                m_HiResFreq = (Decimal)value;
                m_Active = true;
            }
        }
        public override Decimal HiResFreq
        {
            get
            {
                return m_HiResFreq;
            }
            set
            {
                m_Freq = (double)value;
                m_HiResFreq = value;
                m_Active = true;
            }
        }
        public override UInt64 Bits
        {
            get
            {
                // Packs from the Decimal frequency, avoiding the Double rounding of the NF
                // property; e.g. 100.5 MHz over 50 MHz gives 2.01 × 2^48, truncated.
                NFflt64 NF = new NFflt64(m_HiResFreq / (Decimal)m_RefFreq);
                return NF.getBits();
            }
        }
        public Int32 FreqBus
        {
            get
            {
                // Computes NF × 128, truncated; e.g. NF 100.5 gives 12864. A value that does not
                // fit in 16 signed bits, such as NF 300 giving 38400, asserts but is still
                // returned.
                Int32 x = (Int32)(NF * 128);
                if ((short)x != x)
                {
                    Trace.Assert(false, String.Format("NFFreqInfo::get_FreqBus(): short int overflow {0:e}", NF));
                }
                return x;
            }
        }
        /// <summary>
        /// Equality compares the active flag, the Double frequency and the reference, but not
        /// HiResFreq. Both operands are read directly, so neither may be null.
        /// </summary>
        public static bool operator !=(NFFreqInfo left, NFFreqInfo rite)
        {
            return left.m_Active != rite.m_Active || left.m_Freq != rite.m_Freq || left.m_RefFreq != rite.m_RefFreq;
        }
        public static bool operator ==(NFFreqInfo left, NFFreqInfo rite)
        {
            return left.m_Active == rite.m_Active && left.m_Freq == rite.m_Freq && left.m_RefFreq == rite.m_RefFreq;
        }
        public override bool Equals(Object obj)
        {
            if (obj is NFFreqInfo)
            {
                NFFreqInfo rite = (NFFreqInfo)obj;
                return m_Active == rite.m_Active && m_Freq == rite.m_Freq && m_RefFreq == rite.m_RefFreq;
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, truncating the doubles to int.
            return (m_Active ? 1 : 0) ^ (int)m_Freq ^ (int)m_RefFreq;
        }
        /// <summary>
        /// Copies into the existing left object instead of replacing it, so every holder of that
        /// instance sees the new values.
        /// </summary>
        public static NFFreqInfo op_Assign(ref NFFreqInfo left, NFFreqInfo rite)
        {
            left.m_Active = rite.m_Active;
            left.m_Freq = rite.m_Freq;
            left.m_HiResFreq = rite.m_HiResFreq;
            left.m_RefFreq = rite.m_RefFreq;
            left.m_HiResFreq = rite.m_HiResFreq;

            return left;
        }
    }
    /// <summary>
    /// Stores NF directly with no frequency behind it.
    /// </summary>
    public class NFDeltaInfo : NFInfo
    {
        protected Double m_NF;

        public NFDeltaInfo(Double refFreq)
            : base(refFreq)
        {
            m_NF = 0.0;
        }
        public override Double NF
        {
            get
            {
                return m_NF;
            }
            set
            {
                m_NF = value;
                m_Active = true;
            }
        }
        /// <summary>
        /// Routes through the NF setter, so the Decimal value is reduced to Double and marked
        /// active.
        /// </summary>
        public override void SetNF(Decimal value)
        {
            NF = (Double)value;
        }
        public static bool operator !=(NFDeltaInfo left, NFDeltaInfo rite)
        {
            return left.m_Active != rite.m_Active || left.m_NF != rite.m_NF || left.m_RefFreq != rite.m_RefFreq;
        }
        public static bool operator ==(NFDeltaInfo left, NFDeltaInfo rite)
        {
            return left.m_Active == rite.m_Active && left.m_NF == rite.m_NF && left.m_RefFreq == rite.m_RefFreq;
        }
        public override bool Equals(Object obj)
        {
            if (obj is NFDeltaInfo)
            {
                NFDeltaInfo rite = (NFDeltaInfo)obj;
                return this == rite;
            }
            return false;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public static NFDeltaInfo op_Assign(ref NFDeltaInfo left, NFDeltaInfo rite)
        {
            left.m_Active = rite.m_Active;
            left.m_NF = rite.m_NF;
            left.m_RefFreq = rite.m_RefFreq;

            return left;
        }
    }
    /// <summary>
    /// Fractional-N Increment derived from m_NF
    /// </summary>
    public class NFExtIncInfo : NFDeltaInfo
    {
        /// <summary>
        /// A Decimal copy kept beside m_NF so Bits can pack at 2^80 scale. The NF setter fills it
        /// from a Double, while SetNF keeps full Decimal precision.
        /// </summary>
        private Decimal m_HiResNF;
        
        public NFExtIncInfo(Double refFreq)
            : base(refFreq)
        {
        }
        /// <summary>
        /// Only the setter is overridden; reads still return NFDeltaInfo's m_NF.
        /// </summary>
        public override Double NF
        {
            set
            {
                m_HiResNF = (Decimal)value;
                m_NF = value;
                m_Active = true;
            }
        }
        public override Decimal HiResNF
        {
            get
            {
                return m_HiResNF;
            }
        }
        /// <summary>
        /// Packs |NF| × 2^80, rounded by adding 0.5. The top 9 bits of |NF| × 2^71 are isolated,
        /// scaled back by 2^9 and subtracted, and the truncated remainder is the result. Any
        /// overflow or a set top bit yields all ones. Small values pass straight through: NF 2^-40
        /// gives 2^40.
        /// </summary>
        public override UInt64 Bits
        {
            get
            {
                UInt64 retVal;
                Decimal decVal = Math.Abs(HiResNF) * TwoRaisedTo80D + 0.5M;
                Decimal Max9Bits = decVal / TwoRaisedTo9D;     //      Extract Bits Above Compensation
                try
                {
                    // A Decimal above the UInt64 range throws OverflowException, which is mapped
                    // to the top-bit marker.
                    retVal = ((UInt64)Max9Bits & IncrementMask);    //      49-57 + Sign at 58 if is BitVal Overflowed 58 Bit Val
                    Max9Bits = (Decimal)retVal * TwoRaisedTo9D;    //      Make a 49+ Decimal Val
                }
                catch (OverflowException)
                {
                    retVal = NegativeSign;                         //      49-57 + Sign at 58 if is BitVal Overflowed 58 Bit Val
                }
                if ((NegativeSign & retVal) != 0)
                {
                    retVal = MaxULVal;                           //      Correctly Limit high rez
                }
                else
                {
                    try
                    {
                        retVal = (UInt64)(decVal - Max9Bits);          //      N / (Everything but Vals >= 9bits) = 9 - 57 bits
                    }
                    catch (OverflowException)
                    {
                        retVal = MaxULVal;
                    }
                }
                // Negative NF is returned as two's complement; e.g. −2^-40 becomes
                // 0xFFFFFF0000000000. An all-ones magnitude is first limited to MaxIncBitVal,
                // whose negation is 0x8000000000000001.
                if (0 > HiResNF)
                {
                    if (MaxULVal == retVal)
                    {
                        retVal = MaxIncBitVal;
                    }
                    retVal = ~retVal;       //      Make negative if necessary
                    retVal++;
                }
                return retVal;
            }
        }
        /// <summary>
        /// Keeps full Decimal precision in m_HiResNF, unlike the inherited SetNF, which goes
        /// through Double.
        /// </summary>
        public override void SetNF(Decimal value)
        {
            m_HiResNF = value;
            m_NF = (Double)value;
            m_Active = true;
        }
    }
    /// <summary>
    /// Fractional-M Compensation, partially derived from NFExtIncInfo::NF,
    /// which must be calculated first to provide the correct inc_
    /// </summary>
    public class NFCompInfo : NFDeltaInfo
    {
        private Decimal m_HiResNF;
        /// <summary>
        /// The shared increment object supplies the upper 9 bits of this word through its HiResNF,
        /// so it must be set before Bits is read.
        /// </summary>
        private readonly NFExtIncInfo m_ExtIncPtr;

        public NFCompInfo(Double refFreq, NFExtIncInfo incPtr)
            : base(refFreq)    
        {
            m_ExtIncPtr = incPtr;
        }
        public override Double NF
        {
            set
            {
                m_HiResNF = (Decimal)value;
                m_NF = value;
                m_Active = true;
            }
        }
        public override Decimal HiResNF
        {
            get
            {
                return m_HiResNF;
            }
        }

        public override UInt64 Bits
        {
            get
            {
                UInt64 retVal;
                // Upper field: |increment| × 2^71, rounded. Overflow or a set top bit is limited
                // to MaxIncBitVal, the value is negated for a negative increment, and the result
                // is then masked to bits 55–63.
                Decimal decVal = Math.Abs(m_ExtIncPtr.HiResNF) * TwoRaisedTo80D + 0.5M;
                decVal /= TwoRaisedTo9D;
                try
                {
                    retVal = (UInt64)decVal;
                }
                catch (OverflowException)
                {
                    retVal = NegativeSign;
                }
                if ((NegativeSign & retVal) != 0)
                {
                    retVal = MaxIncBitVal;
                }
                if (0 > m_ExtIncPtr.HiResNF)
                {
                    retVal = ~retVal;
                    retVal++;
                }
                retVal &= IncrementMask;               //      Mask Any leak thru Bit Range

                //      Isolate 9 - 56 Bits of Val
                Decimal newDEcVal;
                Int64 newIntVal;
                // Lower field: this object's own NF × 2^80, rounded half away from zero by the
                // ±0.5 before the truncating cast, then limited to the 55-bit signed range. An
                // out-of-range or wrong-signed result becomes the limit, so a negative NF too
                // small to round below zero also gives MinCompBitVal.
                if (0 > HiResNF)           //      If NF is signed negative
                {
                    newDEcVal = HiResNF * TwoRaisedTo80D - 0.5M;                //      Apply Offset & Ensure it'll Here on underflow
                    try
                    {
                        newIntVal = (Int64)newDEcVal;               //      Extract Lwr 58 Bits of Bits & Ensure Max Valu
                    }
                    catch (OverflowException)
                    {
                        newIntVal = 1;                              //      Ensure it'll error here on overflow
                    }
                    if (MinCompBitVal > newIntVal || 0 <= newIntVal)
                    {
                        newIntVal = MinCompBitVal;                  //      Ensure a valid value, even though it won't be used
                    }
                }
                else                                            //      NF is positive
                {
                    newDEcVal = HiResNF * TwoRaisedTo80D + 0.5M;             //      Apply Offser & Ensure it'll error here on overflow
                    try
                    {
                        newIntVal = (Int64)newDEcVal;               //      Extract Lwr 58 Bits of Bits & Ensure Max Valu
                    }
                    catch (OverflowException)
                    {
                        newIntVal = -1;                             //      Ensure it'll error here on overflow
                    }
                    if (MaxCompBitVal < newIntVal || 0 > newIntVal)
                    {
                        newIntVal = MaxCompBitVal;                  //      Ensure a valid value, even though it won't be used
                    }
                }
                // Only the low 55 bits of the compensation are OR-ed in, so its sign extension
                // leaves the increment field intact. Example: increment 0 and compensation NF
                // 2^-60 give 0x100000.
                retVal |= (UInt64)((Int64)CompensationMask & newIntVal);    //      Mask Lwr 58 Bits into Ret-Val
                return retVal;
            }
        }
        public override void SetNF(Decimal value)
        {
            m_HiResNF = value;
            m_NF = (Double)value;
            m_Active = true;
        }
    }
    /// <summary>
    /// Shared container for one sweep's NF values. The base leaves every slot null, and each
    /// subclass constructor fills all seven with the kinds its synthesizer uses.
    /// </summary>
    public abstract class FracNSweepInfo
    {
        protected Double m_RefFreq;

        protected NFFreqInfo m_Start;
        protected NFFreqInfo m_Stop;
        protected NFInfo m_Increment;
        protected NFInfo m_PreStart;
        protected NFFreqInfo m_PostStop;
        protected NFInfo m_Step;
        protected NFInfo m_GateBackupStep;

        /// <summary>
        /// Reports a failure through Trace.Assert and leaves the reference at zero; subclasses use
        /// the reference-frequency constructor.
        /// </summary>
        public FracNSweepInfo()
        {
            Trace.Assert(false);
        }
        protected FracNSweepInfo(Double refFreq)
        {
            m_RefFreq = refFreq;
        }
        public NFFreqInfo Start
        {
            get
            {
                return m_Start;
            }
        }
        public NFFreqInfo Stop
        {
            get
            {
                return m_Stop;
            }
        }
        public NFInfo Increment
        {
            get
            {
                return m_Increment;
            }
        }
        public NFInfo PreStart
        {
            get
            {
                return m_PreStart;
            }
        }
        public NFFreqInfo PostStop
        {
            get
            {
                return m_PostStop;
            }
        }
        public NFInfo Step
        {
            get
            {
                return m_Step;
            }
        }
        public NFInfo GateBackupStep
        {
            get
            {
                return m_GateBackupStep;
            }
        }
        public Double RefFreq
        {
            get
            {
                return m_RefFreq;
            }
        }
    }
    public class ReferenceLOFracNSweepInfo : FracNSweepInfo
    {
        public ReferenceLOFracNSweepInfo(Double refFreq)
            : base(refFreq)
        {
            // Every slot here, including the increment and the steps, is frequency-based.
            m_Start = new NFFreqInfo(refFreq);
            m_Stop = new NFFreqInfo(refFreq);
            m_Increment = new NFFreqInfo(refFreq);
            m_PreStart = new NFFreqInfo(refFreq);
            m_PostStop = new NFFreqInfo(refFreq);
            m_Step = new NFFreqInfo(refFreq);
            m_GateBackupStep = new NFFreqInfo(refFreq);
        }
    }
    public class WallabyLOFracNSweepInfo : FracNSweepInfo
    {
        public WallabyLOFracNSweepInfo(Double refFreq)
            : base(refFreq)
        {
            m_Start = new NFFreqInfo(refFreq);
            m_Stop = new NFFreqInfo(refFreq);
            // Increment, step and gate-backup step hold NF directly, while the endpoints hold
            // frequencies.
            m_Increment = new NFDeltaInfo(refFreq);
            m_PreStart = new NFFreqInfo(refFreq);
            m_PostStop = new NFFreqInfo(refFreq);
            m_Step = new NFDeltaInfo(refFreq);
            m_GateBackupStep = new NFDeltaInfo(refFreq);
        }
    }
    public class CRFSLOFracNSweepInfo : FracNSweepInfo
    {
        public CRFSLOFracNSweepInfo(Double refFreq)
            : base(refFreq)
        {
            m_Start = new NFFreqInfo(refFreq);
            m_Stop = new NFFreqInfo(refFreq);
            // Uses the same slot kinds as WallabyLOFracNSweepInfo.
            m_Increment = new NFDeltaInfo(refFreq);
            m_PreStart = new NFFreqInfo(refFreq);
            m_PostStop = new NFFreqInfo(refFreq);
            m_Step = new NFDeltaInfo(refFreq);
            m_GateBackupStep = new NFDeltaInfo(refFreq);
        }
    }
    public class DualLoopLOFracNSweepInfo : FracNSweepInfo
    {
        public DualLoopLOFracNSweepInfo(Double refFreq)
            : base(refFreq)
        {
            m_Start = new NFFreqInfo(refFreq);
            m_Stop = new NFFreqInfo(refFreq);
            // The pre-start compensation reads this same increment instance, so changing the
            // increment also changes the pre-start word. PreStart is exposed as NFInfo rather than
            // NFFreqInfo.
            m_Increment = new NFExtIncInfo(refFreq);
            m_PreStart = new NFCompInfo(refFreq, m_Increment as NFExtIncInfo);
            m_PostStop = new NFFreqInfo(refFreq);
            m_Step = new NFDeltaInfo(refFreq);
            m_GateBackupStep = new NFDeltaInfo(refFreq);
        }
    }
    /// <summary>
    /// Signed fixed-point NF with 48 fractional bits: the stored integer is the value × 2^48.
    /// </summary>
    public class NFflt64
    {
        public const Double TwoRaisedTo48 = 281474976710656.0;
        private Int64 m_NfIntVal;

        public NFflt64()
        {
            m_NfIntVal = 0;
        }

        public NFflt64(NFflt64 inVal)
        {
            m_NfIntVal = inVal.m_NfIntVal;
        }

        public NFflt64(Double fltVal)
        {
            // Goes through the implicit conversion below, truncating toward zero.
            m_NfIntVal = ((NFflt64)fltVal).m_NfIntVal;
        }

        public NFflt64(Decimal decVal)
        {
            // Applies the same 2^48 scaling in Decimal; if the long cast throws, the Double path
            // is used instead.
            Decimal muledVal = decVal * 281474976710656;
            try
            {
                m_NfIntVal = (long)muledVal;
            }
            catch
            {
                Double dVal = (Double)muledVal;
                m_NfIntVal = (long)dVal;
            }
        }

        public virtual void Dispose()
        {
        }
        public static implicit operator NFflt64(Double inVal)
        {
            // Truncates toward zero; e.g. 1.5 gives 0x1800000000000, and −2^-48 gives −1.
            Double preIntVal = inVal * TwoRaisedTo48;
            NFflt64 retVal = new NFflt64();
            retVal.m_NfIntVal = (Int64)preIntVal;
            return retVal;
        }

        /// <summary>
        /// Comparisons against a Double or Decimal convert that side first, so inputs that truncate
        /// to the same count compare equal.
        /// </summary>
        public static bool operator ==(NFflt64 ImpliedObject, NFflt64 inVal)
        {
            return ImpliedObject.m_NfIntVal == inVal.m_NfIntVal;
        }
        public static bool operator ==(NFflt64 ImpliedObject, Double inVal)
        {
            NFflt64 I_inVal = (NFflt64)inVal;
            return ImpliedObject.m_NfIntVal == I_inVal.m_NfIntVal;
        }
        public static bool operator ==(NFflt64 ImpliedObject, Decimal inVal)
        {
            NFflt64 I_inVal = new NFflt64(inVal);
            return ImpliedObject.m_NfIntVal == I_inVal.m_NfIntVal;
        }
        public override bool Equals(Object obj)
        {
            if (obj is NFflt64)
            {
                return this.m_NfIntVal == ((NFflt64)obj).m_NfIntVal;
            }
            else if (obj is Double)
            {
                NFflt64 I_inVal = (NFflt64)(Double)obj;
                return this.m_NfIntVal == I_inVal.m_NfIntVal;
            }
            else if (obj is Decimal)
            {
                NFflt64 I_inVal = new NFflt64((Decimal)obj);
                return this.m_NfIntVal == I_inVal.m_NfIntVal;
            }

            return false;
        }
        public override int GetHashCode()
        {
            return (Int32)this.m_NfIntVal;
        }
        public static bool operator !=(NFflt64 ImpliedObject, NFflt64 inVal)
        {
            return ImpliedObject.m_NfIntVal != inVal.m_NfIntVal;
        }
        public static bool operator !=(NFflt64 ImpliedObject, Double inVal)
        {
            NFflt64 I_inVal = (NFflt64)inVal;
            return ImpliedObject.m_NfIntVal != I_inVal.m_NfIntVal;
        }
        public static bool operator !=(NFflt64 ImpliedObject, Decimal inVal)
        {
            NFflt64 I_inVal = new NFflt64(inVal);
            return ImpliedObject.m_NfIntVal != I_inVal.m_NfIntVal;
        }

        public void setLSB()
        {
            this.m_NfIntVal = this.m_NfIntVal | 0x0000000000000001;
        }
        public void clrLSB()
        {
            // −2 is all ones except bit 0, so this clears the lowest bit.
            this.m_NfIntVal = this.m_NfIntVal & -0x000000000000000002;
        }

        /// <summary>
        /// Reinterprets the two's-complement integer as unsigned; −1 becomes 0xFFFFFFFFFFFFFFFF.
        /// </summary>
        public UInt64 getBits()
        {
            return (UInt64)m_NfIntVal;
        }
    }
}
