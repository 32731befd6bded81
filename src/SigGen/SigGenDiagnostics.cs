using System;
using Agilent.Physics.AllocationService;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Log;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.CRFSPlay;
using Agilent.SAPhysics.RawADCPlay;
using Agilent.SAPhysics.MeasurementExceptions;

namespace HADS.SigGen
{
    /// <summary>
    /// Does routine diagnostic things with the siggen hardware-
    /// does not require source license to run.
    /// </summary>
    public class SigGenDiagnostics : LogicalMeasHW
    {
        public SigGenDiagnostics()
        {
            
        }

        /// <summary>
        /// Bit position, not a mask: ClearCRFSInterrupt and CheckCRFSInterrupt shift 1 left by it,
        /// so 7 selects mask 0x80 in the CRFS interrupt registers.
        /// </summary>
        static int m_ABUSInterruptReadBit = 7; // bit for ABUS read interrupts.

        #region StreamableLatches used by the diag module
        /// <summary>
        /// These latches are used without a null check, so Bind must run before any ABUS read or
        /// interrupt call.
        /// </summary>
        public StreamableLatch m_ABUSConfigLatch;
        public StreamableLatch m_ABUSDataReadLatch;
        public StreamableLatch m_ABUSDataStrobeLatch;
        public StreamableLatch m_CRFSInterruptClear;
        public StreamableLatch m_CRFSInterruptRead;
        /// <summary>
        /// Passed to SystemTimer.Tarry between interrupt polls in WaitForReadComplete, so with up
        /// to about 1000 polls it sets the read timeout.
        /// </summary>
        public double m_AbusReadPollDelay;
        #endregion

        private CRFSCalibrator m_CRFSCalibrator;

        #region Physics specific constructor/binding
        

        /// <summary>
        /// Physics Specific-  
        /// Bind to proper hardware.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // StreamableLatch
            m_ABUSConfigLatch.Bind(hwMgr);
            m_ABUSDataReadLatch.Bind(hwMgr);
            m_ABUSDataStrobeLatch.Bind(hwMgr);
            m_CRFSInterruptClear.Bind(hwMgr);
            m_CRFSInterruptRead.Bind(hwMgr);
            // ReadAbusScaled reads Abus_Correction indexes 0 and 1 from this object, so a scaled
            // read before Bind fails.
            m_CRFSCalibrator = ((CRFSCalibrator)(hwMgr.GetHardware("CRFSCalibrator")));
        }
        #endregion

        #region public API
        /// <summary>
        /// Physics-specific API for MXG emulation.
        /// Use an ABUS monitor ID code to read from the ABUS.
        /// id- ABUS id code; config- lookup table; averageCount- if you
        /// don't know what this is, leave it at 1.
        /// </summary>
        public uint ReadAbus(int id, ushort config, int averageCount,
                             float waitTimeMilliSecond)
        {
            uint value;
            ushort AbusTemp = 0;
            try
            {
                // The config word is latched before the strobe, so every read in this call uses
                // the same monitor line setup.
                this.m_ABUSConfigLatch.Set(config, true);

                // The read-complete bit is cleared before each strobe; otherwise a bit left from
                // an earlier read would end the wait at once with stale data.
                ClearCRFSInterrupt(m_ABUSInterruptReadBit);

                // Trigger the actual read from the ABUS.
                this.m_ABUSDataStrobeLatch.Set(0, true);
                // The strobe goes 0 then 1, and that edge starts the conversion; writing 1 twice
                // would not start a new read.
                this.m_ABUSDataStrobeLatch.Set(1, true);

                WaitForReadComplete();
                // This first sample is overwritten and never added to the sum, so it only serves
                // as a settling read after the config change.
                this.m_ABUSDataReadLatch.Get(ref AbusTemp);
                value = 0;
                SystemTimer.Tarry(0.05);
                // With averageCount of 0 the loop never runs and the divide below is 0/0, giving
                // NaN, so callers should pass at least 1.
                for (int i = 0; i < averageCount; i++)
                {
                    ClearCRFSInterrupt(m_ABUSInterruptReadBit);

                    // Trigger the actual read from the ABUS.
                    this.m_ABUSDataStrobeLatch.Set(0, true);
                    this.m_ABUSDataStrobeLatch.Set(1, true);

                    WaitForReadComplete();
                    this.m_ABUSDataReadLatch.Get(ref AbusTemp);
                    // The sum is a uint, so any count up to 65536 of 16-bit samples fits: 65536 *
                    // 65535 is below 2^32.
                    value = value + AbusTemp;

                    // waitTimeMilliSecond is converted to seconds for Tarry, so 5 ms becomes 0.005
                    // between samples.
                    SystemTimer.Tarry(Convert.ToDouble(waitTimeMilliSecond / 1000.0f));
                }

                // Normalize the value back to 16 bits.
                AbusTemp = (ushort)Math.Round((double)value / (double)averageCount);
            }
            catch (Exception ex)
            {
                // Only the message of the inner exception is kept, so its type and stack trace are
                // lost to callers.
                throw new System.Exception(String.Format("SigGenDiagnostics::ReadAbus() - Exception thrown while attempting to read ABUS: {0}", ex.Message.ToString()));
            }

            return AbusTemp;
        }

