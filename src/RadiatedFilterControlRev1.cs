/*
 * Drives the radiated-path preselector hardware through latches: the band path select, a 0.5-step
 * attenuator, two preamp switches, per-filter tuning slope and offset registers for three tune
 * voltages, and per-filter RAM offset lookup tables. Bind must run first to attach every latch,
 * fetch the preamp switches and hook an attenuator cal-file change handler. Init then sets m_sync
 * so every setter writes hardware even when its cached value matches, loads all filter latches
 * from alignment cal files, and clears m_sync so later setters write only on change. Attenuation
 * values from the cal-file event are kept in a table keyed by band number and applied whenever
 * BandSelect is assigned. The EEPROM region copies alignment cal files to and from checksummed
 * EEPROM images by file number: tuning files of 9 entries (temperature, timestamp, seven
 * coefficients) and RAM offset files of 142 entries, with temperature and checksum stored in
 * network byte order.
 */
using System;
using System.Net;
using System.Collections;
using System.Diagnostics;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.EepromData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    // API_DOC_INDEXER IGNORE BEGIN
    public class RadiatedFilterControlRev1 : RadiatedFilterControl
    {
        /// <summary>
        /// Number of preselector filters handled here; it sizes the address tables, the per-tune
        /// RAM arrays (20 entries per filter, 140 in all) and the seven coefficients of each tuning
        /// EEPROM image.
        /// </summary>
        const int MAX_FILTERS = 7;
        /// <summary>
        /// Index and file-number constants for the EEPROM cal files; WriteCalFile and ReadCalFile
        /// switch on the file numbers, and the index constants mark where temperature, timestamp
        /// and coefficients sit in a cal file's index list.
        /// </summary>
        private class EepromCalDataEnum
        {
            /// <summary>
            /// Every tuning and RAM offset cal file keeps its temperature at index 0 and its
            /// timestamp at index 1, with coefficients following from index 2.
            /// </summary>
            public const int TuneTemperatureIndex = 0;
            public const int TuneDateTimeIndex = 1;

            /// <summary>
            /// One file number per tune voltage in each group; WriteCalFile and ReadCalFile route
            /// the six tuning numbers to the tuning methods and the three RAM numbers to the RAM
            /// methods, and only trace any other number.
            /// </summary>
            public const int V1TuningSlopeFileNum = 4870;
            public const int V2TuningSlopeFileNum = 4871;
            public const int V3TuningSlopeFileNum = 4872;

            public const int V1TuningOffsetFileNum = 4880;
            public const int V2TuningOffsetFileNum = 4881;
            public const int V3TuningOffsetFileNum = 4882;

            public const int V1RamOffsetFileNum = 4890;
            public const int V2RamOffsetFileNum = 4891;
            public const int V3RamOffsetFileNum = 4892;

            /// <summary>
            /// Indices 2 through 8 give seven tuning coefficients, one per filter, at slot index −
            /// 2, so index 8 fills slot 6; InitializeFilterLatches sends index 8 to filter 1 and
            /// indices 2–7 to filters 2–7.
            /// </summary>
            public const int FirstTuningIndex = 2;
            public const int LastTuningIndex = 8;

            /// <summary>
            /// Indices 2 through 141 hold 140 RAM offset values, 20 per filter; tune 1 and tune 2
            /// files use slot index − 2, while tune 3 files keep only indices 82–141.
            /// </summary>
            public const int FirstRamOffsetIndex = 2;
            public const int LastRamOffsetIndex = 141;
        }


        /// <summary>
        /// Latches for the third tune's ramp DAC and the extra tuning and lookup-table registers of
        /// this revision. Bind calls Bind on each one, so each must hold an object by then; the
        /// setters below skip the write when their latch is null.
        /// </summary>
        public Latch RadRampDacTune3Latch;
        public Latch RadRampDacTune3ReadbackLatch;
        public Latch RadTuningSlopeTune1F7Latch;
        public Latch RadTuningSlopeTune2F7Latch;
        public Latch RadTuningOffsetTune1F7Latch;
        public Latch RadTuningOffsetTune2F7Latch;
        public Latch RadTuningSlopeTune3F1Latch;
        public Latch RadTuningSlopeTune3F2Latch;
        public Latch RadTuningSlopeTune3F3Latch;
        public Latch RadTuningSlopeTune3F4Latch;
        public Latch RadTuningSlopeTune3F5Latch;
        public Latch RadTuningSlopeTune3F6Latch;
        public Latch RadTuningSlopeTune3F7Latch;
        public Latch RadTuningOffsetTune3F1Latch;
        public Latch RadTuningOffsetTune3F2Latch;
        public Latch RadTuningOffsetTune3F3Latch;
        public Latch RadTuningOffsetTune3F4Latch;
        public Latch RadTuningOffsetTune3F5Latch;
        public Latch RadTuningOffsetTune3F6Latch;
        public Latch RadTuningOffsetTune3F7Latch;
        /// <summary>
        /// Per-filter, per-tune write and read data latches for the RAM offset lookup tables, named
        /// by filter (F) and tune (T). InitializeFilterLatches writes entries through the write
        /// latches after loading RadOffsetLookupTableAddressLatch; the read latches are only bound
        /// here.
        /// </summary>
        public Latch RadF7T1OffsetLookupTableWriteDataLatch;
        public Latch RadF7T1OffsetLookupTableReadDataLatch;
        public Latch RadF7T2OffsetLookupTableWriteDataLatch;
        public Latch RadF7T2OffsetLookupTableReadDataLatch;
        public Latch RadF1T3OffsetLookupTableWriteDataLatch;
        public Latch RadF1T3OffsetLookupTableReadDataLatch;
        public Latch RadF2T3OffsetLookupTableWriteDataLatch;
        public Latch RadF2T3OffsetLookupTableReadDataLatch;
        public Latch RadF3T3OffsetLookupTableWriteDataLatch;
        public Latch RadF3T3OffsetLookupTableReadDataLatch;
        public Latch RadF4T3OffsetLookupTableWriteDataLatch;
        public Latch RadF4T3OffsetLookupTableReadDataLatch;
        public Latch RadF5T3OffsetLookupTableWriteDataLatch;
        public Latch RadF5T3OffsetLookupTableReadDataLatch;
        public Latch RadF6T3OffsetLookupTableWriteDataLatch;
        public Latch RadF6T3OffsetLookupTableReadDataLatch;
        public Latch RadF7T3OffsetLookupTableWriteDataLatch;
        public Latch RadF7T3OffsetLookupTableReadDataLatch;

        // Align eeprom latches
        public EepromLatch RadV3TuningSlopeEEProm;
        public EepromLatch RadV3TuningOffsetEEProm;
        /// <summary>
        /// The third tune's RAM offset image holds 60 coefficients (VRAMOFFSETBYTELEN_TUNE3 bytes)
        /// rather than the 140 used for the first two tunes.
        /// </summary>
        public EepromLatch RadV3RamOffsetEEProm;

        // V1 hardware --> Power Control Rev1
        public Latch RadVarStepAttLatch;

        // Preamp switches: control low and high band preamp state
        private BasicSwitch m_preampHighSwitch;
        /// <summary>
        /// Looked up in Bind together with m_preampHighSwitch; RadiatedPreampState always moves the
        /// two switches to the same position.
        /// </summary>
        private BasicSwitch m_preampLowSwitch;



        // Rev 1b fields
        protected int m_RadTuningSlopeTune1F7;
        /// <summary>
        /// These ints cache the last value each setter wrote; they serve only to skip repeated
        /// writes while m_sync is false, since the tuning getters read the latches instead.
        /// </summary>
        protected int m_RadTuningSlopeTune2F7;
        protected int m_RadTuningOffsetTune1F7;
        protected int m_RadTuningOffsetTune2F7;
        protected int m_RadTuningSlopeTune3F1;
        protected int m_RadTuningSlopeTune3F2;
        protected int m_RadTuningSlopeTune3F3;
        protected int m_RadTuningSlopeTune3F4;
        protected int m_RadTuningSlopeTune3F5;
        protected int m_RadTuningSlopeTune3F6;
        protected int m_RadTuningSlopeTune3F7;
        protected int m_RadTuningOffsetTune3F1;
        protected int m_RadTuningOffsetTune3F2;
        protected int m_RadTuningOffsetTune3F3;
        protected int m_RadTuningOffsetTune3F4;
        protected int m_RadTuningOffsetTune3F5;
        protected int m_RadTuningOffsetTune3F6;
        protected int m_RadTuningOffsetTune3F7;
        /// <summary>
        /// Last values written through the lookup-table data properties. Those properties are
        /// write-only, and InitializeFilterLatches writes the same latches directly without
        /// updating these fields.
        /// </summary>
        protected int m_RadF7T1OffsetLookupTableWriteData;
        protected int m_RadF7T2OffsetLookupTableWriteData;
        protected int m_RadF1T3OffsetLookupTableWriteData;
        protected int m_RadF2T3OffsetLookupTableWriteData;
        protected int m_RadF3T3OffsetLookupTableWriteData;
        protected int m_RadF4T3OffsetLookupTableWriteData;
        protected int m_RadF5T3OffsetLookupTableWriteData;
        protected int m_RadF6T3OffsetLookupTableWriteData;
        protected int m_RadF7T3OffsetLookupTableWriteData;
        /// <summary>
        /// Last ramp DAC value for tune 3; it changes only when RadRampDacTune3Latch is non-null.
        /// </summary>
        protected uint m_RadRampDacTune3;
        /// <summary>
        /// Last attenuation accepted by RadVarStepAtt, after clamping to the 0–15.5 range.
        /// </summary>
        protected double m_RadVarStepAtt;

        /// <summary>
        /// Preamp state last written through RadiatedPreampState; Init resets it to false without
        /// moving the switches.
        /// </summary>
        private bool m_PreampState;
        /// <summary>
        /// Attenuation per band, keyed by the band number as a string (for example "4") and holding
        /// the boxed value from the cal-file event; filled only by RFPreselVarStepAttChanged and
        /// read only by BandSelect.
        /// </summary>
        private Hashtable m_RfPreselVarStepAtten;

        // Constants to calculate length of Align RAM data VAR or EEPROM CalFile
        const int VTUNINGCOEFFLEN = 14; // length of v-tune coefficients
        /// <summary>
        /// Totals 2 + 8 + 14 + 2 = 26 bytes per tuning image.
        /// </summary>
        const int VTUNINGBYTELEN = 2 + 8 + VTUNINGCOEFFLEN + 2; // 2 temperature + 8 datetime + coeffs + 2 checksum

        /// <summary>
        /// 2 × 7 × 20 = 280 coefficient bytes, which makes VRAMOFFSETBYTELEN 2 + 8 + 280 + 2 = 292
        /// bytes.
        /// </summary>
        const int VRAMOFFSETCOEFFLEN = 2 * MAX_FILTERS * 20; // 2 bytes * 7 filters * 20
        const int VRAMOFFSETBYTELEN = 2 + 8 + VRAMOFFSETCOEFFLEN + 2; // 2 temperature + 8 datetime + coeffs + 2 checksum

        /// <summary>
        /// 120 coefficient bytes for the third tune, so its image is 2 + 8 + 120 + 2 = 132 bytes.
        /// </summary>
        const int VRAMOFFSETCOEFFLEN_TUNE3 = 2 * 60; // 2 bytes * 60 coefficients
        const int VRAMOFFSETBYTELEN_TUNE3 = 2 + 8 + VRAMOFFSETCOEFFLEN_TUNE3 + 2; // 2 temperature + 8 datetime + coeffs + 2 checksum

        /// <summary>
        /// The attenuation table starts empty, so until the cal-file event fires BandSelect leaves
        /// the attenuator unchanged.
        /// </summary>
        public RadiatedFilterControlRev1()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing RadiatedFilterControlRev1 object");
            m_RfPreselVarStepAtten = new Hashtable();
        }

        /// <summary>
        /// Selects the radiated signal path. The setter writes the band's number to
        /// RadPathSelectLatch (Band1 → 1 through Band9 → 9) and then applies any attenuation stored
        /// for that band; the getter returns the cached band.
        /// </summary>
        public override RFPresel_BandLockEnum BandSelect
        {
            get
            {
                return m_FilterBandSelected;
            }
            set
            {
                // The path latch is skipped when the band is unchanged unless m_sync is set, but
                // the attenuation lookup after this block runs on every assignment.
                if (m_FilterBandSelected != value || m_sync)
                {
                    m_FilterBandSelected = value;
                    // A value outside Band1–Band9 is still stored in m_FilterBandSelected but
                    // writes nothing to the latch.
                    switch (value)
                    {
                        case RFPresel_BandLockEnum.Band1:
                            RadPathSelectLatch.Set(1);
                            break;
                        case RFPresel_BandLockEnum.Band2:
                            RadPathSelectLatch.Set(2);
                            break;
                        case RFPresel_BandLockEnum.Band3:
                            RadPathSelectLatch.Set(3);
                            break;
                        case RFPresel_BandLockEnum.Band4:
                            RadPathSelectLatch.Set(4);
                            break;
                        case RFPresel_BandLockEnum.Band5:
                            RadPathSelectLatch.Set(5);
                            break;
                        case RFPresel_BandLockEnum.Band6:
                            RadPathSelectLatch.Set(6);
                            break;
                        case RFPresel_BandLockEnum.Band7:
                            RadPathSelectLatch.Set(7);
                            break;
                        case RFPresel_BandLockEnum.Band8:
                            RadPathSelectLatch.Set(8);
                            break;
                        case RFPresel_BandLockEnum.Band9:
                            RadPathSelectLatch.Set(9);
                            break;
                    }
                }
                // The attenuation is looked up by the band's integer value as a string, such as
                // "3". The table is filled only through RFPreselVarStepAttChanged; a band without
                // an entry keeps the current attenuation.
                string key = ((int)value).ToString();
                if (m_RfPreselVarStepAtten[key] != null)
                {
                    RadVarStepAtt = (double)(m_RfPreselVarStepAtten[key]);
                }
            }
        }

        /// <summary>
        /// Attenuation for the variable step attenuator in 0.5 steps. The setter checks the step,
        /// clamps to 0–15.5 and writes value × 2 to RadVarStepAttLatch as a five-bit code; the
        /// getter returns the cached value.
        /// </summary>
        public double RadVarStepAtt
        {
            get
            {
                return m_RadVarStepAtt;
            }
            set
            {
                // The change test uses the requested value before clamping, so asking for 20 while
                // already at 15.5 writes code 31 to the latch again.
                if (m_RadVarStepAtt != value || m_sync)
                {
                    // Rejects any value that is not a whole number of 0.5 steps: 3.5 / 0.5 = 7
                    // passes, while 3.3 / 0.5 = 6.6 has ceiling 7 and throws. The check comes
                    // before clamping, so out-of-range multiples such as 20 or −1 pass and are
                    // clamped to 15.5 and 0.
                    if (Math.Ceiling(value / 0.5) != (value / 0.5))
                    {
                        throw new System.ArgumentException("RadiatedFilterControlRev1::set_RadVarStepAtt(): Invalid input. It has to be in 0.5 precision");
                    }

                    if (value > 15.5)
                    {
                        value = 15.5;
                    }

                    if (value < 0)
                    {
                        value = 0;
                    }

                    // Greedy split over bit weights 0.5, 1, 2, 4 and 8, largest first, where
                    // weight i sets bit i. For 11.5: 8 fits (bit 4, rest 3.5), 4 does not, 2 fits
                    // (bit 2, rest 1.5), 1 fits (bit 1, rest 0.5), 0.5 fits (bit 0), giving 16 + 4
                    // + 2 + 1 = 23, which is 11.5 × 2. With the value capped at 15.5, each weight
                    // fits at most once, so the code tops out at 31.
                    double[] attenBitValue = { 0.5, 1, 2, 4, 8 };
                    double tempValue = value;
                    int attenLatchValue = 0;

                    for (int i = attenBitValue.Length - 1; i > -1; i--)
                    {
                        if (Math.Floor((tempValue / attenBitValue[i])) > 0)
                        {
                            tempValue = tempValue - (Math.Floor((tempValue / attenBitValue[i])) * attenBitValue[i]);
                            attenLatchValue = attenLatchValue + (int)Math.Pow(2, (i));
                        }
                    }
                    // The cache takes the clamped value, so the getter reports 15.5 after a
                    // request of 20.
                    m_RadVarStepAtt = value;
                    // The latch receives the bit code, not the attenuation: 0.5 → 1, 15.5 → 31, 0
                    // → 0.
                    RadVarStepAttLatch.Set(attenLatchValue);
                    SystemTimer.Tarry(0.0001);
                }
            }
        }

        /// <summary>
        /// true closes both preamp switches and false opens both; the getter returns the cached
        /// state rather than asking the switches.
        /// </summary>
        public bool RadiatedPreampState
        {
            get
            {
                return m_PreampState;
            }
            set
            {
                if (m_PreampState != value || m_sync)
                {
                    m_PreampState = value;
                    m_preampHighSwitch.SwitchPosition = m_PreampState ? BasicSwitch.PositionEnum.Closed : BasicSwitch.PositionEnum.Opened;
                    m_preampLowSwitch.SwitchPosition = m_PreampState ? BasicSwitch.PositionEnum.Closed : BasicSwitch.PositionEnum.Opened;
                    // The wait runs only when a write happened, after both switches have moved.
                    SystemTimer.Tarry(0.02);
                }
            }
        }

        /// <summary>
        /// Ramp DAC setting for tune 3. When RadRampDacTune3Latch is null the request is dropped
        /// and the cache keeps its old value, so a later request with the same value is not
        /// skipped.
        /// </summary>
        public UInt32 RadRampDacTune3
        {
            get
            {
                return m_RadRampDacTune3;
            }
            set
            {
                if (m_RadRampDacTune3 != value || m_sync)
                {
                    if (RadRampDacTune3Latch != null)
                    {
                        m_RadRampDacTune3 = value;
                        RadRampDacTune3Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Tuning slope register for filter 7 on tune 1. This and the tuning properties that follow
        /// share one pattern: the getter reads the value back from the latch, not the cache, and
        /// the setter writes only on a change or while m_sync is set, and only when the latch is
        /// non-null.
        /// </summary>
        public int RadTuningSlopeTune1F7
        {
            get
            {
                int val = 0;
                RadTuningSlopeTune1F7Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningSlopeTune1F7 != value || m_sync)
                {
                    if (RadTuningSlopeTune1F7Latch != null)
                    {
                        m_RadTuningSlopeTune1F7 = value;
                        RadTuningSlopeTune1F7Latch.Set(value);
                    }
                }
            }
        }
        /// <summary>
        /// Tune 1 and tune 2 have only their filter-7 registers as properties here; filters 1–6 for
        /// those tunes use latches of the base type, which InitializeFilterLatches loads.
        /// </summary>
        public int RadTuningSlopeTune2F7
        {
            get
            {
                int val = 0;
                RadTuningSlopeTune2F7Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningSlopeTune2F7 != value || m_sync)
                {
                    if (RadTuningSlopeTune2F7Latch != null)
                    {
                        m_RadTuningSlopeTune2F7 = value;
                        RadTuningSlopeTune2F7Latch.Set(value);
                    }
                }
            }
        }
        public int RadTuningOffsetTune1F7
        {
            get
            {
                int val = 0;
                RadTuningOffsetTune1F7Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningOffsetTune1F7 != value || m_sync)
                {
                    if (RadTuningOffsetTune1F7Latch != null)
                    {
                        m_RadTuningOffsetTune1F7 = value;
                        RadTuningOffsetTune1F7Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune2F7
        {
            get
            {
                int val = 0;
                RadTuningOffsetTune2F7Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningOffsetTune2F7 != value || m_sync)
                {
                    if (RadTuningOffsetTune2F7Latch != null)
                    {
                        m_RadTuningOffsetTune2F7 = value;
                        RadTuningOffsetTune2F7Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Tune 3 has its own slope and offset register for each of filters F1 to F7;
        /// InitializeFilterLatches loads them only when the tune-3 cal files exist.
        /// </summary>
        public int RadTuningSlopeTune3F1
        {
            get
            {
                int val = 0;
                RadTuningSlopeTune3F1Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningSlopeTune3F1 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F1Latch != null)
                    {
                        m_RadTuningSlopeTune3F1 = value;
                        RadTuningSlopeTune3F1Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune3F2
        {
            get
            {
                int val = 0;
                RadTuningSlopeTune3F2Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningSlopeTune3F2 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F2Latch != null)
                    {
                        m_RadTuningSlopeTune3F2 = value;
                        RadTuningSlopeTune3F2Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune3F3
        {
            get
            {
                int val = 0;
                RadTuningSlopeTune3F3Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningSlopeTune3F3 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F3Latch != null)
                    {
                        m_RadTuningSlopeTune3F3 = value;
                        RadTuningSlopeTune3F3Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune3F4
        {
            get
            {
                int val = 0;
                RadTuningSlopeTune3F4Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningSlopeTune3F4 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F4Latch != null)
                    {
                        m_RadTuningSlopeTune3F4 = value;
                        RadTuningSlopeTune3F4Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune3F5
        {
            get
            {
                int val = 0;
                RadTuningSlopeTune3F5Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningSlopeTune3F5 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F5Latch != null)
                    {
                        m_RadTuningSlopeTune3F5 = value;
                        RadTuningSlopeTune3F5Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune3F6
        {
            get
            {
                int val = 0;
                RadTuningSlopeTune3F6Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningSlopeTune3F6 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F6Latch != null)
                    {
                        m_RadTuningSlopeTune3F6 = value;
                        RadTuningSlopeTune3F6Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune3F7
        {
            get
            {
                int val = 0;
                RadTuningSlopeTune3F7Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningSlopeTune3F7 != value || m_sync)
                {
                    if (RadTuningSlopeTune3F7Latch != null)
                    {
                        m_RadTuningSlopeTune3F7 = value;
                        RadTuningSlopeTune3F7Latch.Set(value);
                    }
                }
            }
        }


        /// <summary>
        /// Offset counterparts of the tune-3 slope registers, loaded from
        /// RFPreselFilterTuneOffsetVTune3 with the same index order.
        /// </summary>
        public int RadTuningOffsetTune3F1
        {
            get
            {
                int val = 0;
                RadTuningOffsetTune3F1Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningOffsetTune3F1 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F1Latch != null)
                    {
                        m_RadTuningOffsetTune3F1 = value;
                        RadTuningOffsetTune3F1Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune3F2
        {
            get
            {
                int val = 0;
                RadTuningOffsetTune3F2Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningOffsetTune3F2 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F2Latch != null)
                    {
                        m_RadTuningOffsetTune3F2 = value;
                        RadTuningOffsetTune3F2Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune3F3
        {
            get
            {
                int val = 0;
                RadTuningOffsetTune3F3Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningOffsetTune3F3 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F3Latch != null)
                    {
                        m_RadTuningOffsetTune3F3 = value;
                        RadTuningOffsetTune3F3Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune3F4
        {
            get
            {
                int val = 0;
                RadTuningOffsetTune3F4Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningOffsetTune3F4 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F4Latch != null)
                    {
                        m_RadTuningOffsetTune3F4 = value;
                        RadTuningOffsetTune3F4Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune3F5
        {
            get
            {
                int val = 0;
                RadTuningOffsetTune3F5Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningOffsetTune3F5 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F5Latch != null)
                    {
                        m_RadTuningOffsetTune3F5 = value;
                        RadTuningOffsetTune3F5Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune3F6
        {
            get
            {
                int val = 0;
                RadTuningOffsetTune3F6Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningOffsetTune3F6 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F6Latch != null)
                    {
                        m_RadTuningOffsetTune3F6 = value;
                        RadTuningOffsetTune3F6Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune3F7
        {
            get
            {
                int val = 0;
                RadTuningOffsetTune3F7Latch.Get(ref val);
                return val;
            }
            set
            {
                if (m_RadTuningOffsetTune3F7 != value || m_sync)
                {
                    if (RadTuningOffsetTune3F7Latch != null)
                    {
                        m_RadTuningOffsetTune3F7 = value;
                        RadTuningOffsetTune3F7Latch.Set(value);
                    }
                }
            }
        }


        /// <summary>
        /// Write-only data ports for single lookup-table entries. These setters do not touch the
        /// address; InitializeFilterLatches loads RadOffsetLookupTableAddressLatch before each data
        /// write.
        /// </summary>
        public int F7T1OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF7T1OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF7T1OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF7T1OffsetLookupTableWriteData = value;
                        RadF7T1OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        public int F7T2OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF7T2OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF7T2OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF7T2OffsetLookupTableWriteData = value;
                        RadF7T2OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }
        public int F1T3OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF1T3OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF1T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF1T3OffsetLookupTableWriteData = value;
                        RadF1T3OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        public int F2T3OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF2T3OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF2T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF2T3OffsetLookupTableWriteData = value;
                        RadF2T3OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }
        public int F3T3OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF3T3OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF3T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF3T3OffsetLookupTableWriteData = value;
                        RadF3T3OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }
        public int F4T3OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF4T3OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF4T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF4T3OffsetLookupTableWriteData = value;
                        RadF4T3OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }
        public int F5T3OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF5T3OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF5T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF5T3OffsetLookupTableWriteData = value;
                        RadF5T3OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }
        public int F6T3OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF6T3OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF6T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF6T3OffsetLookupTableWriteData = value;
                        RadF6T3OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }
        public int F7T3OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF7T3OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF7T3OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF7T3OffsetLookupTableWriteData = value;
                        RadF7T3OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Attaches every latch to the hardware manager after the base class binds its own, fetches
        /// the two preamp switches and subscribes to attenuator cal-file changes; it must run
        /// before Init, whose writes go through these latches.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // Get latches
            RadRampDacTune3Latch.Bind(hwMgr);
            RadRampDacTune3ReadbackLatch.Bind(hwMgr);
            RadTuningSlopeTune1F7Latch.Bind(hwMgr);
            RadTuningSlopeTune2F7Latch.Bind(hwMgr);
            RadTuningOffsetTune1F7Latch.Bind(hwMgr);
            RadTuningOffsetTune2F7Latch.Bind(hwMgr);
            RadTuningSlopeTune3F1Latch.Bind(hwMgr);
            RadTuningSlopeTune3F2Latch.Bind(hwMgr);
            RadTuningSlopeTune3F3Latch.Bind(hwMgr);
            RadTuningSlopeTune3F4Latch.Bind(hwMgr);
            RadTuningSlopeTune3F5Latch.Bind(hwMgr);
            RadTuningSlopeTune3F6Latch.Bind(hwMgr);
            RadTuningSlopeTune3F7Latch.Bind(hwMgr);
            RadTuningOffsetTune3F1Latch.Bind(hwMgr);
            RadTuningOffsetTune3F2Latch.Bind(hwMgr);
            RadTuningOffsetTune3F3Latch.Bind(hwMgr);
            RadTuningOffsetTune3F4Latch.Bind(hwMgr);
            RadTuningOffsetTune3F5Latch.Bind(hwMgr);
            RadTuningOffsetTune3F6Latch.Bind(hwMgr);
            RadTuningOffsetTune3F7Latch.Bind(hwMgr);
            RadF7T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF7T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF7T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF7T2OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF1T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF1T3OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF2T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF2T3OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF3T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF3T3OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF4T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF4T3OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF5T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF5T3OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF6T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF6T3OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF7T3OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF7T3OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadV3TuningSlopeEEProm.Bind(hwMgr);
            RadV3TuningOffsetEEProm.Bind(hwMgr);
            RadV3RamOffsetEEProm.Bind(hwMgr);
            RadVarStepAttLatch.Bind(hwMgr);

            // An as cast leaves a switch null when the named hardware is missing or is not a
            // BasicSwitch.
            m_preampHighSwitch = hwMgr.GetHardware("RadiatedHiBandPreamp") as BasicSwitch;
            m_preampLowSwitch = hwMgr.GetHardware("RadiatedLoBandPreamp") as BasicSwitch;

            // If the attenuator cal file is absent, no handler is attached and the attenuation
            // table stays empty, so BandSelect never changes the attenuator.
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("RFPreselStepAttenuator") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(RFPreselVarStepAttChanged);
            }
        }

        /// <summary>
        /// Brings the hardware to a known state. m_sync stays set for the whole sequence so every
        /// setter writes even when its cached value already matches, then it is cleared so later
        /// calls write only on change; Bind must have run first.
        /// </summary>
        public override void Init()
        {
            m_sync = true;
            InitializeFilterLatches();            //Default value: sync, Send values to HW even they are the same as SW's
            SweepEnable = false;                   //Default value: sweep off
            UseRampDac = false;                    //Default value: RampDac off
            FastSweepEnable = false;
            // Assigns the field directly, so neither preamp switch is moved here.
            m_PreampState = false;

            ResetSweepStrobe();
            m_sync = false;                       //Default value: async, Only send values to HW if they are different as SW's
        }

        /// <summary>
        /// Loads all per-filter tuning registers and RAM offset lookup tables from alignment cal
        /// files. Tuning files put filter 1 at index 8 and filters 2–7 at indices 2–7; RAM offset
        /// files likewise put filter 1's 20 entries last (122–141) and filters 2–7 at indices
        /// 2–121, and this method reorders them into filter order before writing.
        /// </summary>
        public override void InitializeFilterLatches()
        {
            BasicCalFile tuningSlopeTune1File = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneSlopeVTune1") as BasicCalFile;
            // Cal values are doubles; the int casts drop any fractional part before the latch
            // write.
            RadTuningSlopeTune1F1Latch.Set((int)tuningSlopeTune1File[8]);
            RadTuningSlopeTune1F2Latch.Set((int)tuningSlopeTune1File[2]);
            RadTuningSlopeTune1F3Latch.Set((int)tuningSlopeTune1File[3]);
            RadTuningSlopeTune1F4Latch.Set((int)tuningSlopeTune1File[4]);
            RadTuningSlopeTune1F5Latch.Set((int)tuningSlopeTune1File[5]);
            RadTuningSlopeTune1F6Latch.Set((int)tuningSlopeTune1File[6]);
            RadTuningSlopeTune1F7Latch.Set((int)tuningSlopeTune1File[7]);

            BasicCalFile tuningSlopeTune2File = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneSlopeVTune2") as BasicCalFile;
            RadTuningSlopeTune2F1Latch.Set((int)tuningSlopeTune2File[8]);
            RadTuningSlopeTune2F2Latch.Set((int)tuningSlopeTune2File[2]);
            RadTuningSlopeTune2F3Latch.Set((int)tuningSlopeTune2File[3]);
            RadTuningSlopeTune2F4Latch.Set((int)tuningSlopeTune2File[4]);
            RadTuningSlopeTune2F5Latch.Set((int)tuningSlopeTune2File[5]);
            RadTuningSlopeTune2F6Latch.Set((int)tuningSlopeTune2File[6]);
            RadTuningSlopeTune2F7Latch.Set((int)tuningSlopeTune2File[7]);

            BasicCalFile tuningOffsetTune1File = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneOffsetVTune1") as BasicCalFile;
            RadTuningOffsetTune1F1Latch.Set((int)tuningOffsetTune1File[8]);
            RadTuningOffsetTune1F2Latch.Set((int)tuningOffsetTune1File[2]);
            RadTuningOffsetTune1F3Latch.Set((int)tuningOffsetTune1File[3]);
            RadTuningOffsetTune1F4Latch.Set((int)tuningOffsetTune1File[4]);
            RadTuningOffsetTune1F5Latch.Set((int)tuningOffsetTune1File[5]);
            RadTuningOffsetTune1F6Latch.Set((int)tuningOffsetTune1File[6]);
            RadTuningOffsetTune1F7Latch.Set((int)tuningOffsetTune1File[7]);

            BasicCalFile tuningOffsetTune2File = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneOffsetVTune2") as BasicCalFile;
            RadTuningOffsetTune2F1Latch.Set((int)tuningOffsetTune2File[8]);
            RadTuningOffsetTune2F2Latch.Set((int)tuningOffsetTune2File[2]);
            RadTuningOffsetTune2F3Latch.Set((int)tuningOffsetTune2File[3]);
            RadTuningOffsetTune2F4Latch.Set((int)tuningOffsetTune2File[4]);
            RadTuningOffsetTune2F5Latch.Set((int)tuningOffsetTune2File[5]);
            RadTuningOffsetTune2F6Latch.Set((int)tuningOffsetTune2File[6]);
            RadTuningOffsetTune2F7Latch.Set((int)tuningOffsetTune2File[7]);

            // The tune-3 slope and offset files are optional: when either is absent its seven
            // latches keep whatever they held.
            BasicCalFile tuningSlopeTune3File = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneSlopeVTune3") as BasicCalFile;
            if (tuningSlopeTune3File != null)
            {
                RadTuningSlopeTune3F1Latch.Set((int)tuningSlopeTune3File[8]);
                RadTuningSlopeTune3F2Latch.Set((int)tuningSlopeTune3File[2]);
                RadTuningSlopeTune3F3Latch.Set((int)tuningSlopeTune3File[3]);
                RadTuningSlopeTune3F4Latch.Set((int)tuningSlopeTune3File[4]);
                RadTuningSlopeTune3F5Latch.Set((int)tuningSlopeTune3File[5]);
                RadTuningSlopeTune3F6Latch.Set((int)tuningSlopeTune3File[6]);
                RadTuningSlopeTune3F7Latch.Set((int)tuningSlopeTune3File[7]);
            }

            BasicCalFile tuningOffsetTune3File = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneOffsetVTune3") as BasicCalFile;
            if (tuningOffsetTune3File != null)
            {
                RadTuningOffsetTune3F1Latch.Set((int)tuningOffsetTune3File[8]);
                RadTuningOffsetTune3F2Latch.Set((int)tuningOffsetTune3File[2]);
                RadTuningOffsetTune3F3Latch.Set((int)tuningOffsetTune3File[3]);
                RadTuningOffsetTune3F4Latch.Set((int)tuningOffsetTune3File[4]);
                RadTuningOffsetTune3F5Latch.Set((int)tuningOffsetTune3File[5]);
                RadTuningOffsetTune3F6Latch.Set((int)tuningOffsetTune3File[6]);
                RadTuningOffsetTune3F7Latch.Set((int)tuningOffsetTune3File[7]);
            }

            // The address file holds a (length, start address) pair per filter: filter i reads
            // index 2(i+1) for its length and 2(i+1)+1 for its start, so filter 1 uses indices 2
            // and 3 and filter 7 uses 14 and 15.
            BasicCalFile offsetAddressFile = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetAddressRev1") as BasicCalFile;
            double[] length = new double[MAX_FILTERS];
            double[] offset = new double[MAX_FILTERS];
            for (int i = 0; i < MAX_FILTERS; i++)
            {
                length[i] = offsetAddressFile[2 * (i + 1)];
                offset[i] = offsetAddressFile[2 * (i + 1) + 1];
            }

            BasicCalFile tuningRamOffsetTune1File = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetVTune1") as BasicCalFile;
            BasicCalFile tuningRamOffsetTune2File = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetVTune2") as BasicCalFile;
            BasicCalFile tuningRamOffsetTune3File = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetVTune3") as BasicCalFile;

            // One 140-entry array per tune, in filter order, with filter i's values starting at
            // slot 20·i.
            double[] rampDacV1TuningArray = new double[20 * MAX_FILTERS];
            double[] rampDacV2TuningArray = new double[20 * MAX_FILTERS];
            double[] rampDacV3TuningArray = new double[20 * MAX_FILTERS];

            // Eeprom data placed in at end of ramdac data
            for (int i = 0; i < 20; ++i)
            {

                // Slots 0–19 (filter 1) come from the last 20 file entries: i = 0 reads index 0 +
                // 120 + 2 = 122 and i = 19 reads 141.
                rampDacV1TuningArray[i] = tuningRamOffsetTune1File[i + 20 * (MAX_FILTERS - 1) + 2];
                rampDacV2TuningArray[i] = tuningRamOffsetTune2File[i + 20 * (MAX_FILTERS - 1) + 2];
                rampDacV3TuningArray[i] = tuningRamOffsetTune3File[i + 20 * (MAX_FILTERS - 1) + 2];
            }

            // Copy remaining Hw data - start at byte 20
            for (int i = 20; i < 20 * MAX_FILTERS; ++i)
            {

                // Slots 20–139 (filters 2–7) come from file indices 2–121: slot 20 reads index 2
                // and slot 139 reads 121.
                rampDacV1TuningArray[i] = tuningRamOffsetTune1File[i - 18];
                rampDacV2TuningArray[i] = tuningRamOffsetTune2File[i - 18];
                rampDacV3TuningArray[i] = tuningRamOffsetTune3File[i - 18];
            }

            // Writes each filter's first length[i] entries to consecutive table addresses from
            // offset[i], sending the same slot of all three tune arrays to that filter's T1, T2
            // and T3 write latches.
            int counter = 0;
            for (int i = 0; i < MAX_FILTERS; ++i)
            {
                // A length of 0 writes nothing for that filter; because length is a double
                // compared with j, a fractional length such as 2.5 writes 3 entries.
                for (int j = 0; j < length[i]; ++j)
                {
                    // The address latch is loaded before the three data latches for every entry
                    // and offset[i] steps afterwards, so a filter with start 100 and length 5 uses
                    // addresses 100–104.
                    RadOffsetLookupTableAddressLatch.Set((int)offset[i]);
                    switch (i)
                    {
                        case 0:
                            RadF1T1OffsetLookupTableWriteDataLatch.Set((int)rampDacV1TuningArray[counter]);
                            RadF1T2OffsetLookupTableWriteDataLatch.Set((int)rampDacV2TuningArray[counter]);
                            RadF1T3OffsetLookupTableWriteDataLatch.Set((int)rampDacV3TuningArray[counter]);
                            break;
                        case 1:
                            RadF2T1OffsetLookupTableWriteDataLatch.Set((int)rampDacV1TuningArray[counter]);
                            RadF2T2OffsetLookupTableWriteDataLatch.Set((int)rampDacV2TuningArray[counter]);
                            RadF2T3OffsetLookupTableWriteDataLatch.Set((int)rampDacV3TuningArray[counter]);
                            break;
                        case 2:
                            RadF3T1OffsetLookupTableWriteDataLatch.Set((int)rampDacV1TuningArray[counter]);
                            RadF3T2OffsetLookupTableWriteDataLatch.Set((int)rampDacV2TuningArray[counter]);
                            RadF3T3OffsetLookupTableWriteDataLatch.Set((int)rampDacV3TuningArray[counter]);
                            break;
                        case 3:
                            RadF4T1OffsetLookupTableWriteDataLatch.Set((int)rampDacV1TuningArray[counter]);
                            RadF4T2OffsetLookupTableWriteDataLatch.Set((int)rampDacV2TuningArray[counter]);
                            RadF4T3OffsetLookupTableWriteDataLatch.Set((int)rampDacV3TuningArray[counter]);
                            break;
                        case 4:
                            RadF5T1OffsetLookupTableWriteDataLatch.Set((int)rampDacV1TuningArray[counter]);
                            RadF5T2OffsetLookupTableWriteDataLatch.Set((int)rampDacV2TuningArray[counter]);
                            RadF5T3OffsetLookupTableWriteDataLatch.Set((int)rampDacV3TuningArray[counter]);
                            break;
                        case 5:
                            RadF6T1OffsetLookupTableWriteDataLatch.Set((int)rampDacV1TuningArray[counter]);
                            RadF6T2OffsetLookupTableWriteDataLatch.Set((int)rampDacV2TuningArray[counter]);
                            RadF6T3OffsetLookupTableWriteDataLatch.Set((int)rampDacV3TuningArray[counter]);
                            break;
                        case 6:
                            RadF7T1OffsetLookupTableWriteDataLatch.Set((int)rampDacV1TuningArray[counter]);
                            RadF7T2OffsetLookupTableWriteDataLatch.Set((int)rampDacV2TuningArray[counter]);
                            RadF7T3OffsetLookupTableWriteDataLatch.Set((int)rampDacV3TuningArray[counter]);
                            break;
                    }
                    counter++;
                    offset[i]++;
                }
                // Moves counter to the next filter's block at 20·(i+1) whatever the length, so
                // each filter reads from its own 20-slot block; for filter 3 (i = 2) with length
                // 5, slots 40–44 are sent and filter 4 starts at slot 60.
                counter = (i + 1) * 20;
            }
        }

        /// <summary>
        /// ItemChanged handler for the attenuator cal file. The changed index becomes the key, so
        /// the value at index N is used when BandSelect receives the band whose number is N; a
        /// repeated index overwrites the earlier value.
        /// </summary>
        private void RFPreselVarStepAttChanged(object sender, CalFileChangedEventArgs e)
        {
            string key = e.Index.ToString();
            m_RfPreselVarStepAtten[key] = e.Value;
        }
        // API_DOC_INDEXER IGNORE END
        #region Custom EEPROM requests

        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            // Routes an EEPROM write by file number: the six tuning numbers go to the 9-entry
            // tuning layout, the three RAM offset numbers to the 142-entry layout, and any other
            // number is traced and ignored without an error.
            switch (fileN)
            {
                case EepromCalDataEnum.V1TuningSlopeFileNum:
                case EepromCalDataEnum.V2TuningSlopeFileNum:
                case EepromCalDataEnum.V3TuningSlopeFileNum:
                case EepromCalDataEnum.V1TuningOffsetFileNum:
                case EepromCalDataEnum.V2TuningOffsetFileNum:
                case EepromCalDataEnum.V3TuningOffsetFileNum:
                    WriteTuningAlignEepromData(fileN, file);
                    break;

                case EepromCalDataEnum.V1RamOffsetFileNum:
                case EepromCalDataEnum.V2RamOffsetFileNum:
                case EepromCalDataEnum.V3RamOffsetFileNum:
                    WriteRamAlignEepromData(fileN, file);
                    break;

                default:
                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("RadiatedFilterControlRev1::WriteCalFile(): File number {0} not supported", fileN));
                    break;
            }
        }

        /// <summary>
        /// Mirror of WriteCalFile for reads, with the same routing and the same trace-only handling
        /// of unsupported file numbers.
        /// </summary>
        public override void ReadCalFile(int fileN, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file)
        {
            switch (fileN)
            {
                case EepromCalDataEnum.V1TuningSlopeFileNum:
                case EepromCalDataEnum.V2TuningSlopeFileNum:
                case EepromCalDataEnum.V3TuningSlopeFileNum:
                case EepromCalDataEnum.V1TuningOffsetFileNum:
                case EepromCalDataEnum.V2TuningOffsetFileNum:
                case EepromCalDataEnum.V3TuningOffsetFileNum:
                    ReadTuningAlignEepromData(fileN, file);
                    break;

                case EepromCalDataEnum.V1RamOffsetFileNum:
                case EepromCalDataEnum.V2RamOffsetFileNum:
                case EepromCalDataEnum.V3RamOffsetFileNum:
                    ReadRamAlignEepromData(fileN, file);
                    break;

                default:
                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("RadiatedFilterControl::ReadCalFile(): File number {0} not supported", fileN));
                    break;
            }
        }

        /// <summary>
        /// Packs a 9-entry tuning cal file into a 26-byte EEPROM image and writes it. The file
        /// number selects the EEPROM latch behind the image; each entry is placed by its index,
        /// then the checksum is computed over the filled image and written with it.
        /// </summary>
        protected override void WriteTuningAlignEepromData(int fileN, BasicCalFile file)
        {
            RadiatedFilterControl.VTuningAlignEepromData vTuningData;
            switch (fileN)
            {
                case EepromCalDataEnum.V1TuningSlopeFileNum:
                    vTuningData = new RadiatedFilterControl.VTuningAlignEepromData(RadV1TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V2TuningSlopeFileNum:
                    vTuningData = new RadiatedFilterControl.VTuningAlignEepromData(RadV2TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V3TuningSlopeFileNum:
                    vTuningData = new RadiatedFilterControl.VTuningAlignEepromData(RadV3TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V1TuningOffsetFileNum:
                    vTuningData = new RadiatedFilterControl.VTuningAlignEepromData(RadV1TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V2TuningOffsetFileNum:
                    vTuningData = new RadiatedFilterControl.VTuningAlignEepromData(RadV2TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V3TuningOffsetFileNum:
                    vTuningData = new RadiatedFilterControl.VTuningAlignEepromData(RadV3TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                // A number outside the six tuning files returns without touching the EEPROM.
                default:
                    return;
            }

            // The file must list exactly 9 indices, for temperature, timestamp and seven
            // coefficients; any other count throws before anything is written.
            if (file.Indices == null || file.Indices.Count != 9)
            {
                throw new Exception(string.Format("RadiatedFilterControlRev1::WriteTuningAlignEepromData({0}): DataTable count error", file.FileName));
            }

            double calData;
            foreach (int index in file.Indices)
            {
                calData = file[index];
                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        // Temperature is stored as hundredths in a 16-bit value in network byte
                        // order: 25.37 becomes 2537.5, truncated to 2537. The +0.5 rounds to
                        // nearest only for positive values, since the cast truncates toward zero.
                        vTuningData.VTuningTemp = IPAddress.HostToNetworkOrder((Int16)((calData * 100.0) + 0.5));
                        break;

                    case EepromCalDataEnum.TuneDateTimeIndex:
                        // EepromConverter turns the timestamp into its 64-bit EEPROM form;
                        // ReadTuningAlignEepromData reverses it with ConvertEepromDataToCalData.
                        vTuningData.VTuningDateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(calData, EepromConverter.EepromDataType.UInt64);
                        break;

                    default:
                        // Indices 2–8 fill coefficients 0–6; any other index, such as 9, throws,
                        // and since Write is not reached the EEPROM keeps its previous image.
                        if (index >= EepromCalDataEnum.FirstTuningIndex && index <= EepromCalDataEnum.LastTuningIndex)
                        {
                            // Coefficients are cast to UInt16 here with no byte swap, unlike the
                            // temperature and checksum.
                            vTuningData.VTuningCoefficients[index - EepromCalDataEnum.FirstTuningIndex] = (UInt16)calData;
                        }
                        else
                        {
                            throw new Exception(string.Format("RadiatedFilterControlRev1::WriteTuningAlignEepromData({0}): DataTable overflow", file.FileName));
                        }
                        break;
                }
            }

            // The byte swap puts the checksum in network order, the form ReadTuningAlignEepromData
            // swaps back before comparing.
            vTuningData.CheckSum = IPAddress.HostToNetworkOrder(vTuningData.ComputeCheckSum()); // make sure to compute checksum after all data value assigned from input file
            vTuningData.Write();
        }

        /// <summary>
        /// Reads a tuning EEPROM image back into a 9-entry cal file. The image is read and its
        /// checksum verified before any file entry changes, so a mismatch throws and leaves the
        /// file as it was.
        /// </summary>
        protected override void ReadTuningAlignEepromData(int fileN, BasicCalFile file)
        {
            RadiatedFilterControl.VTuningAlignEepromData vTuningData;
            switch (fileN)
            {
                case EepromCalDataEnum.V1TuningSlopeFileNum:
                    vTuningData = new RadiatedFilterControl.VTuningAlignEepromData(RadV1TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V2TuningSlopeFileNum:
                    vTuningData = new RadiatedFilterControl.VTuningAlignEepromData(RadV2TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V3TuningSlopeFileNum:
                    vTuningData = new RadiatedFilterControl.VTuningAlignEepromData(RadV3TuningSlopeEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V1TuningOffsetFileNum:
                    vTuningData = new RadiatedFilterControl.VTuningAlignEepromData(RadV1TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V2TuningOffsetFileNum:
                    vTuningData = new RadiatedFilterControl.VTuningAlignEepromData(RadV2TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                case EepromCalDataEnum.V3TuningOffsetFileNum:
                    vTuningData = new RadiatedFilterControl.VTuningAlignEepromData(RadV3TuningOffsetEEProm, MAX_FILTERS, VTUNINGBYTELEN);
                    break;
                default:
                    return;
            }

            // The count check runs before the EEPROM read, so a file with the wrong number of
            // indices causes no hardware access.
            if (file.Indices == null || file.Indices.Count != 9)
            {
                throw new Exception(string.Format("RadiatedFilterControlRev1::ReadTuningAlignEepromData({0}): DataTable count error", file.FileName));
            }

            // Read fills the image from the selected EEPROM latch; the stored checksum, swapped
            // back to host order, must equal the checksum recomputed over the data just read.
            vTuningData.Read();
            if (IPAddress.NetworkToHostOrder(vTuningData.CheckSum) != vTuningData.ComputeCheckSum())
            {
                throw new Exception(string.Format("RadiatedFilterControlRev1::ReadTuningAlignEepromData(): {0} Checksum failure", vTuningData.EepromLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        // Reverses the write conversion: the stored hundredths are swapped to host
                        // order and divided by 100, so 2537 reads back as 25.37.
                        file[index] = IPAddress.NetworkToHostOrder(vTuningData.VTuningTemp) / 100.0;
                        break;

                    case EepromCalDataEnum.TuneDateTimeIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(vTuningData.VTuningDateTime);
                        break;

                    default:
                        if (index >= EepromCalDataEnum.FirstTuningIndex && index <= EepromCalDataEnum.LastTuningIndex)
                        {
                            // Slot index − 2 returns each coefficient to the index it was written
                            // from, so a write followed by a read gives back the same whole
                            // numbers.
                            file[index] = vTuningData.VTuningCoefficients[index - EepromCalDataEnum.FirstTuningIndex];
                        }
                        else
                        {
                            throw new Exception(string.Format("RadiatedFilterControlRev1::ReadTuningAlignEepromData({0}): DataTable overflow", file.FileName));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Packs a 142-entry RAM offset cal file into an EEPROM image. Tune 1 and tune 2 store all
        /// 140 values in 292 bytes; tune 3 stores 60 chosen values in 132 bytes.
        /// </summary>
        protected override void WriteRamAlignEepromData(int fileN, BasicCalFile file)
        {
            RadiatedFilterControl.VRamOffsetAlignEepromData vRamOffsetData;
            switch (fileN)
            {
                case EepromCalDataEnum.V1RamOffsetFileNum:
                    vRamOffsetData = new RadiatedFilterControl.VRamOffsetAlignEepromData(RadV1RamOffsetEEProm, 20 * MAX_FILTERS, VRAMOFFSETBYTELEN);
                    break;
                case EepromCalDataEnum.V2RamOffsetFileNum:
                    vRamOffsetData = new RadiatedFilterControl.VRamOffsetAlignEepromData(RadV2RamOffsetEEProm, 20 * MAX_FILTERS, VRAMOFFSETBYTELEN);
                    break;
                case EepromCalDataEnum.V3RamOffsetFileNum:
                    vRamOffsetData = new RadiatedFilterControl.VRamOffsetAlignEepromData(RadV3RamOffsetEEProm, 60, VRAMOFFSETBYTELEN_TUNE3);
                    break;
                default:
                    return;

            }

            // All three RAM offset files use the same 142-index layout, even tune 3, whose image
            // keeps only 60 of the 140 values.
            if (file.Indices == null || file.Indices.Count != 142)
            {
                throw new Exception(string.Format("RadiatedFilterControlRev1::WriteRamAlignEepromData({0}): DataTable count error", file.FileName));
            }

            double calData;
            foreach (int index in file.Indices)
            {
                calData = file.GetValue(index);
                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        vRamOffsetData.VRamOffsetTemp = IPAddress.HostToNetworkOrder((Int16)((calData * 100.0) + 0.5));
                        break;

                    case EepromCalDataEnum.TuneDateTimeIndex:
                        vRamOffsetData.VRamOffsetDateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(calData, EepromConverter.EepromDataType.UInt64);
                        break;

                    default:
                        if (index >= EepromCalDataEnum.FirstRamOffsetIndex && index <= EepromCalDataEnum.LastRamOffsetIndex)
                        {
                            // Tune 3 keeps three filter blocks. File indices 122–141 (filter 1 in
                            // InitializeFilterLatches's ordering) go to slots 0–19, so index 130
                            // fills slot 8. Indices 82–121 (filters 6 and 7) go to slots 20–59 by
                            // subtracting 62, so index 90 fills slot 28. Indices 2–81 are not
                            // stored.
                            if (fileN == EepromCalDataEnum.V3RamOffsetFileNum)
                            {
                                if (index >= 20 * (MAX_FILTERS - 1) + 2)
                                {
                                    vRamOffsetData.VRamOffsetCoefficients[index - (20 * (MAX_FILTERS - 1) + 2)] = (UInt16)calData;
                                }
                                else if (index >= 2 + 20 * 4)
                                {
                                    vRamOffsetData.VRamOffsetCoefficients[index - 2 - 20 * 3] = (UInt16)calData;
                                }
                            }
                            else
                            {
                                // Tune 1 and tune 2 store every value at slot index − 2, so index
                                // 141 fills slot 139.
                                vRamOffsetData.VRamOffsetCoefficients[index - EepromCalDataEnum.FirstRamOffsetIndex] = (UInt16)calData;
                            }
                        }
                        else
                        {
                            throw new Exception(string.Format("RadiatedFilterControlRev1::WriteRamAlignEepromData({0}): DataTable overflow", file.FileName));
                        }
                        break;
                }
            }

            // As in the tuning path, the checksum follows the last coefficient assignment and is
            // stored in network byte order.
            vRamOffsetData.CheckSum = IPAddress.HostToNetworkOrder(vRamOffsetData.ComputeCheckSum()); // make sure to compute checksum after all data value assigned from input file
            vRamOffsetData.Write();
        }

        /// <summary>
        /// Reads a RAM offset EEPROM image into a 142-entry cal file after checking its checksum,
        /// using the same index-to-slot mapping as WriteRamAlignEepromData.
        /// </summary>
        protected override void ReadRamAlignEepromData(int fileN, BasicCalFile file)
        {
            RadiatedFilterControl.VRamOffsetAlignEepromData vRamOffsetData;
            switch (fileN)
            {
                case EepromCalDataEnum.V1RamOffsetFileNum:
                    vRamOffsetData = new RadiatedFilterControl.VRamOffsetAlignEepromData(RadV1RamOffsetEEProm, 20 * MAX_FILTERS, VRAMOFFSETBYTELEN);
                    break;
                case EepromCalDataEnum.V2RamOffsetFileNum:
                    vRamOffsetData = new RadiatedFilterControl.VRamOffsetAlignEepromData(RadV2RamOffsetEEProm, 20 * MAX_FILTERS, VRAMOFFSETBYTELEN);
                    break;
                case EepromCalDataEnum.V3RamOffsetFileNum:
                    vRamOffsetData = new RadiatedFilterControl.VRamOffsetAlignEepromData(RadV3RamOffsetEEProm, 60, VRAMOFFSETBYTELEN_TUNE3);
                    break;
                default:
                    return;

            }

            if (file.Indices == null || file.Indices.Count != 142)
            {
                throw new Exception(string.Format("RadiatedFilterControlRev1::ReadRamAlignEepromData({0}): DataTable count error", file.FileName));
            }

            // A checksum mismatch throws before any file entry is touched.
            vRamOffsetData.Read();
            if (IPAddress.NetworkToHostOrder(vRamOffsetData.CheckSum) != vRamOffsetData.ComputeCheckSum())
            {
                throw new Exception(string.Format("RadiatedFilterControlRev1::ReadRamAlignEepromData(): {0} Checksum failure", vRamOffsetData.EepromLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        file[index] = IPAddress.NetworkToHostOrder(vRamOffsetData.VRamOffsetTemp) / 100.0;
                        break;

                    case EepromCalDataEnum.TuneDateTimeIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(vRamOffsetData.VRamOffsetDateTime);
                        break;

                    default:
                        if (index >= EepromCalDataEnum.FirstRamOffsetIndex && index <= EepromCalDataEnum.LastRamOffsetIndex)
                        {
                            // For tune 3 the inverse mapping applies: indices 122–141 come from
                            // slots 0–19 and indices 82–121 from slots 20–59.
                            if (fileN == EepromCalDataEnum.V3RamOffsetFileNum)
                            {
                                if (index >= 20 * (MAX_FILTERS - 1) + 2)
                                {
                                    file[index] = vRamOffsetData.VRamOffsetCoefficients[index - (20 * (MAX_FILTERS - 1) + 2)];
                                }
                                else if (index >= 2 + 20 * 4)
                                {
                                    file[index] = vRamOffsetData.VRamOffsetCoefficients[index - 2 - 20 * 3];
                                }
                                else
                                {
                                    // Indices 2–81 have no tune-3 slot, so they are set to 0
                                    // rather than left holding older values.
                                    file.SetValue(index, 0, false);

                                }
                            }
                            else
                            {
                                // Tune 1 and tune 2 fill every index 2–141 from slot index − 2.
                                file[index] = vRamOffsetData.VRamOffsetCoefficients[index - EepromCalDataEnum.FirstRamOffsetIndex];
                            }

                        }
                        else
                        {
                            // An index beyond 141 throws, but entries already set earlier in the
                            // loop stay changed in the file.
                            throw new Exception(string.Format("RadiatedFilterControlRev1::ReadRamAlignEepromData({0}): DataTable overflow", file.FileName));
                        }
                        break;
                }
            }
        }
        #endregion
    }
    // API_DOC_INDEXER IGNORE END
}
