/*
 * Models a two-state preamp and moves its calibration data between cal files and EEPROM. Bind
 * wires up four EEPROM latches and the front-end capability container, and adds a listener that
 * copies row 1 of the microwave preamp parameters cal file into the settling time. WriteCalFile
 * and ReadCalFile dispatch on the cal file number to a pair of methods for each file. Each writer
 * scales the file values to shorts or float bit patterns in network byte order, fills an
 * EepromCalData subclass, sets its checksum and writes it. Each reader reads, verifies the
 * checksum and converts the values back.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Net;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;

namespace HADS
{
	/// <summary>
	/// Upper Frequency Band (option 526) B2260B
	/// Base class for Preamps in the frequency range 50MHz to 13.6GHz and supporting a latched mechanical bypass switch
	/// </summary>
	public class UWPreampGain : Gain
	{
		/// <summary>
		/// Table indices and cal file numbers share one enum. Several names carry the same value 1,
		/// which C# allows. Index 0 of every table is skipped on write and read back as 0.0.
		/// </summary>
		private enum EepromCalDataIndices
		{
			DetOfstIndex = 1,

			PretestTempIndex = 1,
			FirstPretestVoltageIndex = 2,
			LastPretestVoltageIndex = 3,

			FirstGenericIndex = 1,
			LastGenericIndex = 120,

			DetectorOffsetFileNum = 206,
			FaultDetectiveFileNum = 231,
			PretestFileNum = 233,
			GenericPretestFileNum = 234
		};

		/// <summary>
		/// The detector offset buffer is 4 bytes; the 2-byte offset sits at byte 2, and Synchronize
		/// does not touch bytes 0 and 1.
		/// </summary>
		private const int DETOFSTBYTELEN = 4;
		private const int DETOFSTINDEX = 2;

		/// <summary>
		/// The pretest buffer is 8 bytes: the temperature at byte 2 and the two voltages at bytes 4
		/// to 7, each a 2-byte short.
		/// </summary>
		private const int PRETESTBYTELEN = 8;
		private const int PRETESTTEMPINDEX = 2;
		private const int PRETESTVOLTAGEINDEX = 4;
		/// <summary>
		/// Number of voltage entries: 3 - 2 + 1 = 2.
		/// </summary>
		private const int PRETESTVOLTAGELEN = (int)EepromCalDataIndices.LastPretestVoltageIndex - (int)EepromCalDataIndices.FirstPretestVoltageIndex + 1;

		/// <summary>
		/// The generic buffer is 482 bytes: 120 four-byte words (480 bytes) starting at byte 2.
		/// </summary>
		private const int GENERICBYTELEN = 482;
		private const int GENERICINDEX = 2;
		/// <summary>
		/// Number of generic values: 120 - 1 + 1 = 120, so a generic cal file must carry 121
		/// indices, counting index 0.
		/// </summary>
		private const int GENERICLEN = (int)EepromCalDataIndices.LastGenericIndex - (int)EepromCalDataIndices.FirstGenericIndex + 1;


		/// <summary>
		/// Latch object for EEPROM unlocking for Fault Detective data 
		/// </summary>
		public EepromLatch InputSwitchFaultDetLatch;
		/// <summary>
		/// Latch object for EEPROM unlocking for Detector Offset data
		/// </summary>
		public EepromLatch InputSwitchDetectorOffsetAdjustLatch;
		/// <summary>
		/// Latch object for EEPROM unlocking for Pretest data
		/// </summary>
		public EepromLatch InputSwitchPretestDataLatch;
		/// <summary>
		/// Latch object for EEPROM unlocking for Generic data
		/// </summary>
		public EepromLatch InputSwitchGenericDataLatch;

		/// <summary>
		/// Set in Bind only when the hardware manager supplies a capability container; otherwise it
		/// stays null and capability reporting is skipped.
		/// </summary>
		private FECapabilitiesContainer m_FECapabilitiesContainer;
		private FrontEndCapabilityHandler m_FrontEndCapabilityDelegate;

		/// <summary>
		/// Initialize class data
		/// Sets the default value for the Preamp Gain
		/// </summary>
		public UWPreampGain()
			: base()
		{
			// Two map entries: 0 dB at latch value 0 and 35 dB at latch value 1. With a 35 dB
			// step, only these two states exist.
			this.InitValueMap(0.0, 0, true);
			this.InitValueMap(35.0, 1, true);

			MinValueInDB = 0.0;
			MaxValueInDB = 35.0;
			StepValueInDB = 35.0;
		}

		/// <summary>
		/// Binds the latches and the front end capability container, and follows changes of the microwave preamp parameters cal file
		/// </summary>
		/// <param name="hardwareManager">Parent hardware collection <see cref="HADS.HardwareManager"/></param>
		public override void Bind(HardwareManager hardwareManager)
		{
			// Binds the shared latches of the base class, then each of the four EEPROM latches
			// used by the cal file methods.
			base.BindBaseLatches(hardwareManager);

			InputSwitchFaultDetLatch.Bind(hardwareManager);
			InputSwitchDetectorOffsetAdjustLatch.Bind(hardwareManager);
			InputSwitchPretestDataLatch.Bind(hardwareManager);
			InputSwitchGenericDataLatch.Bind(hardwareManager);

			m_FECapabilitiesContainer = (FECapabilitiesContainer)hardwareManager.GetHardware("FECapabilitiesContainer");
			if (m_FECapabilitiesContainer != null)
			{
				m_FrontEndCapabilityDelegate = m_FECapabilitiesContainer.AddFrontEndCapability;
			}
			// The as cast yields null when the cal file is missing or is not a BasicCalFile; in
			// that case the settling time is never updated from it.
			Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile mwPreampPrametersCalFile = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("MicrowavePreampParameters") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;

			if (mwPreampPrametersCalFile != null)
				mwPreampPrametersCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MicrowavePreampParametersRowChanged);
		}

		/// <summary>
		/// Forces the initial gain setting to hardware and reports the preamp capabilities to the front end.
		/// </summary>
		public override void Init()
		{
			//Set the sync flag so that the first SetCurrentValueInDB writes to HW
			Sync = true;

			CurrentValueInDB = 0;

			// Max, min and step are reported only after the initial gain is set, and only when a
			// capability container was found.
			if (m_FrontEndCapabilityDelegate != null)
			{
				m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMaxGain, MaxValueInDB);
				m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMinGain, MinValueInDB);
				m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampStepInDB, StepValueInDB);
			}

			//Reset Sync flag until next power cycle
			Sync = false;
		}

		/// <summary>
		/// Writes the values of the given cal file to the EEPROM.
		/// </summary>
		public override void WriteCalFile(int calFileNumber, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile)
		{
			// Each supported number selects its own latch and data layout; the fault detective
			// file uses an inherited routine, with its latch passed in.
			switch (calFileNumber)
			{
				case (int)EepromCalDataIndices.DetectorOffsetFileNum:
					WriteDetectorOffsetData(calFile);
					break;
				case (int)EepromCalDataIndices.FaultDetectiveFileNum:
					WriteFaultDetectiveData(calFile, InputSwitchFaultDetLatch);
					break;
				case (int)EepromCalDataIndices.PretestFileNum:
					WritePretestData(calFile);
					break;
				case (int)EepromCalDataIndices.GenericPretestFileNum:
					WriteGenericData(calFile);
					break;
				// Unsupported numbers are traced as critical and otherwise ignored: nothing is
				// written and no exception reaches the caller.
				default:
					string errMessage = string.Format("UWPreampGain.WriteCalFile() - CalFile number {0} not supported",
						calFileNumber);
					PhysicsTrace.Trace(TraceEventType.Critical, errMessage);
					break;
			}
		}

		/// <summary>
		/// Reads the values of the given cal file from the EEPROM.
		/// </summary>
		public override void ReadCalFile(int calFileNumber, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile)
		{
		    // Mirrors WriteCalFile; an unsupported number leaves the cal file unchanged apart from
		    // the trace message.
		    switch (calFileNumber)
		    {
		        case (int)EepromCalDataIndices.DetectorOffsetFileNum:
		            ReadDetectorOffsetData(calFile);
		            break;

		        case (int)EepromCalDataIndices.FaultDetectiveFileNum:
		            ReadFaultDetectiveData(calFile, InputSwitchFaultDetLatch);
		            break;

		        case (int)EepromCalDataIndices.PretestFileNum:
		            ReadPretestData(calFile);
		            break;

		        case (int)EepromCalDataIndices.GenericPretestFileNum:
		            ReadGenericData(calFile);
		            break;

		        default:
		            string errMessage = string.Format("UWPreampGain.ReadCalFile() - CalFile number {0} not supported",
		                calFileNumber);
		            PhysicsTrace.Trace(TraceEventType.Critical, errMessage);
		            break;
		    }
		}

        private void WriteDetectorOffsetData(BasicCalFile file)
        {
            // The table must hold exactly two indices, 0 and the offset at 1; any other count
            // throws before the EEPROM buffer is built.
            if (file.Indices == null || file.Indices.Count != 2)
            {
                throw new Exception(string.Format("UWPreampGain.WriteDetectorOffsetData() - {0}; Database table count error",
                    file.FileName));
            }

            DetectorOffsetData eepromCalData = new DetectorOffsetData(InputSwitchDetectorOffsetAdjustLatch, DETOFSTBYTELEN);

            // Index 0 is skipped and index 1 is the only accepted data index; any other index
            // throws, so the EEPROM is left unwritten.
            foreach (int index in file.Indices)
            {
                double tableValue = file.GetValue(index);
                switch (index)
                {
                    case 0:
                        break;

                    case (int)EepromCalDataIndices.DetOfstIndex:
                        // The value is scaled to hundredths and rounded, then converted to network
                        // (big-endian) order; e.g. 1.234 gives 123.4 + 0.5 = 123.9, which the cast
                        // truncates to 123.
                        eepromCalData.Offset = IPAddress.HostToNetworkOrder((short)(tableValue * 100.0 + .5));
                        break;

                    default:
                        throw new Exception(string.Format("UWPreampGain.WriteDetectorOffsetData() - {0}; Database table overflow",
                            file.FileName));
                }
            }

            // The checksum is set after every field has been filled and is stored in network
            // order, matching the NetworkToHostOrder applied when reading.
            eepromCalData.CheckSum = IPAddress.HostToNetworkOrder(eepromCalData.ComputeCheckSum());
            eepromCalData.Write();
        }

        private void ReadDetectorOffsetData(BasicCalFile file)
        {
            // Same two-index rule as the writer, checked before the EEPROM is read.
            if (file.Indices == null || file.Indices.Count != 2)
            {
                throw new Exception(string.Format("UWPreampGain.ReadDetectorOffsetData() - {0}; Database table count error",
                    file.FileName));
            }

            DetectorOffsetData eepromCalData = new DetectorOffsetData(InputSwitchDetectorOffsetAdjustLatch, DETOFSTBYTELEN);
            eepromCalData.Read();

            // The stored checksum comes back in network order and is converted before the
            // comparison; on a mismatch the method throws and no cal file value is changed.
            short checkSum = IPAddress.NetworkToHostOrder(eepromCalData.CheckSum);
            short computedCheckSum = eepromCalData.ComputeCheckSum();

            if (checkSum != computedCheckSum)
            {
                throw new Exception(string.Format("UWPreampGain.ReadDetectorOffsetData() - {0}; Checksum failure",
                    InputSwitchDetectorOffsetAdjustLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case 0:
                        file.SetValue(index, 0.0, false);
                        break;

                    case (int)EepromCalDataIndices.DetOfstIndex:
                        // Reverses the write scaling: a stored 123 becomes 1.23.
                        double tableValue = ((double)IPAddress.NetworkToHostOrder(eepromCalData.Offset)) / 100.0;
                        file.SetValue(index, tableValue, false);
                        break;

                    default:
                        throw new Exception(string.Format("UWPreampGain.ReadDetectorOffsetData() - {0}; Database table overflow ",
                            file.FileName));
                }
            }
        }

        private void WritePretestData(BasicCalFile file)
        {
            // Expects 2 + 2 = 4 indices: 0, the temperature at 1 and the voltages at 2 and 3.
            if (file.Indices == null || file.Indices.Count != (int)EepromCalDataIndices.FirstPretestVoltageIndex + PRETESTVOLTAGELEN)
            {
                throw new Exception(string.Format("UWPreampGain.WritePretestData() - {0}; Database count error ",
                    file.FileName));
            }

            PretestData eepromCalData = new PretestData(InputSwitchPretestDataLatch, PRETESTBYTELEN);

            foreach (int index in file.Indices)
            {
                double tableValue = file.GetValue(index);

                switch (index)
                {
                    case 0:
                        break;

                    case (int)EepromCalDataIndices.PretestTempIndex:
                        // Rounded to hundredths as for the detector offset; e.g. 25.004 gives
                        // 2500.4 + 0.5 = 2500.9, which is stored as 2500.
                        eepromCalData.PtTemp = IPAddress.HostToNetworkOrder((short)(tableValue * 100.0 + .5));
                        break;

                    default:
                        // Index 2 fills PtVoltage[0] and index 3 fills PtVoltage[1]; any other
                        // index throws.
                        if (index >= (int)EepromCalDataIndices.FirstPretestVoltageIndex && index <= (int)EepromCalDataIndices.LastPretestVoltageIndex)
                        {
                            // Negative voltages subtract 0.5, so the truncating cast rounds away
                            // from zero: -1.236 gives -123.6 - 0.5 = -124.1, which is stored as
                            // -124.
                            if (0.0 > tableValue)
                            {
                                eepromCalData.PtVoltage[index - (int)EepromCalDataIndices.FirstPretestVoltageIndex] = IPAddress.HostToNetworkOrder((short)(tableValue * 100.0 - .5));
                            }
                            else
                            {
                                eepromCalData.PtVoltage[index - (int)EepromCalDataIndices.FirstPretestVoltageIndex] = IPAddress.HostToNetworkOrder((short)(tableValue * 100.0 + .5));
                            }
                        }
                        else
                        {
                            throw new Exception(string.Format("UWPreampGain.WritePretestData() - {0}; Database table overflow",
                                file.FileName));
                        }
                        break;
                }
            }

            eepromCalData.CheckSum = IPAddress.HostToNetworkOrder(eepromCalData.ComputeCheckSum());
            eepromCalData.Write();
        }

        private void ReadPretestData(BasicCalFile file)
        {
            if (file.Indices == null || file.Indices.Count != (int)EepromCalDataIndices.FirstPretestVoltageIndex + PRETESTVOLTAGELEN)
            {
                throw new Exception(string.Format("UWPreampGain.ReadPretestData() - {0}; Database table count error",
                    file.FileName));
            }

            PretestData eepromCalData = new PretestData(InputSwitchPretestDataLatch, PRETESTBYTELEN);
            eepromCalData.Read();

            short checkSum = IPAddress.NetworkToHostOrder(eepromCalData.CheckSum);
            short computedCheckSum = eepromCalData.ComputeCheckSum();

            if (checkSum != computedCheckSum)
            {
                throw new Exception(string.Format("UWPreampGain.ReadPretestData() - {0}; Checksum failure",
                    InputSwitchPretestDataLatch.Name));
            }


            // The temperature at index 1 and the voltages at 2 and 3 are divided by 100, undoing
            // the write scaling; e.g. a stored -124 reads back as -1.24.
            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case 0:
                        file.SetValue(index, 0.0, false);
                        break;

                    case (int)EepromCalDataIndices.PretestTempIndex:
                        double tableValue = ((double)IPAddress.NetworkToHostOrder(eepromCalData.PtTemp)) / 100.0;
                        file.SetValue(index, tableValue, false);
                        break;

                    default:
                        if (index >= (int)EepromCalDataIndices.FirstPretestVoltageIndex && index <= (int)EepromCalDataIndices.LastPretestVoltageIndex)
                        {
                            // tableValue is declared in the index 1 case, but all switch sections
                            // share one scope, so this branch assigns and reuses the same
                            // variable.
                            tableValue = ((double)IPAddress.NetworkToHostOrder(eepromCalData.PtVoltage[index - (int)EepromCalDataIndices.FirstPretestVoltageIndex])) / 100.0;
                        }
                        else
                        {
                            throw new Exception(string.Format("UWPreampGain.ReadPretestData() - {0}; Database table overflow",
                                file.FileName));
                        }
                        file.SetValue(index, tableValue, false);
                        break;
                }
            }
        }

        private void WriteGenericData(BasicCalFile file)
        {
            // Expects 121 indices: index 0 plus the 120 generic values.
            if (file.Indices == null || file.Indices.Count != GENERICLEN + 1)
            {
                throw new Exception(string.Format("UWPreampGain.WriteGenericData() - {0}; Database table count error",
                    file.FileName));
            }

            GenericData eepromCalData = new GenericData(InputSwitchGenericDataLatch, GENERICBYTELEN);

            LogicalMeasHW.FloatToInt32 floatToInt32Value;
            LogicalMeasHW.Int32ToUInt32 int32ToUInt32Value;

            foreach (int index in file.Indices)
            {
                double tableValue = file.GetValue(index);
                switch (index)
                {
                    case 0:
                        break;

                    default:
                        if (index >= (int)EepromCalDataIndices.FirstGenericIndex && index <= (int)EepromCalDataIndices.LastGenericIndex)
                        {
                            // Both helpers are reset for every entry, so no field from the
                            // previous value carries over.
                            floatToInt32Value = default(LogicalMeasHW.FloatToInt32);
                            int32ToUInt32Value = default(LogicalMeasHW.Int32ToUInt32);

                            // The double is narrowed to single precision, so digits beyond float
                            // precision are lost. The helper's Int32Field is then put into network
                            // order and stored through UInt32Field into FloatVal[index - 1].
                            floatToInt32Value.FloatField = ((float)tableValue);
                            int32ToUInt32Value.Int32Field = IPAddress.HostToNetworkOrder(floatToInt32Value.Int32Field);

                            eepromCalData.FloatVal[index - (int)EepromCalDataIndices.FirstGenericIndex] = int32ToUInt32Value.UInt32Field;
                        }
                        else
                        {
                            throw new Exception(string.Format("UWPreampGain.WriteGenericData() - {0}; Database table overflow",
                                file.FileName));
                        }
                        break;
                }
            }

            eepromCalData.CheckSum = IPAddress.HostToNetworkOrder(eepromCalData.ComputeCheckSum());
            eepromCalData.Write();
        }

        private void ReadGenericData(BasicCalFile file)
        {
            // Same 121-index rule as the writer.
            if (file.Indices == null || file.Indices.Count != GENERICLEN + 1)
            {
                throw new Exception(string.Format("UWPreampGain.ReadGenericData() - {0}; Database table count error",
                    file.FileName));
            }


            GenericData eepromCalData = new GenericData(InputSwitchGenericDataLatch, GENERICBYTELEN);
            eepromCalData.Read();

            short checkSum = IPAddress.NetworkToHostOrder(eepromCalData.CheckSum);
            short computedCheckSum = eepromCalData.ComputeCheckSum();

            if (checkSum != computedCheckSum)
            {
                throw new Exception(string.Format("UWPreampGain.ReadGenericData() - {0}; Checksum failure",
                    InputSwitchGenericDataLatch.Name));
            }


            foreach (int index in file.Indices)
            {
                // Index 0 is written back as 0.0 and indices 1 to 120 read FloatVal[index - 1];
                // any other index throws.
                if (index == 0)
                {
                    file.SetValue(index, 0.0, false);
                }
                else if (index >= (int)EepromCalDataIndices.FirstGenericIndex && index <= (int)EepromCalDataIndices.LastGenericIndex)
                {
                    LogicalMeasHW.FloatToInt32 floatToInt32Value = default(LogicalMeasHW.FloatToInt32);
                    LogicalMeasHW.Int32ToUInt32 int32ToUInt32Value = default(LogicalMeasHW.Int32ToUInt32);

                    // Reverses the write path: the stored word is loaded as UInt32Field, its
                    // Int32Field is converted from network order, and FloatField is widened to
                    // double.
                    int32ToUInt32Value.UInt32Field = eepromCalData.FloatVal[index - (int)EepromCalDataIndices.FirstGenericIndex];
                    floatToInt32Value.Int32Field = IPAddress.NetworkToHostOrder(int32ToUInt32Value.Int32Field);

                    file.SetValue(index, (double)floatToInt32Value.FloatField, false);
                }
                else
                {
                    throw new Exception(string.Format("UWPreampGain.ReadGenericData() - {0}; Database table overflow",
                        file.FileName));
                }
            }
        }

        private void MicrowavePreampParametersRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Only row 1 of the parameters file drives settling, and its value is taken as
            // milliseconds; changes to other rows are ignored.
            if (e.Index == 1)
            {
                this.SettlingInMilliSecs = e.Value;
            }
        }

        /// <summary>
        /// EEPROM layout for the detector offset: one short at DETOFSTINDEX.
        /// </summary>
        private class DetectorOffsetData : EepromCalData
        {
            public short Offset;

            public DetectorOffsetData(EepromLatch eepromLatch, int byteCount) : base(eepromLatch, byteCount) { }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // BitConverter reads in host order, so the value stays in network order here;
                    // the callers convert it.
                    this.Offset = BitConverter.ToInt16(m_EepromData, DETOFSTINDEX);
                }
                else
                {
                    // DETOFSTBYTELEN/2 = 2 bytes, the size of the short.
                    Buffer.BlockCopy(BitConverter.GetBytes(this.Offset), 0, m_EepromData, DETOFSTINDEX, DETOFSTBYTELEN/2);
                }
            }
        }

        /// <summary>
        /// EEPROM layout for the pretest data: a temperature short followed by PRETESTVOLTAGELEN
        /// voltage shorts.
        /// </summary>
        private class PretestData : EepromCalData
        {
            public short PtTemp;
            public short[] PtVoltage;

            public PretestData(EepromLatch eepromLatch, int byteCount)
                : base(eepromLatch, byteCount)
            {
                PtVoltage = new short[PRETESTVOLTAGELEN];
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    PtTemp = BitConverter.ToInt16(m_EepromData, PRETESTTEMPINDEX);
                    // PRETESTBYTELEN/4 = 2 bytes per short, so the 2 voltages copy 4 bytes from
                    // offset 4 into the array.
                    System.Buffer.BlockCopy(m_EepromData, PRETESTVOLTAGEINDEX, PtVoltage, 0, PtVoltage.Length * (PRETESTBYTELEN/4));
                }
                else
                {
                    System.Buffer.BlockCopy(BitConverter.GetBytes(PtTemp), 0, m_EepromData, PRETESTTEMPINDEX, PRETESTBYTELEN/4);

                    // The voltages are staged in a byte array of the same 4 bytes before being
                    // placed at offset 4.
                    Byte[] tempByteArray = new Byte[PtVoltage.Length * (PRETESTBYTELEN/4)];
                    Buffer.BlockCopy(PtVoltage, 0, tempByteArray, 0, tempByteArray.Length);
                    Buffer.BlockCopy(tempByteArray, 0, m_EepromData, PRETESTVOLTAGEINDEX, tempByteArray.Length);
                }
            }
        }

        /// <summary>
        /// EEPROM layout for the generic data: 120 words holding float bit patterns that are
        /// already in network order.
        /// </summary>
        private class GenericData : EepromCalData
        {
            public UInt32[] FloatVal;

            public GenericData(EepromLatch eepromLatch, int byteCount)
                : base(eepromLatch, byteCount)
            {
                // Sized by GENERICLEN, so FloatVal.Length * 4 = 480 bytes fits exactly after the
                // 2-byte offset in the 482-byte buffer.
                FloatVal = new UInt32[GENERICLEN];
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // in bytes = 4 (UInt32) * 120 = 480
                    System.Buffer.BlockCopy(m_EepromData, GENERICINDEX, FloatVal, 0, FloatVal.Length * sizeof(UInt32));
                }
                else
                {
                    // Staged through a byte array, as in PretestData, and then copied to offset 2.
                    Byte[] tempByteArray = new Byte[FloatVal.Length * sizeof(UInt32)];
                    Buffer.BlockCopy(FloatVal, 0, tempByteArray, 0, tempByteArray.Length);
                    Buffer.BlockCopy(tempByteArray, 0, m_EepromData, GENERICINDEX, tempByteArray.Length);
                }
            }
        }
    }


}
