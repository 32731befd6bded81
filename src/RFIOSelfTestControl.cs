/*
 * Runs RFIO8 self tests. Bind looks up the test utilities and the EEPROM access object, the tests
 * write headers and limit checks into the utilities' result buffer, and CleanUp closes the log
 * files. As with the utilities' checks, a result of true means failure.
 */
using System;
using Agilent.Physics.Logging;
using Agilent.Physics.HardwareManagement;
using Agilent.Physics.Utilities;

namespace HADS
{
    public class RFIOSelfTestControl : LogicalMeasHW
    {
        public StreamableLatch CRFSFpgsVersionLatch;

        private RFIOSelfTestUtils m_RFIOSelfTestUtils;
        private RFIO8EepromAccess m_RFIO8EepromAccess;

        public override void Bind(HardwareManager hwMgr)
        {
            // These direct casts throw if the hardware manager returns an object of another type.
            m_RFIOSelfTestUtils = (RFIOSelfTestUtils)hwMgr.GetHardware("RFIOSelfTestUtils");

            m_RFIO8EepromAccess = (RFIO8EepromAccess)hwMgr.GetHardware("RFIO8EepromAccess");
        }

        public void CleanUp()
        {
            m_RFIOSelfTestUtils.CloseLogFile();
        }

        public bool FpgaVersionTest()
        {
            bool retVal = false;

            m_RFIOSelfTestUtils.WriteHeader("FpgaVersionTest");

            UInt32 requiredFpgaVersion = (UInt32)m_RFIO8EepromAccess.RequiredFPGAVersion;
            UInt32 fpgacVersion = 0;
            m_RFIO8EepromAccess.GetFpgaVersion(ref fpgacVersion);
            // Fails when the FPGA version read back is below the required version from the EEPROM
            // access object, comparing the two numbers as doubles.
            retVal |= m_RFIOSelfTestUtils.CheckLowerLimit("RFIO8_FPGA", (double)fpgacVersion, (double)requiredFpgaVersion);

            return retVal;
        }

        public bool PowerSupplyTest()
        {
            bool retVal = false;

            m_RFIOSelfTestUtils.WriteHeader("PowerSupplyTest");

            // Only a header is written, so this test reports a pass in every case.
            return retVal;
        }

        public bool LoopbackTest()
        {
            bool retVal = false;

            m_RFIOSelfTestUtils.WriteHeader("LoopbackTest");

            return retVal;
        }

        public bool ListSequenceTest()
        {
            bool retVal = false; 


            return retVal; 
        }
    }
}