        /// <summary>
        /// Physics-specific API for MXG emulation.
        /// Use an ABUS monitor ID code to read from the ABUS.
        /// </summary>
        public uint ReadAbus(int abusId, int averageCount, float waitTimeMilliSecond)
        {
            // The config word comes from the ABUS table for this id, so the id must have an entry
            // there.
            ABusStruct abus = ABusUtility.GetABusInfo(abusId);
            ushort config = abus.configValue;
            return ReadAbus(abusId, config, averageCount, waitTimeMilliSecond);
        }

        /// <summary>
        /// Physics-specific API for MXG emulation.
        /// Use an ABUS monitor ID code to read and scale from the ABUS -
        /// </summary>
        /// <param name="id">ABUS id code</param>
        /// <param name="config">Lookup table</param>
        /// <param name="scaleSlope"></param>
        /// <param name="scaleOffset"></param>
        /// <param name="averageCount">If you don't know what this is leave it 1</param>
        /// <returns></returns>
        public double ReadAbusScaled(int id, ushort config, double scaleSlope, double scaleOffset,
                                     int averageCount, float waitTimeMilliSecond)
        {
            // Index 0 is used as the multiplier and index 1 as the added term below, whatever the
            // local names say.
            double calOffset = m_CRFSCalibrator.Abus_Correction[0];
            double calGain = m_CRFSCalibrator.Abus_Correction[1];

            uint AbusTemp = this.ReadAbus(id, config, averageCount, waitTimeMilliSecond);
            // The raw count is offset binary: 32768 is 0, 0 is full negative and 65535 is just
            // below full positive.
            double d = (double)AbusTemp - 32768.0;             // Bipolar offset
            // This maps the count to about -10 to +10; for example 49152 gives 16384 and 10 *
            // 16384 / 32768 = 5.0.
            double retVal = 10.0 * d / 32768.0;              // Nominal ABUS scaling
            retVal = calOffset * retVal + calGain;           // Detector board cal coefficients

            // The per-line slope and offset are applied after the board cal, turning volts into
            // the monitored quantity.
            return ((scaleSlope * retVal) + scaleOffset);
        }

        /// <summary>
        /// Physics-specific API for MXG emulation.
        /// Use an ABUS monitor name to read and scale from the ABUS -
        /// reads the monitoring lines needed to react to a leveling request
        /// from the SCPI level 1 port. 
        /// </summary>
        /// <returns></returns>
        public double ReadAbusScaled(string abusIdString, int averageCount,
                                     float waitTimeMilliSecond = 20f)
        {
            // Lookup the Abus ID
            int abusId = ABusUtility.GetABusLineID(abusIdString);
            // An unknown name is handled inside ABusUtility; this method adds no check of its own.
            return ReadAbusScaled(abusId, averageCount, waitTimeMilliSecond);
        }

        /// <summary>
        /// Physics-specific API for MXG emulation.
        /// Use an ABUS monitor ID code to read and scale from the ABUS (instead of a string name).
        /// </summary>
        /// <param name="abusId">ABUS id code</param>
        /// <param name="averageCount">If you don't know what this is leave it 1</param>
        public double ReadAbusScaled(int abusId, int averageCount,
                                     float waitTimeMilliSecond)
        {
            ABusStruct abus = ABusUtility.GetABusInfo(abusId);
            ushort config = abus.configValue;
            double scaleSlope = abus.scalingSlope;
            double scaleOffset = abus.scalingOffset;

            return ReadAbusScaled(abusId, config, scaleSlope, scaleOffset,
                           averageCount, waitTimeMilliSecond);
        }

        /// <summary>
        /// Physics-specific API for clearing the CRFS interrupts.
        /// </summary>
        public void ClearCRFSInterrupt(int bitLocation)
        {
            // This writes a one at the bit position, so only that bit is cleared, provided the
            // register clears on ones written.
            m_CRFSInterruptClear.Set(1 << bitLocation, true);
        }

        /// <summary>
        /// Physics-specific API for checking the CRFS interrupts.
        /// </summary>
        /// <returns></returns>
        public bool CheckCRFSInterrupt(int bitLocation)
        {
            int interruptValue = 0;
            m_CRFSInterruptRead.Get(ref interruptValue);

            // Determine if the bit was set.
            if ((interruptValue & (1 << bitLocation)) == 0)
            {
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Physics specific implementation for ABUS reads.
        /// Wait until the EPLD indicates that the ABUS data is valid.
        /// </summary>
        private void WaitForReadComplete()
        {
            // Prefix decrement means at most 999 sleeps; the total timeout is about 999 *
            // m_AbusReadPollDelay seconds.
            int countMax = 1000;
            while ((!CheckCRFSInterrupt(m_ABUSInterruptReadBit)) && --countMax > 0)
            {
                // Yield the remaining timeslice
                SystemTimer.Tarry(this.m_AbusReadPollDelay);
            }
            // If the bit shows up on the last poll, countMax is already 0, so a completed read is
            // still reported as a timeout.
            if (countMax <= 0)
            {
                // Timed out, a disruptive or unexpected error occurred
                throw new System.Exception(
                    "SigGenDiagnostics::WaitForReadComplete() - Timed out while attempting to read ABUS");
            }
        }
    }
}
