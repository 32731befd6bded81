/*
 * Drives a YTO synthesizer revision that adds a 100 MHz reference level DAC latch and an FM coil
 * noise-control latch to the inherited behaviour. Bind applies power-up values and subscribes to
 * the "YTOLOFMCoilAdjust" and "YTOLO100MHzLevelDAC" cal files. Their ItemChanged handlers update
 * cached fields, and Set100MHzLevelControl and SetFMCoilNoiseLevel later push those fields to the
 * latches. Init sets the licensed phase noise level from installed options and writes a matching
 * code into the FM coil cal file. Bind resets the licensed level to 0, so Init must follow Bind or
 * the noise handler ignores every change. ReadCalFile and WriteCalFile divert one file number to a
 * checksummed EEPROM record and pass all others to the base class.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Text;

using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.SA.Physics.LogicalHardware;
using Agilent.SA.Physics;
using Agilent.SA.Physics.AlignmentHardware.CalFiles;
using Agilent.SA.Physics.AlignmentHardware.Eeprom; 
using Agilent.PhysicsServices;

using AlignData = Agilent.SAPhysics.AlignData;

namespace HADS
{
    /// <summary>
    /// Bind and Init call the base first and Shutdown calls it last, so inherited setup and
    /// teardown bracket this revision's additions.
    /// </summary>
    public class YTOSynthesizerRev2 : YTOSynthesizerRev1
    {
        /// <summary>
        /// Row indices, masks, power-up values and the cal file number used by this revision.
        /// </summary>
        private enum P2Consts
        {
            FMcoilNoiseDefault = 0,
            FMcoilDataIndex = 1,
            /// <summary>
            /// Keeps the low two bits of the rounded cal value, giving noise codes 0 to 3.
            /// </summary>
            FMcoilNoiseMask = 0x03,
            DacDataIndex = 1,
            /// <summary>
            /// Level DAC byte written to LevelCtrl100MHz in Bind, before any cal data arrives.
            /// </summary>
            PowerUp100MHzDAC = 150,
            /// <summary>
            /// File number that ReadCalFile and WriteCalFile route to the EEPROM record instead of
            /// the base class.
            /// </summary>
            CalFile100MHzDAC = 0x2f9
        }
        
        /// <summary>
        /// EEPROM region holding the 12-byte PowerDacData record.
        /// </summary>
        public EepromLatch Level100MHzDacData;
        public Latch LevelCtrl100MHz;
        public Latch ControlNoiseEnableLatch;

        /// <summary>
        /// The subscribed delegates are kept so Shutdown can remove the same instances; null means
        /// not subscribed.
        /// </summary>
        private AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler m_FMcoilNoiseHandler;
        private AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler m_100MHzDacHandler;
        /// <summary>
        /// Pending 100 MHz level; HundredMHzDacRowChanged updates it and Set100MHzLevelControl
        /// writes it out.
        /// </summary>
        private byte m_100MHzLevelControlValue;

        /// <summary>
        /// Synchronize fills offsets 2 to 11, with an 8-byte DateTime followed by the 2-byte DacVal
        /// at POWERDACINDEX; bytes 0 and 1 are not touched by Synchronize.
        /// </summary>
        private const int POWERDACBYTELEN = 12;       // YTO power dac (100MHz reference)
        private const int POWERDACINDEX = 10;

        /// <summary>
        /// Effective level 1 to 3, reported through EnhancedPhaseNoiseLevel.
        /// </summary>
        private int m_SystemPhaseNoiseLevel;
        /// <summary>
        /// Stays 0 until Init, which sets it to 1, 2 or 3 from the installed options. It caps which
        /// noise codes the FM coil handler accepts.
        /// </summary>
        private int m_LicensedPhaseNoiseLevel;
        /// <summary>
        /// Two-bit code written to ControlNoiseEnableLatch.
        /// </summary>
        private uint m_CalFilePhaseNoiseLevel;

        /// <summary>
        /// Read by derived revisions; YTOSynthesizerRev3 uses it to pick a row of its gain table.
        /// </summary>
        protected int EnhancedPhaseNoiseLevel
        {
            get { return m_SystemPhaseNoiseLevel; }
        }

        /// <summary>
        /// Typed view of the 12-byte EEPROM record. m_EepromData, Read, Write, CheckSum and
        /// ComputeCheckSum come from the base class.
        /// </summary>
        private class PowerDacData : EepromCalData
        {
            public UInt64 DateTime;
            public UInt16 DacVal;
            public PowerDacData(EepromLatch eepromLatch)
                : base(eepromLatch, POWERDACBYTELEN) { }

            /// <summary>
            /// Copies in host byte order with BitConverter. The big-endian conversion of DacVal and
            /// the checksum is done by Read100MHzDacData and Write100MHzDacData, not here.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                // Any direction other than FromByteArrayToFields copies the fields into the byte
                // array.
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    DacVal = BitConverter.ToUInt16(m_EepromData, POWERDACINDEX);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(DacVal), 0, m_EepromData, POWERDACINDEX, 2);
                }
            }
        }


        #region YTO Overrides
        /// <summary>
        /// Latches are bound before the power-up writes that use them.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            Level100MHzDacData.Bind(hwMgr);
            LevelCtrl100MHz.Bind(hwMgr);
            ControlNoiseEnableLatch.Bind(hwMgr);

            // power up default
            m_100MHzLevelControlValue = (byte)P2Consts.PowerUp100MHzDAC;
            // The DAC value goes out immediately; later cal changes only update
            // m_100MHzLevelControlValue until Set100MHzLevelControl runs.
            LevelCtrl100MHz.Set(m_100MHzLevelControlValue);
            ControlNoiseEnableLatch.Set((uint)P2Consts.FMcoilNoiseDefault);

            // power up default
            m_LicensedPhaseNoiseLevel = 0;
            // Both default to level 3, the same state the noise handler's default branch sets.
            m_SystemPhaseNoiseLevel = 3;
            m_CalFilePhaseNoiseLevel = 3;

            // control the Control Noise Enable bits on the FM Coil
            //      to reduce phase noise if user requests it and options support it
            AlignData.CalFiles.BasicCalFile YTOFMCOilNoise =
                AlignData.AlignDataFactory.Instance.GetCalFile("YTOLOFMCoilAdjust") as AlignData.CalFiles.BasicCalFile;
            // A missing cal file leaves the handler field null, which Shutdown uses to skip
            // unsubscribing.
            if (YTOFMCOilNoise != null)
            {
                // Assigning the delegate to the field in the same expression keeps the exact
                // instance needed for removal.
                YTOFMCOilNoise.ItemChanged += m_FMcoilNoiseHandler = FMcoilNoiseRowChanged;
            }

            // The variable is reused for the 100 MHz DAC cal file despite its name.
            YTOFMCOilNoise =
                AlignData.AlignDataFactory.Instance.GetCalFile("YTOLO100MHzLevelDAC") as AlignData.CalFiles.BasicCalFile;
            if (YTOFMCOilNoise != null)
            {
                YTOFMCOilNoise.ItemChanged += m_100MHzDacHandler = HundredMHzDacRowChanged;
            }
        }


        /// <summary>
        /// Options are checked in the order EP1, EP2, then neither, and the code written to the cal
        /// file is 0, 1 or 3 respectively. These codes match the handler's switch cases, so each
        /// license selects its own branch. The FPGA check runs after the cal file update, so on
        /// real hardware with a version below 301, Init throws with the cal file value already set.
        /// Simulated hardware skips the check.
        /// </summary>
        public override void Init()
        {
            base.Init();

            PathModelOptions Options = PathModelOptions.Instance;
            if (Options.IsOption("EP1"))
            {
                m_LicensedPhaseNoiseLevel = 1;
                UpdateFMcoilNoise(0);
            }
            else if (Options.IsOption("EP2"))
            {
                m_LicensedPhaseNoiseLevel = 2;
                UpdateFMcoilNoise(1);
            }
            else
            {
                m_LicensedPhaseNoiseLevel = 3;
                UpdateFMcoilNoise(0x03);
            }

            if ((FPGAVersion < 301) && (!SimulatedHardware))
            {
                Exception e = new Exception("YTO LO FPGA should be updated to 00.01.02.13 or later");
                throw e;
            }
        }


        /// <summary>
        /// Handlers are removed before base.Shutdown, and clearing the fields makes a second call
        /// skip removal.
        /// </summary>
        public override void Shutdown()
        {
            // unbind the event handler
            if (m_FMcoilNoiseHandler != null)
            {
                (AlignData.AlignDataFactory.Instance.GetCalFile("YTOLOFMCoilAdjust") as AlignData.CalFiles.BasicCalFile).ItemChanged -= m_FMcoilNoiseHandler;
                m_FMcoilNoiseHandler = null;
            }

            if (m_100MHzDacHandler != null)
            {
                (AlignData.AlignDataFactory.Instance.GetCalFile("YTOLO100MHzLevelDAC") as AlignData.CalFiles.BasicCalFile).ItemChanged -= m_100MHzDacHandler;
                m_100MHzDacHandler = null;
            }

            base.Shutdown();
        }

        /// <summary>
        /// Set the 100 MHz reference level by writing to the latch.
        /// </summary>
        protected override void Set100MHzLevelControl()
        {
            // Compares first so that repeated calls cause no latch write when the value is
            // unchanged.
            if (LevelCtrl100MHz.Value != m_100MHzLevelControlValue)
            {
                LevelCtrl100MHz.Set(m_100MHzLevelControlValue);
            }
        }


        /// <summary>
        /// Set the FMcoil LO Noise Level by writing to the latch.
        /// </summary>
        protected override void SetFMCoilNoiseLevel()
        {
            // Same compare-then-write pattern, applied to the noise code.
            if (ControlNoiseEnableLatch.Value != m_CalFilePhaseNoiseLevel)
            {
                ControlNoiseEnableLatch.Set(m_CalFilePhaseNoiseLevel);
            }
        }

        /// <summary>
        /// Update when FM coil Phase Noise value changes
        /// </summary>
        private void FMcoilNoiseRowChanged(object sender, AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double dValue = e.Value;

            // Only row 1 carries the noise code; other rows are ignored. The rounded magnitude is
            // masked to two bits: 2.0 gives (int)2.5 = 2, -1.2 gives (int)1.7 = 1, and 4.0 gives 4
            // & 3 = 0, which is treated as code 0.
            if ((int)P2Consts.FMcoilDataIndex == row)
            {
                // "dblData" should be 1.0, 2.0, or 3.0, as double type
                // the phase noise level is encoded into the data word
                // there is a system limit, and a user limit due to Kopts
                int FMcoilNoise = (int)(System.Math.Abs(dValue) + 0.5) & (int)P2Consts.FMcoilNoiseMask;

                // The licensed level is 0 before Init, so changes arriving earlier are dropped.
                if ((0 < m_LicensedPhaseNoiseLevel) && (4 > m_LicensedPhaseNoiseLevel))
                {
                    switch (FMcoilNoise)
                    {
                        // Code 0 is honoured only with licensed level 1; otherwise the previous
                        // state is kept.
                        case 0: // max noise
                            if (m_LicensedPhaseNoiseLevel < 2)
                            {
                                // enhance phase noise level 1
                                m_SystemPhaseNoiseLevel = 1;
                                m_CalFilePhaseNoiseLevel = (uint)FMcoilNoise;
                                // Records the active level in the first capabilities entry.
                                m_Capabilities[0] = "YTO_EP1";
                            }
                            break;

                        // Code 1 is honoured with licensed level 1 or 2.
                        case 1: // medium noise
                            if (m_LicensedPhaseNoiseLevel < 3)
                            {
                                // enhance phase noise level 2
                                m_SystemPhaseNoiseLevel = 2;
                                m_CalFilePhaseNoiseLevel = (uint)FMcoilNoise;
                                m_Capabilities[0] = "YTO_EP2";
                            }
                            break;

                        // Codes 2 and 3 land here and set level 3 regardless of license, so code 2
                        // is stored as 3.
                        default:  // low noise
                            m_SystemPhaseNoiseLevel = 3;
                            m_CalFilePhaseNoiseLevel = 3;
                            m_Capabilities[0] = "YTO_EP3";
                            break;
                    }

                    // update the FM coil noise level
                    if (ControlNoiseEnableLatch.Value != m_CalFilePhaseNoiseLevel)
                    {
                        // Unlike the DAC handler, this handler writes the latch at once instead of
                        // waiting for SetFMCoilNoiseLevel.
                        ControlNoiseEnableLatch.Set(m_CalFilePhaseNoiseLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Update when 100 MHz level DAC changes
        /// </summary>
        private void HundredMHzDacRowChanged(object sender, AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double dValue = e.Value;

            // Row 1 carries the DAC value. The cast truncates, so 200.7 becomes 200, and the latch
            // is written later by Set100MHzLevelControl.
            if ((int)P2Consts.DacDataIndex == row)
            {
                // "dblData" should be from DAC table, as double type
                // the 100 MHz level control is a straight forward dac value
                m_100MHzLevelControlValue = (byte)dValue;
            }
        }



        /// <summary>
        /// Update the PhaseNoiseLevel
        /// </summary>
        private void UpdateFMcoilNoise(int noiseLevel)
        {
            // Row 1 of the FM coil cal file is the row the noise handler reads; a missing file
            // makes this a no-op.
            AlignData.CalFiles.BasicCalFile YTOFMCOilNoise =
                AlignData.AlignDataFactory.Instance.GetCalFile("YTOLOFMCoilAdjust") as AlignData.CalFiles.BasicCalFile;

            if (YTOFMCOilNoise != null)
            {
                YTOFMCOilNoise.SetValue((int)P2Consts.FMcoilDataIndex, noiseLevel, true);
            }
        }

        
        /// <summary>
        /// Only file number CalFile100MHzDAC goes to EEPROM here; every other number reaches the
        /// base class.
        /// </summary>
        public override void WriteCalFile(int fileN, AlignData.CalFiles.BasicCalFile file)
        {
            if ((int)P2Consts.CalFile100MHzDAC == fileN)
            {
                Write100MHzDacData(file);
                return;
            }

            base.WriteCalFile(fileN, file);
        }


        /// <summary>
        /// Mirror of WriteCalFile for the same file number.
        /// </summary>
        public override void ReadCalFile(int fileN, AlignData.CalFiles.BasicCalFile file)
        {
            if ((int)P2Consts.CalFile100MHzDAC == fileN)
            {
                Read100MHzDacData(file);
                return;
            }

            base.ReadCalFile(fileN, file);
        }
        #endregion YTO overrides


        #region YTOSynthesizerRev2 Specific


        /// <summary>
        /// Requires exactly two indices, 0 for the date and 1 for the DAC value; any other index
        /// throws. The checksum is computed after both fields are set and stored big-endian,
        /// matching the check in Read100MHzDacData.
        /// </summary>
        private void Write100MHzDacData(AlignData.CalFiles.BasicCalFile file)
        {
            if ((file.Indices == null) || (2 != file.Indices.Count))
            {
                throw new Exception(string.Format("YTOSynthesizerRev2::Write100MHzDacData: {0}; CalFile count error", file.FileName));
            }

            // Starts from a fresh record, so a field whose index is absent keeps its default.
            PowerDacData EE_Data = new PowerDacData(Level100MHzDacData);

            foreach (int i in file.Indices)
            {
                double temp = file[i]; 
                switch (i)
                {
                    case 0:
                        EE_Data.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(temp, EepromConverter.EepromDataType.UInt64);
                        break;
                    case 1:
                        // HostToNetworkOrder has only signed overloads, so the value is
                        // reinterpreted through the Int16 view to byte-swap the unsigned DAC
                        // value.
                        LogicalMeasHW.Int16ToUInt16 int16ToUInt16 = new LogicalMeasHW.Int16ToUInt16();
                        // Rounds half up, so 511.6 becomes 512.
                        int16ToUInt16.UInt16Field = (ushort)(temp + 0.5);
                        int16ToUInt16.Int16Field = IPAddress.HostToNetworkOrder(int16ToUInt16.Int16Field);
                        EE_Data.DacVal = int16ToUInt16.UInt16Field;
                        break;
                    default:
                        throw new Exception(string.Format("YTOSynthesizerRev2::Write100MHzDacData: {0}; CalFile overflow", file.FileName));
                }
            }

            // Stored big-endian, the form Read100MHzDacData converts back before comparing.
            EE_Data.CheckSum = IPAddress.HostToNetworkOrder(EE_Data.ComputeCheckSum());

            EE_Data.Write();
        }


        /// <summary>
        /// Validates the index count, then reads and verifies the checksum before touching the
        /// file, so a failure leaves file values unchanged.
        /// </summary>
        private void Read100MHzDacData(AlignData.CalFiles.BasicCalFile file)
        {
            if ((file.Indices == null) || (2 != file.Indices.Count))
            {
                throw new Exception(string.Format("YTOSynthesizerRev2::Read100MHzDacData: {0}; CalFile count error", file.FileName));
            }

            PowerDacData EE_Data = new PowerDacData(Level100MHzDacData);
            EE_Data.Read();

            if (IPAddress.NetworkToHostOrder(EE_Data.CheckSum) != EE_Data.ComputeCheckSum())
            {
                throw new Exception(string.Format("YTOSynthesizerRev2::Read100MHzDacData: {0} Checksum failure", Level100MHzDacData.Name));
            }

            foreach (int i in file.Indices)
            {
                switch (i)
                {
                    case 0:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(EE_Data.DateTime);
                        break;
                    case 1:
                        LogicalMeasHW.Int16ToUInt16 int16ToUInt16 = new LogicalMeasHW.Int16ToUInt16();
                        int16ToUInt16.UInt16Field = EE_Data.DacVal;
                        // Swaps back from big-endian through the same Int16 view so the file
                        // receives the unsigned value.
                        int16ToUInt16.Int16Field = IPAddress.NetworkToHostOrder(int16ToUInt16.Int16Field);
                        file[i] = int16ToUInt16.UInt16Field;
                        break;
                    default:
                        throw new Exception(string.Format("YTOSynthesizerRev2::Read100MHzDacData: {0}; CalFile overflow", file.FileName));
                }
            }
        }
        #endregion YTOSynthesizerRev2 specific
    }
}
