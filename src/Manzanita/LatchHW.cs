/*
 * Wraps single register fields and named hardware latches as typed values: unsigned, signed,
 * on/off, fixed-point and read-only. Each helper is set up through its properties and then bound.
 * Bind picks the backing ILatch in a fixed priority: a named hardware Latch, a split field built
 * from two other unsigned helpers found by reflection, or a slice at Start/Bits of the owning
 * ManzanitaRegister. Subclass Bind overrides call the base first and then derive their ranges and
 * scale factors from the final Bits. Array and matrix wrappers only bind their items in index
 * order. Value accessors dereference the bound latch, so Bind must run before any read or write.
 */
using System;
using System.ComponentModel;
using Agilent.Physics;

namespace HADS.Manzanita
{
    /// <summary>
    /// Carries the hardware manager, used for named latches and field lookup, together with the
    /// register that backs buffer-slice helpers, so one object can be passed to every Bind.
    /// </summary>
    public class LatchHelperHardwareManager
    {
        private HardwareManager m_hwMgr;
        private ManzanitaRegister m_reg;
        public LatchHelperHardwareManager(HardwareManager hwMgr, ManzanitaRegister reg)
        {
            m_hwMgr = hwMgr;
            m_reg = reg;
        }
        public HardwareManager HardwareManager { get { return m_hwMgr; } }
        public ManzanitaRegister ManzanitaRegister { get { return m_reg; } }
    
    }


    [TypeConverter(typeof(ExpandableObjectConverter))]
    public abstract class LatchHelper
    {
        /// <summary>
        /// Assigned only by Bind, and every Value accessor dereferences it, so a helper used before
        /// Bind throws NullReferenceException.
        /// </summary>
        protected ILatch m_latch;

        private string m_latchName;
        private string m_coarseField;
        private string m_fineField;

        private ushort m_bits;
        private ushort m_start;

        [System.ComponentModel.Browsable(false)]
        public uint InitValue { get; set; }

        public LatchHelper() { }

        /// <summary>
        /// Bits set here can still be replaced in Bind, where a split field sets it to the sum of
        /// its two parts.
        /// </summary>
        public LatchHelper(ushort bits)
        {
            m_bits = bits;
        }

