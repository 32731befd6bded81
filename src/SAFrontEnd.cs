/*
 * Drives front-end hardware (a switch latch, an electronic attenuator, preamp gains, and bias and
 * LO power DACs) and moves calibration tables between cal files and on-board EEPROM blocks. Bind
 * subscribes row-change handlers to named cal files, binds the latch fields and looks up the
 * hardware objects. After that, cal file edits flow through the handlers into DAC writes, per-band
 * tables, path delays and a static band-limit table. Route changes reach hardware through
 * SetFEControlLatches, which asks the derived class for route bits and writes the latch only when
 * they change. ReadCalFile and WriteCalFile pick a nested EepromCalData layout by file number and
 * convert scaled, mostly big-endian values, checked by a checksum.
 */
using Agilent.Common;
using Agilent.Common.FileFormats;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.Menu;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

namespace HADS
{
    /// <summary>
    /// Derived classes must supply the route bits (the parameterless GetFERouteLatchSetting),
    /// IsElecAttenRoute and the route properties, because the base versions of those either throw
    /// or return placeholders. Every public latch field must be assigned before Bind runs, since
    /// SABaseBind dereferences each one without a null check.
    /// </summary>
    public abstract class SAFrontEnd : FrontEnd
    {
        /// <summary>
        /// Static, so the reporting flag and the extension table below are shared by every
        /// front-end instance in the process and survive repeated Bind calls. Only
        /// MixingBandBreakExtensionRowChanged writes them; readers use the two static accessors
        /// further down.
        /// </summary>
        protected static bool m_BandLimitReportingEnabled = false;
        /// <summary>
        /// Maps a band number (0 through 8, as derived from the cal file row layout) to a pair
        /// whose Item1 is the forward limit and Item2 the reverse limit. A band gets an entry only
        /// after one of its two rows changes, and the item not yet set stays 0.0 until its own row
        /// arrives.
        /// </summary>
        protected static Dictionary<int, Tuple<double, double>> m_BandLimitExtensions = new Dictionary<int, Tuple<double, double>>();

        /// <summary>
        /// These enum values are related to the pepdxx.bin and pefdxx.bin files.
        /// The reason these values are used with the EEPROM calibration
        /// files (as opposed to the CalFile enum values that are used with the
        /// cal_datxx.bin and calxxxx.bin files) is that it is more difficult to
        /// make dependency changes in the file pepdxx and pefdxx calibration files.
        /// These files have been defined for a number of different RF boards and
        /// EEPROM dumps. Adding new values into the enum definition (many of the
        /// boards have extra EEPROM space that is not accessed and is not defined
        /// in the pepdxx and pefdxx files. The new enum values do not conflict
        /// with these enum values.
        /// </summary>
        protected enum EepromCalDataEnum
        {
            /// <summary>
            /// Many members share the same numeric value (several equal 1), so these names work as
            /// column constants compared as ints, not as distinct identities. Only the file numbers
            /// from 200 up serve as case labels when a file number is cast to this enum.
            /// </summary>
            FirstMixerBiasIndex = 1,            // FirstMixerIndex refers to the index within the Cal File row of the first
            LastMixerBiasIndex = 7,             //      column containing Mixer Bias data
                                                // LastMixerIndex refers to the index within the Cal File row of the last
                                                //      column containing Mixer Bias data

            IFAmpBiasCurrentIndex = 1,          // IFAmpBiasCurrentIndex refers to the index within the Cal File row
                                                //      which is the "IF Amp Bias Current" value
            IFAmpBiasVoltageIndex = 2,          // IFAmpBiasVoltageIndex refers to the index within the Cal File row
                                                //      which is the "IF Amp Bias Voltage" value

            FirstDetOfstIndex = 1,              // FirstDetOfstIndex refers to the index within the Cal File row of the first
                                                //      column containing Detector Offset data
            LastDetOfstIndex = 5,               // LastDetOfstIndex refers to the index within the Cal File row of the last
                                                //      column containing Detector Offset data

            FirstLOIntPwrIndex = 1,             // FirstLOIntPwrIndex refers to the index within the Cal File row of the first
                                                //      column containing LO Internal Power data
            LastLOIntPwrIndex = 8,              // LastLOIntPwrIndex refers to the index within the Cal File row of the last
                                                //      column containing LO Internal Power data

            PretestTempIndex = 1,               // PretestTempIndex refers to the index within the Cal File row of the
                                                //      column containing Pretest Temperature value

            FirstPretestCurrentIndex = 2,       // FirstPretestCurrentIndex refers to the index within the Cal File row 
                                                //      of the first column containing Pretest Current data
            LastPretestCurrentIndex = 8,        // LastPretestCurrentIndex refers to the index within the Cal File row 
                                                //      of the last column containing Pretest Current data

            FirstPretestVoltageIndex = 9,       // FirstPretestVoltageIndex refers to the index within the Cal File row 
                                                //      of the first column containing Pretest Voltage data        
            LastPretestVoltageIndex = 13,       // LastPretestVoltageIndex refers to the index within the Cal File row 
                                                //      of the last column containing Pretest Voltage data        
            FirstLOFreqIndex = 1,               // FirstLOFreqIndex refers to the index within the Cal File row
                                                //      which is the first LO Frequency value
            LastLOFreqIndex = 8,                // LastLOFreqIndex refers to the index within the Cal File row
                                                //      which is the last LO Frequency value

            FirstLOVoltIndex = 1,               // FirstLOVoltIndex refers to the index within the Cal File row
                                                //      which is the first LO Voltage value
            LastLOVoltIndex = 8,                // LastLOVoltIndex refers to the index within the Cal File row
                                                //      which is the last LO Voltage value

            LOPwrTempIndex = 0,                 // LOPwrTempIndex refers to the index within the Cal File row
                                                //      which is the temperature Interval for LO Power

            FirstLOPwrIndex = 1,                // FIrstLOPwrIndex refers to the index within the Cal File row
                                                //      which is the first LO Power value
            LastLOPwrIndex = 8,                 // LastLOPwrIndex refers to the index within the Cal File row
                                                //      which is the last LO Power value

            FirstGenericIndex = 1,              // FirstGenericIndex refers to the index within the Cal File row
                                                //      which is the first Generic value
            LastGenericIndex = 120,             // LastGenericIndex refers to the index within the Cal File row
                                                //      which is the last Generic value
            MixerBiasFileNum = 200,
            FirstIFAmpBiasFileNum = 201,
            DetectorOffsetFileNum = 202,
            InternalLOPowerMicroDataFileNum = 204,
            PretestDataFileNum = 205,
            GenericPretestDataFileNum = 223,
            FaultDetectiveFileNum = 230,
            InternalLOFrequencyFileNum = 236,
            InternalLOVoltageFileNum = 237,
            InternalLOPowerFileNum = 239,
            /// <summary>
            /// The four mmWave file numbers have no case in WriteCalFile or ReadCalFile, so passing
            /// one of them only produces the "not supported" trace and leaves the EEPROM untouched.
            /// </summary>
            mmWaveMixerBiasFileNum = 294,
            mmWaveInternalLOPowerMicroDataFileNum = 295,
            mmWaveInternalLOFrequencyFileNum = 296,
            mmWaveFaultDetectiveFileNum = 297
        }
        /// <summary>
        /// Holds the seven mixer bias DAC bytes of one EEPROM block of MIXERBIASBYTELEN (10) bytes,
        /// placed at offsets 2 through 8. The values are single bytes, so the Read/Write helpers do
        /// no byte-order conversion for this table.
        /// </summary>
        private class MixerBiasData : EepromCalData
        {
            public byte[] MixerBias;        // 7 DACs or 7 bytes

            public MixerBiasData(EepromLatch latch, int byteCount)
                : base(latch, byteCount)
            {
                this.MixerBias = new byte[MBDACLEN];
            }

