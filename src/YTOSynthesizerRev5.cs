/*
 * Extends Rev4 with a 32-byte EEPROM spur record and a 4-byte marker record, and changes one
 * constant passed to ConvertAdc in SamplerPositiveRaw. ReadCalFile and WriteCalFile route file
 * number SpurData4800MHz to ReadEepromSpurData and WriteEepromSpurData and pass other numbers to
 * the base class. Before reading, ReadEepromSpurData checks the marker. If the marker does not
 * hold SpurUpdateValue, the cal file's current values are written to EEPROM and the marker is set;
 * once the marker is set, reads return the EEPROM contents. Bind must run first so that both
 * latches are bound.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Text;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.SA.Physics.LogicalHardware;
using Agilent.SA.Physics;
using Agilent.PhysicsServices;
using Agilent.SA.Physics.AlignmentHardware.CalFiles;
using Agilent.SA.Physics.AlignmentHardware.Eeprom;

using AlignData = Agilent.SAPhysics.AlignData;  


namespace HADS

{
    public class YTOSynthesizerRev5 : YTOSynthesizerRev4
    {
        /// <summary>
        /// Indices 0 to 8 are cal file rows, and the spur file must contain exactly nine.
        /// </summary>
        private class P5Consts
        {
            public const int SpurDataStartIndex       = 0;
            public const int SpurDataStopIndex        = 1;
            public const int SpurDataMLIFLoLimitIndex = 2;
            public const int SpurDataMLIFHiLimitIndex = 3;
            public const int SpurDataMLIFFilterIndex  = 4;
            public const int SpurDataMLLockAngleDACIndex = 5;
            public const int SpurDataOLLockAngleDACIndex = 6;
            public const int SpurDataMLPhaseDetGainDLNIndex = 7;
            public const int SpurDataMLPhaseDetGainDLWIndex = 8;
            /// <summary>
            /// File number intercepted by ReadCalFile and WriteCalFile.
            /// </summary>
            public const int SpurData4800MHz = 0x302;
            /// <summary>
            /// Marker compared by SpurDataNeedsUpdate and written by RecordSpurDataUpdate.
            /// </summary>
            public const int SpurUpdateValue = 3302012;
        }

        /// <summary>
        /// Field offsets for EESpurData: two 8-byte frequencies at 2 and 10, then seven 2-byte
        /// values from 18 to 30, filling the 32 bytes. Bytes 0 and 1 are not touched by
        /// Synchronize.
        /// </summary>
        private const int SPURDATABYTELEN     = 32;
        private const int SPURSTARTINDEX      = 2;
        private const int SPURSTOPINDEX       = 10;
        private const int SPURMLIFLOINDEX     = 18;
        private const int SPURMLIFHIINDEX     = 20;
        private const int SPURMLIFFILTRINDEX  = 22;
        private const int SPURMLLADACINDEX    = 24;
        private const int SPUROLLADACINDEX    = 26;
        private const int SPURMLPDGNDLNINDEX  = 28;
        private const int SPURMLPDGNDLWINDEX  = 30;
        /// <summary>
        /// The marker record is a single 4-byte value at offset 0.
        /// </summary>
        private const int SPURUPDATEBYTELEN   = 4;
        private const int SPURUPDATEVALUEINDEX = 0;

        /// <summary>
        /// Typed view of the spur record. Synchronize copies in host order, and the callers convert
        /// the Int16 fields to and from big-endian.
        /// </summary>
        private class EESpurData : EepromCalData
        {
            public UInt64 SpurStartFreq;
            public UInt64 SpurStopFreq;
            public Int16 LoMlifLimit;
            public Int16 HiMlifLimit;
            public Int16 MlifFilter;
            public Int16 MlLockAngleDac;
            public Int16 OlLockAngleDac;
            public Int16 MlPhaseDetGainDln;
            public Int16 MlPhaseDetGainDlw;
            public EESpurData(EepromLatch eepromLatch)
                : base(eepromLatch, SPURDATABYTELEN) { }

            /// <summary>
            /// Any direction other than FromByteArrayToFields copies the fields into the byte
            /// array.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    SpurStartFreq = BitConverter.ToUInt64(m_EepromData, SPURSTARTINDEX);
                    SpurStopFreq = BitConverter.ToUInt64(m_EepromData, SPURSTOPINDEX);
                    LoMlifLimit = BitConverter.ToInt16(m_EepromData, SPURMLIFLOINDEX);
                    HiMlifLimit = BitConverter.ToInt16(m_EepromData, SPURMLIFHIINDEX);
                    MlifFilter = BitConverter.ToInt16(m_EepromData, SPURMLIFFILTRINDEX);
                    MlLockAngleDac = BitConverter.ToInt16(m_EepromData, SPURMLLADACINDEX);
                    OlLockAngleDac = BitConverter.ToInt16(m_EepromData, SPUROLLADACINDEX);
                    MlPhaseDetGainDln = BitConverter.ToInt16(m_EepromData, SPURMLPDGNDLNINDEX);
                    MlPhaseDetGainDlw = BitConverter.ToInt16(m_EepromData, SPURMLPDGNDLWINDEX);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(SpurStartFreq), 0, m_EepromData, SPURSTARTINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(SpurStopFreq), 0, m_EepromData, SPURSTOPINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(LoMlifLimit), 0, m_EepromData, SPURMLIFLOINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(HiMlifLimit), 0, m_EepromData, SPURMLIFHIINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(MlifFilter), 0, m_EepromData, SPURMLIFFILTRINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(MlLockAngleDac), 0, m_EepromData, SPURMLLADACINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(OlLockAngleDac), 0, m_EepromData, SPUROLLADACINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(MlPhaseDetGainDln), 0, m_EepromData, SPURMLPDGNDLNINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(MlPhaseDetGainDlw), 0, m_EepromData, SPURMLPDGNDLWINDEX, 2);
                }
            }
        }

        /// <summary>
        /// Marker record whose content decides whether ReadEepromSpurData reseeds the spur record.
        /// </summary>
        private class EESpurUpdate : EepromCalData
        {
            public UInt32 UpdateVal;
            public EESpurUpdate(EepromLatch eepromLatch)
                : base(eepromLatch, SPURUPDATEBYTELEN) { }

            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    UpdateVal = BitConverter.ToUInt32(m_EepromData, SPURUPDATEVALUEINDEX);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(UpdateVal), 0, m_EepromData, SPURUPDATEVALUEINDEX, 4);
                }
            }
        }

        #region YTO Overrides
        /// <summary>
        /// EEPROM latches for the spur record and its marker, bound in Bind.
        /// </summary>
        public EepromLatch LOFreq4800MHzSpurData;
        public EepromLatch LOFreq4800MHzSpurUpdate;
        /// <summary>
        /// Non-negative IF limits are divided by this on write and multiplied by it on read;
        /// negative limits are stored as they are. For example, 25000000 is written as (Int16)(2500
        /// + 0.5) = 2500 and read back as 25000000.
        /// </summary>
        private const double TensOfKHzToMHz = 10000.0;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LOFreq4800MHzSpurData.Bind(hwMgr);
            LOFreq4800MHzSpurUpdate.Bind(hwMgr);
        }

        /// <summary>
        /// Override the calculation required to adapat to PSD 1.3.
        /// </summary>
        protected override double SamplerPositiveRaw(uint MUXChannel)
        {
            // Same conversion as Rev4 except for the third argument, which is 348.0 here instead
            // of 825.0.
            return ConvertAdc(
                AnalogMuxAdcReading(MUXChannel),
                100.0,
                348.0,
                LargeResistance,
                0.0);
        }

        /// <summary>
        /// Reads the marker and swaps it from big-endian. Any value other than SpurUpdateValue
        /// means the spur record needs seeding.
        /// </summary>
        private bool SpurDataNeedsUpdate()
        {
            bool needUpdate = true;
            EESpurUpdate SpurUpdate = new EESpurUpdate(LOFreq4800MHzSpurUpdate);
            SpurUpdate.Read();

            if ((uint)IPAddress.NetworkToHostOrder((Int32)SpurUpdate.UpdateVal) == (uint)YTOSynthesizerRev5.P5Consts.SpurUpdateValue)
            {
                needUpdate = false;
            }

            return needUpdate;
        }

        /// <summary>
        /// Writes the marker big-endian through the Int32 view, the form SpurDataNeedsUpdate
        /// converts back.
        /// </summary>
        private void RecordSpurDataUpdate()
        {
            LogicalMeasHW.Int32ToUInt32 int32ToUInt32 = new LogicalMeasHW.Int32ToUInt32();
            EESpurUpdate SpurUpdate = new EESpurUpdate(LOFreq4800MHzSpurUpdate);
            int32ToUInt32.UInt32Field = (UInt32)YTOSynthesizerRev5.P5Consts.SpurUpdateValue;
            int32ToUInt32.Int32Field = IPAddress.HostToNetworkOrder(int32ToUInt32.Int32Field);
            SpurUpdate.UpdateVal = int32ToUInt32.UInt32Field;
            SpurUpdate.Write();
        }

        /// <summary>
        /// Spur file writes stop here; other numbers continue to Rev2's handling and beyond.
        /// </summary>
        public override void WriteCalFile(int fileN, AlignData.CalFiles.BasicCalFile file)
        {
            if ((int)YTOSynthesizerRev5.P5Consts.SpurData4800MHz == fileN)
            {
                WriteEepromSpurData(file, LOFreq4800MHzSpurData);
                return;
            }

            base.WriteCalFile(fileN, file);
        }

        public override void ReadCalFile(int fileN, AlignData.CalFiles.BasicCalFile file)
        {
            if ((int)YTOSynthesizerRev5.P5Consts.SpurData4800MHz == fileN)
            {
                ReadEepromSpurData(file, LOFreq4800MHzSpurData);
                return;
            }

            base.ReadCalFile(fileN, file);
        }
        #endregion YTO overrides

        #region YTOSynthesizerRev5 Specific
        /// <summary>
        /// Requires exactly nine indices, each of which sets one field of a fresh record; an index
        /// outside 0 to 8 throws. Integer fields are rounded half up when non-negative and
        /// truncated toward zero when negative, so -3.7 becomes -3, then byte-swapped to
        /// big-endian. The checksum is computed after all fields are set.
        /// </summary>
        private void WriteEepromSpurData(AlignData.CalFiles.BasicCalFile file, EepromLatch dataLatch)
        {
            if ((file.Indices == null) || ((int)YTOSynthesizerRev5.P5Consts.SpurDataMLPhaseDetGainDLWIndex + 1 != file.Indices.Count))
            {
                throw new Exception(string.Format("YTOSynthesizerRev5::WriteEepromSpurData: {0}; CalFile count error", file.FileName));
            }

            EESpurData SpurData = new EESpurData(dataLatch);

            foreach (int i in file.Indices)
            {
                double data;
                data = file[i];
                switch (i)
                {
                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataStartIndex:
                        SpurData.SpurStartFreq = (UInt64)EepromConverter.ConvertCalDataToEepromData(data, EepromConverter.EepromDataType.UInt64);
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataStopIndex:
                        SpurData.SpurStopFreq = (UInt64)EepromConverter.ConvertCalDataToEepromData(data, EepromConverter.EepromDataType.UInt64);
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataMLIFLoLimitIndex:
                        // For example, 12345 becomes (Int16)1.7345 = 1 and is read back as 10000.
                        SpurData.LoMlifLimit = IPAddress.HostToNetworkOrder((Int16)(data / ((data >= 0) ? YTOSynthesizerRev5.TensOfKHzToMHz : 1.0) + ((data >= 0) ? 0.5 : 0.0)));
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataMLIFHiLimitIndex:
                        SpurData.HiMlifLimit = IPAddress.HostToNetworkOrder((Int16)(data / ((data >= 0) ? YTOSynthesizerRev5.TensOfKHzToMHz : 1.0) + ((data >= 0) ? 0.5 : 0.0)));
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataMLIFFilterIndex:
                        // The filter, lock angle and gain fields are stored without scaling.
                        SpurData.MlifFilter = IPAddress.HostToNetworkOrder(((Int16)(data+((data)>=0?0.5:0.0))));
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataMLLockAngleDACIndex:
                        SpurData.MlLockAngleDac = IPAddress.HostToNetworkOrder(((Int16)(data+((data)>=0?0.5:0.0))));
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataOLLockAngleDACIndex:
                        SpurData.OlLockAngleDac = IPAddress.HostToNetworkOrder(((Int16)(data+((data)>=0?0.5:0.0))));
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataMLPhaseDetGainDLNIndex:
                        SpurData.MlPhaseDetGainDln = IPAddress.HostToNetworkOrder(((Int16)(data+((data)>=0?0.5:0.0))));
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataMLPhaseDetGainDLWIndex:
                        SpurData.MlPhaseDetGainDlw = IPAddress.HostToNetworkOrder(((Int16)(data+((data)>=0?0.5:0.0))));
                        break;

                    default:
                        throw new Exception(string.Format("YTOSynthesizerRev5::WriteEepromSpurData: {0}; CalFile overflow", file.FileName));
                }
            }

            // Stored big-endian to match the comparison in ReadEepromSpurData.
            SpurData.CheckSum = IPAddress.HostToNetworkOrder(SpurData.ComputeCheckSum());

            SpurData.Write();
        }

        /// <summary>
        /// Seeding happens before the count check; WriteEepromSpurData performs the same check, so
        /// a wrongly sized file throws there first. The checksum is verified before any file value
        /// changes.
        /// </summary>
        private void ReadEepromSpurData(AlignData.CalFiles.BasicCalFile file, EepromLatch dataLatch)
        {
            if (SpurDataNeedsUpdate())
            {
                WriteEepromSpurData(file, dataLatch);
                RecordSpurDataUpdate();
            }

            if ((file.Indices == null) || ((int)YTOSynthesizerRev5.P5Consts.SpurDataMLPhaseDetGainDLWIndex + 1 != file.Indices.Count))
            {
                throw new Exception(string.Format("YTOSynthesizerRev5::ReadEepromSpurData: {0}; CalFile count error", file.FileName));
            }

            EESpurData SpurData = new EESpurData(dataLatch);
            SpurData.Read();

            if (IPAddress.NetworkToHostOrder(SpurData.CheckSum) != SpurData.ComputeCheckSum())
            {
                throw new Exception(string.Format("YTOSynthesizerRev5::ReadEepromSpurData: {0} Checksum failure", dataLatch.Name));
            }

            foreach (int i in file.Indices)
            {
                switch (i)
                {
                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataStartIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(SpurData.SpurStartFreq);
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataStopIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(SpurData.SpurStopFreq);
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataMLIFLoLimitIndex:
                        {
                            Int16 Limit = IPAddress.NetworkToHostOrder(SpurData.LoMlifLimit);
                            // Reverses the write scaling: a stored 2500 returns 25000000, and a
                            // stored -3 returns -3.
                            file[i] = Limit * ((Limit >= 0) ? YTOSynthesizerRev5.TensOfKHzToMHz : 1.0);
                        }
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataMLIFHiLimitIndex:
                        {
                            Int16 Limit = IPAddress.NetworkToHostOrder(SpurData.HiMlifLimit);
                            file[i] = Limit * ((Limit >= 0) ? YTOSynthesizerRev5.TensOfKHzToMHz : 1.0);
                        }
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataMLIFFilterIndex:
                        file[i] = IPAddress.NetworkToHostOrder(SpurData.MlifFilter);
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataMLLockAngleDACIndex:
                        file[i] = IPAddress.NetworkToHostOrder(SpurData.MlLockAngleDac);
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataOLLockAngleDACIndex:
                        file[i] = IPAddress.NetworkToHostOrder(SpurData.OlLockAngleDac);
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataMLPhaseDetGainDLNIndex:
                        file[i] = IPAddress.NetworkToHostOrder(SpurData.MlPhaseDetGainDln);
                        break;

                    case (int)YTOSynthesizerRev5.P5Consts.SpurDataMLPhaseDetGainDLWIndex:
                        file[i] = IPAddress.NetworkToHostOrder(SpurData.MlPhaseDetGainDlw);
                        break;

                    default:
                        throw new Exception(string.Format("YTOSynthesizerRev5::ReadEepromSpurData: {0}; CalFile overflow", file.FileName));
                }
            }
        }
        #endregion YTOSynthesizerRev5 specific
    }
}