        /// <summary>
        /// LatchName wins if set. Otherwise both CoarseField and FineField must be set to form a
        /// split field. If only one of them is set, the helper falls through to the buffer-slice
        /// branch and uses Start and Bits.
        /// </summary>
        public virtual void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            if (LatchName != null)
            {
                Latch bnl = new Latch(LatchName);
                bnl.Bind(lhHwMgr.HardwareManager);
                // A Latch that fails to bind raises ManzanitaRegisterException, and m_latch keeps
                // whatever value it held before.
                if (bnl.Bound)
                    m_latch = new LatchImp(bnl);
                else
                    throw new ManzanitaRegisterException(string.Format("Unable to bind latch {0}", LatchName));
                m_latch.Set(InitValue);
            }
            else if (CoarseField != null && FineField != null)
            {
                // The helpers found here are used as they are. Their Value calls work only if
                // their own owner has already bound them, so binding order across hardware objects
                // matters.
                UnsignedLatchHelper coarseLatch = GetLatchField(lhHwMgr.HardwareManager, CoarseField);
                UnsignedLatchHelper fineLatch = GetLatchField(lhHwMgr.HardwareManager, FineField);

                if (coarseLatch != null && fineLatch != null)
                {
                    ManzanitaSplitField splitField = new ManzanitaSplitField(coarseLatch, fineLatch);
                    m_latch = new SplitFieldImp(splitField);
                }
                else
                {
                    // When both lookups fail, the message names the coarse field.
                    string badField = coarseLatch == null ? CoarseField : FineField;
                    throw new ManzanitaRegisterException(string.Format("Unable to find field {0}.", badField));
                }

                // Runs after m_latch is assigned so derived classes see the combined width.
                // Example: a 4-bit coarse and an 8-bit fine field give Bits 12, and
                // UnsignedLatchHelper.Bind then defaults Max to 4095.
                Bits = (ushort)(coarseLatch.Bits + fineLatch.Bits);
            }
            else
            {
                // The field sits in the register carried by lhHwMgr, starting at bit Start and
                // Bits wide.
                m_latch = new BufferImp(lhHwMgr.ManzanitaRegister, Start, Bits);
                m_latch.Set(InitValue);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public string LatchName
        {
            get { return m_latchName; }
            set { m_latchName = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public string CoarseField
        {
            get { return m_coarseField; }
            set { m_coarseField = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public string FineField
        {
            get { return m_fineField; }
            set { m_fineField = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public ushort Bits
        {
            get { return m_bits; }
            set { m_bits = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public ushort Start
        {
            get { return m_start; }
            set { m_start = value; }
        }

        /// <summary>
        /// Resolves text such as "Hw.Field" or "Hw.Field,3". The part before the dot names a
        /// hardware object in the manager, and the part after names a public property read by
        /// reflection. An optional ",n" picks item n of an UnsignedLatchHelperArr property. A name
        /// with no dot, or a dot at the first or last position, returns null.
        /// </summary>
        private UnsignedLatchHelper GetLatchField(HardwareManager hwMgr, string latchName)
        {
            UnsignedLatchHelper rv = null;

            //if found a dot, and dot is not first or last char in string then carry on
            int dotidx = latchName.IndexOf('.');
            if (dotidx > 0 && dotidx < latchName.Length - 1)
            {
                //get the hardware part of the latchname..       
                string hwName = latchName.Substring(0, dotidx);
                // The result is used without a null check, so an unknown hardware name fails at
                // the reflection call below.
                LogicalMeasHW LMHW = hwMgr.GetHardware(hwName);

                // now get the field by checking to see if its array type
                string propName = latchName.Substring(dotidx + 1);
                int commaidx = propName.IndexOf(',');
                // The comma must sit strictly inside the property part. Otherwise the whole
                // remainder is taken as the property name. The index text is parsed with int.Parse
                // and must be a plain integer.
                if (commaidx > 0 && commaidx < propName.Length - 1)
                {
                    // it's an array, split round the comma then
                    int arraybit = int.Parse(propName.Substring(commaidx + 1));
                    propName = propName.Substring(0, commaidx);
                    UnsignedLatchHelperArr arr = (UnsignedLatchHelperArr)LMHW.GetType().GetProperty(propName).GetValue(LMHW, null);
                    rv = arr.Items[arraybit];
                }
                else
                {
                    rv = (UnsignedLatchHelper)LMHW.GetType().GetProperty(propName).GetValue(LMHW, null);
                }
            }
            return rv;
        }
    }

    /// <summary>
    /// Exposes the field as a raw uint. It also offers the same value as an integer exponent and as
    /// a double mantissa with range limits.
    /// </summary>
    public class UnsignedLatchHelper : LatchHelper, IExponent, IMantissa
    {
        private uint m_min;
        private uint m_max;
        private bool m_exponentNegate;

        public UnsignedLatchHelper() : base() { }

        public UnsignedLatchHelper(ushort bits) : base(bits) { }

        public override void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            base.Bind(lhHwMgr);
            // Defaults apply only when both limits are still zero, so setting only CustomMin to a
            // nonzero value leaves Max at 0. The long shift keeps Bits 32 valid: (1L<<32)-1 is
            // 4294967295. For Bits 8 the default is Max 255, Min 0.
            if((m_max == 0) && (m_min == 0))
            {
                m_max = (uint)((1L << Bits) - 1L);
                m_min = 0;
            }
        }

        public override string ToString()
        {
            return string.Format("Value = {0}, Max = {1}, Min = {2}", Value, Max, Min);
        }

        public uint Value
        {
            get {
                uint val = 0;
                // A false return from the latch becomes an exception, so callers never see a stale
                // or default value.
                if (!m_latch.Get(ref val))
                    throw new ManzanitaRegisterException("Could not query the latch.");
                return val;
            }
            set {
                bool ok = m_latch.Set(value);
                if (!ok)
                    throw new ManzanitaRegisterException("Could not set the latch.");
            }
        }
        public uint Max
        {
            get { return m_max; }
        }

        public uint Min
        {
            get { return m_min; }
        }

        /// <summary>
        /// When true, the Exponent view is the negation of the raw field, and its limits are
        /// mirrored.
        /// </summary>
        public bool ExponentNegate
        {
            get { return m_exponentNegate; }
            set { m_exponentNegate = value; }
        }

        // we need these setting to work for when 100% percent is needed
        // e.g. in radix converter the attenuation of the BBPO data path
        //      needs to be 1, which means the latch will have to be set to
        //      its max value.
        [System.ComponentModel.Browsable(false)]
        public uint CustomMax
        {
            get { return m_max; }
            set { m_max = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public uint CustomMin
        {
            get { return m_min; }
            set { m_min = value; }
        }

        /// <summary>
        /// With negation on, a raw value of 5 reads as -5, and writing -5 stores 5. Without
        /// negation, the raw value passes through unchanged.
        /// </summary>
        public virtual int Exponent
        {
            get { 
                int val = (int)Value;
                if(m_exponentNegate)
                    val = -val;
                return val;
            }
            set {
                value = m_exponentNegate ? (-value) : value;
                Value = (uint)value; }
        }

        /// <summary>
        /// With negation the range is mirrored. For Min 0 and Max 15, ExponentMax is 0 and
        /// ExponentMin below is -15.
        /// </summary>
        public virtual int ExponentMax
        {
            get {
                if (m_exponentNegate)
                    return -(int)Min;
                return (int)Max;
            }
        }

        public virtual int ExponentMin
        {
            get
            {
                if (m_exponentNegate)
                    return -(int)Max;
                return (int)Min;
            }
        }

        /// <summary>
        /// Convert.ToUInt32 rounds to the nearest integer, with ties going to even, and throws
        /// OverflowException for negative inputs.
        /// </summary>
        public virtual double Mantissa
        {
            get { return Value; }
            set { Value = Convert.ToUInt32(value); }
        }

        public virtual double MantissaMax
        {
            get { return Max; }
        }

        public virtual double MantissaMin
        {
            get { return Min; }
        }
    }

    /// <summary>
    /// A one-bit field, so the default range is 0 to 1. Assert casts that bit to and from the
    /// Enable enum.
    /// </summary>
    public class OnOffLatchHelper : UnsignedLatchHelper
    {
        public OnOffLatchHelper() : base(1){}

        public override void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            base.Bind(lhHwMgr);
        }

        /// <summary>
        /// Reads and writes go through Value, so latch failures surface as
        /// ManzanitaRegisterException.
        /// </summary>
        public Enable Assert
        {
            get { return (Enable)Value; }
            set { Value = (uint)value; }
        }

        public override string ToString()
        {
            return string.Format("Assert = {0}", Assert.ToString());
        }
    }

    /// <summary>
    /// Exposes the field as a two's-complement signed integer of Bits width.
    /// </summary>
    public class SignedLatchHelper : LatchHelper, IExponent, IMantissa
    {
        private int m_min;
        private int m_max;

        public override void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            base.Bind(lhHwMgr);
            // Default range for Bits 8 is Max 127, with Min = ~127 = -128. As in the unsigned
            // class, the defaults apply only when both limits are zero.
            if ((m_min == 0) && (m_max == 0))
            {
                m_max = (1 << (Bits - 1)) - 1;
                m_min = ~m_max;
            }
        }

        public override string ToString()
        {
            return string.Format("Value = {0}, Max = {1}, Min = {2}", Value, Max, Min);
        }

        public int Value
        {
            get
            {
                uint mask = 0;
                if (!m_latch.Get(ref mask))
                    throw new ManzanitaRegisterException("Could not query the latch.");
                // Sign extension uses the top bit of the field as the sign bit. Example for 8
                // bits: raw 0xFF gives (0xFF^0x80)-0x80 = -1.
                int sign = 1 << (Bits - 1);
                return ((int)(mask ^ sign) - sign);
            }
            set
            {
                // A negative value is passed as its 32-bit two's-complement pattern, for example
                // -1 as 0xFFFFFFFF. The getter rebuilds the sign from the top field bit.
                bool ok = m_latch.Set((uint)value);
                if(!ok)
                    throw new ManzanitaRegisterException("Could not set the latch.");
            }
        }

        public int Max
        {
            get { return m_max; }
        }

        public int Min
        {
            get { return m_min; }
        }

        /// <summary>
        /// Overrides the computed limits. Because limits are only defaulted when both are zero,
        /// they must be set before Bind to take effect.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public int CustomMax
        {
            get { return m_max; }
            set { m_max = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public int CustomMin
        {
            get { return m_min; }
            set { m_min = value; }
        }

        /// <summary>
        /// Unlike the unsigned class, no negation option exists here, so the exponent and mantissa
        /// views are the plain signed value.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public virtual int Exponent
        {
            get { return Value; }
            set { Value = value;}
        }

        [System.ComponentModel.Browsable(false)]
        public virtual int ExponentMax
        {
            get { return Max; }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual int ExponentMin
        {
            get { return Min; }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual double Mantissa
        {
            get { return Value; }
            // Convert.ToInt32 rounds to the nearest integer, with ties going to even.
            set { Value = Convert.ToInt32(value); }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual double MantissaMax
        {
            get { return Max; }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual double MantissaMin
        {
            get { return Min; }
        }
    }

    /// <summary>
    /// Offers only a getter. InitValue is still written during Bind for named or buffer-backed
    /// latches.
    /// </summary>
    public class ReadOnlyLatchHelper : LatchHelper
    {
        public uint Value
        {
            get
            {
                uint val = 0;
                if (!m_latch.Get(ref val))
                    throw new ManzanitaRegisterException("Could not query the latch.");
                return val;
            }
        }

        public override string ToString()
        {
            return string.Format("Value = {0}", Value);
        }
    }

    /// <summary>
    /// Reads fields up to 64 bits wide and sign-extends them using the top field bit.
    /// </summary>
    public class ReadOnlyBigLatchHelper : LatchHelper
    {
        private long m_mask;

        public override void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            base.Bind(lhHwMgr);
            // Computed after base.Bind so that a split field's summed Bits is used. For Bits 40, a
            // raw value of 0xFFFFFFFFFF returns -1.
            m_mask = 1L << (Bits - 1);
        }

        public override string ToString()
        {
            return string.Format("Value = {0}", Value);
        }

        public long Value
        {
            get
            {
                ulong uval = 0;
                if (!m_latch.Get(ref uval))
                    throw new ManzanitaRegisterException("Could not query the latch.");
                return (((long)uval ^ m_mask) - m_mask);
            }
        }
    }

    /// <summary>
    /// Stores a scaled integer: the raw value equals the real value times 2^FractionalBits.
    /// </summary>
    public class UnsignedFixedPointLatchHelper : UnsignedLatchHelper
    {
        private byte m_fractionalBits;
        private double m_multiplier;

        private double m_max;
        private double m_min;

        public override void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            base.Bind(lhHwMgr);
            // FractionalBits must be set before Bind, because the multiplier is fixed here and
            // stays 0 until then.
            m_multiplier = Math.Pow(2.0, FractionalBits);
            // Max is scaled like the value. Example: 8 bits with 4 fractional bits gives 255/16
            // = 15.9375, the same upper value FloatValue can reach.
            m_max = (double)base.Max / m_multiplier;
            // Min is always 0 here. A CustomMin set on the base does not affect this scaled Min.
            m_min = 0;
        }

        public override string ToString()
        {
            return string.Format("Value = {0}, Max = {1}, Min = {2}", FloatValue, Max, Min);
        }

        public double FloatValue
        {
            get { return (double)Value / m_multiplier; }
            set
            {
                // Example with 4 fractional bits: 2.53 * 16 = 40.48 rounds to 40, which reads back
                // as 2.5.
                uint val = (uint)Math.Round(value * m_multiplier);
                Value = val;
            }
        }

        /// <summary>
        /// These scaled limits hide the base uint Max and Min. Inherited members such as
        /// ExponentMax still use the raw range.
        /// </summary>
        public double Max
        {
            get { return m_max; }
        }

        public double Min
        {
            get { return m_min; }
        }

        [System.ComponentModel.Browsable(false)]
        public byte FractionalBits
        {
            get { return m_fractionalBits; }
            set { m_fractionalBits = value; }
        }

        public override double Mantissa
        {
            get { return FloatValue; }
            set { FloatValue = value; }
        }

        public override double MantissaMax
        {
            get { return Max; }
        }

        public override double MantissaMin
        {
            get { return Min; }
        }
    }

    /// <summary>
    /// The signed counterpart of the fixed-point helper. Explicitly set Max and Min survive Bind
    /// through the initialized flags.
    /// </summary>
    public class SignedFixedPointLatchHelper : SignedLatchHelper
    {
        private byte m_fractionalBits;
        private double m_multiplier;

        private double m_max;
        private double m_min;

        private bool m_maxInitialized;
        private bool m_minInitialized;

        public override void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            base.Bind(lhHwMgr);
            // As in the unsigned class, FractionalBits must be set before Bind.
            m_multiplier = Math.Pow(2.0, FractionalBits);

            if (!m_maxInitialized)
                m_max = base.Max / m_multiplier;
            if (!m_minInitialized)
                m_min = base.Min / m_multiplier;
        }

        public override string ToString()
        {
            return string.Format("Value = {0}, Max = {1}, Min = {2}", FloatValue, Max, Min);
        }

        public double FloatValue
        {
            get { return (double)Value / m_multiplier; }
            set
            {
                // Rounding happens before the cast. For example, -1.53 * 16 = -24.48 rounds to
                // -24, which reads back as -1.5.
                int val = (int)Math.Round(value * m_multiplier);
                Value = val;
            }
        }

        public double Max
        {
            get { return m_max; }
            // Setting the limit marks it, so a later Bind keeps this value instead of the computed
            // one.
            set { m_maxInitialized = true; m_max = value; }
        }

        public double Min
        {
            get { return m_min; }
            set { m_minInitialized = true; m_min = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public byte FractionalBits
        {
            get { return m_fractionalBits; }
            set { m_fractionalBits = value; }
        }

        public override double Mantissa
        {
            get { return FloatValue; }
            set { FloatValue = value; }
        }

        public override double MantissaMax
        {
            get { return Max; }
        }

        public override double MantissaMin
        {
            get { return Min; }
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class UnsignedLatchHelperArr
    {
        private UnsignedLatchHelper[] m_items;

        /// <summary>
        /// Items must be assigned before Bind. Each element is bound in index order with the same
        /// hardware manager.
        /// </summary>
        public void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            for (int index = 0; index < Items.Length; index++)
                Items[index].Bind(lhHwMgr);
        }

        public UnsignedLatchHelper[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SignedLatchHelperArr
    {
        private SignedLatchHelper[] m_items;

        public void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            for (int index = 0; index < Items.Length; index++)
                Items[index].Bind(lhHwMgr);
        }


        /// <summary>
        /// Copies the element references into a new array, so the returned views act on the same
        /// bound latches.
        /// </summary>
        public IExponent[] GetExponentArray()
        {
            IExponent[] exponents = new IExponent[Items.Length];
            for (int index = 0; index < Items.Length; index++)
                exponents[index] = Items[index];
            return exponents;
        }

        /// <summary>
        /// Returns the same items viewed as IMantissa, in index order.
        /// </summary>
        public IMantissa[] GetMantissaArray()
        {
            IMantissa[] mantissas = new IMantissa[Items.Length];
            for (int index = 0; index < Items.Length; index++)
                mantissas[index] = Items[index];
            return mantissas;
        }

        public SignedLatchHelper[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
    }


    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class OnOffLatchHelperArr
    {
        private OnOffLatchHelper[] m_items;

        public void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            for (int index = 0; index < Items.Length; index++)
                Items[index].Bind(lhHwMgr);
        }

        public OnOffLatchHelper[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class UnsignedFixedPointLatchHelperArr
    {
        private UnsignedFixedPointLatchHelper[] m_items;

        public void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            for (int index = 0; index < Items.Length; index++)
                Items[index].Bind(lhHwMgr);
        }

        public UnsignedFixedPointLatchHelper[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SignedFixedPointLatchHelperArr
    {
        private SignedFixedPointLatchHelper[] m_items;

        public void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            for (int index = 0; index < Items.Length; index++)
                Items[index].Bind(lhHwMgr);
        }

        public SignedFixedPointLatchHelper[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
    }

    /// <summary>
    /// Holds two levels of on/off helpers. Bind walks the rows, and each row binds its own items.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class OnOffLatchHelperMat
    {
        private OnOffLatchHelperArr[] m_items;

        public void Bind(LatchHelperHardwareManager lhHwMgr)
        {
            for (int index = 0; index < Items.Length; index++)
                Items[index].Bind(lhHwMgr);
        }

        public OnOffLatchHelperArr[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
    }
}
