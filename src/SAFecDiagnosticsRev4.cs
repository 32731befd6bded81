/*
 * Extends the Rev3 diagnostics with extra ADC mux selections and with counts of switch cycles for
 * two aux IF output relays, kept in an EEPROM record. ReadDiagADC sets the shared mux latch,
 * waits, and reads channel 7 or channel 4 for the new selections, leaving all others to the base
 * class. Relay cycles are counted in memory and reach the EEPROM only when cal file 283 is
 * written, where they are added to the values held in that file. Reading file 283 loads and
 * checksums the EEPROM record and keeps the file so that WriteBdStats can write it back later.
 */
using System;
using System.Text;
using Agilent.Physics.Logging;
using Agilent.Physics;
using Agilent.Physics.Timing;
using System.Diagnostics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class SAFecDiagnosticsRev4 : SAFecDiagnosticsRev3
    {
        /// <summary>
        /// EEPROM latch that holds the 26-byte relay statistics record; it is bound in Bind and
        /// used by both stats file routines.
        /// </summary>
        public EepromLatch m_IFMuxAuxIFOutStatsLatch;
        /// <summary>
        /// Cal file indices of the three stored values; a file with any other index makes both
        /// stats routines throw.
        /// </summary>
        private enum EepromAuxIFOutStatisticsEnum : int
        {
            DateTimeIndex,           // 0
            AuxIFOutRelayIFIndex,        // 1
            AuxIFOutRelayLogVideoIndex// 2
        }


        /// <summary>
        /// Record length the EEPROM latch must report. The three 8-byte values sit at offsets 2, 10
        /// and 18 and end exactly at byte 26.
        /// </summary>
        private const int AUXIFOUTSTATSBYTELEN = 26;
        private const int IFRELAYINDEX = 10;
        /// <summary>
        /// Relay cycles counted since construction or since the last ZeroAuxIFRelayCounters call,
        /// not yet stored in the EEPROM.
        /// </summary>
        private uint m_cycleCountIFOutRelay;
        private const int LOGVIDEORELAYINDEX = 18;
        private uint m_cycleCountLogVideoRelay;
        /// <summary>
        /// Cal file 283 as last read without error. It stays null until then, and while it is null
        /// WriteBdStats does nothing.
        /// </summary>
        private BasicCalFile m_File;

        public SAFecDiagnosticsRev4()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing SAFecDiagnosticsRev4 object");
            m_cycleCountIFOutRelay = 0;
            m_cycleCountLogVideoRelay = 0;
            m_File = null;
        }

        [AnalogDebugTestpointAttribute("RelayFaultDet")]
        public virtual double RelayFaultDet
        {
            get
            {
                // Selection 38 falls outside both ranges handled here and is read by the base
                // class.
                return ReadDiagADC(38, 1);
            }
        }

        [AnalogDebugTestpointAttribute("Neg5_2vfVolts")]
        public virtual double Neg5_2vfVolts
        {
            get
            {
                // Selections 69 to 71 are read on ADC channel 7 with a negative multiplier, so a
                // converted reading of 1.04 V from selection 69 is reported as −3.12.
                return ReadDiagADC(69, -3);
            }
        }

        [AnalogDebugTestpointAttribute("Neg7vfrRegVolts")]
        public virtual double Neg7vfrRegVolts
        {
            get
            {
                return ReadDiagADC(70, -5);
            }
        }

        [AnalogDebugTestpointAttribute("Neg3vRegVolts")]
        public virtual double Neg3vRegVolts
        {
            get
            {
                return ReadDiagADC(71, -2);
            }
        }

        [AnalogDebugTestpointAttribute("Plus3vRegVolts")]
        public virtual double Plus3vRegVolts
        {
            get
            {
                // Selections 72 to 79 are read on ADC channel 4.
                return ReadDiagADC(72, 2);
            }
        }

        [AnalogDebugTestpointAttribute("IFFilt_IDac")]
        public virtual double IFFilt_IDac
        {
            get
            {
                return ReadDiagADC(73, 1);
            }
        }

        [AnalogDebugTestpointAttribute("IFFilt_QDac")]
        public virtual double IFFilt_QDac
        {
            get
            {
                return ReadDiagADC(74, 1);
            }
        }

        [AnalogDebugTestpointAttribute("IFFilt_Temp_Comp_Dac")]
        public virtual double IFFilt_Temp_Comp_Dac
        {
            get
            {
                return ReadDiagADC(75, 1);
            }
        }

        [AnalogDebugTestpointAttribute("Ext_Mix_Bias_Sense")]
        public virtual double Ext_Mix_Bias_Sense
        {
            get
            {
                return ReadDiagADC(76, 1);
            }
        }

        [AnalogDebugTestpointAttribute("Neg15vfrVolts")]
        public virtual double Neg15vfrVolts
        {
            get
            {
                return ReadDiagADC(77, -10);
            }
        }

        [AnalogDebugTestpointAttribute("Plus10_5RegVolts")]
        public virtual double Plus10_5RegVolts
        {
            get
            {
                return ReadDiagADC(78, 5);
            }
        }

        [AnalogDebugTestpointAttribute("Plus9_5RegVolts")]
        public virtual double Plus9_5RegVolts
        {
            get
            {
                return ReadDiagADC(79, 5);
            }
        }

        #region Public Methods

        /// <summary>
        /// Binds the base class latches first, then the statistics EEPROM latch.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_IFMuxAuxIFOutStatsLatch.Bind(hwMgr);
        }

        /// <summary>
        /// Counts one relay cycle in memory only; the return value is always 0.
        /// </summary>
        public override int IncrementAuxIFOutRelayIF()
        {
            m_cycleCountIFOutRelay++;
            return 0;
        }

        public override int IncrementAuxIFOutRelayLogVideo()
        {
            m_cycleCountLogVideoRelay++;
            return 0;
        }

        #endregion // Public Methods

        #region Protected Methods

        protected override double ReadDiagADC(uint diagMuxSelection, double scalingValue)
        {
            double data = 0.0;
            uint value = 0;

            // If the mux latch is missing or unbound, nothing is read and 0.0 is returned. The
            // same happens when the selected channel latch is missing or unbound.
            if (DiagMuxLatch != null && DiagMuxLatch.Bound)
            {
                DiagMuxLatch.Set(diagMuxSelection);
                // Waits 10 ms between switching the mux and sampling the ADC.
                SystemTimer.Tarry(10.0 / 1000.0);                   // Tarry(0.01)
                try
                {
                    // The result from a channel is count × m_diagADCCountToVoltScaling ×
                    // scalingValue. For example, if the count converts to 1.5 V, selection 77 with
                    // multiplier −10 returns −15.
                    if (diagMuxSelection >= 56 && diagMuxSelection <= 71)
                    {
                        if (DiagADCChan7Latch != null && DiagADCChan7Latch.Bound)
                        {
                            DiagADCChan7Latch.Get(ref value);
                            data = ((double)value) * m_diagADCCountToVoltScaling;
                            data = data * scalingValue;
                        }
                    }
                    else if (diagMuxSelection >= 72 && diagMuxSelection <= 79)
                    {
                        if (DiagADCChan4Latch != null && DiagADCChan4Latch.Bound)
                        {
                            DiagADCChan4Latch.Get(ref value);
                            data = ((double)value) * m_diagADCCountToVoltScaling;
                            data = data * scalingValue;
                        }
                    }
                    else
                    {
                        // Other selections go to the base implementation, which runs after the mux
                        // has already been set here.
                        data = base.ReadDiagADC(diagMuxSelection, scalingValue);
                    }
                }
                catch
                {
                    // Any failure inside the block, including one raised by a latch read or by the
                    // base class, is replaced by this one message, and the first exception is not
                    // kept.
                    throw new Exception("Requested DiagAdc MuxSelection Does Not Exist");
                }
            }
            return data;
        }

        /// <summary>
        /// Clears both in-memory counts, so the next write stores the file values with no cycles
        /// added.
        /// </summary>
        protected int ZeroAuxIFRelayCounters()
        {
            m_cycleCountIFOutRelay = 0;
            m_cycleCountLogVideoRelay = 0;
            return 0;
        }

        #endregion Protected Methods

        /// <summary>
        /// Only files 229 and 283 are handled; any other number is logged as an error and nothing
        /// is written.
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case 229:
                    base.WriteCalFile(fileN, file);
                    break;

                case 283:
                    WriteIFMuxStatsCalFile(file);
                    break;

                default:
                    PhysicsTrace.Trace(TraceEventType.Error, string.Format("SAFecDiagnosticsRev4::WriteCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case 229:
                    base.ReadCalFile(fileN, file);
                    break;

                // The file is kept only when the read returns without throwing, so a checksum
                // failure leaves m_File unchanged.
                case 283:
                    ReadIFMuxStatsCalFile(file);
                    m_File = file;                  // retain file for WriteBdStats()
                    break;

                default:
                    PhysicsTrace.Trace(TraceEventType.Error, string.Format("SAFecDiagnosticsRev4::ReadCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

        /// <summary>
        /// Writes file 283 back through the stats path, adding the current relay counts to the
        /// values in the retained file. The write does not update the file's own values. Repeated
        /// calls therefore store the file value plus the count since the counters were last zeroed,
        /// and the same cycles are not added twice.
        /// </summary>
        public override int WriteBdStats()
        {
            if (m_File != null)
            {
                WriteCalFile(283, m_File);
            }
            return 0;
        }

        /// <summary>
        /// Builds the record from the file's three values, adds the relay counts, converts each
        /// double to 8 bytes in network byte order, fills in the checksum and writes the record to
        /// the EEPROM. It throws if the latch size is not 26 bytes, if the file does not have
        /// exactly three indices, or if an index is not 0, 1 or 2.
        /// </summary>
        protected void WriteIFMuxStatsCalFile(BasicCalFile file)
        {
            if (m_IFMuxAuxIFOutStatsLatch.NumberOfBytes != AUXIFOUTSTATSBYTELEN)
            {
                throw new Exception(string.Format("SAFecDiagnosticsRev4::WriteIFMuxStatsCalFile: {0}; Byte length error", m_IFMuxAuxIFOutStatsLatch.Name));
            }

            if (file.Indices == null || file.Indices.Count != 3)
            {
                throw new Exception(string.Format("SAFecDiagnosticsRev4::WriteIFMuxStatsCalFile: {0}; CalFile count error", file.FileName));
            }

            // A new record's ulong fields start at 0, so a field whose index is missing from the
            // file (for example indices 0, 0, 1) is written as zero.
            AuxIfOutData eepromCalData = new AuxIfOutData(m_IFMuxAuxIFOutStatsLatch, AUXIFOUTSTATSBYTELEN);

            double value;
            LogicalMeasHW.DoubleToInt64 doubleToInt64 = new LogicalMeasHW.DoubleToInt64();
            LogicalMeasHW.Int64ToUInt64 int64ToUInt64 = new LogicalMeasHW.Int64ToUInt64();

            foreach (int calIndex in file.Indices)
            {
                value = file.GetValue(calIndex);

                switch (calIndex)
                {
                    case (int)EepromAuxIFOutStatisticsEnum.DateTimeIndex:
                        doubleToInt64.DoubleField = value;
                        // The double's bits pass through the 64-bit helper fields and
                        // HostToNetworkOrder, so on a little-endian host they end up in big-endian
                        // order.
                        int64ToUInt64.Int64Field = System.Net.IPAddress.HostToNetworkOrder(doubleToInt64.Int64Field);
                        eepromCalData.DateTime = int64ToUInt64.UInt64Field;
                        break;

                    case (int)EepromAuxIFOutStatisticsEnum.AuxIFOutRelayIFIndex:
                        // Example: a file value of 1000 with 25 counted cycles stores 1025.
                        value = value + m_cycleCountIFOutRelay;
                        doubleToInt64.DoubleField = value;
                        int64ToUInt64.Int64Field = System.Net.IPAddress.HostToNetworkOrder(doubleToInt64.Int64Field);
                        eepromCalData.IfRelay = int64ToUInt64.UInt64Field;
                        break;

                    case (int)EepromAuxIFOutStatisticsEnum.AuxIFOutRelayLogVideoIndex:
                        value = value + m_cycleCountLogVideoRelay;
                        doubleToInt64.DoubleField = value;
                        int64ToUInt64.Int64Field = System.Net.IPAddress.HostToNetworkOrder(doubleToInt64.Int64Field);
                        eepromCalData.LogVideoRelay = int64ToUInt64.UInt64Field;
                        break;

                    default:
                        throw new Exception(string.Format("SAFecDiagnosticsRev4::WriteIFMuxStatsCalFile: {0}; DataTable overflow", file.FileName));
                }
            }

            // The checksum is computed after all three fields are set and is stored in network
            // order; the read path reverses that order before comparing.
            eepromCalData.CheckSum = System.Net.IPAddress.HostToNetworkOrder(eepromCalData.ComputeCheckSum());
            eepromCalData.Write();
        }

        /// <summary>
        /// Reads and checks the EEPROM record, then copies its three values into the file using the
        /// reverse of the write conversion. The same length and index checks as in the write path
        /// apply.
        /// </summary>
        protected void ReadIFMuxStatsCalFile(BasicCalFile file)
        {
            if (m_IFMuxAuxIFOutStatsLatch.NumberOfBytes != AUXIFOUTSTATSBYTELEN)
            {
                throw new Exception(string.Format("SAFecDiagnosticsRev4::ReadIFMuxStatsCalFile: {0}; Byte length error", m_IFMuxAuxIFOutStatsLatch.Name));
            }

            if (file.Indices == null || file.Indices.Count != 3)
            {
                throw new Exception(string.Format("SAFecDiagnosticsRev4::ReadIFMuxStatsCalFile: {0}; DataTable count error", file.FileName));
            }

            AuxIfOutData eepromCalData = new AuxIfOutData(m_IFMuxAuxIFOutStatsLatch, AUXIFOUTSTATSBYTELEN);
            eepromCalData.Read();

            // On a checksum mismatch the record is overwritten from the file's current values
            // before throwing, so a later read finds a matching checksum.
            if (System.Net.IPAddress.NetworkToHostOrder(eepromCalData.CheckSum) != eepromCalData.ComputeCheckSum())
            {
                WriteIFMuxStatsCalFile(file);            // Re-initialize the stored statistics
                throw new Exception(string.Format("SAFecDiagnosticsRev4::ReadIFMuxStatsCalFile: {0} Checksum failure", m_IFMuxAuxIFOutStatsLatch.Name));
            }

            LogicalMeasHW.DoubleToInt64 doubleToInt64 = new LogicalMeasHW.DoubleToInt64();
            LogicalMeasHW.Int64ToUInt64 int64ToUInt64 = new LogicalMeasHW.Int64ToUInt64();

            foreach (int calIndex in file.Indices)
            {
                switch (calIndex)
                {
                    case (int)EepromAuxIFOutStatisticsEnum.DateTimeIndex:
                        int64ToUInt64.UInt64Field = eepromCalData.DateTime;
                        doubleToInt64.Int64Field = System.Net.IPAddress.NetworkToHostOrder(int64ToUInt64.Int64Field);
                        file.SetValue(calIndex, doubleToInt64.DoubleField, false);
                        break;

                    case (int)EepromAuxIFOutStatisticsEnum.AuxIFOutRelayIFIndex:
                        int64ToUInt64.UInt64Field = eepromCalData.IfRelay;
                        doubleToInt64.Int64Field = System.Net.IPAddress.NetworkToHostOrder(int64ToUInt64.Int64Field);
                        file.SetValue(calIndex, doubleToInt64.DoubleField, false);
                        break;

                    case (int)EepromAuxIFOutStatisticsEnum.AuxIFOutRelayLogVideoIndex:
                        int64ToUInt64.UInt64Field = eepromCalData.LogVideoRelay;
                        doubleToInt64.Int64Field = System.Net.IPAddress.NetworkToHostOrder(int64ToUInt64.Int64Field);
                        file.SetValue(calIndex, doubleToInt64.DoubleField, false);
                        break;

                    default:
                        throw new Exception(string.Format("SAFecDiagnosticsRev4::ReadIFMuxStatsCalFile: {0}; DataTable overflow", file.FileName));
                }
            }
        }

        /// <summary>
        /// In-memory image of the statistics record. Synchronize moves the three values between its
        /// fields and the base byte buffer, using BitConverter in the host's byte order.
        /// </summary>
        private class AuxIfOutData : EepromCalData
        {
            private ulong m_DateTime;
            private ulong m_IfRelay;
            private ulong m_LogVideoRelay;

            public AuxIfOutData(EepromLatch eepromLatch, int byteCount)
                : base(eepromLatch, byteCount)
            { }

            public ulong DateTime
            {
                get { return m_DateTime; }
                set { m_DateTime = value; }
            }

            public ulong IfRelay
            {
                get { return m_IfRelay; }
                set { m_IfRelay = value; }
            }

            public ulong LogVideoRelay
            {
                get { return m_LogVideoRelay; }
                set { m_LogVideoRelay = value; }
            }

            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // The offset is 26 − 24 = 2; bytes 0 and 1 are not read here.
                    m_DateTime = BitConverter.ToUInt64(m_EepromData, SAFecDiagnosticsRev4.AUXIFOUTSTATSBYTELEN - 24);
                    m_IfRelay = BitConverter.ToUInt64(m_EepromData, SAFecDiagnosticsRev4.IFRELAYINDEX);
                    m_LogVideoRelay = BitConverter.ToUInt64(m_EepromData, SAFecDiagnosticsRev4.LOGVIDEORELAYINDEX);
                }
                else
                {
                    // Each value copies 8 bytes, at offsets 2, 10 and 18. This direction runs for
                    // any option other than FromByteArrayToFields.
                    Array.Copy(BitConverter.GetBytes(m_DateTime), 0, m_EepromData, (SAFecDiagnosticsRev4.AUXIFOUTSTATSBYTELEN - 24), 8);
                    Array.Copy(BitConverter.GetBytes(m_IfRelay), 0, m_EepromData, (SAFecDiagnosticsRev4.IFRELAYINDEX), 8);
                    Array.Copy(BitConverter.GetBytes(m_LogVideoRelay), 0, m_EepromData, (SAFecDiagnosticsRev4.LOGVIDEORELAYINDEX), 8);
                }
            }
        }
    }
}
