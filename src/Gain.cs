using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Agilent.Physics.Logging;
using Agilent.Physics.RegisterAccess.MemoryMap;
using Agilent.Physics.Timing;
using Agilent.Applications.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.PhysicsServices;

namespace HADS
{
    /// <summary>
    /// This is the lowest class that contains generic functions for all types
    /// of attenuators.
    /// </summary>
    public abstract class Gain : LogicalMeasHW {

        #region Member variables

        /// <summary>
        /// The latch to queue settling time. Null if this attenuator doesn't
        /// support SMI mechanism (The case of variable attenuators).
        /// </summary>
        public Latch SettlingLatch;

        /// <summary>
        /// The latch where attenuator setting is written to.
        /// </summary>
        public Latch ValueLatch;

        /// <summary>
        /// Mapping of attenuator setting value in dB and the hardware latch setting value
        /// in integer. The mapping is created when users call several Gains specific
        /// methods such as SetMinValueInDB(), SetMaxValueInDB()... etc.
        /// </summary>
        protected SerializableDictionary<double, int> m_ValueMap;

        /// <summary>
        /// Minimum value in dB of this attenuator.
        /// </summary>
        protected double m_MinValueInDB;

        /// <summary>
        /// Maximum value in dB of this attenuator.
        /// </summary>
        protected double m_MaxValueInDB;

        /// <summary>
        /// The value in dB that hardware can set this attenuator to.
        /// </summary>
        protected double m_HwMinValueInDB;

        /// <summary>
        /// The value in dB that hardware can set this attenuator to.
        /// </summary>
        protected double m_HwMaxValueInDB;

        /// <summary>
        /// The hardware reference level of this attenuator in dB.
        /// </summary>
        protected double m_RefValueInDB;

        /// <summary>
        /// The hardware step setting in dB of this attenuator.
        /// </summary>
        protected double m_StepValueInDB;

        /// <summary>
        /// The number of attenuator steps between hw min att and hw max att.
        /// </summary>
        protected int m_NumberOfAttenuatorSteps;


        /// <summary>
        /// The min latch setting as mapped from the physical min att value
        /// </summary>
        protected int m_MinLatchSetting;

        /// <summary>
        /// The max latch setting as mapped from the physical max att value
        /// </summary>
        protected int m_MaxLatchSetting;

        /// <summary>
        /// The settling time of this attenuator in milli second.
        /// </summary>
        protected double m_SettlingInMilliSecs;

        /// <summary>
        /// Duration of a settling period in seconds.
        /// This variable is updated by the Aif260VarAttenuator class whenever it reads the HQ duration.
        /// </summary>
        protected double m_SettlingPeriodDurationInSecs;

        #endregion

        #region Constructors

