/*
 * Adds two EEPROM-backed DAC tables to the Rev5 YTO synthesizer, both picked by the enhanced phase
 * noise level. One holds a 100 MHz LO level with one byte per level 1 to 3; the other holds a
 * main-loop phase detector gain for each level and each of two LO-mode columns. The in-memory
 * tables start at 30. Bind subscribes to two physics cal files so that their item changes update
 * the tables, and Shutdown removes those subscriptions. Set100MHzLevelControl and
 * getMainLoopPhaseDetGain read the tables. WriteCalFile and ReadCalFile send file numbers 773 and
 * 774 to methods that copy between a cal file and a checksummed EEPROM image, and pass every other
 * number to the base class.
 */
using System;
using System.Net;
using System.Text;

using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

#pragma warning disable 414

namespace HADS
{
    public class YTOSynthesizerRev6 : YTOSynthesizerRev5
    {
        /// <summary>
        /// Each latch is bound in Bind and acts as the backing store for a new LevelDacData or
        /// PhaseDetGainDacData built on each read or write.
        /// </summary>
        public EepromLatch Epn100MHzDacData;
        public EepromLatch EpnPhaseDetectorGainDacData;

        // Definition of 100MHz DAC datafile
        private class LevelDacData : EepromCalData
        {
            /// <summary>
            /// In the 14-byte image, DateTime fills bytes 2 to 9 and DacVal fills bytes 10 to 12.
            /// </summary>
            public ulong DateTime;              // N8:3, N8:4, N8:5, N8:6
            public byte[] DacVal;               // Indices 0-2 = N8:7-High, N8:7-Low, N8:8-High


            // Constructor
            public LevelDacData(EepromLatch eepromLatch)
                : base(eepromLatch, 14)
            {
                // Must hold exactly three bytes, because Synchronize copies three bytes either
                // way.
                DacVal = new byte[3];
            }