            /// <summary>
            /// Copies the seven bytes between the raw array and MixerBias in the direction given.
            /// Any direction value other than FromByteArrayToFields takes the fields-to-bytes
            /// branch.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    Buffer.BlockCopy(m_EepromData, MIXERBIASINDEX, this.MixerBias, 0, this.MixerBias.Length);
                }
                else
                {
                    Buffer.BlockCopy(this.MixerBias, 0, m_EepromData, MIXERBIASINDEX, this.MixerBias.Length);
                }
            }
        }

        /// <summary>
        /// Two single-byte DAC settings at offsets 2 and 3 of a four-byte block. Offsets 0 and 1
        /// lie outside the layout this class handles.
        /// </summary>
        private class IfAmpBiasData : EepromCalData
        {
            public byte IfAmpBiasCurrent;       // IF Amp Bias Current
            public byte IfAmpBiasVoltage;       // IF Amp Bias Voltage

            public IfAmpBiasData(EepromLatch latch, int byteCount)
                : base(latch, byteCount)
            {
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    this.IfAmpBiasCurrent = m_EepromData[IFAMPBIASCURRENTINDEX];
                    this.IfAmpBiasVoltage = m_EepromData[IFAMPBIASVOLTAGEINDEX];
                }
                else
                {
                    // Each byte is widened to a two-byte short, and only the first byte of
                    // BitConverter's result is copied. On a little-endian host that is the low
                    // byte, which equals the original value: 200 becomes 0xC8 0x00, and 0xC8 lands
                    // at offset 2.
                    Buffer.BlockCopy(BitConverter.GetBytes((short)this.IfAmpBiasCurrent), 0, m_EepromData, IFAMPBIASCURRENTINDEX, 1);
                    Buffer.BlockCopy(BitConverter.GetBytes((short)this.IfAmpBiasVoltage), 0, m_EepromData, IFAMPBIASVOLTAGEINDEX, 1);
                }
            }
        }

        /// <summary>
        /// Five detector offsets of one byte each at offsets 2 through 6 of an eight-byte block.
        /// Each byte holds the offset multiplied by 100, as WriteDetectorOffsetData computes it.
        /// </summary>
        private class DetectorOffsetData : EepromCalData
        {
            public byte[] DetectorOffsets;      // 5 detector offsets are 1 byte each

            public DetectorOffsetData(EepromLatch latch, int byteCount)
                : base(latch, byteCount)
            {
                this.DetectorOffsets = new byte[DOFSTLEN];
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    Buffer.BlockCopy(m_EepromData, DETOFFSETINDEX, this.DetectorOffsets, 0,
                        this.DetectorOffsets.Length);
                }
                else
                {
                    Buffer.BlockCopy(this.DetectorOffsets, 0, m_EepromData, DETOFFSETINDEX, 
                        this.DetectorOffsets.Length);
                }
            }
        }

        /// <summary>
        /// Eight two-byte LO power words at offsets 2 through 17 of an 18-byte block (2 + 8 × 2 =
        /// 18). The Read/Write helpers keep the shorts in network byte order, so this class copies
        /// memory unchanged in both directions.
        /// </summary>
        private class InternalLoPwrData : EepromCalData
        {
            public short[] LoPower;         // 8, 2-byte Microprotoprobe LO power data
                
            public InternalLoPwrData(EepromLatch latch, int byteCount)
                : base(latch, byteCount)
            {
                this.LoPower = new short[INTLOPWRLEN];
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // Buffer.BlockCopy counts bytes, not elements, so the count for the short
                    // array is Length × 2: 8 × 2 = 16 bytes starting at INTLOPWRINDEX.
                    Buffer.BlockCopy(m_EepromData, INTLOPWRINDEX, this.LoPower, 0, 
                        (this.LoPower.Length * 2));
                }
                else
                {
                    // The temporary byte array gives a byte-typed source for the copy into
                    // m_EepromData. The result is the same 16 bytes placed at offset 2.
                    byte[] buffer = new byte[this.LoPower.Length * 2];
                    Buffer.BlockCopy(this.LoPower, 0, buffer, 0, buffer.Length);
                    Buffer.BlockCopy(buffer, 0, m_EepromData, INTLOPWRINDEX, buffer.Length);
                }
            }
        }

        /// <summary>
        /// Layout of the 42-byte pretest block: a temperature short at 2..3, seven four-byte
        /// currents at 4..31 and five two-byte voltages at 32..41 (2 + 2 + 28 + 10 = 42). All
        /// numeric fields hold network-order values scaled by 100.
        /// </summary>
        private class PretestData : EepromCalData
        {
            public short PretestTemp;           // 1, 2-byte Pretest Temperature value
            public int[] PretestCurrent;        // 7, 4-byte Pretest Current values
            public short[] PretestVoltage;      // 5, 2-byte Pretest Voltage values

            public PretestData(EepromLatch latch, int byteCount)
                : base(latch, byteCount)
            {
                this.PretestCurrent = new int[PRETESTCURRENTLEN];
                this.PretestVoltage = new short[PRETESTVOLTAGELEN];
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // BitConverter.ToInt16 reads in host order, so PretestTemp still holds the
                    // stored big-endian value un-swapped. ReadPretestData applies
                    // NetworkToHostOrder afterwards.
                    this.PretestTemp = BitConverter.ToInt16(m_EepromData, PRETESTTEMPINDEX);
                    Buffer.BlockCopy(m_EepromData, PRETESTCURRENTINDEX, this.PretestCurrent, 0, 
                        (this.PretestCurrent.Length * 4));
                    // PRETESTVOLTAGEINDEX (32) must equal PRETESTCURRENTINDEX + PRETESTCURRENTLEN × 4
                    // (4 + 7 × 4). If PretestCurrent changes length, this offset must move with it.
                    Buffer.BlockCopy(m_EepromData, PRETESTVOLTAGEINDEX, this.PretestVoltage, 0, 
                        (this.PretestVoltage.Length * 2));
                }
                else
                {
                    // GetBytes of a short yields exactly two bytes, which fills the two-byte
                    // temperature slot at PRETESTTEMPINDEX. The current and voltage arrays then go
                    // through byte buffers sized 7 × 4 = 28 and 5 × 2 = 10.
                    Buffer.BlockCopy(BitConverter.GetBytes(this.PretestTemp), 0, m_EepromData, PRETESTTEMPINDEX, 2);
                    byte[] buffer = new byte[this.PretestCurrent.Length * 4];
                    Buffer.BlockCopy(this.PretestCurrent, 0, buffer, 0, buffer.Length);
                    Buffer.BlockCopy(buffer, 0, m_EepromData, PRETESTCURRENTINDEX, buffer.Length);
                    buffer = new byte[this.PretestVoltage.Length * 2];
                    Buffer.BlockCopy(this.PretestVoltage, 0, buffer, 0, buffer.Length);
                    Buffer.BlockCopy(buffer, 0, m_EepromData, PRETESTVOLTAGEINDEX, buffer.Length);
                }
            }
        }

        /// <summary>
        /// Eight LO frequency defaults at offsets 2 through 17 of an 18-byte block. Each is a
        /// network-order short equal to the value × 100, as WriteLOFreqDefaults writes it.
        /// </summary>
        private class LoFreqDefault : EepromCalData
        {
            public short[] LoFreq;          // 8, 2-byte Microprotoprobe LO Frequency data

            public LoFreqDefault(EepromLatch latch, int byteCount)
                : base(latch, byteCount)
            {
                this.LoFreq = new short[LOFREQLEN];
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    Buffer.BlockCopy(m_EepromData, LOFREQINDEX, this.LoFreq, 0,
                        (this.LoFreq.Length * 2));
                }
                else
                {
                    byte[] buffer = new byte[this.LoFreq.Length * 2];
                    Buffer.BlockCopy(this.LoFreq, 0, buffer, 0, buffer.Length);
                    Buffer.BlockCopy(buffer, 0, m_EepromData, LOFREQINDEX, buffer.Length);
                }
            }
        }

        /// <summary>
        /// Eight LO voltage defaults at offsets 2 through 17 of an 18-byte block. Unlike the
        /// frequency table they are scaled by 1000, so the largest storable value is 32.767.
        /// </summary>
        private class LoVoltDefault : EepromCalData
        {
            public short[] LoVolt;          // 8, 2-byte Microprotoprobe LO Voltage data

            public LoVoltDefault(EepromLatch latch, int byteCount)
                : base(latch, byteCount)
            {
                this.LoVolt = new short[LOVOLTLEN];
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    Buffer.BlockCopy(m_EepromData, LOVOLTINDEX, this.LoVolt, 0,
                        (this.LoVolt.Length * 2));
                }
                else
                {
                    byte[] buffer = new byte[this.LoVolt.Length * 2];
                    Buffer.BlockCopy(this.LoVolt, 0, buffer, 0, buffer.Length);
                    Buffer.BlockCopy(buffer, 0, m_EepromData, LOVOLTINDEX, buffer.Length);
                }
            }
        }

        /// <summary>
        /// Layout of the 20-byte LO power block: a temperature-interval short at 2..3, then eight
        /// power shorts at 4..19 (2 + 2 + 16 = 20).
        /// </summary>
        private class LoPowerDefault : EepromCalData
        {
            public short LoPowerTempInterval;
            public short[] LoPower;         // 8, 2-byte Microprotoprobe LO power data

            public LoPowerDefault(EepromLatch latch, int byteCount)
                : base(latch, byteCount)
            {
                this.LoPower = new short[LOPWRLEN];
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    this.LoPowerTempInterval = BitConverter.ToInt16(m_EepromData, LOPWRTEMPINDEX);
                    Buffer.BlockCopy(m_EepromData, LOPWRINDEX, this.LoPower, 0,
                        (this.LoPower.Length * 2));
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(this.LoPowerTempInterval), 0, m_EepromData, LOPWRTEMPINDEX, 2);
                    byte[] buffer = new byte[this.LoPower.Length * 2];
                    Buffer.BlockCopy(this.LoPower, 0, buffer, 0, buffer.Length);
                    Buffer.BlockCopy(buffer, 0, m_EepromData, LOPWRINDEX, buffer.Length);
                }
            }
        }
        /// <summary>
        /// Holds 120 four-byte words at offsets 2 through 481 of a 482-byte block (2 + 120 × 4 =
        /// 482). Each word is what EepromConverter.ConvertCalDataToEepromData produced for one cal
        /// value.
        /// </summary>
        private class GenericData : EepromCalData
        {
            public UInt32[] FloatVal;

            public GenericData(EepromLatch eepromLatch, int byteCount)
                : base(eepromLatch, byteCount)
            {
                this.FloatVal = new UInt32[GENERICLEN];
            }

            /// <summary>
            /// Synchronizes the FloatVal array fields with the raw array field
            /// </summary>
            /// <param name="direction"></param>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {

                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // The byte count is FloatVal.Length × 4 = 480, because BlockCopy works in
                    // bytes and each UInt32 takes four.
                    Buffer.BlockCopy(m_EepromData, GENERICINDEX, this.FloatVal, 0, FloatVal.Length * 4);
                }
                else
                {
                    byte[] buffer = new byte[this.FloatVal.Length * 4];
                    Buffer.BlockCopy(this.FloatVal, 0, buffer, 0, buffer.Length);
                    Buffer.BlockCopy(buffer, 0, m_EepromData, GENERICINDEX, buffer.Length);
                }
            }
        }

        /// <summary>
        /// SwitchControlAllLatch receives the combined route and attenuation bits. Each EEPROM
        /// latch after it is the region that one EepromCalData subclass reads or writes. All are
        /// public and assigned outside this class, and SABaseBind binds each one.
        /// </summary>
        public Latch SwitchControlAllLatch;
        public EepromLatch SafeFaultDetLatch;
        public EepromLatch SafeMixerBiasAdjustLatch;
        public EepromLatch SafeFirstIFAmpBiasAdjustLatch;
        public EepromLatch SafeDetectorOffsetAdjustLatch;
        public EepromLatch SafeInternalLOPwrAdjustLatch;
        public EepromLatch SafePretestDataLatch;
        public EepromLatch SafeLOAlignFreqDefaultLatch;
        public EepromLatch SafeLOAlignVoltDefaultLatch;
        public EepromLatch SafeLOAlignPwrDefaultLatch;
        public EepromLatch SafeGenericDataLatch;
        /// <summary>
        /// Inclusive range of RF path delay row indices in the RFPathDelays cal file.
        /// RFPathDelaysRowChanged ignores rows outside 1..5.
        /// </summary>
        private const int sm_startRFPathDelayIndex = 1;
        private const int sm_stopRFPathDelayIndex = 5;

        /// <summary>
        /// The last route value written to SwitchControlAllLatch. SetFEControlLatches compares
        /// against it to skip repeat writes. It starts at 0, so a first computed route of 0 writes
        /// nothing.
        /// </summary>
        protected uint m_feRoute;
        protected double m_settlingTimeInMilliSecs;
        protected Gain m_ElecAtten;
        /// <summary>
        /// m_attShift (4) multiplies the attenuator's latch mapping, which moves it two bits left
        /// of the route bits before they are ORed together.
        /// </summary>
        protected uint m_attShift;
        protected uint m_clearAttenBits;
        protected Dac8Bit m_MixerBiasDac;
        /// <summary>
        /// Per-band mixer bias and LO2 power DAC values. The constructor sizes them to the number
        /// of MixFreqBandRouteSelectEnum members, and SetLOPowerAndMixerBias indexes them by band
        /// slot. m_lo2PowerDac is filled from InternalLOPower rows.
        /// </summary>
        protected int[] m_mixerBiasDac;
        protected int[] m_lo2PowerDac;
        private Dac8Bit m_LO1PowerControlDac;
        private Dac8Bit m_IFAmpBiasCurrentDac;
        private Dac8Bit m_IFAmpBiasVoltageDac;
        protected Dac12Bit m_LO2SweptPowerControlDac;
        private Gain m_RFPreampGain;
        private Gain m_UWPreampGain;
        /// <summary>
        /// Path delay components loaded from RFPathDelays rows 1 through 5 and summed by
        /// GetSystemDelay. Each stays 0.0 until its row changes.
        /// </summary>
        private double m_RfPathDelayLowPathNormal;
        private double m_RfPathDelayLowPathEAtten;
        private double m_RfPathDelayLowPathPreamp;
        private double m_RfPathDelayHighPathNormal;
        private double m_RfPathDelayHighPathPreamp;
        protected LowNoiseSignalRoute m_lowNoiseSignalRoute;
        /// <summary>
        /// Each BYTELEN constant is the size of one EEPROM block, each INDEX constant is a byte
        /// offset into that block, and each LEN constant is an element count. Every layout starts
        /// its data at offset 2. The row-count checks in the Read/Write methods are also derived
        /// from these constants.
        /// </summary>
        private const int MIXERBIASBYTELEN = 10;    // Mixer Bias byte count
        private const int MIXERBIASINDEX = 2;       // Mixer Bias array start index
        private const int MBDACLEN = 7;             // Mixer Bias DAC count
        private const int IFAMPBIASBYTELEN = 4;     // IF Amp byte count
        private const int IFAMPBIASCURRENTINDEX = 2;// IF Amp Bias Current array start index
        private const int IFAMPBIASVOLTAGEINDEX = 3;// IF Amp Bias Voltage array start index
        private const int DETOFFSETBYTELEN = 8;     // Detector Offset byte count
        private const int DETOFFSETINDEX = 2;       // Detector Offset array start index
        private const int DOFSTLEN = 5;             // Detector Offset count
        private const int INTLOPWRBYTELEN = 18;     // Internal LO power byte count
        private const int INTLOPWRINDEX = 2;        // Internal LO power array start index
        private const int INTLOPWRLEN = 8;          // Internal LO power count
        private const int PRETESTBYTELEN = 42;      // Pretest Data byte count
        private const int PRETESTTEMPINDEX = 2;     // Pretest Data Temperature index
        private const int PRETESTCURRENTINDEX = 4;  // Pretest Data Current array start index
        private const int PRETESTCURRENTLEN = 7;    // Pretest Data Current count
        private const int PRETESTVOLTAGEINDEX = 32; // Pretest Data Voltage array start index
        private const int PRETESTVOLTAGELEN = 5;    // Pretest Data Voltage count
        private const int LOFREQBYTELEN = 18;       // LO Frequency byte count
        private const int LOFREQINDEX = 2;          // LO Frequency array start index
        private const int LOFREQLEN = 8;            // LO Frequency count
        private const int LOVOLTBYTELEN = 18;       // LO Voltage byte count
        private const int LOVOLTINDEX = 2;          // LO Voltage array start index
        private const int LOVOLTLEN = 8;            // LO Voltage count
        private const int LOPWRBYTELEN = 20;        // LO Power byte count
        private const int LOPWRTEMPINDEX = 2;       // LO Power LO Power Temp Interval index
        private const int LOPWRINDEX = 4;           // LO Power array start index
        private const int LOPWRLEN = 8;             // LO Power count
        private const int GENERICBYTELEN = 482;		// Generic byte count
        private const int GENERICINDEX = 2;			// Generic array start index
        private const int GENERICLEN = 120;			// Generic count

        /// <summary>
        /// Single-element arrays holding the LO frequency range for the front-end doubler. The
        /// properties below return these arrays themselves, so a caller that writes into them
        /// changes this instance's values.
        /// </summary>
        protected double[] m_DoublerMinYTOLOFreq = {3.9e9};
        protected double[] m_DoublerMaxYTOLOFreq = {7.05e9};

        /// <summary>
        /// Supplies the route bits for the current state. SetFEControlLatches calls it every time
        /// and writes the latch only when the result differs from m_feRoute.
        /// </summary>
        protected abstract uint GetFERouteLatchSetting();

        /// <summary>
        /// Sets the attenuator bit shift, the clear mask and a 4 ms settling time, sizes the
        /// per-band tables, and rebuilds the shared preamp band list. Hardware fields stay null
        /// until Bind.
        /// </summary>
        public SAFrontEnd()
        {
            this.m_attShift = 4;
            this.m_clearAttenBits = 0x3F03;
            this.m_settlingTimeInMilliSecs = 4.0;

            PhysicsTrace.Trace(TraceEventType.Information, "Constructing SAFrontEnd object");

            // One slot per enum member, so any band value used as an index must stay below this
            // count to address m_mixerBiasDac or m_lo2PowerDac.
            MixFreqBandRouteSelectEnum[] bandSelectArray =
                (MixFreqBandRouteSelectEnum[])Enum.GetValues(typeof(MixFreqBandRouteSelectEnum));
            m_mixerBiasDac = new int[bandSelectArray.Length];
            m_lo2PowerDac = new int[bandSelectArray.Length];
            // SetPreampEnabledBandList is virtual, so a derived override runs here before the
            // derived constructor's body has run. The list is static, so each new front end clears
            // and refills it for all instances.
            SetPreampEnabledBandList();
        }

        /// <summary>
        /// The base class has no route mapping. Reading or writing this property here always
        /// throws, so a derived class must override it before any caller touches it.
        /// </summary>
        public override FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute
        {
            get
            {
                throw new Exception("set_ElecAttenRoute does not have an implementation in the base class!");
            }
            set
            {
                throw new Exception("set_ElecAttenRoute does not have an implementation in the base class!");
            }
        }

        public override double ElecAttenValueInDB
        {
            get
            {
                return m_ElecAttenValueInDB;
            }
            // Clamps to the attenuator's range before storing: with a 0..70 dB attenuator, 75
            // becomes 70 and -3 becomes 0. The clamped value goes to both the cached field and the
            // hardware object. If Bind found no ElecAttenuator, the value is dropped and the
            // getter keeps returning the previous one.
            set
            {
                if (m_ElecAtten != null)
                {
                    if (value > m_ElecAtten.MaxValueInDB)
                    {
                        value = m_ElecAtten.MaxValueInDB;
                    }
                    if (value < m_ElecAtten.MinValueInDB)
                    {
                        value = m_ElecAtten.MinValueInDB;
                    }
                    m_ElecAttenValueInDB = value;
                    m_ElecAtten.CurrentValueInDB = m_ElecAttenValueInDB;
                }
            }
        }

        public override FESignalRoute.PreampRouteSelectEnum PreampRoute
        {
            get
            {
                throw new Exception("get_PreampRoute does not have an implementation in the base class!");
            }
            set
            {
                throw new Exception("set_PreampRoute does not have an implementation in the base class!");
            }

        }
        public override FESignalRoute.ECalRouteSelectEnum ECalRoute
        {
            get
            {
                throw new Exception("get_ECalRoute does not have an implementation in the base class!");
            }
            set
            {
                throw new Exception("set_ECalRoute does not have an implementation in the base class!");
            }
        }
        /// <summary>
        /// The base getter reports InvalidBand and the setter ignores its value.
        /// InternalLOPowerRowChanged compares its slot against this getter, so its immediate LO2
        /// write depends on a derived override.
        /// </summary>
        public override MixFreqBandRouteSelectEnum MixFreqBandRoute
        {
            get
            {
                return MixFreqBandRouteSelectEnum.InvalidBand;
            }
            set 
            { 
            }
        }

        public double SettlingInMilliSecs
        {
            get
            {
                return m_settlingTimeInMilliSecs;
            }
            set
            {
                m_settlingTimeInMilliSecs = value;
            }
        }

        /// <summary>
        /// Hides the base class static of the same name. It returns null when the band has no
        /// entry, so callers must treat null as "no extension configured".
        /// </summary>
        new public static Tuple<double, double> GetBandLimitExtension(int bandNum)
        {
            if (m_BandLimitExtensions.ContainsKey(bandNum))
            {
                return m_BandLimitExtensions[bandNum];
            }
            return null;
        }

        static public bool BandLimitExtensionReportingEnabled
        {
            get
            {
                return m_BandLimitReportingEnabled;
            }
        }

        /// <summary>
        /// Provides access to the LO Frequencies stored in the Frontend that are required to enable front end doublers
        /// </summary>
        public virtual Double[] MinLOFreqForFrontEndDoubler
        {
            get
            {
                return m_DoublerMinYTOLOFreq;
            }
        }
        /// <summary>
        /// Provides access to the LO Frequencies stored in the Frontend that are required to enable front end doublers
        /// </summary>
        public virtual Double[] MaxLOFreqForFrontEndDoubler
        {
            get
            {
                return m_DoublerMaxYTOLOFreq;
            }
        }

        /// <summary>
        /// Provide access to whether this frontend has more than one LO Doubler Path available
        /// </summary>
        public virtual Boolean HasMultipleLoDoublerPaths { get { return false; } }

        /// <summary>
        /// Binds to this instance the harware indentification labels that are defined by the specific SA model
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Only this public Bind subscribes the band-break extension handler, so a derived
            // class that calls SABaseBind directly skips it. Each Bind call adds another
            // subscription, and calling it twice makes each handler run twice per row change.
            BasicCalFile bandLimitCalFile =
                AlignDataFactory.Instance.GetCalFile("MixingBandBreakExtension") as BasicCalFile;

            if (bandLimitCalFile != null)
            {
                bandLimitCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MixingBandBreakExtensionRowChanged);
            }
            SABaseBind(hwMgr);
        }
        /// <summary>
        /// Binds to this instance the harware indentification labels that are defined by the SA model
        /// </summary>
        /// <param name="hwMgr"></param>
        protected void SABaseBind(HardwareManager hwMgr)
        {
            // Each cal file lookup is optional. A missing file, or one that is not a BasicCalFile,
            // leaves its handler unsubscribed, and the related values (IF amp DACs, the LO2 table,
            // the path delays) keep their defaults.
            BasicCalFile firstIFAmpBiasCalFile =
                AlignDataFactory.Instance.GetCalFile("FirstIFAmpBias") as BasicCalFile;

            if (firstIFAmpBiasCalFile != null)
            {
                firstIFAmpBiasCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(FirstIFAmpBiasRowChanged);
            }

            BasicCalFile internalLOPowerCalFile =
                AlignDataFactory.Instance.GetCalFile("InternalLOPower") as BasicCalFile;

            if (internalLOPowerCalFile != null)
            {
                internalLOPowerCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(InternalLOPowerRowChanged);
            }

            BasicCalFile rfPathDelaysCalFile =
                AlignDataFactory.Instance.GetCalFile("RFPathDelays") as BasicCalFile;

            if (rfPathDelaysCalFile != null)
            {
                rfPathDelaysCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPathDelaysRowChanged);
            }

            // There is no null check here, so every latch field must already be assigned. A null
            // field throws NullReferenceException and stops the remaining binds and the hardware
            // lookups below.
            this.SwitchControlAllLatch.Bind(hwMgr);
            this.SafeFaultDetLatch.Bind(hwMgr);
            this.SafeMixerBiasAdjustLatch.Bind(hwMgr);
            this.SafeFirstIFAmpBiasAdjustLatch.Bind(hwMgr);
            this.SafeDetectorOffsetAdjustLatch.Bind(hwMgr);
            this.SafeInternalLOPwrAdjustLatch.Bind(hwMgr);
            this.SafePretestDataLatch.Bind(hwMgr);
            this.SafeLOAlignFreqDefaultLatch.Bind(hwMgr);
            this.SafeLOAlignVoltDefaultLatch.Bind(hwMgr);
            this.SafeLOAlignPwrDefaultLatch.Bind(hwMgr);
            this.SafeGenericDataLatch.Bind(hwMgr);

            // The as casts yield null for a missing name or an object of another type. The methods
            // that use these fields check for null and then skip the hardware write.
            m_MixerBiasDac = hwMgr.GetHardware("MixerBiasDac") as Dac8Bit;
            m_LO1PowerControlDac = hwMgr.GetHardware("LO1PowerControlDac") as Dac8Bit;
            m_IFAmpBiasCurrentDac = hwMgr.GetHardware("IFAmpBiasCurrentDac") as Dac8Bit;
            m_IFAmpBiasVoltageDac = hwMgr.GetHardware("IFAmpBiasVoltageDac") as Dac8Bit;
            m_LO2SweptPowerControlDac = hwMgr.GetHardware("LO2SweptPowerControlDac") as Dac12Bit;
            m_ElecAtten = hwMgr.GetHardware("ElecAttenuator") as Gain;
            m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as Gain;
            m_UWPreampGain = hwMgr.GetHardware("UWPreampGain") as Gain;
            m_lowNoiseSignalRoute = hwMgr.GetHardware("LowNoiseSignalRoute") as LowNoiseSignalRoute;
        }

        public override void Init()
        {
            // Applies slot 0 of m_lo2PowerDac through ForceCurrentDacValue. That slot stays 0
            // until InternalLOPower row 2 changes it.
            if (m_LO2SweptPowerControlDac != null)
            {
                m_LO2SweptPowerControlDac.ForceCurrentDacValue = m_lo2PowerDac[0];
            }
        }

        /// <summary>
        /// Gets the current RF delay resulting from state of the signal switches
        /// </summary>
        public override double GetSystemDelay(MixFreqBandRouteSelectEnum band, FESignalRoute.ElecAttenRouteSelectEnum eAtten, FESignalRoute.PreampRouteSelectEnum preamp)
        {
            // Sums delay components for the band. For example, RFBand0 with the attenuator in and
            // PreampBypass gives LowPathNormal + LowPathEAtten. Bands not listed, such as UWBand5
            // and above or the external mixer bands, return 0.
            double systemDelay = 0;
            switch (band)
            {
                case MixFreqBandRouteSelectEnum.RFBand0:
                    {
                        systemDelay += m_RfPathDelayLowPathNormal;
                        if (eAtten != FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass)
                        {
                            systemDelay += m_RfPathDelayLowPathEAtten;
                        }
                        // The low path adds its preamp delay for every route other than
                        // PreampBypass, including the low-noise routes. The high-path branch below
                        // adds it only for Preamp exactly.
                        if (preamp != FESignalRoute.PreampRouteSelectEnum.PreampBypass)
                        {
                            systemDelay += m_RfPathDelayLowPathPreamp;
                        }
                    }
                    break;
                case MixFreqBandRouteSelectEnum.UWBand1:
                case MixFreqBandRouteSelectEnum.UWBand2:
                case MixFreqBandRouteSelectEnum.UWBand3:
                case MixFreqBandRouteSelectEnum.UWBand4:
                    {
                        systemDelay += m_RfPathDelayHighPathNormal;
                        if (preamp == FESignalRoute.PreampRouteSelectEnum.Preamp)
                        {
                            systemDelay += m_RfPathDelayHighPathPreamp;
                        }
                    }
                    break;
                default:
                    break;
            }
            return systemDelay;
        }

        public override void SetPreampEnabledBandList()
        {
            // The list is static on FrontEnd and therefore shared. Clearing it first keeps
            // repeated calls from accumulating entries from earlier calls.
            if (FrontEnd.m_PreampEnabledBandList == null)
            {
                FrontEnd.m_PreampEnabledBandList = new ArrayList();
            }
            else
            {
                FrontEnd.m_PreampEnabledBandList.Clear();
            }
            PathModelOptions pathModelOptions = PathModelOptions.Instance;

            // Options are tested independently, so an instrument reporting several of them gets
            // every matching set. A band can then appear more than once: P26 plus P13 adds UWBand2
            // and UWBand1 twice. With none of these options the list stays empty.
            if (pathModelOptions.IsOption("P50")
                || pathModelOptions.IsOption("P44")
                || pathModelOptions.IsOption("P43")
                || pathModelOptions.IsOption("P40"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand6);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand5);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand4);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand3);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }

            if (pathModelOptions.IsOption("P32"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand5);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand4);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand3);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }

            if (pathModelOptions.IsOption("P26"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand4);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand3);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
            
            if (pathModelOptions.IsOption("P13"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }

            if (pathModelOptions.IsOption("P08"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }

            if (pathModelOptions.IsOption("P07"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
            if (pathModelOptions.IsOption("P06"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
        }

        /// <summary>
        /// This four-argument overload returns 0 here. It is separate from the abstract
        /// parameterless version that SetFEControlLatches calls.
        /// </summary>
        public virtual uint GetFERouteLatchSetting(FESignalRoute.ECalRouteSelectEnum eCalRoute,
            FESignalRoute.PreampRouteSelectEnum preampRoute, FESignalRoute.ElecAttenRouteSelectEnum eAttenRoute,
            MixFreqBandRouteSelectEnum mixBand)
        {
            return 0;
        }

        public override void SetLowNoiseSignalRoute(MixFreqBandRouteSelectEnum mixBand)
        {
            if (m_lowNoiseSignalRoute != null)
            {
                // UWBand1 through UWBand3 select HighAtten for the maximum-sensitivity setting and
                // every other band selects LowAtten. The setting is assigned before
                // SetupSignalRoute runs, so the setup sees the new value.
                if (mixBand == MixFreqBandRouteSelectEnum.UWBand1
                    || mixBand == MixFreqBandRouteSelectEnum.UWBand2
                    || mixBand == MixFreqBandRouteSelectEnum.UWBand3)
                {
                    m_lowNoiseSignalRoute.MaxSensitivityAttenSetting = LowNoiseSignalRoute.MaxSensitivityAtten.HighAtten;
                }
                else
                {
                    m_lowNoiseSignalRoute.MaxSensitivityAttenSetting = LowNoiseSignalRoute.MaxSensitivityAtten.LowAtten;
                }
                m_lowNoiseSignalRoute.SetupSignalRoute();
            }
        }

        protected void SetLowNoisePreampPath()
        {
            if (m_lowNoiseSignalRoute != null)
            {
                // Uses the inherited current band and preamp route fields instead of parameters,
                // so those fields must be updated before this is called. It assigns only
                // SwitchRoute and SignalRoute and does not call SetupSignalRoute.
                if (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
                {
                    m_lowNoiseSignalRoute.SwitchRoute = LowNoiseSignalRoute.LowNoiseSwitchRoute.RF;
                    if (m_PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
                    {
                        m_lowNoiseSignalRoute.SignalRoute = LowNoiseSignalRoute.CurrentSignalRoute.RF;
                    }
                    else if ((m_PreampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp) ||
                        (m_PreampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp))
                    {
                        m_lowNoiseSignalRoute.SignalRoute = LowNoiseSignalRoute.CurrentSignalRoute.LowNoisePreamp;
                    }
                    else
                    {
                        m_lowNoiseSignalRoute.SignalRoute = LowNoiseSignalRoute.CurrentSignalRoute.RF;
                    }
                }
                else
                {
                    // Above the RF band the switch route and signal route are set as a pair.
                    // LowNoisePreamp keeps the switch on HiBandThru, while
                    // LowNoiseAndFrontEndPreamp uses HiBandPreamp with the MaxSensitivity signal
                    // route. Unknown routes fall back to the through path.
                    switch (m_PreampRoute)
                    {
                        case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
                            {
                                m_lowNoiseSignalRoute.SwitchRoute = LowNoiseSignalRoute.LowNoiseSwitchRoute.HiBandThru;
                                m_lowNoiseSignalRoute.SignalRoute = LowNoiseSignalRoute.CurrentSignalRoute.HiBandThru;
                            }
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.Preamp:
                            {
                                m_lowNoiseSignalRoute.SwitchRoute = LowNoiseSignalRoute.LowNoiseSwitchRoute.HiBandPreamp;
                                m_lowNoiseSignalRoute.SignalRoute = LowNoiseSignalRoute.CurrentSignalRoute.HiBandPreamp;
                            }
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp:
                            {
                                m_lowNoiseSignalRoute.SwitchRoute = LowNoiseSignalRoute.LowNoiseSwitchRoute.HiBandThru;
                                m_lowNoiseSignalRoute.SignalRoute = LowNoiseSignalRoute.CurrentSignalRoute.LowNoisePreamp;
                            }
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp:
                            {
                                m_lowNoiseSignalRoute.SwitchRoute = LowNoiseSignalRoute.LowNoiseSwitchRoute.HiBandPreamp;
                                m_lowNoiseSignalRoute.SignalRoute = LowNoiseSignalRoute.CurrentSignalRoute.MaxSensitivity;
                            }
                            break;
                        default:
                            {
                                m_lowNoiseSignalRoute.SwitchRoute = LowNoiseSignalRoute.LowNoiseSwitchRoute.HiBandThru;
                                m_lowNoiseSignalRoute.SignalRoute = LowNoiseSignalRoute.CurrentSignalRoute.HiBandThru;
                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Turns the high-band preamp fully on or off through UWPreampGain: true drives it to its
        /// maximum gain and false to its minimum. Without that object nothing happens.
        /// </summary>
        protected virtual void SetHBPreampSwitch(bool arg)
        {
            bool preampEnabled = true;
            if (m_UWPreampGain != null)
            {
                if (arg)
                {
                    // preampEnabled is always true, so this branch sets maximum gain whenever it
                    // is not already set. Comparing first skips a hardware write when the gain is
                    // already at its target.
                    if ((arg == preampEnabled) && (m_UWPreampGain.CurrentValueInDB != m_UWPreampGain.MaxValueInDB))
                    {
                        m_UWPreampGain.CurrentValueInDB = m_UWPreampGain.MaxValueInDB;
                    }
                }
                else
                {
                    if (m_UWPreampGain.CurrentValueInDB != m_UWPreampGain.MinValueInDB)
                    {
                        m_UWPreampGain.CurrentValueInDB = m_UWPreampGain.MinValueInDB;
                    }
                }
            }
        }

        protected virtual FESignalRoute.PreampRouteSelectEnum GetHBPreampRoute()
        {
            FESignalRoute.PreampRouteSelectEnum preampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
            if (m_UWPreampGain != null)
            {
                // Reports bypass only when the gain reads exactly 0.0 dB, and any other value
                // reads as Preamp. Without a UWPreampGain object the result is PreampBypass.
                if (m_UWPreampGain.CurrentValueInDB == 0.0)
                {
                    preampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
                }
                else
                {
                    preampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
                }
            }
            return preampRoute;
        }

        /// <summary>
        /// Configure LO Power and Mixer Bias Values for requested mixer band
        /// </summary>
        /// <param name="mixBandArg">band to configure</param>
        protected void SetLOPowerAndMixerBias(MixFreqBandRouteSelectEnum mixBandArg)
        {
            int mixerBias;
            int lo2PowerDac;
            // Picks one slot of the per-band tables. RFBand0 and UWBand1..6 use slots 0..6, and
            // UWBand7..9 reuse slot 0. The external mixer bands use a fixed 1 for both values, and
            // any other band uses slot 4.
            switch (mixBandArg)
            {
                case MixFreqBandRouteSelectEnum.RFBand0:
                    mixerBias = m_mixerBiasDac[0];
                    lo2PowerDac = m_lo2PowerDac[0];
                    break;
                case MixFreqBandRouteSelectEnum.UWBand1:
                    mixerBias = m_mixerBiasDac[1];
                    lo2PowerDac = m_lo2PowerDac[1];
                    break;
                case MixFreqBandRouteSelectEnum.UWBand2:
                    mixerBias = m_mixerBiasDac[2];
                    lo2PowerDac = m_lo2PowerDac[2];
                    break;
                case MixFreqBandRouteSelectEnum.UWBand3:
                    mixerBias = m_mixerBiasDac[3];
                    lo2PowerDac = m_lo2PowerDac[3];
                    break;
                case MixFreqBandRouteSelectEnum.UWBand4:
                    mixerBias = m_mixerBiasDac[4];
                    lo2PowerDac = m_lo2PowerDac[4];
                    break;
                case MixFreqBandRouteSelectEnum.UWBand5:
                    mixerBias = m_mixerBiasDac[5];
                    lo2PowerDac = m_lo2PowerDac[5];
                    break;
                case MixFreqBandRouteSelectEnum.UWBand6:
                    mixerBias = m_mixerBiasDac[6];
                    lo2PowerDac = m_lo2PowerDac[6];
                    break;
                case MixFreqBandRouteSelectEnum.UWBand7:
                case MixFreqBandRouteSelectEnum.UWBand8:
                case MixFreqBandRouteSelectEnum.UWBand9:
                    mixerBias = m_mixerBiasDac[0];
                    lo2PowerDac = m_lo2PowerDac[0];
                    break;
                case MixFreqBandRouteSelectEnum.ExMxBandX1:
                case MixFreqBandRouteSelectEnum.ExMxBandX2:
                case MixFreqBandRouteSelectEnum.ExMxBandX2A:
                case MixFreqBandRouteSelectEnum.ExMxBandX2B:
                case MixFreqBandRouteSelectEnum.ExMxBandX2C:
                    mixerBias = 1;
                    lo2PowerDac = 1;
                    break;
                default:
                    mixerBias = m_mixerBiasDac[4];
                    lo2PowerDac = m_lo2PowerDac[4];
                    break;
            }

            // The mixer bias write is skipped when there is no MixerBiasDac. The LO2 value still
            // goes through the virtual SetLO2SweptPowerControlDac, so a derived class can redirect
            // it.
            if (m_MixerBiasDac != null)
            {
                m_MixerBiasDac.CurrentDacValue = mixerBias;
            }
            SetLO2SweptPowerControlDac(lo2PowerDac);
        }

        /// <summary>
        /// Virtual hook for the LO2 write. The base version writes CurrentDacValue only when Bind
        /// found the 12-bit DAC.
        /// </summary>
        protected virtual void SetLO2SweptPowerControlDac(int dacSetting)
        {
            if (m_LO2SweptPowerControlDac != null)
            {
                m_LO2SweptPowerControlDac.CurrentDacValue = dacSetting;
            }
        }

        protected virtual void SetFEControlLatches()
        {
            uint latchData;

            // The route is recomputed on every call. Comparing it with m_feRoute keeps an
            // unchanged route from rewriting the latch or queuing another settling delay.
            uint feRoute = GetFERouteLatchSetting();

            if (m_feRoute != feRoute)
            {
                if (m_ElecAtten != null)
                {
                    if (SwitchControlAllLatch != null)
                    {
                        if (SwitchControlAllLatch.Bound)
                        {
                            // When the route uses the electronic attenuator, the current
                            // attenuation is encoded; otherwise the maximum attenuation is. For
                            // example, a mapping of 3 times m_attShift 4 gives 12 (binary 1100),
                            // and ORed with route 0x1 the latch gets 0xD.
                            if (IsElecAttenRoute(feRoute))
                            {
                                latchData = (uint)(feRoute |
                                    (m_ElecAtten.GetLatchMapping(m_ElecAtten.CurrentValueInDB) * m_attShift));
                            }
                            else
                            {
                                latchData = (uint)(feRoute |
                                    (m_ElecAtten.GetLatchMapping(m_ElecAtten.MaxValueInDB) * m_attShift));
                            }
                            SwitchControlAllLatch.Set(latchData);

                            // Settling time is queued in microseconds, so the default 4.0 ms
                            // becomes 4000 µs. A zero or negative setting queues nothing.
                            if (m_settlingTimeInMilliSecs > 0.0)
                            {
                                HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(m_settlingTimeInMilliSecs * 1000.0));
                            }
                            // m_feRoute changes only after the latch is written. If any guard
                            // above fails, the next call sees the route as still different and
                            // tries again.
                            m_feRoute = feRoute;
                        }
                    }
                }
            }
        }

        protected virtual bool IsElecAttenRoute(uint feRoute)
        {
            // The base class cannot tell which route bits use the attenuator. SetFEControlLatches
            // reaches this call whenever the route changes and the latch is bound, so a derived
            // class must override it.
            throw new Exception("SAFrontEnd cannot define IsElecAttenRoute as the routing is specifac to the HW!");
        }

        private void FirstIFAmpBiasRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            // Row 0 is skipped. Row 1 goes to the bias current DAC and row 2 to the bias voltage
            // DAC, each truncated to int (37.9 becomes 37). Rows above 2 are ignored.
            if (index > 0)
            {
                double value = e.Value;

                switch (index)
                {
                    case 1:         // IF Amp Bias Current DAC
                        {
                            if (m_IFAmpBiasCurrentDac != null)
                            {
                                m_IFAmpBiasCurrentDac.CurrentDacValue = (int)value;
                            }
                        }
                        break;
                    case 2:         // IF Amp Bias voltage DAC
                        {
                            if (m_IFAmpBiasVoltageDac != null)
                            {
                                m_IFAmpBiasVoltageDac.CurrentDacValue = (int)value;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void InternalLOPowerRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index > 0)
            {
                double value = e.Value;
                // After the first decrement, 0 means row 1, the LO1 power DAC. Rows 2 and up are
                // decremented again to a zero-based band slot: row 4 stores into m_lo2PowerDac[2].
                index -= 1;

                if (index == 0)
                {
                    if (m_LO1PowerControlDac != null)
                    {
                        m_LO1PowerControlDac.CurrentDacValue = (int)value;
                    }
                }
                else
                {
                    index -= 1;
                    // Rows past the end of the table are ignored. The LO2 DAC is written at once
                    // only when the current band's int value equals this slot. Other slots take
                    // effect the next time SetLOPowerAndMixerBias selects that band.
                    if (index < (m_lo2PowerDac.Length))
                    {
                        m_lo2PowerDac[index] = (int)value;
                        if ((int)MixFreqBandRoute == index)
                        {
                            if (m_LO2SweptPowerControlDac != null)
                            {
                                m_LO2SweptPowerControlDac.CurrentDacValue = m_lo2PowerDac[index];
                            }
                        }
                    }
                }
            }
        }

        private void RFPathDelaysRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            // Rows 1..5 map in order to LowPathNormal, LowPathEAtten, LowPathPreamp,
            // HighPathNormal and HighPathPreamp. The values are stored unchanged and used only
            // when GetSystemDelay runs.
            if ((index >= SAFrontEnd.sm_startRFPathDelayIndex) &&
                (index <= SAFrontEnd.sm_stopRFPathDelayIndex))
            {
                double value = e.Value;

                if (index == 1)
                {
                    m_RfPathDelayLowPathNormal = value;
                }
                else if (index == 2)
                {
                    m_RfPathDelayLowPathEAtten = value;
                }
                else if (index == 3)
                {
                    m_RfPathDelayLowPathPreamp = value;
                }
                else if (index == 4)
                {
                    m_RfPathDelayHighPathNormal = value;
                }
                else if (index == 5)
                {
                    m_RfPathDelayHighPathPreamp = value;
                }
            }
        }

        /// <summary>
        /// Sets the forward and reverse extended mixing band limits
        /// These limits are extended from the factory supplied limits
        /// A tuple is used to group the limits because it preserves the type of the items.
        /// An array would also work but it would be of double type and some of the limits for 
        /// Multi-Band and Scalar Analyzer are of long type.
        /// </summary>
        protected void MixingBandBreakExtensionRowChanged(object sender,
            CalFileChangedEventArgs e)
        {
            int index = e.Index;

            // Rows 0 through 27 are handled and any other row is ignored. Row 0 switches
            // reporting: any nonzero value enables it, and 0.0 disables it.
            if ((index >= 0) && (index <= 27))
            {
                if (index == 0)
                {
                    m_BandLimitReportingEnabled = !(e.Value == 0.0);
                    return;
                }

                // Rows after 0 come in groups of three per band. Row 5 gives band (5-1)/3 = 1 and
                // position (5-1)%3 = 1, a forward limit; row 6 gives band 1, position 2, a reverse
                // limit; row 27 gives band 8, reverse.
                int band = (index - 1) / 3;
                int fwdRev = (index - 1) % 3;

                if (fwdRev == 0)     // indices 1, 4, 7... are ignored
                {
                    return;           // do nothing
                }

                Tuple<double, double> limits;

                // Tuples are immutable, so the existing pair is read and a new pair replaces it,
                // keeping the other item. A band seen for the first time starts from (0.0, 0.0).
                if (m_BandLimitExtensions.ContainsKey(band))
                {
                    limits = m_BandLimitExtensions[band];
                }
                else
                {
                    limits = new Tuple<double, double>(0.0, 0.0);
                }

                if (fwdRev == 1)     // index(2,5,8...) are all fwd frequency limits
                {
                    m_BandLimitExtensions[band] = new Tuple<double, double>(e.Value, limits.Item2);
                }
                else                 // index(3,6,9...) are all rev frequency limits
                {
                    m_BandLimitExtensions[band] = new Tuple<double, double>(limits.Item1, e.Value);
                }
            }
        }

        #region EepromCalData methods

        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            // The int is cast to the enum without validation. Only the listed file numbers do any
            // work, and every other number falls to the default branch.
            switch ((EepromCalDataEnum)fileN)
            {
                case EepromCalDataEnum.MixerBiasFileNum:
                    WriteMixerBiasData(file);
                    break;
                case EepromCalDataEnum.FirstIFAmpBiasFileNum:
                    WriteFirstIFAmpBiasData(file);
                    break;
                case EepromCalDataEnum.DetectorOffsetFileNum:
                    WriteDetectorOffsetData(file);
                    break;
                case EepromCalDataEnum.InternalLOPowerMicroDataFileNum:
                    WriteLOPowerData(file);
                    break;
                case EepromCalDataEnum.PretestDataFileNum:
                    WritePretestData(file);
                    break;
                case EepromCalDataEnum.GenericPretestDataFileNum:
                    WriteGenericData(file);
                    break;
                case EepromCalDataEnum.FaultDetectiveFileNum:
                    WriteFaultDetectiveData(file, SafeFaultDetLatch);
                    break;
                case EepromCalDataEnum.InternalLOFrequencyFileNum:
                    WriteLOFreqDefaults(file);
                    break;
                case EepromCalDataEnum.InternalLOVoltageFileNum:
                    WriteLOVoltDefaults(file);
                    break;
                case EepromCalDataEnum.InternalLOPowerFileNum:
                    WriteLOPwrDefaults(file);
                    break;
                // An unsupported number is traced at Information level and otherwise ignored, so
                // the caller gets no exception.
                default:
                    PhysicsTrace.Trace(TraceEventType.Information,
                        string.Format("SAFrontEnd::WriteCalFile: File number {0} not supported",
                         fileN));
                    break;
            }
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            // Same dispatch as WriteCalFile in the other direction. Each Read method loads its
            // EEPROM block, checks its checksum and then fills the cal file rows.
            switch ((EepromCalDataEnum)fileN)
            {
                case EepromCalDataEnum.MixerBiasFileNum:
                    ReadMixerBiasData(file);
                    break;
                case EepromCalDataEnum.FirstIFAmpBiasFileNum:
                    ReadFirstIFAmpBiasData(file);
                    break;
                case EepromCalDataEnum.DetectorOffsetFileNum:
                    ReadDetectorOffsetData(file);
                    break;
                case EepromCalDataEnum.InternalLOPowerMicroDataFileNum:
                    ReadLOPowerData(file);
                    break;
                case EepromCalDataEnum.PretestDataFileNum:
                    ReadPretestData(file);
                    break;
                case EepromCalDataEnum.GenericPretestDataFileNum:
                    ReadGenericData(file);
                    break;
                case EepromCalDataEnum.FaultDetectiveFileNum:
                    ReadFaultDetectiveData(file, SafeFaultDetLatch);
                    break;
                case EepromCalDataEnum.InternalLOFrequencyFileNum:
                    ReadLOFreqDefaults(file);
                    break;
                case EepromCalDataEnum.InternalLOVoltageFileNum:
                    ReadLOVoltDefaults(file);
                    break;
                case EepromCalDataEnum.InternalLOPowerFileNum:
                    ReadLOPwrDefaults(file);
                    break;
                default:
                    PhysicsTrace.Trace(TraceEventType.Information,
                        string.Format("SAFrontEnd::ReadCalFile: File number {0} not supported",
                         fileN));
                    break;
            }

        }

        #region Get Data methods

        protected void WriteMixerBiasData(BasicCalFile file)
        {
            // Expects exactly eight rows (MIXERBIASINDEX + 6): row 0 plus rows 1..7. A wrong count
            // throws before any EEPROM access. Other than row 0, a row outside 1..7 throws
            // "DataTable overflow" before Write, which leaves the EEPROM unchanged.
            if ((file.Indices == null) || (file.Indices.Count != MIXERBIASINDEX + 6))
            {
                throw new Exception(string.Format("SAFrontEnd::WriteMixerBiasData: {0}; DataTable count error", file.FileName));
            }

            MixerBiasData mixerBiasData = new MixerBiasData(SafeMixerBiasAdjustLatch, MIXERBIASBYTELEN);

            foreach (int index in file.Indices)
            {
                double value = file.GetValue(index);

                if (index != 0)
                {
                    if ((index >= (int)EepromCalDataEnum.FirstMixerBiasIndex) && (index <= (int)EepromCalDataEnum.LastMixerBiasIndex))
                    {
                        // Row n goes to MixerBias[n-1], and the double is truncated to a byte:
                        // 37.9 becomes 37.
                        mixerBiasData.MixerBias[index - (int)EepromCalDataEnum.FirstMixerBiasIndex] = (byte)value;
                    }
                    else
                    {
                        throw new Exception(string.Format("SAFrontEnd::WriteMixerBiasData: {0}; DataTable overflow", file.FileName));
                    }
                }
            }
            // The checksum is stored in network byte order. ReadMixerBiasData converts it back
            // before comparing, so both sides must keep that convention.
            mixerBiasData.CheckSum = IPAddress.HostToNetworkOrder(mixerBiasData.ComputeCheckSum());
            mixerBiasData.Write();
        }

        protected void ReadMixerBiasData(BasicCalFile file)
        {
            if ((file.Indices == null) || (file.Indices.Count != MIXERBIASINDEX + 6))
            {
                throw new Exception(string.Format("SAFrontEnd::ReadMixerBiasData: {0}; DataTable count error", file.FileName));
            }

            MixerBiasData mixerBiasData = new MixerBiasData(SafeMixerBiasAdjustLatch, MIXERBIASBYTELEN);
            // Read fills the block from the EEPROM before the checksum check. A mismatch throws
            // before any cal file row changes.
            mixerBiasData.Read();

            if (IPAddress.NetworkToHostOrder(mixerBiasData.CheckSum) != mixerBiasData.ComputeCheckSum())
            {
                throw new Exception(string.Format("SAFrontEnd::ReadMixerBiasData: {0} Checksum failure", SafeMixerBiasAdjustLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                if (index == 0)
                {
                    // Row 0 carries no EEPROM data and is reset to 0.0 on every read.
                    file.SetValue(index, 0.0, false);
                    continue;
                }

                if ((index >= (int)EepromCalDataEnum.FirstMixerBiasIndex) && (index <= (int)EepromCalDataEnum.LastMixerBiasIndex))
                {
                    // The bytes come back as whole numbers from 0 to 255, because no scaling was
                    // applied when they were written.
                    file[index] = (double)mixerBiasData.MixerBias[index - (int)EepromCalDataEnum.FirstMixerBiasIndex];
                }
                else
                {
                    throw new Exception(string.Format("SAFrontEnd::ReadMixerBiasData: {0}; DataTable overflow", file.FileName));
                }
            }
        }

        protected void WriteFirstIFAmpBiasData(BasicCalFile file)
        {
            // Expects three rows: 0, 1 for bias current and 2 for bias voltage.
            if ((file.Indices == null) || (file.Indices.Count != IFAMPBIASCURRENTINDEX + 1))
            {
                throw new Exception(string.Format("SAFrontEnd::WriteFirstIFAmpBiasData: {0}; DataTable count error", file.FileName));
            }

            IfAmpBiasData ifAmpBiasData = new IfAmpBiasData(SafeFirstIFAmpBiasAdjustLatch, IFAMPBIASBYTELEN);

            foreach (int index in file.Indices)
            {
                double value = file.GetValue(index);

                // The case labels are the enum's column constants 1 and 2. Row 0 is accepted
                // without effect, and any other row throws before Write, so a bad file leaves the
                // EEPROM unchanged.
                switch (index)
                {
                    case (int)EepromCalDataEnum.IFAmpBiasCurrentIndex:
                        ifAmpBiasData.IfAmpBiasCurrent = (byte)value;
                        break;
                    case (int)EepromCalDataEnum.IFAmpBiasVoltageIndex:
                        ifAmpBiasData.IfAmpBiasVoltage = (byte)value;
                        break;
                    default:
                        throw new Exception(string.Format("SAFrontEnd::WriteFirstIFAmpBiasData: {0}; DataTable overflow", file.FileName));
                    case 0:
                        break;
                }
            }

            ifAmpBiasData.CheckSum = IPAddress.HostToNetworkOrder(ifAmpBiasData.ComputeCheckSum());
            ifAmpBiasData.Write();
        }

        protected void ReadFirstIFAmpBiasData(BasicCalFile file)
        {
            if ((file.Indices == null) || (file.Indices.Count != IFAMPBIASCURRENTINDEX + 1))
            {
                throw new Exception(string.Format("SAFrontEnd::ReadFirstIFAmpBiasData: {0}; DataTable count error", file.FileName));
            }

            IfAmpBiasData ifAmpBiasData = new IfAmpBiasData(SafeFirstIFAmpBiasAdjustLatch, IFAMPBIASBYTELEN);
            ifAmpBiasData.Read();

            if (IPAddress.NetworkToHostOrder(ifAmpBiasData.CheckSum) != ifAmpBiasData.ComputeCheckSum())
            {
                throw new Exception(string.Format("SAFrontEnd::ReadFirstIFAmpBiasData: {0} Checksum failure", SafeFirstIFAmpBiasAdjustLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case 0:
                        file.SetValue(index, 0.0, false);
                        break;
                    case (int)EepromCalDataEnum.IFAmpBiasCurrentIndex:
                        file.SetValue(index, (double)ifAmpBiasData.IfAmpBiasCurrent, false);
                        break;
                    case (int)EepromCalDataEnum.IFAmpBiasVoltageIndex:
                        file.SetValue(index, (double)ifAmpBiasData.IfAmpBiasVoltage, false);
                        break;
                    default:
                        throw new Exception(string.Format("SAFrontEnd::ReadFirstIFAmpBiasData: {0}; DataTable overflow", file.FileName));
                }
            }
        }

        protected void WriteDetectorOffsetData(BasicCalFile file)
        {
            // Expects six rows (DETOFFSETINDEX + DOFSTLEN - 1): row 0 plus offsets in rows 1..5.
            if ((file.Indices == null) || (file.Indices.Count != DETOFFSETINDEX + DOFSTLEN - 1))
            {
                throw new Exception(string.Format("SAFrontEnd::WriteDetectorOffsetData: {0}; DataTable count error", file.FileName));
            }

            DetectorOffsetData detectorOffsetData = new DetectorOffsetData(SafeDetectorOffsetAdjustLatch, DETOFFSETBYTELEN);

            foreach (int index in file.Indices)
            {
                double value = file.GetValue(index);

                if (index != 0)
                {
                    if ((index >= (int)EepromCalDataEnum.FirstDetOfstIndex) && (index <= (int)EepromCalDataEnum.LastDetOfstIndex))
                    {
                        // Scales by 100 and rounds half up into one byte: 1.234 becomes 123.9, is
                        // stored as 123 and reads back as 1.23. The scaled value must fit 0..255,
                        // which limits offsets to 0 through 2.55.
                        detectorOffsetData.DetectorOffsets[index - (int)EepromCalDataEnum.FirstDetOfstIndex] = (byte)((value * 100) + 0.5);
                    }
                    else
                    {
                        throw new Exception(string.Format("SAFrontEnd::WriteDetectorOffsetData: {0}; DataTable overflow", file.FileName));
                    }
                }
            }
            detectorOffsetData.CheckSum = IPAddress.HostToNetworkOrder(detectorOffsetData.ComputeCheckSum());
            detectorOffsetData.Write();
        }

        protected void ReadDetectorOffsetData(BasicCalFile file)
        {
            if ((file.Indices == null) || (file.Indices.Count != DETOFFSETINDEX + DOFSTLEN - 1))
            {
                throw new Exception(string.Format("SAFrontEnd::ReadDetectorOffsetData: {0}; DataTable count error", SafeDetectorOffsetAdjustLatch.Name));
            }

            DetectorOffsetData detectorOffsetData = new DetectorOffsetData(SafeDetectorOffsetAdjustLatch, DETOFFSETBYTELEN);
            detectorOffsetData.Read();

            if (IPAddress.NetworkToHostOrder(detectorOffsetData.CheckSum) != detectorOffsetData.ComputeCheckSum())
            {
                throw new Exception(string.Format("SAFrontEnd::ReadDetectorOffsetData: {0} Checksum failure", SafeDetectorOffsetAdjustLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                if (index == 0)
                {
                    file.SetValue(index, 0.0, false);
                    continue;
                }

                if ((index >= (int)EepromCalDataEnum.FirstDetOfstIndex) && (index <= (int)EepromCalDataEnum.LastDetOfstIndex))
                {
                    // Dividing the stored byte by 100 undoes the write scaling and leaves two
                    // decimal places.
                    file[index] = (double)detectorOffsetData.DetectorOffsets[index - (int)EepromCalDataEnum.FirstDetOfstIndex] / 100;
                }
                else
                {
                    throw new Exception(string.Format("SAFrontEnd::ReadDetectorOffsetData: {0}; DataTable overflow", file.FileName));
                }
            }
        }

        protected void WriteLOPowerData(BasicCalFile file)
        {
            // Expects nine rows: row 0 plus eight LO power values in rows 1..8.
            if ((file.Indices == null) || (file.Indices.Count != INTLOPWRINDEX + INTLOPWRLEN - 1))
            {
                throw new Exception(string.Format("SAFrontEnd::WriteLOPowerData: {0}; DataTable count error", file.FileName));
            }

            InternalLoPwrData internalLOPowerData = new InternalLoPwrData(SafeInternalLOPwrAdjustLatch, INTLOPWRBYTELEN);

            double value;
            foreach (int index in file.Indices)
            {
                value = file.GetValue(index);

                if (index != 0)
                {
                    if ((index >= (int)EepromCalDataEnum.FirstLOIntPwrIndex) && (index <= (int)EepromCalDataEnum.LastLOIntPwrIndex))
                    {
                        // Values are truncated to short (-12.7 becomes -12) and swapped to network
                        // order before going into the array, because Synchronize copies memory
                        // unchanged.
                        internalLOPowerData.LoPower[index - (int)EepromCalDataEnum.FirstLOIntPwrIndex] =
                            IPAddress.HostToNetworkOrder((short)value);
                    }
                    else
                    {
                        throw new Exception(string.Format("SAFrontEnd::WriteLOPowerData: {0}; DataTable overflow", file.FileName));
                    }
                }
            }
            internalLOPowerData.CheckSum = IPAddress.HostToNetworkOrder(internalLOPowerData.ComputeCheckSum());
            internalLOPowerData.Write();
        }

        protected void ReadLOPowerData(BasicCalFile file)
        {
            if ((file.Indices == null) || (file.Indices.Count != INTLOPWRINDEX + INTLOPWRLEN - 1))
            {
                throw new Exception(string.Format("SAFrontEnd::ReadLOPowerData: {0}; DataTable count error", file.FileName));
            }

            InternalLoPwrData internalLOPowerData = new InternalLoPwrData(SafeInternalLOPwrAdjustLatch, INTLOPWRBYTELEN);
            internalLOPowerData.Read();

            if (IPAddress.NetworkToHostOrder(internalLOPowerData.CheckSum) != internalLOPowerData.ComputeCheckSum())
            {
                throw new Exception(string.Format("SAFrontEnd::ReadLOPowerData: {0} Checksum failure", SafeInternalLOPwrAdjustLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                if (index == 0)
                {
                    file.SetValue(index, 0.0, false);
                    continue;
                }

                if ((index >= (int)EepromCalDataEnum.FirstLOIntPwrIndex) && (index <= (int)EepromCalDataEnum.LastLOIntPwrIndex))
                {
                    // NetworkToHostOrder undoes the swap made on write. No scaling is applied, so
                    // these values round-trip as whole numbers.
                    file[index] = (double)(IPAddress.NetworkToHostOrder(
                        internalLOPowerData.LoPower[index - (int)EepromCalDataEnum.FirstLOIntPwrIndex]));
                }
                else
                {
                    throw new Exception(string.Format("SAFrontEnd::ReadLOPowerData: {0}; DataTable overflow", file.FileName));
                }
            }
        }

        protected void WritePretestData(BasicCalFile file)
        {
            // Expects fourteen rows: row 0, temperature in row 1, currents in rows 2..8 and
            // voltages in rows 9..13.
            if ((file.Indices == null) || (file.Indices.Count != 2 + PRETESTCURRENTLEN + PRETESTVOLTAGELEN))
            {
                throw new Exception(string.Format("SAFrontEnd::WritePretestData: {0}; DataTable count error", file.FileName));
            }

            PretestData pretestData = new PretestData(SafePretestDataLatch, PRETESTBYTELEN);

            double value;
            foreach (int index in file.Indices)
            {
                value = file[index];

                if (index != 0)
                {
                    if (index == (int)EepromCalDataEnum.PretestTempIndex)
                    {
                        // Temperature is scaled by 100 with half-up rounding into a network-order
                        // short: 25.678 becomes 2568 and reads back as 25.68. The short limits the
                        // range to about ±327.67.
                        pretestData.PretestTemp = IPAddress.HostToNetworkOrder(
                            (short)(value * 100 + 0.5));

                    }
                    else if ((index >= (int)EepromCalDataEnum.FirstPretestCurrentIndex) && (index <= (int)EepromCalDataEnum.LastPretestCurrentIndex))
                    {
                        // Currents are scaled by 100 into four-byte ints, which gives a much wider
                        // range than the two-byte fields. The + 0.5 is added whatever the sign of
                        // the value.
                        pretestData.PretestCurrent[index - (int)EepromCalDataEnum.FirstPretestCurrentIndex] =
                            IPAddress.HostToNetworkOrder((int)(value * 100 + 0.5));
                    }
                    else if ((index >= (int)EepromCalDataEnum.FirstPretestVoltageIndex) && (index <= (int)EepromCalDataEnum.LastPretestVoltageIndex))
                    {
                        // The cast truncates toward zero, so negative voltages subtract 0.5 to
                        // round away from zero. For -1.236, 100 times that minus 0.5 is -124.1,
                        // giving -124; adding 0.5 would have given -123.
                        if (0.0 > value)
                        {
                            pretestData.PretestVoltage[index - (int)EepromCalDataEnum.FirstPretestVoltageIndex] =
                                IPAddress.HostToNetworkOrder((short)(value * 100 - 0.5));

                        }
                        else
                        {
                            pretestData.PretestVoltage[index - (int)EepromCalDataEnum.FirstPretestVoltageIndex] =
                                IPAddress.HostToNetworkOrder((short)(value * 100 + 0.5));
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("SAFrontEnd::WritePretestData: {0}; DataTable overflow", file.FileName));
                    }
                }
            }
            pretestData.CheckSum = IPAddress.HostToNetworkOrder(pretestData.ComputeCheckSum());
            pretestData.Write();
        }

        protected void ReadPretestData(BasicCalFile file)
        {
            if ((file.Indices == null) || (file.Indices.Count != 2 + PRETESTCURRENTLEN + PRETESTVOLTAGELEN))
            {
                throw new Exception(string.Format("SAFrontEnd::ReadPretestData: {0}; DataTable count error", file.FileName));
            }

            PretestData pretestData = new PretestData(SafePretestDataLatch, PRETESTBYTELEN);
            pretestData.Read();

            if (IPAddress.NetworkToHostOrder(pretestData.CheckSum) != pretestData.ComputeCheckSum())
            {
                throw new Exception(string.Format("SAFrontEnd::ReadPretestData: {0} Checksum failure", SafePretestDataLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case 0:
                        file.SetValue(index, 0.0, false);
                        break;
                    case (int)EepromCalDataEnum.PretestTempIndex:
                        // Dividing by 100.0 instead of 100 forces floating-point division, so 2568
                        // becomes 25.68 and not 25.
                        file[index] = IPAddress.NetworkToHostOrder(pretestData.PretestTemp) / 100.0;
                        break;
                    default:
                        if ((index >= (int)EepromCalDataEnum.FirstPretestCurrentIndex) && (index <= (int)EepromCalDataEnum.LastPretestCurrentIndex))
                        {
                            file[index] = IPAddress.NetworkToHostOrder(
                                pretestData.PretestCurrent[index - (int)EepromCalDataEnum.FirstPretestCurrentIndex]) / 100.0;
                        }
                        else if ((index >= (int)EepromCalDataEnum.FirstPretestVoltageIndex) && (index <= (int)EepromCalDataEnum.LastPretestVoltageIndex))
                        {
                            // The stored short keeps its sign through NetworkToHostOrder, so a
                            // stored -124 reads back as -1.24.
                            file[index] = IPAddress.NetworkToHostOrder(
                                pretestData.PretestVoltage[index - (int)EepromCalDataEnum.FirstPretestVoltageIndex]) / 100.0;
                        }
                        else
                        {
                            throw new Exception(string.Format("SAFrontEnd::ReadPretestData: {0}; DataTable overflow", file.FileName));
                        }
                        break;
                }
            }
        }

        protected void WriteLOFreqDefaults(BasicCalFile file)
        {
            // Expects nine rows: row 0 plus eight frequencies in rows 1..8.
            if ((file.Indices == null) || (file.Indices.Count != LOFREQINDEX + LOFREQLEN - 1))
            {
                throw new Exception(string.Format("SAFrontEnd::WriteLOFreqDefaults: {0}; DataTable count error", file.FileName));
            }

            LoFreqDefault loFreqDefault = new LoFreqDefault(SafeLOAlignFreqDefaultLatch, LOFREQBYTELEN);

            double value;
            foreach (int index in file.Indices)
            {
                value = file[index];

                if (index != 0)
                {
                    if ((index >= (int)EepromCalDataEnum.FirstLOFreqIndex) && (index <= (int)EepromCalDataEnum.LastLOFreqIndex))
                    {
                        // Scaled by 100 with half-up rounding into a network-order short, giving a
                        // resolution of 0.01 and a largest storable value of 327.67.
                        loFreqDefault.LoFreq[index - (int)EepromCalDataEnum.FirstLOFreqIndex] =
                            IPAddress.HostToNetworkOrder((short)(value * 100 + 0.5));
                    }
                    else
                    {
                        throw new Exception(string.Format("SAFrontEnd::WriteLOFreqDefaults: {0}; DataTable overflow", file.FileName));
                    }
                }
            }
            loFreqDefault.CheckSum = IPAddress.HostToNetworkOrder(loFreqDefault.ComputeCheckSum());
            loFreqDefault.Write();
        }

        protected void ReadLOFreqDefaults(BasicCalFile file)
        {
            if ((file.Indices == null) || (file.Indices.Count != LOFREQINDEX + LOFREQLEN - 1))
            {
                throw new Exception(string.Format("SAFrontEnd::ReadLOFreqDefaults: {0}; DataTable count error", file.FileName));
            }

            LoFreqDefault loFreqDefault = new LoFreqDefault(SafeLOAlignFreqDefaultLatch, LOFREQBYTELEN);
            loFreqDefault.Read();

            if (IPAddress.NetworkToHostOrder(loFreqDefault.CheckSum) != loFreqDefault.ComputeCheckSum())
            {
                throw new Exception(string.Format("SAFrontEnd::ReadLOFreqDefaults: {0} Checksum failure", SafeLOAlignFreqDefaultLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                if (index == 0)
                {
                    file.SetValue(index, 0.0, false);
                    continue;
                }

                if ((index >= (int)EepromCalDataEnum.FirstLOFreqIndex) && (index <= (int)EepromCalDataEnum.LastLOFreqIndex))
                {
                    // Dividing by 100.0 recovers the two-decimal value: 1234 becomes 12.34.
                    file[index] = IPAddress.NetworkToHostOrder(
                        loFreqDefault.LoFreq[index - (int)EepromCalDataEnum.FirstLOFreqIndex]) / 100.0;
                }
                else
                {
                    throw new Exception(string.Format("SAFrontEnd::ReadLOFreqDefaults: {0}; DataTable overflow", file.FileName));
                }
            }
        }

        protected void WriteLOVoltDefaults(BasicCalFile file)
        {
            if ((file.Indices == null) || (file.Indices.Count != LOVOLTINDEX + LOVOLTLEN - 1))
            {
                throw new Exception(string.Format("SAFrontEnd::WriteLOVoltDefaults: {0}; DataTable count error", file.FileName));
            }

            LoVoltDefault loVoltDefault = new LoVoltDefault(SafeLOAlignVoltDefaultLatch, LOVOLTBYTELEN);

            double value;
            foreach (int index in file.Indices)
            {
                value = file[index];

                if (index != 0)
                {
                    if ((index >= (int)EepromCalDataEnum.FirstLOVoltIndex) && (index <= (int)EepromCalDataEnum.LastLOVoltIndex))
                    {
                        // Voltages are scaled by 1000 instead of 100: 2.5 becomes 2500.5, is
                        // stored as 2500 and reads back as 2.5. Values above 32.767 do not fit the
                        // short.
                        loVoltDefault.LoVolt[index - (int)EepromCalDataEnum.FirstLOVoltIndex] =
                            IPAddress.HostToNetworkOrder((short)(value * 1000 + 0.5));
                    }
                    else
                    {
                        throw new Exception(string.Format("SAFrontEnd::WriteLOVoltDefaults: {0}; DataTable overflow", file.FileName));
                    }
                }
            }
            loVoltDefault.CheckSum = IPAddress.HostToNetworkOrder(loVoltDefault.ComputeCheckSum());
            loVoltDefault.Write();
        }

        protected void ReadLOVoltDefaults(BasicCalFile file)
        {
            if ((file.Indices == null) || (file.Indices.Count != LOVOLTINDEX + LOVOLTLEN - 1))
            {
                throw new Exception(string.Format("SAFrontEnd::ReadLOVoltDefaults: {0}; DataTable count error", file.FileName));
            }

            LoVoltDefault loVoltDefault = new LoVoltDefault(SafeLOAlignVoltDefaultLatch, LOVOLTBYTELEN);
            loVoltDefault.Read();

            if (IPAddress.NetworkToHostOrder(loVoltDefault.CheckSum) != loVoltDefault.ComputeCheckSum())
            {
                throw new Exception(string.Format("SAFrontEnd::ReadLOVoltDefaults: {0} Checksum failure", SafeLOAlignVoltDefaultLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                if (index == 0)
                {
                    file[index] = 0.0;
                    continue;
                }

                if ((index >= (int)EepromCalDataEnum.FirstLOVoltIndex) && (index <= (int)EepromCalDataEnum.LastLOVoltIndex))
                {
                    // Dividing by 1000.0 matches the write scaling used for this table only.
                    file[index] = IPAddress.NetworkToHostOrder(
                        loVoltDefault.LoVolt[index - (int)EepromCalDataEnum.FirstLOVoltIndex]) / 1000.0;
                }
                else
                {
                    throw new Exception(string.Format("SAFrontEnd::ReadLOVoltDefaults: {0}; DataTable overflow", file.FileName));
                }
            }
        }

        protected void WriteLOPwrDefaults(BasicCalFile file)
        {
            // Also expects nine rows, but here row 0 carries data: it is the temperature interval
            // and rows 1..8 are the LO powers. No row is skipped, and anything above 8 throws.
            if ((file.Indices == null) || (file.Indices.Count != LOPWRLEN + 1))
            {
                throw new Exception(string.Format("SAFrontEnd::WriteLOPwrDefaults: {0}; DataTable count error", file.FileName));
            }

            LoPowerDefault loPowerDefault = new LoPowerDefault(SafeLOAlignPwrDefaultLatch, LOPWRBYTELEN);

            double value;
            foreach (int index in file.Indices)
            {
                value = file[index];

                if (index == (int)EepromCalDataEnum.LOPwrTempIndex)
                {
                    // The temperature interval is scaled by 100 (2.5 becomes 250), while the
                    // powers below are stored unscaled as truncated shorts.
                    loPowerDefault.LoPowerTempInterval =
                        IPAddress.HostToNetworkOrder((short)(value * 100 + 0.5));
                }
                else if ((index >= (int)EepromCalDataEnum.FirstLOPwrIndex) && (index <= (int)EepromCalDataEnum.LastLOPwrIndex))
                {
                    loPowerDefault.LoPower[index - (int)EepromCalDataEnum.FirstLOPwrIndex] =
                        IPAddress.HostToNetworkOrder((short)value);
                }
                else
                {
                    throw new Exception(string.Format("SAFrontEnd::WriteLOPwrDefaults: {0}; DataTable overflow", file.FileName));
                }
            }
            loPowerDefault.CheckSum = IPAddress.HostToNetworkOrder(loPowerDefault.ComputeCheckSum());
            loPowerDefault.Write();
        }

        protected void ReadLOPwrDefaults(BasicCalFile file)
        {
            if ((file.Indices == null) || (file.Indices.Count != LOPWRLEN + 1))
            {
                throw new Exception(string.Format("SAFrontEnd::ReadLOPwrDefaults: {0}; DataTable count error", file.FileName));
            }

            LoPowerDefault loPowerDefault = new LoPowerDefault(SafeLOAlignPwrDefaultLatch, LOPWRBYTELEN);
            loPowerDefault.Read();

            if (IPAddress.NetworkToHostOrder(loPowerDefault.CheckSum) != loPowerDefault.ComputeCheckSum())
            {
                throw new Exception(string.Format("SAFrontEnd::ReadLOPwrDefaults: {0} Checksum failure", SafeLOAlignPwrDefaultLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                if (index == (int)EepromCalDataEnum.LOPwrTempIndex)
                {
                    // Row 0 is read from the EEPROM like every other row instead of being cleared
                    // to 0.0.
                    file[index] = IPAddress.NetworkToHostOrder(
                        loPowerDefault.LoPowerTempInterval) / 100.0;
                }
                else if ((index >= (int)EepromCalDataEnum.FirstLOPwrIndex) && (index <= (int)EepromCalDataEnum.LastLOPwrIndex))
                {
                    // LO powers come back unscaled, as whole numbers.
                    file[index] = (double)(IPAddress.NetworkToHostOrder(
                        loPowerDefault.LoPower[index - (int)EepromCalDataEnum.FirstLOPwrIndex]));
                }
                else
                {
                    throw new Exception(string.Format("SAFrontEnd::ReadLOPwrDefaults: {0}; DataTable overflow", file.FileName));
                }
            }
        }

        protected void WriteGenericData(BasicCalFile file)
        {
            // Expects 121 rows: row 0 plus 120 generic values in rows 1..120.
            if ((file.Indices == null) || (file.Indices.Count != GENERICINDEX + GENERICLEN - 1))
            {
                throw new Exception(string.Format("SAFrontEnd::WriteGenericData: {0}; DataTable count error", file.FileName));
            }

            GenericData genericalData = new GenericData(SafeGenericDataLatch, GENERICBYTELEN);

            double value;
            foreach (int index in file.Indices)
            {
                value = file[index];

                if (index != 0)
                {
                    // The upper bound is GENERICLEN itself, which equals LastGenericIndex (120).
                    // Row n goes to FloatVal[n-1].
                    if ((index >= (int)EepromCalDataEnum.FirstGenericIndex) && (index <= GENERICLEN))
                    {
                        // EepromConverter turns each value into a UInt32 word, and no
                        // network-order swap is applied to these words. The checksum below is
                        // still stored in network order.
                        genericalData.FloatVal[index - (int)EepromCalDataEnum.FirstGenericIndex] =
                            (uint)
                            EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt32);
                    }
                    else
                    {
                        throw new Exception(string.Format("SAFrontEnd::WriteGenericData: {0}; DataTable overflow", file.FileName));
                    }
                }
            }
            genericalData.CheckSum = IPAddress.HostToNetworkOrder(genericalData.ComputeCheckSum());
            genericalData.Write();
        }

        protected void ReadGenericData(BasicCalFile file)
        {
            if ((file.Indices == null) || (file.Indices.Count != GENERICINDEX + GENERICLEN - 1))
            {
                throw new Exception(string.Format("SAFrontEnd::ReadGenericData: {0}; DataTable count error", file.FileName));
            }

            GenericData genericData = new GenericData(SafeGenericDataLatch, GENERICBYTELEN);
            genericData.Read();

            if (IPAddress.NetworkToHostOrder(genericData.CheckSum) != genericData.ComputeCheckSum())
            {
                throw new Exception(string.Format("SAFrontEnd::ReadGenericData: {0} Checksum failure", SafeGenericDataLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                if (index == 0)
                {
                    file.SetValue(index, 0.0, false);
                    continue;
                }

                if ((index >= (int)EepromCalDataEnum.FirstGenericIndex) && (index <= GENERICLEN))
                {
                    // ConvertEepromDataToCalData turns each stored word back into a cal value.
                    // Rows 1..120 read FloatVal[0..119].
                    file[index] = (double)(EepromConverter.ConvertEepromDataToCalData(
                        genericData.FloatVal[index - (int)EepromCalDataEnum.FirstGenericIndex]));
                }
                else
                {
                    throw new Exception(string.Format("SAFrontEnd::ReadGenericData: {0}; DataTable overflow", file.FileName));
                }
            }
        }
        #endregion
        #endregion
    }
}