        /// <summary>
        /// Limits start at the extremes of double so that clamping in SetCurrentValueInDB does
        /// nothing until a derived class sets real limits. The settling period of 1.6e-6 s is what
        /// SettlingInMilliSecs divides by to get SMI counts.
        /// </summary>
        public Gain() {
            this.m_ValueMap = new SerializableDictionary<double, int>();
            this.m_MinValueInDB = Double.MinValue;
            this.m_MaxValueInDB = Double.MaxValue;
            this.m_HwMinValueInDB = Double.MinValue;
            this.m_HwMaxValueInDB = Double.MaxValue;
            this.m_RefValueInDB = Double.MinValue;
            this.m_StepValueInDB = 0.0;
            this.m_NumberOfAttenuatorSteps = 0;
            this.m_SettlingPeriodDurationInSecs = 1.6e-6; // Default value of the duration of an attenuator setting period.
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets/Sets the current attenuator setting value.
        /// </summary>
        public virtual double CurrentValueInDB {
            get {
                return this.GetCurrentValueInDB();
            }
            set {
                this.SetCurrentValueInDB(value, false);
            }
        }

        /// <summary>
        /// The minimum available attenuator setting.
        /// Class users should set this attenuator property before calling Bind()
        /// to have the mapping table created properly. The min value should 
        /// be greater than HwMinValueInDB.
        /// </summary>
        public virtual double MinValueInDB {
            get {
                return this.m_MinValueInDB;
            }
            set {
                // Sync forces the assignment even when the value is unchanged. Init sets Sync so
                // that the hardware-facing state is rewritten.
                if (value != this.m_MinValueInDB || this.Sync) {
                    this.m_MinValueInDB = value;
                    // Re-map the latch setting if the value map is already created
                    this.m_ValueMap.TryGetValue(value, out this.m_MinLatchSetting);
                }
            }
        }

        /// <summary>
        /// The maximum attenuator setting that the hardware can accept.
        /// </summary>
        public virtual double MaxValueInDB {
            get {
                return this.m_MaxValueInDB;
            }
            set {
                if (value != this.m_MaxValueInDB || this.Sync) {
                    this.m_MaxValueInDB = value;
                    // Re-map the latch setting if the value map is already created
                    this.m_ValueMap.TryGetValue(value, out this.m_MaxLatchSetting);
                }
            }
        }

        /// <summary>
        /// Hardware min attenuator setting available in dB for this attenuator.
        /// </summary>
        public virtual double HwMinValueInDB {
            get {
                return this.m_HwMinValueInDB;
            }
            set {
                if (value != this.m_HwMinValueInDB || this.Sync) {
                    this.m_HwMinValueInDB = value;
                }
            }
        }

        /// <summary>
        /// Hardware max attenuator setting available in dB for this attenuator.
        /// </summary>
        public virtual double HwMaxValueInDB {
            get {
                return this.m_HwMaxValueInDB;
            }
            set {
                if (value != this.m_HwMaxValueInDB || this.Sync) {
                    this.m_HwMaxValueInDB = value;
                }
            }
        }

        /// <summary>
        /// The hardware reference level of this attenuator in dB.
        /// </summary>
        public virtual double RefValueInDB {
            get {
                return this.m_RefValueInDB;
            }
            set {
                if (value != this.m_RefValueInDB || this.Sync) {
                    this.m_RefValueInDB = value;
                }
            }
        }

        /// <summary>
        /// The step setting value in dB.
        /// </summary>
        public virtual double StepValueInDB {
            get {
                return this.m_StepValueInDB;
            }
            set {
                if (value != this.m_StepValueInDB || this.Sync) {
                    this.m_StepValueInDB = value;
                }
            }
        }

        /// <summary>
        /// The number of attenuator steps between the current min att and current max att.
        /// </summary>
        public virtual int NumberOfAttenuatorSteps {
            get {
                // This counts both ends. For example, min 0, max 30 and step 2 give 15 + 1 = 16
                // steps. A step of 0, the constructor default, divides by zero here, and the
                // result depends on the double-to-int conversion.
                return (int)((this.m_MaxValueInDB - this.m_MinValueInDB) / this.m_StepValueInDB) + 1;
            }
        }

        /// <summary>
        /// Gets/Sets the settling time of this attenuator in milli second.
        /// </summary>
        public virtual double SettlingInMilliSecs {
            get {
                return this.m_SettlingInMilliSecs;
            }
            set {
                // Don't check the assgned value, always set it.
                this.m_SettlingInMilliSecs = value;
                // Only an attenuator with a bound SMI latch gets a hardware settling count.
                // Without one, the stored milliseconds are used later for a wall-clock wait or a
                // queued settling time.
                if (this.SettlingLatch != null && this.SettlingLatch.Bound) {
                    // Converts milliseconds to a count of settling periods, truncated. For
                    // example, 3 ms / 1000 / 1.6e-6 s gives 1875 periods.
                    ulong SMILatchValue = ((ulong)(value / 1000.0 / this.m_SettlingPeriodDurationInSecs)); // value is in milliseconds, so we devide by 1000 to convert to seconds
                    this.SettlingLatch.Set(SMILatchValue);
                }
            }
        }

        /// <summary>
        /// Gets/Sets a lock of this attenuator value.
        /// </summary>
        public virtual bool Locked {
            get {
                bool locked = false;
                // An unbound or missing latch reports unlocked, so writes are not blocked before
                // Bind.
                if (this.ValueLatch != null && this.ValueLatch.Bound) {
                    locked = this.ValueLatch.Lock;
                }
                return locked;
            }
            set {
                if (this.ValueLatch != null && ValueLatch.Bound) {
                    this.ValueLatch.Lock = value;
                }
            }
        }

        public double SettlingPeriodDurationInSecs {
            get {
                return this.m_SettlingPeriodDurationInSecs;
            }
            set {
                this.m_SettlingPeriodDurationInSecs = value;
            }
        }

        /// <summary>
        /// Gets/Sets the mapping of attenuator values in dB to latch settings.
        /// </summary>
        public SerializableDictionary<double, int> ValueMap {
            get {
                return this.m_ValueMap;
            }
            set {
                this.m_ValueMap = value;
            }
        }

        #endregion

        #region Methods

        public override void Bind(HardwareManager hardwareManager) {
            // Bind the base class latches
            this.BindBaseLatches(hardwareManager);
        }

        /// <summary>
        /// Gets an attenuator setting value in dB.
        /// </summary>
        public virtual double GetCurrentValueInDB() {
            int readValue = 0;

            // The actual hw latch value is read to get the current value in dB rather than using a stored variable.
            readValue = this.GetLatchValue();
            // Derived classes strip bits that do not take part in the mapping, so that the reverse
            // lookup finds a map entry.
            readValue = this.MaskOutDontCareBits(readValue);

            return this.GetValueMapping(readValue);
        }

        /// <summary>
        /// Sets an attenuator setting value in dB.
        /// </summary>
        /// <param name="valueInDB">The value in dB for the attenuator</param>
        /// <param name="settleNow">True will flush IOBuffer and use wall clock settling for generic attenuators.</param>
        public virtual void SetCurrentValueInDB(double valueInDB, bool settleNow) {
            // Write the setting to hardware only when this attenuator is not locked.
            if (this.Locked) {
                // A locked attenuator silently ignores the request. Callers get no indication that
                // nothing was written.
                return;
            }

            // Set attenuator value in dB to an upper boundary if it goes over the max.
            if (valueInDB >= this.m_MaxValueInDB) {
                valueInDB = this.m_MaxValueInDB;
            }
            // Set attenuator value in dB to a lower boundary if it goes under the min.
            else if (valueInDB <= this.m_MinValueInDB) {
                valueInDB = this.m_MinValueInDB;
            }

            // The raw latch value is compared without MaskOutDontCareBits. A masked-off difference
            // therefore still counts as a change.
            int currentValue = this.GetLatchValue();

            // Get a mapped value from a value in dB.
            int latchValue = this.GetLatchMapping(valueInDB);

            // Set a latch only when the mapped value is different from the current latch value.
            if (currentValue != latchValue) {
                this.SetLatch(latchValue);
                if (this.SettlingInMilliSecs > 0.0) {
                    // With no SMI latch, settling is either a blocking wall-clock wait after
                    // flushing, or a time queued on the settling engine in microseconds. For
                    // example, 3 ms is queued as 3000 µs.
                    if (this.SettlingLatch == null) {
                        // settleNow == true for an immediate wall clock settle.
                        if (settleNow) {
                            this.FlushIoBuffers();
                            SystemTimer.Tarry(this.m_SettlingInMilliSecs / 1000.0);
                        }
                        else {
                            this.m_HadsHardwareSettling.QueueSettlingTimeuSec(((uint)(this.m_SettlingInMilliSecs * 1000.0)));
                        }
                    }
                    else {
                        // With an SMI latch, the hardware counts the settling itself, so only a
                        // flush is needed to push the write out.
                        this.FlushIoBuffers();
                    }
                }
            }
        }

        /// <summary>
        /// Read a latch value from the bound hardware.
        /// </summary>
        /// <returns>Hardware latch value</returns>
        public virtual int GetLatchValue() {
            int readValue = 0;
            this.ValueLatch.Get(ref readValue);

            return readValue;
        }

        /// <summary>
        /// Set the latch with a given latch value.
        /// </summary>
        /// <param name="latchValue">the hardware latch value</param>
        public virtual void SetLatchValue(int latchValue)
        {
            this.SetLatchValue(latchValue, false);
        }

        /// <summary>
        /// Set the latch with a given latch value.
        /// </summary>
        /// <param name="latchValue">the hardware latch value</param>
        /// <param name="settleNow">True will flush IOBuffer and use wall clock settling for generic attenuators.</param>
        public virtual void SetLatchValue(int latchValue, bool settleNow) {
            if (this.Locked) {
                return;
            }

            // If the provided latch value is a valid one,
            if (this.m_ValueMap.ContainsValue(latchValue)) {
                this.SetLatch(latchValue);

                if (this.SettlingInMilliSecs > 0.0) {
                    if (this.SettlingLatch == null) {
                        // settleNow == true for an immediate wall clock settle.
                        if (settleNow) {
                            this.FlushIoBuffers();
                            SystemTimer.Tarry(this.m_SettlingInMilliSecs / 1000.0);
                        }
                        else {
                            this.m_HadsHardwareSettling.QueueSettlingTimeuSec(((uint)(this.m_SettlingInMilliSecs * 1000.0)));
                        }
                    }
                    else {
                        this.FlushIoBuffers();
                    }
                }
            }
        }

        /// <summary>
        /// Learn a map an attenuator value in dB to a latch setting
        /// </summary>
        /// <param name="valueInDB">attenutor setting|value in dB</param>
        /// <return>The hardware latch setting of this attenuator</return>
        public virtual int GetLatchMapping(double valueInDB) {
            int rtnValue = 0;

            // If the input value is greater than the max, 
            if (valueInDB >= this.m_MaxValueInDB) {
                rtnValue = this.m_MaxLatchSetting;// use the hw max latch setting value.
            }
            // If the input value is less than the min,
            else if (valueInDB <= this.m_MinValueInDB) {
                rtnValue = this.m_MinLatchSetting;// use the hw min latch setting value.
            }
            else {
                // A dB value that is not exactly a key uses the latch of the nearest mapped dB
                // value, because double keys must match exactly.
                if (!this.m_ValueMap.TryGetValue(valueInDB, out rtnValue) && this.m_ValueMap.Count > 0) {
                    rtnValue = this.m_ValueMap.OrderBy(kvp => Math.Abs(kvp.Key - valueInDB)).First().Value;
                }
            }

            return rtnValue;
        }

        /// <summary>
        /// Learn an attenutor value in dB from latchValue.
        /// </summary>
        /// <return>A value (in dB) set by latchValue</return>
        public virtual double GetValueMapping(int latchValue) {
            double rtnValue = 0;

            // This seemingly redundant code is here for consistency; the map can handle this.
            int maxLatch = Math.Max(this.m_MinLatchSetting, this.m_MaxLatchSetting);
            int minLatch = Math.Min(this.m_MinLatchSetting, this.m_MaxLatchSetting);
            if (latchValue >= maxLatch) {
                latchValue = maxLatch;
            }
            else if (latchValue <= minLatch) {
                latchValue = minLatch;
            }

            // This is a linear reverse search. If the same latch value appears under several dB
            // keys, the first one enumerated wins. If nothing matches, it returns 0 dB.
            foreach (KeyValuePair<double, int> kvp in this.m_ValueMap) {
                if (kvp.Value == latchValue) {
                    rtnValue = kvp.Key;
                    break;
                }
            }

            return rtnValue;
        }

        /// <summary>
        /// Mask out some of the latch bits if you need to do so such as VCM attenuators,
        /// which have 1bit with only 2 valid settings and 1bit with only 3 valid settings.
        /// Override this method in a derived class as you need.
        /// </summary>
        /// <param name="latchValue">The latch binary data that this method masks the "don't care" bits out.</param>
        /// <returns>latch value in hex with "don't care" bits masked out.</returns>
        protected virtual int MaskOutDontCareBits(int latchValue) {
            return latchValue;
        }

        /// <summary>
        /// Get the attenuator setting in dB for an index.
        /// </summary>
        public virtual double GetAttenuatorSettingFromIndex(int index)
        {
            // The base class has no index mapping and always returns 0.
            return 0;
        }

        protected virtual void SetLatch(int latchValue) {
            this.ValueLatch.Set(latchValue);
        }

        /// <summary>
        /// Bind the latches in the base class.
        /// Note that SettlingLatch could be null in some classes.
        /// </summary>
        /// <param name="hardwareManager">A hardware manager</param>
        protected void BindBaseLatches(HardwareManager hardwareManager) {
            // ValueLatch must be assigned before Bind. SettlingLatch is optional.
            this.ValueLatch.Bind(hardwareManager);
            if (this.SettlingLatch != null) {
                this.SettlingLatch.Bind(hardwareManager);
            }
        }

        /// <summary>
        /// Initialize the member m_ValueMap with the given parameters.
        /// </summary>
        /// <param name="valueInDB">The value in dB for the attenuator</param>
        /// <param name="latchValue">Corresponding latch value for valueInDB.</param>
        /// <param name="forceUpdate">Update the mapping if the latch already exists.</param>
        protected void InitValueMap(double valueInDB, int latchValue, bool forceUpdate = true)
        {
            // With forceUpdate false, the first mapping for a dB value is kept and later ones are
            // ignored.
            if (forceUpdate)
            {
                this.m_ValueMap[valueInDB] = latchValue;
            }
            else
            {
                if (!this.m_ValueMap.ContainsKey(valueInDB))
                {
                    this.m_ValueMap[valueInDB] = latchValue;
                }
            }
        }

        #endregion
    }
}