            // Member needed to sync the class property changes to the byte array before eeprom write
            // and sync byte array changes back to class fields after eeprom reads
            //
            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                // The read direction decodes bytes into the fields, and the other direction
                // encodes the fields back into the same offsets. BitConverter uses the machine's
                // byte order for DateTime.
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    Buffer.BlockCopy(m_EepromData, LEVELDACDATAINDEX, DacVal, 0, 3);  // Offset of N8:7
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(DacVal, 0, m_EepromData, LEVELDACDATAINDEX, 3);  // Offset of N8:7
                }
            }
        }

        // Definition of YTO Phase Detector Gain DAC datafile
        private class PhaseDetGainDacData : EepromCalData
        {
            /// <summary>
            /// In the 16-byte image, DateTime fills bytes 2 to 9 and DacVal fills bytes 10 to 15,
            /// reaching the end of the image.
            /// </summary>
            public ulong DateTime;              // N8:3, N8:4, N8:5, N8:6
            public byte[] DacVal;               // Indices 0-5


            // Constructor
            public PhaseDetGainDacData(EepromLatch eepromLatch)
                : base(eepromLatch, 16)
            {
                // Six bytes in cal-file index order, covering three levels by two columns.
                DacVal = new byte[6];
            }

            // Member needed to sync the class property changes to the byte array before eeprom write
            // and sync byte array changes back to class fields after eeprom reads
            //
            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                // Works like LevelDacData.Synchronize, but copies six DAC bytes.
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    Buffer.BlockCopy(m_EepromData, PHASEDETDACDATAINDEX, DacVal, 0, 6);  // Offset of N8:7
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(DacVal, 0, m_EepromData, PHASEDETDACDATAINDEX, 6);  // Offset of N8:7
                }
            }
        }

        // Members
        //
        private Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler m_100MHzDacHandler = null;
        /// <summary>
        /// Kept so that Shutdown can remove the same delegate instances that Bind attached.
        /// </summary>
        private Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler m_PhaseDetGainDacHandler = null;
        /// <summary>
        /// Indexed by enhanced phase noise level minus 1.
        /// </summary>
        private byte[] m_100MHzDacValues;                       // Values for GUI alignment manipulation
        /// <summary>
        /// Indexed as [level minus 1, column], where column 0 is LoMode1Copy and column 1 is every
        /// other dual-loop mode.
        /// </summary>
        private byte[,] m_PhaseDetGainDacValues;                // Values for GUI alignment manipulation

        /// <summary>
        /// The byte lengths match the sizes passed to the nested base constructors. Each cal file
        /// carries one index more than its array size, because index 0 holds the date.
        /// </summary>
        private const int LEVELDACDATABYTELEN = 14;
        private const int LEVELDACARRAYSIZE = 3;
        private const int LEVELDACDATAINDEX = 10;
        private const int PHASEDETDACDATABYTELEN = 16;
        private const int PHASEDETDACARRAYSIZE = 6;
        private const int PHASEDETDACDATAINDEX = 10;

        // Dynamic DAC Constants
        // ---------------------
        //
        //                                    LowBand   HighBand         Comment
        //                                    --------  --------
        // YTO 100MHz Local Oscillator Level  30        30               Phase Noise Setting = 1
        // YTO 100MHz Local Oscillator Level  30        30               Phase Noise Setting = 2
        // YTO 100MHz Local Oscillator Level  30        30               Phase Noise Setting = 3
        //
        private class P6Consts
        {
            public const int ArrayColumns              =  2;
            public const int ArrayRows                 =  3;

            /// <summary>
            /// Used whenever a table is null or the phase noise level falls outside 1 to 3.
            /// </summary>
            public const int Defaulted100MHzDacValue   = 30;
            public const int DefaultedPhaseDetGainDacValue=30;

            /// <summary>
            /// File numbers that WriteCalFile and ReadCalFile handle here rather than passing to
            /// the base class.
            /// </summary>
            public const int DataFile100MHzDac         =  773;
            public const int DataFilePhaseDetGainDac   =  774;
        }

        // Constructor
        //
        public YTOSynthesizerRev6()
            : base()
        {
            // Filling every entry with its default means the outputs match the defaults until a
            // cal-file change arrives.
            m_100MHzDacValues = new byte[3];                    //three rows of dac entries
            m_PhaseDetGainDacValues = new byte[3, 2];           //three rows and two columns of dac entries

            for (int ii = 0; ii < P6Consts.ArrayRows; ++ii)     // three rows
            {
                for( int jj = 0; jj < P6Consts.ArrayColumns; ++jj)  // two columns
                    m_PhaseDetGainDacValues[ii, jj] = P6Consts.DefaultedPhaseDetGainDacValue;

                m_100MHzDacValues[ii] = P6Consts.Defaulted100MHzDacValue;
            }
        }


        // Bind member from YTOSynthesizerRev5
        //
        public override void Bind(HardwareManager hwMgr)
        {
            // The base class is bound first, then this class's latches, then the cal-file
            // subscriptions.
            base.Bind(hwMgr);

            Epn100MHzDacData.Bind(hwMgr);
            EpnPhaseDetectorGainDacData.Bind(hwMgr);

            // Attach handler to physics file, so when files are read from
            // disk, we'll update mirror in hardware class
            //
            Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file;

            // The handler is attached only if the cal file exists and is a BasicCalFile. Assigning
            // inside += also stores the delegate for Shutdown.
            file = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.
                                   GetCalFile("YTOLO100MHzLevelDAC_PhaseNoise") as
                                   Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
            if (file != null)
                file.ItemChanged += m_100MHzDacHandler = new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(HundredMHzDacRowChanged);

            file = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.
                                   GetCalFile("YTOLOPhaseDetGainDAC_PhaseNoise") as
                                   Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
            if (file != null)
                file.ItemChanged += m_PhaseDetGainDacHandler = new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(PhaseDetGainDacRowChanged);
        }

        // Shutdown
        //
        public override void Shutdown()
        {
            // Detach handler from physics file
            //
            if (m_100MHzDacHandler != null)
            {
                (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("YTOLO100MHzLevelDAC_PhaseNoise") as
                 Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile).ItemChanged -= m_100MHzDacHandler;
                // Clearing the field makes any later Shutdown skip the detach.
                m_100MHzDacHandler = null;
            }

            if (m_PhaseDetGainDacHandler != null)
            {
                (Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("YTOLOPhaseDetGainDAC_PhaseNoise") as
                 Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile).ItemChanged -= m_PhaseDetGainDacHandler;
                m_PhaseDetGainDacHandler = null;
            }

            // Most base member
            //
            base.Shutdown();
        }

        // Set100MHzLevelControl 
        //
        protected override void Set100MHzLevelControl()
        {
            // For example, level 2 selects m_100MHzDacValues[1], and level 0 or 4 falls back to
            // 30.
            byte dacValue;
            if (m_100MHzDacValues == null
                || EnhancedPhaseNoiseLevel < 1
                || EnhancedPhaseNoiseLevel > 3)
            {
                dacValue = P6Consts.Defaulted100MHzDacValue;
            }
            else
            {
                dacValue = m_100MHzDacValues[EnhancedPhaseNoiseLevel - 1];
            }

            // The latch is written only when its current value differs.
            if (LevelCtrl100MHz.Value != dacValue)
                LevelCtrl100MHz.Set(dacValue);
        }


        // getMainLoopPhaseDetGain override
        //
        protected override byte getMainLoopPhaseDetGain(LOMode loMode)
        {
            // Returns 30 unless the mode is dual-loop and the level is between 1 and 3.
            byte phaseDetGain = P6Consts.DefaultedPhaseDetGainDacValue;

            if (Synthesizer.DualLoop(loMode) &&
                m_PhaseDetGainDacValues != null &&
                EnhancedPhaseNoiseLevel >= 1 &&
                EnhancedPhaseNoiseLevel <= 3)
            {
                int phaseNoiseIdx = EnhancedPhaseNoiseLevel - 1;
                // For example, level 3 in a dual-loop mode other than LoMode1Copy reads [2, 1].
                int band         = (loMode == LOMode.LoMode1Copy) ? 0 : 1;

                phaseDetGain = m_PhaseDetGainDacValues[phaseNoiseIdx, band];
            }

            return phaseDetGain;
        }

        // HundredMHzDacRowChanged handler
        //
        private void HundredMHzDacRowChanged(Object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            // Only indices 1 to 3 are stored, at idx minus 1, so index 0 (the date) and
            // out-of-range indices are ignored. The byte cast drops the fraction without rounding.
            int idx = e.Index;
            if (m_100MHzDacValues != null && 0 < idx && P6Consts.ArrayRows >= idx)
            {
                double calData = e.Value;
                m_100MHzDacValues[idx - 1] = (byte)calData;
            }
        }

        // PhaseDetGainDacRowChanged handler
        //
        private void PhaseDetGainDacRowChanged(Object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            // Indices 1 to 6 map row-major. For example, idx 4 gives (4-1)/2 = 1 and (4-1)%2 = 1,
            // which is level 2 in the second column.
            int idx = e.Index;
            if (m_PhaseDetGainDacValues != null && 0 < idx && P6Consts.ArrayColumns * P6Consts.ArrayRows >= idx)
            {
                int phaseLvlIdx  = (idx-1)/2;       // 2 columns
                int loModeColIdx = (idx-1)%2;       // 2 columns
                double calData = e.Value;

                // Manipulate the values based on enhanced phase noise setting, LO mode.
                m_PhaseDetGainDacValues[phaseLvlIdx, loModeColIdx] = (byte)calData;
            }
        }


        // Public method to allow Physics to write the now-modified DAC value to RAM
        //
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            // Writes the modified cal-file values into EEPROM for the two DAC files.
            switch (fileN)
            {
                case (P6Consts.DataFile100MHzDac):
                    Write100MHzDacData(file);
                    break;
                case (P6Consts.DataFilePhaseDetGainDac):
                    WritePhaseDetGainDacData(file);
                    break;
                default:
                    base.WriteCalFile(fileN, file);
                    break;
            }
        }


        // Public method to allow Physics to recall the original DAC value 
        //                         to be able to restore the values
        //
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            // Loads the stored EEPROM values back into the cal file so they can be restored.
            switch (fileN)
            {
                case (P6Consts.DataFile100MHzDac):
                    Read100MHzDacData(file);
                    break;
                case (P6Consts.DataFilePhaseDetGainDac):
                    ReadPhaseDetGainDacData(file);
                    break;
                default:
                    base.ReadCalFile(fileN, file);
                    break;
            }
        }


        /// <summary>
        /// Needs exactly four indices: index 0 carries the date, converted to UInt64, and indices 1
        /// to 3 become DAC bytes. Any other index count, or an index above 3, throws.
        /// </summary>
        private void Write100MHzDacData(BasicCalFile file)
        {
            if (file.Indices == null || LEVELDACARRAYSIZE + 1 != file.Indices.Count)
                throw new Exception(String.Format("YTOSynthesizerRev6::Write100MHzDacData: {0}; CalFile count error", file.FileName));

            LevelDacData data = new LevelDacData(Epn100MHzDacData);
            double val;
            foreach (int ii in file.Indices)
            {
                val = file[ii];
                if (ii == 0)
                    data.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(val, EepromConverter.EepromDataType.UInt64);
                else if (LEVELDACARRAYSIZE >= ii)
                    data.DacVal[ii - 1] = (byte)(val + 0.5);
                else
                    throw new Exception(String.Format("YTOSynthesizerRev6::Write100MHzDacData: {0}; CalFile overflow", file.FileName));
            }

            // Compute new checksum and write to eeprom
            data.CheckSum = IPAddress.HostToNetworkOrder(data.ComputeCheckSum());
            data.Write();
        }

        /// <summary>
        /// Runs the same index-count check as the write path before touching EEPROM.
        /// </summary>
        private void Read100MHzDacData(BasicCalFile file)
        {
            if (file.Indices == null || LEVELDACARRAYSIZE + 1 != file.Indices.Count)
                throw new Exception(String.Format("YTOSynthesizerRev6::Read100MHzDacData: {0}; CalFile count error", file.FileName));

            LevelDacData data = new LevelDacData(Epn100MHzDacData);

            // Read the latest data from eeprom
            data.Read();

            // Make sure the checksums match
            if (IPAddress.NetworkToHostOrder(data.CheckSum) != data.ComputeCheckSum())
                throw new Exception(String.Format("YTOSynthesizerRev6::Read100MHzDacData: {0} Checksum failure", Epn100MHzDacData.Name));

            foreach (int ii in file.Indices)
            {
                // Index 0 gets the converted date, and indices 1 to 3 get the raw DAC bytes as
                // doubles.
                if (ii == 0)
                    file[ii] = EepromConverter.ConvertEepromDataToCalData(data.DateTime);
                else if (LEVELDACARRAYSIZE >= ii)
                    file[ii] = (double)data.DacVal[ii - 1];
                else
                    throw new Exception(String.Format("YTOSynthesizerRev6::Read100MHzDacData: {0}; CalFile overflow", file.FileName));
            }
        }

        /// <summary>
        /// Like Write100MHzDacData, but needs seven indices: the date plus six gain bytes, rounded
        /// in the same way.
        /// </summary>
        private void WritePhaseDetGainDacData(BasicCalFile file)
        {
            if (file.Indices == null || PHASEDETDACARRAYSIZE + 1 != file.Indices.Count)
                throw new Exception(String.Format("YTOSynthesizerRev6::WritePhaseDetGainDacData: {0}; CalFile count error", file.FileName));

            PhaseDetGainDacData data = new PhaseDetGainDacData(EpnPhaseDetectorGainDacData);
            double val;
            foreach (int ii in file.Indices)
            {
                val = file[ii];
                if (ii == 0)
                    data.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(val, EepromConverter.EepromDataType.UInt64);
                else if (PHASEDETDACARRAYSIZE >= ii)
                    data.DacVal[ii - 1] = (byte)(val + 0.5);
                else
                    throw new Exception(String.Format("YTOSynthesizerRev6::WritePhaseDetGainDacData: {0}; CalFile overflow", file.FileName));
            }

            // Compute new checksum and write to eeprom
            data.CheckSum = IPAddress.HostToNetworkOrder(data.ComputeCheckSum());
            data.Write();
        }

        /// <summary>
        /// Like Read100MHzDacData, but for the seven-index phase detector gain file. It rejects a
        /// bad checksum before filling the cal file.
        /// </summary>
        private void ReadPhaseDetGainDacData(BasicCalFile file)
        {
            if (file.Indices == null || PHASEDETDACARRAYSIZE + 1 != file.Indices.Count)
                throw new Exception(String.Format("YTOSynthesizerRev6::ReadPhaseDetGainDacData: {0}; CalFile count error", file.FileName));

            PhaseDetGainDacData data = new PhaseDetGainDacData(EpnPhaseDetectorGainDacData);

            // Read the latest data from eeprom
            data.Read();

            // Make sure the checksums match
            if (IPAddress.NetworkToHostOrder(data.CheckSum) != data.ComputeCheckSum())
                throw new Exception(String.Format("YTOSynthesizerRev6::ReadPhaseDetGainDacData: {0} Checksum failure", EpnPhaseDetectorGainDacData.Name));

            foreach (int ii in file.Indices)
            {
                if (ii == 0)
                    file[ii] = EepromConverter.ConvertEepromDataToCalData(data.DateTime);
                else if (PHASEDETDACARRAYSIZE >= ii)
                    file[ii] = (double)data.DacVal[ii - 1];
                else
                    throw new Exception(String.Format("YTOSynthesizerRev6::ReadPhaseDetGainDacData: {0}; CalFile overflow", file.FileName));
            }
        }
    }
}
