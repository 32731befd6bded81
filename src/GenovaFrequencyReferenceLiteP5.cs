/*
 * Keeps a 10 MHz timebase offset calibration record in its own EEPROM latch, and reads diagnostic
 * test points through channel 3 of the diagnostic ADC. Cal-file requests are routed by file
 * number: 600 goes to the frequency DAC routines and 613 to the offset routines in this class. The
 * offset routines move data between a BasicCalFile and a 12-byte FreqOffsetData image. A write
 * fills the fields, byte-swaps the offset and the checksum, then writes the image. A read loads
 * the image, checks the checksum before copying anything into the file, and reverses the swap.
 */
using System.Diagnostics;
using System;
using System.Net;
using System.Text;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class GenovaFrequencyReferenceLiteP5 : GenovaFrequencyReferenceLiteP4
    {	
        #region constructors

        /// <summary>
        /// The two file-number members select the branches in WriteCalFile and ReadCalFile. Two
        /// members share the value 1, which a C# enum allows.
        /// </summary>
        private enum EepromCalDataEnum
        {
            FreqDACIndex = 1,
            TimebaseFreqFileNum = 600,
            Timebase10MHzOffsetIndex = 1,
            Reference10MHzTimebaseOffsetFileNum = 613
        };
        /// <summary>
        /// EEPROM latch that holds the offset record. It is public and is not assigned in this
        /// class, so it must be set before Bind, which calls into it.
        /// </summary>
        public EepromLatch Ref10MHzOffsetAdjustLatch;

        /// <summary>
        /// Record layout: the offset record is 0x0C (12) bytes long, with its UInt16 offset at
        /// 0x0A, so the offset fills the last two bytes (10 and 11).
        /// </summary>
        private const int FREQDACBYTELEN = 0x0C;
        private const int FREQDACINDEX = 0x0A;
        private const int FREQOffsetBYTELEN = 0x0C;
        private const int FREQOffsetINDEX = 0x0A;

        public GenovaFrequencyReferenceLiteP5()
        {

        }
        #endregion


        #region HardwareDevice Members

        public override void Bind(HardwareManager hwMgr)
        {
            // The base binding runs first and the offset latch is bound afterwards. A null latch
            // field throws at this call.
            base.Bind(hwMgr);
            Ref10MHzOffsetAdjustLatch.Bind(hwMgr);
        }

        public override void SetTBControl(bool arg)
        {
            if (arg == true)
                TBVregLatch.Set(1);
            else
                TBVregLatch.Set(0);
        }

        #endregion
        #region Read Testpoints

        protected override double ReadDiagADC(int diagMuxSelection, double scalingValue)
        {
            UInt32 value = 0;

            // The mux must be switched before the read so that ADC channel 3 samples the selected
            // test point.
            DiagMuxLatch.Set(diagMuxSelection);
            DiagADCChan3Latch.Get(ref value);

            // The result is counts times DiagADCCountToVoltScaling times the per-call factor. For
            // example, 1000 counts with a factor of 0.5 gives 500 times the count-to-volt factor.
            return ((double)value * DiagADCCountToVoltScaling * scalingValue);

        }
        /// <summary>
        /// Uses the same mux-then-read order as ReadDiagADC but returns the unscaled ADC count.
        /// </summary>
        protected override uint ReadDiagADCRaw(int diagMuxSelection)
        {
            UInt32 value = 0;

            DiagMuxLatch.Set(diagMuxSelection);
            DiagADCChan3Latch.Get(ref value);

            return value;
        }

        #endregion

        public override void WriteCalFile(int fileN, BasicCalFile file)
        {

            switch (fileN)
            {

                case (int)EepromCalDataEnum.TimebaseFreqFileNum:
                    Write10MHzFreqDACAdjust(file);
                    break;
                case (int)EepromCalDataEnum.Reference10MHzTimebaseOffsetFileNum:
                    Write10MHzTimeBaseOffsetAdjust(file);
                    break;

                // Any file number other than 600 or 613 is only traced at Information level; no
                // exception is raised and nothing is written.
                default:
                    PhysicsTrace.Trace(TraceEventType.Information, String.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {

            switch (fileN)
            {
                case (int)EepromCalDataEnum.TimebaseFreqFileNum:
                    Read10MHzFreqDACAdjust(file);
                    // Update runs only after a successful read; an exception thrown by the read
                    // skips it.
                    file.Update();
                    break;

                case (int)EepromCalDataEnum.Reference10MHzTimebaseOffsetFileNum:
                    Read10MHzTimeBaseOffsetAdjust(file);
                    file.Update();
                    break;

                default:
                    PhysicsTrace.Trace(TraceEventType.Information, String.Format("GenovaFrequencyReference::ReadCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

        protected void Write10MHzTimeBaseOffsetAdjust(BasicCalFile file)
        {
            double value;

            // The record has exactly two items, so the file must list exactly two indices. This
            // check runs before the latch is touched.
            if ((file.Indices == null) || (file.Indices.Count != 2))
            {
                throw new System.Exception(String.Format("GenovaFrequencyReference::Write10MHzTimeBaseOffsetAdjust: {0}; DataTable count error", file.FileName));
            }

            FreqOffsetData FreqDat = new FreqOffsetData(Ref10MHzOffsetAdjustLatch);

            foreach (int index in file.Indices)
            {
                value = file.GetValue(index);

                switch (index)
                {
                    case 0:
                        // Index 0 is the date-time stamp, which EepromConverter turns into a
                        // 64-bit EEPROM value.
                        FreqDat.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;

                    case 1:
                        // Index 1 is the offset: the double is converted to UInt16, reinterpreted
                        // as Int16 and byte-swapped. On a little-endian host 258 (0x0102) becomes
                        // 0x0201, and BitConverter later stores that low byte first, so the EEPROM
                        // holds 0x01 then 0x02.
                        FreqDat.FreqOffset = (ushort)IPAddress.HostToNetworkOrder((short)(ushort)value);
                        break;

                    // Any index other than 0 or 1 aborts before anything is written.
                    default:
                        throw new System.Exception(String.Format("GenovaFrequencyReference::Write10MHzOffsetAdjust: {0}; DataTable overflow", file.FileName));
                }
            }

            // The checksum is computed only after both fields are set, and it is stored in network
            // order. The read path compares it the same way.
            FreqDat.CheckSum = IPAddress.HostToNetworkOrder(FreqDat.ComputeCheckSum());
            FreqDat.Write();

        }

        protected void Read10MHzTimeBaseOffsetAdjust(BasicCalFile file)
        {

            if ((file.Indices == null) || (file.Indices.Count != 2))
            {
                throw new System.Exception(String.Format("GenovaFrequencyReference::Read10MHzOffsetAdjust: {0}; DataTable count error", file.FileName));
            }

            FreqOffsetData FreqDat = new FreqOffsetData(Ref10MHzOffsetAdjustLatch);

            // Loads the whole image from the latch. The checksum test below runs before any value
            // reaches the file, so a bad record leaves the file unchanged.
            FreqDat.Read();

            // The error message names the latch rather than the cal file.
            if (IPAddress.NetworkToHostOrder(FreqDat.CheckSum) != FreqDat.ComputeCheckSum())
            {
                throw new System.Exception(String.Format("GenovaFrequencyReference::Read10MHzOffsetAdjust: {0} Checksum failure", Ref10MHzOffsetAdjustLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case 0:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(FreqDat.DateTime);
                        break;

                    case 1:
                        // Reverses the write-side swap: the stored UInt16 goes through Int16Field
                        // into NetworkToHostOrder and is read back as unsigned. On a little-endian
                        // host, 0x0201 returns 258.
                        LogicalMeasHW.Int16ToUInt16 Int16ToUInt16 = new LogicalMeasHW.Int16ToUInt16();
                        Int16ToUInt16.UInt16Field = FreqDat.FreqOffset;
                        Int16ToUInt16.Int16Field = IPAddress.NetworkToHostOrder(Int16ToUInt16.Int16Field);
                        file[index] = (double)Int16ToUInt16.UInt16Field;
                        break;

                    default:
                        throw new System.Exception(String.Format("GenovaFrequencyReference::Read10MHzOffsetAdjust: {0}; DataTable overflow", file.FileName));
                }
            }
        }

        /// <summary>
        /// Typed view over the 12-byte EEPROM image. Synchronize copies between m_EepromData and
        /// the two fields in the requested direction.
        /// </summary>
        private class FreqOffsetData : EepromCalData
        {
            public UInt64 DateTime;
            public UInt16 FreqOffset;

            public FreqOffsetData(EepromLatch eepromLatch) : base(eepromLatch, FREQOffsetBYTELEN) { }

            public override void Synchronize(EepromCalData.EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // Bytes 2–9 hold the UInt64 and bytes 10–11 hold the UInt16, both in
                    // BitConverter's host order. Bytes 0 and 1 are not touched here.
                    DateTime = BitConverter.ToUInt64(m_EepromData, 0x02);
                    FreqOffset = BitConverter.ToUInt16(m_EepromData, FREQOffsetINDEX);
                }

                else
                {
                    // Copies fields to bytes using exactly the offsets and lengths that the read
                    // branch uses.
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 0x02, 0x08);
                    Buffer.BlockCopy(BitConverter.GetBytes(FreqOffset), 0, m_EepromData, FREQOffsetINDEX, 0x02);
                }
            }
        }

    }
}
